/*
 * Runs the server picker. A ServerFinder reports LAN servers as found, updated or lost, and each
 * report is applied to the ServerListModel and the view on the main thread. Users can save servers
 * by IP and port after validation, or remove saved ones. Selecting a server starts a connection
 * through the credentials layer. Once connected, a ClientInfoRequest and a 20-second timer begin a
 * handshake that falls back to ServerInfoRequest, checks protocol version and Edu status, enables
 * encryption and hands control to a DashboardRootController. Failures along the way show a status
 * in the view and close the connection.
 */
using static CompanionApp.MCAPI;
using System;
using System.Net;
using System.Threading;

namespace CompanionApp
{
    public class ServerListController : ViewController
    {
        public class ServerAddStatus
        {
            /// <summary>
            /// Success is zero, so a status with no flags set means the add went through.
            /// </summary>
            public ServerAddStatusFlags Flags { get; set; } = ServerAddStatusFlags.Success;

            public String Message { get; set; } = "";
        }

        /// <summary>
        /// Flags combine, so one add can fail on several fields at once, e.g. InvalidIP |
        /// InvalidPort = 6.
        /// </summary>
        [Flags]
        public enum ServerAddStatusFlags
        {
            Success = 0,
            InvalidName = 1,
            InvalidIP = 2,
            InvalidPort = 4,
            DuplicateIP = 8,
        }

        private ServerFinder mFinder = new ServerFinder(CompanionApp.Get().API);

        /// <summary>
        /// When true, the first discovered server whose hostname equals this device's IPv4 address
        /// is selected automatically.
        /// </summary>
        public ServerListController(bool connectToLocalGame)
        {
            mConnectToLocalGame = connectToLocalGame;
        }

        /// <summary>
        /// This controller owns the subscriber and releases it in UnInit. Saved servers are added
        /// to the view straight from the model, so they are listed before discovery finds them, and
        /// their known entries are also passed to the finder's search.
        /// </summary>
        public void Init(IServerListView view, RootViewController root)
        {
            base.Init(view, root);
            mModel = new ServerListModel();

            mSubscriber = new MCAPISubscriber(CompanionApp.Get().API, CompanionApp.Get().Platform.DebugLog);
            mSubscriber.OnClientInfoResponse += OnGetClientInfo;
            mSubscriber.OnServerInfoResponse += OnGetServerInfo;
            mSubscriber.OnMessageError += OnCommandError;

            mFinder.StartSearch(ServerFound, ServerUpdate, ServerLost, GetModel().Externals.KnownServers);

            foreach (var externalServer in GetModel().HostnameToExternalServer.Values)
            {
                GetView().AddExternalServer(externalServer);
            }

            GetView().RegisterOnServerSelect(ServerSelected);
            GetView().RegisterOnRemoveExternalServerClick(OnRemoveExternalServerClick);
        }

        public override void UnInit()
        {
            base.UnInit();
            mFinder.StopSearch();
            mSubscriber.UnInit();
            mSubscriber = null;
        }

        /// <summary>
        /// Event callback from ServerListView
        /// </summary>
        public ServerAddStatus OnAddServerListClick(string name, string ip, string port)
        {
            IPAddress ipAddr = null;
            int intPort;
            ServerAddStatusFlags flags = ServerAddStatusFlags.Success;
            if (!Int32.TryParse(port, out intPort) || intPort < IPEndPoint.MinPort || intPort > IPEndPoint.MaxPort)
            {
                flags |= ServerAddStatusFlags.InvalidPort;
            }
            if (String.IsNullOrEmpty(ip) || !IPAddress.TryParse(ip, out ipAddr))
            {
                flags |= ServerAddStatusFlags.InvalidIP;
            }
            if (name.Length <= 0)
            {
                flags |= ServerAddStatusFlags.InvalidName;
            }

            if (flags == ServerAddStatusFlags.Success)
            {
                ExternalServersFile.ExternalServer newServer = new ExternalServersFile.ExternalServer(name, ipAddr.ToString(), 1, intPort);
                ServerFinder.Server found;
                GetModel().HostnameToServer.TryGetValue(newServer.Hostname, out found);
                var status = GetModel().AddExternalServer(newServer);
                if (status != null)
                {
                    if (found != null)
                    {
                        GetView().RemoveServer(found);
                    }
                    mFinder.AddServer(newServer.KnownServer);
                    GetView().AddExternalServer(status);
                } else
                {
                    // AddExternalServer returns null when the hostname is already saved.
                    flags |= ServerAddStatusFlags.DuplicateIP;
                }
            }

            ServerAddStatus ret = new ServerAddStatus();
            ret.Flags = flags;
            // A duplicate message takes priority; on success, Message is left empty.
            if ((flags & ServerAddStatusFlags.DuplicateIP) != 0)
            {
                ret.Message = Properties.Loc.serverlist_alreadyadded;
            }
            else if (flags != ServerAddStatusFlags.Success)
            {
                ret.Message = Properties.Loc.serverlist_invalidinput;
                string subStatus = "";
                if ((flags & ServerAddStatusFlags.InvalidIP) != 0)
                {
                    AppendFailureReason(ref subStatus, Properties.Loc.serverlist_ipaddress);
                }
                if ((flags & ServerAddStatusFlags.InvalidName) != 0)
                {
                    AppendFailureReason(ref subStatus, Properties.Loc.serverlist_name);
                }
                if ((flags & ServerAddStatusFlags.InvalidPort) != 0)
                {
                    AppendFailureReason(ref subStatus, Properties.Loc.serverlist_port);
                }
                ret.Message += subStatus;
            }
            return ret;
        }

