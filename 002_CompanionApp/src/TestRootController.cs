/*
 * Owns the message subscriber for the test screen and wires it to TestController. Init creates the
 * subscriber before initializing the controller. UnInit tears down the controller first, then the
 * subscriber. The controller's buttons call back into RegisterResponses and SubscribeTelemetry.
 */
namespace CompanionApp
{
    public class TestRootController : RootViewController
    {
        public override void Init()
        {
            Subscriber = new MCAPISubscriber(CompanionApp.Get().API, CompanionApp.Get().Platform.DebugLog);
            mContract = (CreateRootView(RootViewType.TestRootView) as ITestRootView);
            mController.Init(mContract, this);
        }

        public override void UnInit()
        {
            mController.UnInit();
            Subscriber.UnInit();
            Subscriber = null;
            mContract = null;
        }

        public void RegisterResponses()
        {
            // Plain assignment replaces any earlier handler, so pressing the button again does not
            // attach a second copy.
            Subscriber.OnChunkResponse = mController.onChunkResponse;
            Subscriber.OnGetLoadedChunks = mController.onGetLoadedChunks;
            Subscriber.OnTimeResponse = mController.onTimeResponse;
            Subscriber.OnPlayersResponse = mController.onPlayersResponse;
            Subscriber.OnPlayerQueryResponse = mController.onPlayerQueryResponse;
            Subscriber.OnGetSpawnResponse = mController.onGetSpawnResponse;
            Subscriber.OnGetFixedInvResponse = mController.onGetFixedInvResponse;
            Subscriber.OnGetGameRuleResponse = mController.onGetGameRuleResponse;
        }

        public void SubscribeTelemetry()
        {
            // Seven telemetry types are subscribed, the same seven that
            // TestController.ExpectTelemetry awaits, and each gets its handler below.
            Subscriber.Subscribe(MCAPI.TelemetryType.ChunkChange);
            Subscriber.Subscribe(MCAPI.TelemetryType.ChunkLoad);
            Subscriber.Subscribe(MCAPI.TelemetryType.ChunkUnLoad);
            Subscriber.Subscribe(MCAPI.TelemetryType.PlayerJoin);
            Subscriber.Subscribe(MCAPI.TelemetryType.PlayerLeave);
            Subscriber.Subscribe(MCAPI.TelemetryType.PlayerMessage);
            Subscriber.Subscribe(MCAPI.TelemetryType.PlayerTravelled);

            Subscriber.OnPlayerTravelled = mController.onPlayerTravelled;
            Subscriber.OnChunkChanged = mController.onChunkChanged;
            Subscriber.OnChunkLoaded = mController.onChunkLoaded;
            Subscriber.OnChunkUnloaded = mController.onChunkUnloaded;
            Subscriber.OnPlayerJoin = mController.onPlayerJoin;
            Subscriber.OnPlayerLeave = mController.onPlayerLeave;
            Subscriber.OnPlayerMessage = mController.onPlayerMessage;

        }

        TestController mController = new TestController();
        ITestRootView mContract;
        /// <summary>
        /// Null outside the Init to UnInit span, yet RegisterResponses and SubscribeTelemetry use
        /// it without a check, so they rely on Init having run.
        /// </summary>
        MCAPISubscriber Subscriber { get; set; }
    }

}
