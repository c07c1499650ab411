/*
 * Holds the app-wide state: a platform abstraction, a message API, a subscriber wired to
 * encryption and socket events, a request handler layered on that subscriber, and a stack of root
 * view controllers. Init must run before any other instance member, since it builds the API,
 * subscriber and stack that the rest use. UnInit tears them down and then invokes its callback.
 * The stack methods keep only the top controller initialized. One instance is stored statically
 * through Set and read back through Get.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;

namespace CompanionApp
{
    public class CompanionApp
    {
        public IAppPlatform Platform { get; private set; }
        public MCAPI API { get; private set; }

        // Version String
        public string Version { get; protected set; }

        // App Name
        public string AppName { get; protected set; }

        // Request Handler
        public MCRequestHandler Requests { get; protected set; }

        // UI Stack
        private Stack<RootViewController> mControllerStack;

        /// <summary>
        /// Nothing in this class assigns this except Set, so Get returns null until Set has been
        /// called.
        /// </summary>
        private static CompanionApp mSingleton;

        /// <summary>
        /// Static, so it is shared by every instance; it stays null until some instance runs Init.
        /// </summary>
        public static string DocumentsDir { get; private set; }
        /// <summary>
        /// Computed once at type initialization from the application-data folder, independent of
        /// Init.
        /// </summary>
        public static readonly string Appdata =
            Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ) + "/MinecraftEdu";

        /// <summary>
        /// Holds only the latest EnableEncryption callback; a second call replaces the first, and
        /// whichever is stored receives the next encryption result.
        /// </summary>
        private Action<bool> mEnableEncryptionCallback;

        // Message Subscriber
        private MCAPISubscriber mSubscriber;


        public CompanionApp( IAppPlatform platform )
        {
            Platform = platform;
        }

        //To allow the platform to get what we create
        public static CompanionApp Get() { return mSingleton; }

        //To allow us to set our global app object.
        public static void Set( CompanionApp app ) { mSingleton = app; }

        /// <summary>
        /// The API is built first, then the subscriber on top of the API, then the request handler
        /// on top of the subscriber, so this order cannot be rearranged.
        /// </summary>
        public virtual void Init()
        {
            API = new MCAPI( Platform.DebugLog, Platform.CallOnMainThread );
            DocumentsDir = Platform.GetDocumentsDir() + "/Minecraft Education Edition";

            // UI setup
            mControllerStack = new Stack<RootViewController>();

            // Request handler setup
            mSubscriber = new MCAPISubscriber( API, Platform.DebugLog );
            mSubscriber.OnEnableEncryptionResponse += OnEncryptionEnabled;
            mSubscriber.OnMessageError += OnEncryptionError;
            mSubscriber.OnWebSocketClose += OnWebsocketClose;
            Requests = new MCRequestHandler( mSubscriber );

            // Queued through the platform dispatcher so the profiler names the main thread, not
            // whichever thread called Init.
            Platform.CallOnMainThread( () => Profiler.Singleton().NameThisThread( "Main" ) );

            // Makes the calling thread's UI culture match its current culture, so resource lookup
            // and formatting use the same locale.
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// Popping runs while the stack still exists; with A under B, the pops call B.UnInit,
        /// A.Init, then A.UnInit, so each lower controller is briefly reinitialized before removal.
        /// </summary>
        public virtual void UnInit( Action callback )
        {
            // Pop til you drop
            while( mControllerStack.Count > 0 )
                PopController();

            API = null;
            mControllerStack = null;
            Requests.UnInit();
            Requests = null;
            mSubscriber.UnInit();
            mSubscriber = null;
            callback?.Invoke();
        }

        /// <summary>
        /// Example: with A on top, pushing B calls A.UnInit then B.Init; A stays on the stack and
        /// is reinitialized when B is popped.
        /// </summary>
        public void PushController( RootViewController newController )
        {
            if( mControllerStack.Count > 0 )
                mControllerStack.Peek().UnInit();
            mControllerStack.Push( newController );
            newController.Init();
        }

        /// <summary>
        /// On an empty stack this does nothing.
        /// </summary>
        public void PopController()
        {
            if( mControllerStack.Count == 0 )
                return;

            mControllerStack.Pop().UnInit();
            if( mControllerStack.Count != 0 )
                mControllerStack.Peek().Init();
        }

        /// <summary>
        /// Unlike PushController, the old top is discarded, so a later pop returns to the
        /// controller beneath it.
        /// </summary>
        public void ReplaceController( RootViewController newController )
        {
            if( mControllerStack.Count > 0 )
                mControllerStack.Pop().UnInit();
            mControllerStack.Push( newController );
            newController.Init();
        }


        public void SendMessage<ExpectedResponse>( MCMessage message )
        {
            API.SendMessage<ExpectedResponse>( message );
        }

        public void SendMessage( MCMessage message )
        {
            API.SendMessage( message );
        }

        public void Subscribe( MCAPI.TelemetryType telemetryEvent )
        {
            API.Subscribe( telemetryEvent );
        }

        public void UnSubscribe( MCAPI.TelemetryType telemetryEvent )
        {
            API.UnSubscribe( telemetryEvent );
        }

        /// <summary>
        /// The result arrives later through OnEncryptionEnabled or OnEncryptionError, which report
        /// to onComplete; the out values are discarded.
        /// </summary>
        public void EnableEncryption( Action<bool> onComplete )
        {
            mEnableEncryptionCallback = onComplete;
            API.BeginKeyExchange( out _, out _ );
        }

        /// <summary>
        /// In production builds this performs no check at all.
        /// </summary>
        public void AssertMainThread()
        {
            if( !SharedConstants.Production )
                Platform.AssertMainThread();
        }

        /// <summary>
        /// The true argument makes the client dispose the platform handler when the client itself
        /// is disposed.
        /// </summary>
        public HttpClient CreateHttpClient()
        {
            return new HttpClient( Platform.GetHttpHandler(), true );
        }

        private void OnEncryptionEnabled( EnableEncryptionResponse res,
            EnableEncryptionRequest req )
        {
            // Reports the API's actual encryption state rather than assuming success.
            mEnableEncryptionCallback?.Invoke( API.EncryptionEnabled );
        }

        private void OnEncryptionError( MCMessage message, MCAPI.MessageError error )
        {
            // Errors for any other message type are ignored; only a failed enable-encryption
            // request reports false.
            if( message.GetType() == typeof( EnableEncryptionRequest ) )
                mEnableEncryptionCallback?.Invoke( false );
        }

        private void OnWebsocketClose( string endpoint )
        {
            // A close on any endpoint clears the request handler.
            Requests.Clear();
        }
    }
}