        /// <summary>
        /// The first reason is set off by a space and later ones by a comma and a space, giving
        /// e.g. " A, B".
        /// </summary>
        private void AppendFailureReason(ref string subStatus, string failureReason)
        {
            if (subStatus.Length == 0)
            {
                subStatus += " ";
            } else
            {
                subStatus += ", ";
            }

            subStatus += failureReason;
        }

        /// <summary>
        /// Updates the model first, then the finder and the view. status is null when the hostname
        /// was not saved, and that null is passed to the view as it is.
        /// </summary>
        public void OnRemoveExternalServerClick(ExternalServersFile.ExternalServer externalServer)
        {
            ServerListModel.ExternalServerStatus status = GetModel().RemoveExternalServer(externalServer);
            mFinder.RemoveServer(externalServer.KnownServer);
            GetView().RemoveExternalServer(status);
        }

        ServerListModel GetModel()
        {
            return mModel as ServerListModel;
        }

        IServerListView GetView()
        {
            return mView as IServerListView;
        }

        /// <summary>
        /// Finder callbacks arrive off the main thread, so all model and view work is posted there.
        /// A saved server is updated in place and an unsaved one is added to the view. The
        /// auto-connect flag is cleared before ServerSelected, so it fires only once.
        /// </summary>
        private void ServerFound(ServerFinder.Server found)
        {
            CompanionApp.Get().Platform.CallOnMainThread(() =>
            {
                var server = GetModel().ServerFound(found);

                string hostname = "";

                if(server.Server != null)
                {
                    if (mView == null)
                    {
                        return;
                    }
                    GetView().AddServer(server.Server);
                    hostname = server.Server.Hostname;
                } else if (server.ExternalServer != null)
                {
                    hostname = server.ExternalServer.Server.Hostname;
                    GetView().UpdateExternalServer(server.ExternalServer);
                }
                // if we were asked to connect to a game and this is an active server, then connect
                if (mConnectToLocalGame && hostname == CompanionApp.Get().API.LookupMyIPv4())
                {
                    mConnectToLocalGame = false;
                    ServerSelected(hostname);
                }
            });
        }

        private void ServerUpdate(ServerFinder.Server updated)
        {
            CompanionApp.Get().Platform.CallOnMainThread(() =>
            {
                if (mView == null)
                {
                    return;
                }
                var server = GetModel().ServerUpdate(updated);
                if (server.Server != null)
                {
                    GetView().UpdateServer(server.Server);
                }
                else if (server.ExternalServer != null)
                {
                    GetView().UpdateExternalServer(server.ExternalServer);
                }
            });
        }

        private void ServerLost(ServerFinder.Server lost)
        {
            CompanionApp.Get().Platform.CallOnMainThread(() =>
            {
                if (mView == null)
                {
                    return;
                }
                var server = GetModel().ServerLost(lost);
                if (server.Server != null)
                {
                    GetView().RemoveServer(server.Server);
                } else if (server.ExternalServer != null)
                {
                    GetView().UpdateExternalServer(server.ExternalServer);
                }
            });
        }

