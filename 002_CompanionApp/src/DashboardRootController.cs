/*
 * Drives the dashboard screen for one session with a host. Init builds the message subscriber, the
 * request handler and the player tracker from the app's API, creates the root view, hands its
 * sub-views to five child controllers, and hooks socket-close, session-complete and message-error
 * events. A connection status field decides what each disconnect does: an unexpected one shows an
 * error dialog whose Ok exits, an expected one exits at once, and later ones are ignored. Exiting
 * replaces this controller according to the credentials' role, and UnInit tears the children down
 * before the subscriber.
 */
using CompanionApp.Properties;
using System;

namespace CompanionApp
{
    public class DashboardRootController : RootViewController
    {
        public MCAPISubscriber Subscriber { get; set; }
        public MCRequestHandler RequestHandler { get; set; }
        public ActivePlayersTracker ActivePlayers { get; private set; }

        private IDashboardRootView mRootView = null;

        private MapController mMapController = new MapController();
        private PlayerRosterController mRosterController = new PlayerRosterController();
        private ChatBoxController mChatController = new ChatBoxController();
        private ClockController mClockController = new ClockController();
        private HamburgerMenuController mHamburgerMenuController = new HamburgerMenuController();

        /// <summary>
        /// Connected means a socket close is unexpected; ExpectingDisconnect is set before this
        /// side asks to close; Disconnecting is set after the session-complete dialog is shown;
        /// Disconnected is set on exit. SessionDisconnect acts only on the first two.
        /// </summary>
        enum ConnectionStatus
        {
            Connected,
            ExpectingDisconnect,
            Disconnecting,
            Disconnected
        }
        private ConnectionStatus mConnectionStatus = ConnectionStatus.Connected;
        private string mHostId;

        public DashboardRootController(string hostId)
        {
            mHostId = hostId;
        }

        public override void Init()
        {
            // Built first because the request handler and the player tracker both take the
            // subscriber.
            Subscriber = new MCAPISubscriber(CompanionApp.Get().API, CompanionApp.Get().Platform.DebugLog);
            RequestHandler = new MCRequestHandler(Subscriber);
            ActivePlayers = new ActivePlayersTracker(Subscriber, mHostId);

            mConnectionStatus = ConnectionStatus.Connected;

            RootViewType viewType = RootViewType.MapRootView;
            // CreateRootView must return an IDashboardRootView for the map type; otherwise the
            // cast yields null and the next line throws.
            mRootView = CreateRootView(viewType) as IDashboardRootView;
            mRootView.RegisterExitClick(() =>
            {
                // Set before the close is sent, so the socket close that results exits straight
                // away instead of showing the disconnect dialog.
                mConnectionStatus = ConnectionStatus.ExpectingDisconnect;
                MCMessage.Send(new CloseRequest(), MCRequestPriority.High);
            });

            mMapController.Init(mRootView.GetMapView(), mRootView.GetMapCoordinatesView(), this);
            // The map view and the chat sender view are shared: the roster controller gets both
            // besides its own roster view.
            mRosterController.Init(mRootView.GetRosterView(), mRootView.GetMapView(), mRootView.GetChatMessageSenderView(), this);
            mChatController.Init(mRootView.GetChatBoxView(), mRootView.GetChatMessageSenderView(), this);
            mClockController.Init(mRootView.GetClockView(), this);
            mHamburgerMenuController.Init(mRootView.GetHamburgerMenuView(), mRootView.GetHamburgerMenuButtonView(), this);

            ActivePlayers.OnPlayersInitialized += () =>
            {
                if(ActivePlayers.HostPlayer != null)
                {
                    mRootView.SetWorldName(ActivePlayers.HostPlayer.Name);
                }
                else
                {
                    CompanionApp.Get().Platform.DebugLog("No host player, that's pretty weird.");
                }
            };

            //Subscriber event registration
            Subscriber.OnWebSocketClose += (string closedIp)  =>
            {
                SessionDisconnect();
            };

            // subscribe to proper telemetry messages
            Subscriber.Subscribe(MCAPI.TelemetryType.GameSessionComplete);
            // Trace: while Connected, SessionDisconnect shows the dialog whose Ok exits; the
            // status then becomes Disconnecting, so the socket close that follows the CloseRequest
            // falls through SessionDisconnect and the dialog stays until Ok.
            Subscriber.OnGameSessionComplete += (context) =>
            {
                SessionDisconnect();
                mConnectionStatus = ConnectionStatus.Disconnecting;
                MCMessage.Send(new CloseRequest(), MCRequestPriority.High);
            };

            //Request error handling
            Subscriber.OnMessageError += OnMessageError;
        }

