/*
 * Drives a manual test screen for the game message API. Some buttons push other root controllers.
 * Others fire a fixed batch of commands or expect a fixed set of telemetry types, and
 * TestRootController routes each reply to the matching on... handler here. Two sets of type names
 * track what is still awaited: each arrival removes its name and is checked by reflection for null
 * public fields, and the print buttons log whatever is left. The root's handlers are wired before
 * anything is sent.
 */
using System;
using System.Collections.Generic;

namespace CompanionApp
{
    public class TestController : ViewController
    {
        public override void Init(IView view, RootViewController root)
        {
            base.Init(view, root);

            // Every button handler is registered once per Init, and the view must be an
            // ITestRootView or the cast in GetView throws.
            ITestRootView v = GetView();
            v.RegisterOnMapButton(OnGotoMap);
            v.RegisterOnTestCommandsButton(OnTestCommands);
            v.RegisterOnPrintOutstanding(OnPrintOutstanding);
            v.RegisterOnPrintOutstandingTelemetry(OnPrintOutstandingTelemetry);
            v.RegisterOnTestTelemetryButton(OnTestTelemetry);
            v.RegisterOnServerListButton(OnGotoServerList);
            v.RegisterOnAuthenticationButton(OnGotoAuth);
            v.RegisterOnWSServerWaitButton(OnGotoWait);
        }

        public override void UnInit()
        {
            base.UnInit();
        }

        /// <summary>
        /// TestRootController assigns these on... handlers to its subscriber, and each of them
        /// funnels into ValidateResponse or ValidateTelemetry.
        /// </summary>
        public void onChunkResponse(ChunkResponse response, ChunkRequest request)
        {
            ValidateResponse(response, request);
        }

        public void onGetLoadedChunks(LoadedChunksResponse response, LoadedChunksRequest request)
        {
            ValidateResponse(response, request);
        }

        public void onTimeResponse(TimeResponse response, TimeRequest request)
        {
            ValidateResponse(response, request);
        }

        public void onPlayersResponse(PlayersResponse response, PlayersRequest request)
        {
            ValidateResponse(response, request);
        }

        public void onPlayerQueryResponse(PlayerQueryResponse response, PlayerQueryRequest request)
        {
            ValidateResponse(response, request);
        }

        public void onGetSpawnResponse(GetSpawnResponse response, GetSpawnRequest request)
        {
            ValidateResponse(response, request);
        }

        public void onGetFixedInvResponse(GetFixedInvResponse response, GetFixedInvRequest request)
        {
            ValidateResponse(response, request);
        }

        public void onGetGameRuleResponse(GetGameRuleResponse response, GetGameRuleRequest request)
        {
            ValidateResponse(response, request);
        }

        public void onPlayerTravelled(PlayerTravelled message)
        {
            ValidateTelemetry(message);
        }

        public void onChunkChanged(ChunkChanged message)
        {
            ValidateTelemetry(message);
        }

        public void onChunkLoaded(ChunkLoaded message)
        {
            ValidateTelemetry(message);
        }

        public void onChunkUnloaded(ChunkUnloaded message)
        {
            ValidateTelemetry(message);
        }

        public void onPlayerJoin(PlayerJoin message)
        {
            ValidateTelemetry(message);
        }

        public void onPlayerLeave(PlayerLeave message)
        {
            ValidateTelemetry(message);
        }

        public void onPlayerMessage(PlayerMessage message)
        {
            ValidateTelemetry(message);
        }

        /// <summary>
        /// Returns null if the root is not a TestRootController, because of the as cast.
        /// </summary>
        private TestRootController GetRootController()
        {
            return mRootController as TestRootController;
        }

        private ITestRootView GetView()
        {
            return (ITestRootView)mView;
        }

        private void OnGotoServerList()
        {
            CompanionApp.Get().PushController(new ServerListRootController(false));
        }

        private void OnGotoMap()
        {
            // The dashboard is opened with no host id.
            CompanionApp.Get().PushController(new DashboardRootController(null));
        }

        private void OnGotoAuth()
        {
            CompanionApp.Get().PushController(new AuthenticationRootController());
        }

        private void OnGotoWait()
        {
            CompanionApp.Get().PushController(new WSServerWaitRootController());
        }

        private void OnTestCommands()
        {
            // Handlers go on before any command is sent, so replies that arrive quickly are not
            // missed.
            GetRootController().RegisterResponses();
            FireAllCommands();
        }

        private void OnTestTelemetry()
        {
            GetRootController().SubscribeTelemetry();
            ExpectTelemetry();
        }