        /// <summary>
        /// Maps a connection status to its localized text; any status not listed gives an empty
        /// string.
        /// </summary>
        string GetStatusString(ServerFinder.ConnectStatus status)
        {
            switch (status)
            {
                case ServerFinder.ConnectStatus.Connected:
                    return Properties.Loc.serverlist_status_connected;
                case ServerFinder.ConnectStatus.Connecting:
                    return Properties.Loc.serverlist_status_connecting;
                case ServerFinder.ConnectStatus.FailedToRequest:
                    return Properties.Loc.serverlist_status_failedtorequest;
                case ServerFinder.ConnectStatus.MinecraftOutOfDate:
                    return Properties.Loc.serverlist_status_minecraftoutofdate;
                case ServerFinder.ConnectStatus.Rejected:
                    return Properties.Loc.serverlist_status_rejected;
                case ServerFinder.ConnectStatus.ThisOutOfDate:
                    return Properties.Loc.serverlist_status_thisoutofdate;
                case ServerFinder.ConnectStatus.Timeout:
                    return Properties.Loc.serverlist_status_timeout;
                case ServerFinder.ConnectStatus.FailedGetInfo:
                    return Properties.Loc.serverlist_status_failedgetinfo;
                default:
                    return "";
            }
        }


        /// <summary>
        /// Ignored while a request is in progress. A hostname found in neither list fails the
        /// request at once, which clears ActiveConnectionRequest.
        /// </summary>
        void ServerSelected(string hostname)
        {
            if (ActiveConnectionRequest)
            {
                return;
            }
            // The Connecting status is shown and the flag set before any request, so a second
            // selection in the meantime returns early. Discovered servers connect with port 0,
            // saved ones with their stored port.
            GetView().ShowConnectProgress(ServerFinder.ConnectStatus.Connecting, GetStatusString(ServerFinder.ConnectStatus.Connecting));
            
            ClassroomMode cm = (CompanionApp.Get() as ClassroomMode);
            ActiveConnectionRequest = true;

            ServerFinder.Server foundServer;
            if(GetModel().HostnameToServer.TryGetValue(hostname, out foundServer))
            {
                cm.Credentials.RequestConnection(mFinder, hostname, 0, ConnectionRequestComplete);
            } else
            {
                ServerListModel.ExternalServerStatus externalServer;
                if(GetModel().HostnameToExternalServer.TryGetValue(hostname, out externalServer))
                {
                    cm.Credentials.RequestConnection(mFinder, hostname, externalServer.Server.Port, ConnectionRequestComplete);
                }
                else
                {
                    ConnectionRequestComplete(ServerFinder.ConnectStatus.FailedToRequest);
                }
            }
        }

        /// <summary>
        /// Called by the credentials layer, possibly off the main thread. Only Connected starts the
        /// handshake; any other status is shown at once. ActiveConnectionRequest is cleared in both
        /// cases, even while the handshake still waits for replies or for the timer.
        /// </summary>
        private void ConnectionRequestComplete(ServerFinder.ConnectStatus status)
        {
            CompanionApp.Get().Platform.CallOnMainThread(() =>
            {
                if (status == ServerFinder.ConnectStatus.Connected)
                {
                    MCMessage.Send(new ClientInfoRequest());

                    int completeTimeoutMs = 20000;
                    // A timer left from an earlier selection is stopped so it cannot end this handshake.
                    if (mConnectionTimeout != null)
                    {
                        mConnectionTimeout.Dispose();
                    }
                    // One-shot timer: a period of Timeout.Infinite means it fires once, 20 s after
                    // connecting.
                    mConnectionTimeout = new Timer(OnConnectionTimeout, null, completeTimeoutMs, Timeout.Infinite);
                }
                else
                {
                    GetView().ShowConnectProgress(status, GetStatusString(status));
                }
                ActiveConnectionRequest = false;
            });
        }

