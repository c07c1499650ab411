/*
 * Shows the /connect command with the websocket endpoint, then vets the first client that connects
 * before opening the dashboard. On connect it asks for client info and falls back to server info
 * if that request fails, while a 20-second timer fails the check if neither request answers.
 * Either reply goes through OnHostInfoResponse, which checks host status, tenant, protocol range
 * and the isEdu flag. It then either enables encryption and opens the dashboard, or shows a reason
 * and closes the socket. The connect event and the timer callback are moved onto the main thread
 * before they touch the view.
 */
using System;
using System.Threading;

namespace CompanionApp
{
    public class WSServerWaitRootController : RootViewController
    {
        /// <summary>
        /// Each state except NotWaiting has a localized message in GetStateString; NotWaiting maps
        /// to an empty string.
        /// </summary>
        public enum ConnectState
        {
            NotWaiting,
            Waiting,
            CheckingTenancy,
            NotConnectedHost,
            Rejected,
            ThisOutOfDate,
            MinecraftOutOfDate,
            FailedGetInfo
        }



        public override void Init()
        {
            // Reset so the first client after this screen opens is accepted.
            mAcceptedConnection = false;
            MCAPI api = CompanionApp.Get().API;
            this.mSubscriber = new MCAPISubscriber(api, CompanionApp.Get().Platform.DebugLog);

            mWaitView = CreateRootView(RootViewType.WSServerWaitRootView) as IWSServerWaitRootView;
            // Exit handling depends on role: for students the delegate only returns true, while
            // teachers and unknown roles are sent back to the server list and get false.
            mWaitView.RegisterOnExitButton(delegate
            {
                CompanionApp app = CompanionApp.Get();
                RoleChecker.Role role = (app as ClassroomMode).Credentials.Role;
                switch (role)
                {
                    case RoleChecker.Role.Student:
                        return true;
                    case RoleChecker.Role.Teacher:
                    case RoleChecker.Role.Unknown:
                        app.ReplaceController(new ServerListRootController(false));
                        break;
                }

                return false;
            });

            // The handlers are attached before the wait state is shown.
            this.mSubscriber.OnClientInfoResponse += OnClientInfoResponse;
            this.mSubscriber.OnServerInfoResponse += OnServerInfoResponse;
            this.mSubscriber.OnMessageError += OnError;
            this.mSubscriber.OnWebSocketClose += OnClose;
            api.ClientConnected += OnClientConnected;
            api.RegisterShouldAccept(ShouldAccept);
            SetWaitCommandText();
            ShowConnectState(ConnectState.Waiting);
        }

        /// <summary>
        /// Accepts only the first address offered; later ones are refused until OnClose clears the
        /// flag.
        /// </summary>
        private bool ShouldAccept(string address)
        {
            if (!mAcceptedConnection)
            {
                mAcceptedConnection = true;
                return true;
            }
            return false;
        }

        private string GetStateString(ConnectState state)
        {
            switch (state)
            {
                case ConnectState.CheckingTenancy:
                    return global::CompanionApp.Properties.Loc.wait_status_checktenency;
                case ConnectState.MinecraftOutOfDate:
                    return global::CompanionApp.Properties.Loc.wait_status_updateminecraft;
                case ConnectState.NotConnectedHost:
                    return global::CompanionApp.Properties.Loc.wait_status_nothost;
                case ConnectState.Rejected:
                    return global::CompanionApp.Properties.Loc.wait_status_tenancymismatch;
                case ConnectState.ThisOutOfDate:
                    return global::CompanionApp.Properties.Loc.wait_status_updatethis;
                case ConnectState.Waiting:
                    return global::CompanionApp.Properties.Loc.wait_status_notconnected;
                case ConnectState.FailedGetInfo:
                    return global::CompanionApp.Properties.Loc.serverlist_status_failedgetinfo;
                default:
                    return "";
            }
        }

        private void SetWaitCommandText()
        {
            String endpoint = CompanionApp.Get().API.LookupWebsocketEndpoint();
            mWaitView.SetWaitCommandText("/connect " + endpoint);
        }

        void OnClientConnected(object sender, MCAPI.ClientConnectedEventArgs e)
        {
            // The request, the view update and the timer start all run on the main thread through
            // the platform.
            CompanionApp.Get().Platform.CallOnMainThread(delegate
            {
                // Now we need to make a request to the connected client to see if we should allow them to connect
                MCMessage.Send((new ClientInfoRequest()), MCRequestPriority.High, 0);

                mWaitView.ShowConnectState(ConnectState.CheckingTenancy, GetStateString(ConnectState.CheckingTenancy));
                int timeoutMs = 20000;
                // One-shot: the infinite period means the timer fires once, 20000 ms after the
                // check starts, unless it is disposed first.
                mConnectionTimeout = new Timer(OnConnectionTimeout, null, timeoutMs, Timeout.Infinite);
            });
        }

        void OnConnectionTimeout(object unused)
        {
            // Timer callbacks run on a pool thread. The null check, made on the main thread, skips
            // the failure if a reply or a close has already disposed the timer.
            CompanionApp.Get().Platform.CallOnMainThread(delegate
            {
                if (mConnectionTimeout != null)
                {
                    // Reported as a failed ServerInfoRequest so that OnError shows FailedGetInfo
                    // and closes the socket, the same ending as a failed fallback.
                    OnError(new ServerInfoRequest(), MCAPI.MessageError.NotConnected);
                    mConnectionTimeout.Dispose();
                    mConnectionTimeout = null;
                }
            });
        }