        private void FireAllCommands()
        {
            // Clearing drops expectations left from an earlier batch, so each press starts a fresh
            // tally.
            mOutstandingRequests.Clear();

            string testPlayerName = "Steve";

            FireCommand(new ChunkRequest(0, 0, 255, MCDimension.Overworld));
            FireCommand(new LoadedChunksRequest(MCDimension.Overworld));

            FireCommand(new TimeRequest(MCTimeType.Day));
            FireCommand(new PlayersRequest());
            // One-way commands get no reply, so they are sent but never added to the outstanding
            // set.
            FireCommand(new TeleportRequest(new Player(testPlayerName, ""), new BlockPos(0, 0, 0)), true);
            FireCommand(new PlayerQueryRequest());

            FireCommand(new SayRequest("Test say"), true);
            FireCommand(new TellRequest(testPlayerName, "Test tell"), true);
            FireCommand(new SetTimeRequest(0), true);
            FireCommand(new GetSpawnRequest(testPlayerName));
            FireCommand(new SetFixedInvSlotCountRequest(3), true);
            FireCommand(new SetFixedInvSlotRequest("Dirt", 1, 0), true);
            FireCommand(new GetFixedInvRequest());
            FireCommand(new SetWeatherRequest(MCWeatherType.Thunder, 100), true);
            FireCommand(new OpRequest(testPlayerName), true);
            FireCommand(new DeopRequest(testPlayerName), true);
            FireCommand(new KillRequest(testPlayerName), true);
            FireCommand(new AbilityRequest(testPlayerName, MCAbility.MayFly, false), true);
            FireCommand(new SetGameRuleRequest(MCGameRule.FireDamage, true), true);
            FireCommand(new SetImmutableWorldRequest(true), true);
            FireCommand(new GetGameRuleRequest(MCGameRule.All));
        }

        private void ExpectTelemetry()
        {
            mOutstandingTelemetry.Clear();

            // These names must match the telemetry classes' type names, because ValidateTelemetry
            // looks up telem.GetType().Name.
            mOutstandingTelemetry.Add(typeof(PlayerTravelled).Name);
            mOutstandingTelemetry.Add(typeof(ChunkChanged).Name);
            mOutstandingTelemetry.Add(typeof(ChunkLoaded).Name);
            mOutstandingTelemetry.Add(typeof(PlayerJoin).Name);
            mOutstandingTelemetry.Add(typeof(PlayerLeave).Name);
            mOutstandingTelemetry.Add(typeof(PlayerMessage).Name);
            mOutstandingTelemetry.Add(typeof(ChunkUnloaded).Name);
        }

        private void OnPrintOutstanding()
        {
            if (mOutstandingRequests.Count == 0)
            {
                Log("No outstanding requests");
                return;
            }

            foreach (string name in mOutstandingRequests)
            {
                Log("Still expecting response to: " + name);
            }
        }

        private void OnPrintOutstandingTelemetry()
        {
            if (mOutstandingTelemetry.Count == 0)
            {
                Log("No outstanding telemetry");
                return;
            }

            foreach (string name in mOutstandingTelemetry)
            {
                Log("Still expecting telemetry: " + name);
            }
        }

        /// <summary>
        /// All test output goes through the warning channel, successes included.
        /// </summary>
        private void Log(string message)
        {
            CompanionApp.Get().Platform.Warning(message);
        }

        /// <summary>
        /// Every command is sent at high priority with 0 as the final argument. The set holds type
        /// names, so two pending commands of one type share one entry: the first reply clears it
        /// and a second reply is logged as unexpected.
        /// </summary>
        private void FireCommand(MCMessage command, bool isOneWay = false)
        {
            MCMessage.Send(command, MCRequestPriority.High, 0);

            if (!isOneWay)
            {
                mOutstandingRequests.Add(command.GetType().Name);
            }
        }

        private void ValidateResponse(MCMessage response, MCMessage request)
        {
            // Keyed by the request's type name, matching what FireCommand recorded.
            string requestName = request.GetType().Name;
            if (mOutstandingRequests.Contains(requestName))
            {
                mOutstandingRequests.Remove(requestName);
                // GetFields lists only public fields, so properties and private fields are not
                // checked, and value-type fields are never null. The name is removed before the
                // check, so a reply with null fields still stops being outstanding.
                System.Reflection.FieldInfo[] fields = response.GetType().GetFields();

                bool success = true;
                foreach (System.Reflection.FieldInfo field in fields)
                {
                    object val = field.GetValue(response);
                    if (val == null)
                    {
                        Log("Null value field " + field.Name + " on response " + response.GetType().Name + " of request " + requestName);
                        success = false;
                    }
                }

                if (success)
                {
                    Log("Received valid response for request: " + requestName);
                }
            }
            else
            {
                // Also reached for a reply to a request this controller did not fire, or for a
                // second reply of the same type.
                Log("Wasn't expecting response to request " + requestName);
            }
        }

        private void ValidateTelemetry(MCMessage telem)
        {
            string requestName = telem.GetType().Name;
            // Unlike ValidateResponse, telemetry not in the set is ignored without a log line, so
            // repeats after the first are silent.
            if (mOutstandingTelemetry.Contains(requestName))
            {
                mOutstandingTelemetry.Remove(requestName);
                System.Reflection.FieldInfo[] fields = telem.GetType().GetFields();

                bool success = true;
                foreach (System.Reflection.FieldInfo field in fields)
                {
                    object val = field.GetValue(telem);
                    if (val == null)
                    {
                        Log("Null value field " + field.Name + " on telemetry " + telem.GetType().Name);
                        success = false;
                    }
                }

                if (success)
                {
                    Log("Received valid telemetry response: " + requestName);
                }
            }
        }

        /// <summary>
        /// Type names of requests still awaiting a reply; FireCommand fills it and ValidateResponse
        /// drains it.
        /// </summary>
        private HashSet<string> mOutstandingRequests = new HashSet<string>();
        /// <summary>
        /// Type names of telemetry still awaited; ExpectTelemetry fills it and ValidateTelemetry
        /// drains it.
        /// </summary>
        private HashSet<string> mOutstandingTelemetry = new HashSet<string>();
    }

}
