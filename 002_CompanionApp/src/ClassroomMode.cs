/*
 * Runs the companion app in classroom mode. Init shows an authentication root screen when ADAL is
 * enabled, or a test screen otherwise. It also watches the websocket to track the connected
 * client's address, which it uses to close the socket when a CloseRequest fails. UnInit reports
 * the session length through telemetry before tearing down. ToProtocolVersion packs version
 * numbers into one comparable integer for the protocol range.
 */
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using static CompanionApp.MCAPI;
using Newtonsoft.Json;

namespace CompanionApp
{
    public class ClassroomMode : CompanionApp
    {
        public const string UriScheme = "classroommode";
        MCAPISubscriber mSubscriber;
        public Telemetry CMTelemetry { get; private set; } = new Telemetry();
        public ClassroomCredentials Credentials { get; private set; }

        public string ConnectedIp { get; private set; }
        /// <summary>
        /// Taken when the object is created; UnInit uses it to work out the seconds the session was
        /// active.
        /// </summary>
        private DateTime mTimeStarted = DateTime.UtcNow;

        /// <summary>
        /// Example: ToProtocolVersion(1, 2) is 0x01020000 and (2, 0) is 0x02000000, so any 1.x
        /// version from 1.2 upward falls within the range.
        /// </summary>
        public static uint RequiredCompanionProtocolMin = ToProtocolVersion(1, 2);
        public static uint RequiredCompanionProtocolMax = ToProtocolVersion(2, 0); // [exclusive]

        public ClassroomMode(IAppPlatform platform, IADAuthenticator authenticator) : base(platform)
        {
            Credentials = new ClassroomCredentials(authenticator);
        }

        public override void Init()
        {
            base.Init();

            // Configure a rendezvous with adal to recv the user credentials.
            if (SharedConstants.UseAdal)
            {
                PushController(new AuthenticationRootController());
            }
            else
            {
                PushController(new TestRootController());
            }

            mSubscriber = new MCAPISubscriber(CompanionApp.Get().API, CompanionApp.Get().Platform.DebugLog);
            mSubscriber.OnWebSocketClose += OnClose;
            mSubscriber.OnMessageError += OnMessageError;
            CompanionApp.Get().API.ClientConnected += OnConnected;
            Version = "1.83";   // Protocol version
            AppName = "Classroom Mode"; 
        }

        public override void UnInit(Action callback)
        {
            DateTime utcTimeEnded = DateTime.UtcNow;
            int activeSeconds = (int)(utcTimeEnded - mTimeStarted).TotalSeconds;
            // The telemetry and the caller's callback run on the thread pool; base.UnInit gets
            // null, so the callback waits only for the telemetry.
            Task.Run(async () =>
            {
                await CMTelemetry.fireClose(activeSeconds, Credentials.Role);
                callback();
            });

            CompanionApp.Get().API.ClientConnected -= OnConnected;

            base.UnInit(null);
            mSubscriber.UnInit();
            mSubscriber = null;
        }

        private void OnConnected(object sender, ClientConnectedEventArgs args)
        {
            // The connected client's endpoint text, later passed to CloseWebsocket.
            ConnectedIp = args.Message;
        }

        private void OnClose(string unused)
        {
            ConnectedIp = null;
        }

        private void OnMessageError(MCMessage req, MCAPI.MessageError error)
        {
            // In the event that the companion app shuts down before it gets the CloseRequest out, we need to close.
            // See Mojira issue: MCPE-82235
            if (req.GetType() == typeof(CloseRequest))
            {
                // No client is connected when OnClose has already cleared the address.
                if (ConnectedIp != null)
                {
                    API.CloseWebsocket(ConnectedIp);
                }
            }
        }

        public static uint ToProtocolVersion(uint major, uint minor = 0, uint patch = 0)
        {
            // Major takes the top 8 bits, minor the next 8, and patch the low 16; higher bits of
            // each part are dropped by the masks.
            return ((major & 0xFF) << 24) | ((minor & 0xFF) << 16) | (patch & 0xFFFF);
        }
    }
}