        /// <summary>
        /// Lets ShouldAccept take a new connection after the socket closes, and shows the command
        /// for the port the server was bound to again. A host check still pending fails now, so
        /// its timer cannot close a later connection.
        /// </summary>
        void OnClose(string disconnectReason)
        {
            if (mConnectionTimeout != null)
            {
                mConnectionTimeout.Dispose();
                mConnectionTimeout = null;
                ShowConnectState(ConnectState.FailedGetInfo);
            }
            mAcceptedConnection = false;
            SetWaitCommandText();
        }

        public override void UnInit()
        {
            MCAPI api = CompanionApp.Get().API;
            // Detaches from the shared API so this screen's callbacks stop once it is replaced,
            // and disposes the timer so it cannot fire into a removed screen.
            api.ClientConnected -= OnClientConnected;
            api.UnregisterShouldAccept(ShouldAccept);
            mSubscriber.UnInit();
            if (mConnectionTimeout != null)
            {
                mConnectionTimeout.Dispose();
                mConnectionTimeout = null;
            }
        }

        void OnError(MCMessage req, MCAPI.MessageError error)
        {
            // A failed client-info request falls back to server info, and a failed server-info
            // request ends the check; other request types are ignored.
            if (req.GetType() == typeof(ClientInfoRequest))
            {
                MCMessage.Send((new ServerInfoRequest()), MCRequestPriority.High, 0);
            }
            else if (req.GetType() == typeof(ServerInfoRequest))
            {
                ShowConnectState(ConnectState.FailedGetInfo);
                MCMessage.Send(new CloseRequest(), MCRequestPriority.High, 0);
            }
        }

        void OnHostInfoResponse(
            bool enableTenancyCheck,
            bool isHost,
            string hostId,
            uint companionProtocolVersion,
            string tenantId,
            bool isEdu)
        {
            // Any reply cancels the pending timeout, so it cannot fail a check that has already
            // been answered.
            if (mConnectionTimeout != null)
            {
                mConnectionTimeout.Dispose();
                mConnectionTimeout = null;
            }

            ClassroomMode app = CompanionApp.Get() as ClassroomMode;
            // Checks run in order and the first failure wins; every outcome except the encryption
            // path falls through to the CloseRequest at the end.
            if (!isHost)
            {
                ShowConnectState(ConnectState.NotConnectedHost);
            }
            else if (enableTenancyCheck && app.Credentials.TenantId != tenantId)
            {
                ShowConnectState(ConnectState.Rejected);
            }
            else if (companionProtocolVersion >= ClassroomMode.RequiredCompanionProtocolMax)
            {
                // The accepted range includes the minimum and excludes the maximum. If they were 2
                // and 4, versions 2 and 3 pass, 4 or more shows ThisOutOfDate, and 1 shows
                // MinecraftOutOfDate.
                ShowConnectState(ConnectState.ThisOutOfDate);
            }
            else if (companionProtocolVersion < ClassroomMode.RequiredCompanionProtocolMin)
            {
                ShowConnectState(ConnectState.MinecraftOutOfDate);
            }
            else if (isEdu)
            {
                // Returns early so the socket stays open while encryption is set up; on failure
                // the callback closes the socket itself.
                CompanionApp.Get().EnableEncryption(success =>
                {
                    if (success)
                    {
                        CompanionApp.Get().ReplaceController(new DashboardRootController(hostId));
                    }
                    else
                    {
                        ShowConnectState(ConnectState.Rejected);
                        MCMessage.Send(new CloseRequest(), MCRequestPriority.High, 0);
                    }
                });

                return;
            }
            else
            {
                // A host without isEdu that passes every other check is still rejected.
                ShowConnectState(ConnectState.Rejected);
            }

            MCMessage.Send((new CloseRequest()), MCRequestPriority.High, 0);
        }

        private void ShowConnectState(ConnectState state)
        {
            mWaitView.ShowConnectState(state, GetStateString(state));
        }

        void OnClientInfoResponse(ClientInfoResponse res, ClientInfoRequest req)
        {
            (CompanionApp.Get() as ClassroomMode).CMTelemetry.SetConnectedSession(res.SessionID, res.HostId, res.UserID);

            // Tenancy checking here follows SharedConstants.UseAdal, and the session is recorded
            // in telemetry before the outcome is decided.
            OnHostInfoResponse(
                SharedConstants.UseAdal,
                res.IsHost,
                res.HostId,
                res.CompanionProtocolVersion,
                res.TenantId,
                res.IsEdu);
        }

        void OnServerInfoResponse(ServerInfoResponse res, ServerInfoRequest req)
        {
            // Server info carries only a protocol version, so this fallback skips the tenant check
            // and treats the peer as a host with isEdu set. If encryption succeeds, the dashboard
            // opens with no host id.
            OnHostInfoResponse(false, true, null, res.CompanionProtocolVersion, string.Empty, true);
        }

        private MCAPISubscriber       mSubscriber;
        private IWSServerWaitRootView mWaitView;
        /// <summary>
        /// True once a connection has been accepted; Init and OnClose clear it.
        /// </summary>
        private bool                  mAcceptedConnection;
        /// <summary>
        /// Non-null only while a host check awaits a reply; each path that ends the check disposes
        /// and nulls it.
        /// </summary>
        private Timer mConnectionTimeout;
    }

}