        public override void UnInit()
        {
            mMapController.UnInit();
            mClockController.UnInit();
            mRosterController.UnInit();
            mChatController.UnInit();
            mHamburgerMenuController.UnInit();
            mRootView = null;

            //Must do after all uses of requests
            Subscriber.UnInit();
            Subscriber = null;
            RequestHandler.UnInit();
        }

        private void OnMessageError(MCMessage request, MCAPI.MessageError error)
        {
            // Once a close is expected, errors from requests still in flight are ignored, and so
            // is any error after the first fatal one.
            if(mConnectionStatus != ConnectionStatus.ExpectingDisconnect)
            {
                string errorText = null;

                //Cheats disabled error
                if(error.ErrorCode == -2147483641)
                {
                    errorText = Loc.error_cheatsdisabled;
                }
                //Non-admin user error
                else if(request.GetType() == typeof(PlayersRequest) &&
                        error.ErrorCode == -2147352576)
                {
                    errorText = Loc.error_notop;
                }

                //If we encountered one of the fatal errors, close out the application.
                if(errorText != null)
                {
                    // Trace: the dialog's Ok sends CloseRequest, the socket closes, and
                    // SessionDisconnect sees ExpectingDisconnect and exits without a second
                    // dialog; a socket close before Ok exits the same way.
                    mConnectionStatus = ConnectionStatus.ExpectingDisconnect;
                    mRootView.RegisterDisconnectErrorOk(() =>
                    {
                        //Don't care about response, don't really care if it fails so just don't set a response handler
                        MCMessage.Send(new CloseRequest(), MCRequestPriority.High);
                    });
                    mRootView.ShowDisconnectError(errorText);
                }
            }
        }

        private void SessionDisconnect()
        {
            // Disconnecting and Disconnected have no case, so a second close or a close after exit
            // does nothing.
            switch(mConnectionStatus)
            {
            case ConnectionStatus.Connected:
                mRootView.RegisterDisconnectErrorOk(() =>
                {
                    ExitDashboard();
                });
                mRootView.ShowDisconnectError(Properties.Loc.error_disconnnected);
                break;
            case ConnectionStatus.ExpectingDisconnect:
                ExitDashboard();
                break;
            }
        }

        private void ExitDashboard()
        {
            // Set first so any disconnect event arriving after this is ignored by
            // SessionDisconnect.
            mConnectionStatus = ConnectionStatus.Disconnected;

            //Based on app role, we need to go to appropriate controller,
            // this may function eventually way change, but for now classroom mode needs
            // to delineate between manually connecting or using a QR code.
            CompanionApp app = CompanionApp.Get();
            // The app must be a ClassroomMode or the cast throws. Unknown goes to the websocket
            // wait screen, Student and Teacher to the server list; a role with no case leaves this
            // controller in place.
            switch(((ClassroomMode)app).Credentials.Role)
            {
                case RoleChecker.Role.Unknown:
                    {
                        app.ReplaceController(new WSServerWaitRootController());
                    }
                    break;
                case RoleChecker.Role.Student:
                case RoleChecker.Role.Teacher:
                    {
                        app.ReplaceController(new ServerListRootController(false));
                    }
                    break;
            }
        }
    }
}