        /// <summary>
        /// The null check lets a reply that already reached OnGetHostInfo, which disposes and
        /// clears the timer, win over a late tick. Otherwise the timeout is reported to
        /// OnCommandError as a failed ServerInfoRequest.
        /// </summary>
        private void OnConnectionTimeout(object unused)
        {
            CompanionApp.Get().Platform.CallOnMainThread(() =>
            {
                if (mConnectionTimeout != null)
                {
                    OnCommandError(new ServerInfoRequest(), MCAPI.MessageError.NotConnected);
                    mConnectionTimeout.Dispose();
                    mConnectionTimeout = null;
                }
            });
        }
        /// <summary>
        /// The protocol version must satisfy RequiredCompanionProtocolMin &lt;= version &lt;
        /// RequiredCompanionProtocolMax, so a version equal to the maximum already counts as this
        /// app being out of date. Hosts that are too old, too new or not Edu get a status and a
        /// CloseRequest. Only the accepted path returns early; the encryption callback then either
        /// swaps in the dashboard controller for hostId or rejects and closes.
        /// </summary>
        private void OnGetHostInfo(string hostId, uint companionProtocolVersion, bool isEdu)
        {
            if (mConnectionTimeout != null)
            {
                mConnectionTimeout.Dispose();
                mConnectionTimeout = null;
            }
            if (companionProtocolVersion < ClassroomMode.RequiredCompanionProtocolMin)
            {
                ShowConnectProgress(ServerFinder.ConnectStatus.MinecraftOutOfDate);
            } else if(companionProtocolVersion >= ClassroomMode.RequiredCompanionProtocolMax)
            {
                ShowConnectProgress(ServerFinder.ConnectStatus.ThisOutOfDate);
            } else if(!isEdu)
            {
                ShowConnectProgress(ServerFinder.ConnectStatus.Rejected);
            } else 
            {
                // calls Enable Encryption
                CompanionApp.Get().EnableEncryption(delegate (bool success)
                {
                    if (success)
                    {
                        DashboardRootController root = new DashboardRootController(hostId);
                        CompanionApp.Get().ReplaceController(root);
                    }
                    else
                    {
                        ShowConnectProgress(ServerFinder.ConnectStatus.Rejected);
                        MCMessage.Send(new CloseRequest());
                    }
                });
                return;
            }
            
            MCMessage.Send(new CloseRequest());
        }

        /// <summary>
        /// The session is recorded in telemetry before the version checks, so it is recorded even
        /// for hosts that are then rejected.
        /// </summary>
        private void OnGetClientInfo(ClientInfoResponse res, ClientInfoRequest req)
        {
            (CompanionApp.Get() as ClassroomMode).CMTelemetry.SetConnectedSession(res.SessionID, res.HostId, res.UserID);
            OnGetHostInfo(res.HostId, res.CompanionProtocolVersion, res.IsEdu);

            
        }

        private void OnGetServerInfo(ServerInfoResponse res, ServerInfoRequest req)
        {
            // assume only edu is it; there's no way on Java to determine.
            OnGetHostInfo(null, res.CompanionProtocolVersion, true);
        }

        /// <summary>
        /// The error code is checked before the request type, so that code rejects with the
        /// cheats-disabled text whatever request failed. A failed ClientInfoRequest is retried as a
        /// ServerInfoRequest; a failed ServerInfoRequest shows FailedGetInfo and closes. Errors for
        /// other requests are ignored.
        /// </summary>
        private void OnCommandError(MCMessage request, MCAPI.MessageError error)
        {
            if(error.ErrorCode == -2147483641)
            {
                GetView().ShowConnectProgress(ServerFinder.ConnectStatus.Rejected, Properties.Loc.error_cheatsdisabled);
                MCMessage.Send(new CloseRequest());
            } else if (request is ClientInfoRequest)
            {
                // fallback asking for server info form non-edu
                MCMessage.Send(new ServerInfoRequest());
            } else if(request is ServerInfoRequest)
            {
                GetView().ShowConnectProgress(ServerFinder.ConnectStatus.FailedGetInfo, GetStatusString(ServerFinder.ConnectStatus.FailedGetInfo));
                MCMessage.Send(new CloseRequest());
            }
        }

        private void ShowConnectProgress(ServerFinder.ConnectStatus status)
        {
            GetView().ShowConnectProgress(status, GetStatusString(status));
        }

        /// <summary>
        /// True from a selection until the credentials layer reports back; repeat selections are
        /// blocked in the meantime.
        /// </summary>
        public bool ActiveConnectionRequest { get; private set; }
        private MCAPISubscriber mSubscriber;
        private bool mConnectToLocalGame;

        /// <summary>
        /// Pending handshake timeout; null when none is armed.
        /// </summary>
        private Timer mConnectionTimeout;
    }
}
