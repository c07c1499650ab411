/*
 * These tests drive the companion app's dashboard end to end against a simulated game started by
 * ConnectTests.StartGame. Each test pairs a game with a Harness signed in with a teacher token and
 * disposes both when it ends. Tests change the game directly, through joins, leaves, chat, time
 * and rules, or act on the dashboard. They then poll with Harness.Eventually until the dashboard's
 * models or the game's CommandLines show the expected result. Dashboard reads and actions are
 * passed through Platform.OnMain, as the app's own UI work would be.
 */
using System;
using System.IO;
using System.Linq;
using GameServer;
using Xunit;

namespace CompanionApp.Tests
{
    public class DashboardTests
    {
        /// <summary>Starts from a link, so the server list connects to the game by itself.</summary>
        static DashboardView Dashboard(Harness harness)
        {
            harness.Platform.UriLaunched = true;
            harness.Start();
            var dashboard = harness.View<DashboardView>();
            // A non-null WorldName means the dashboard has heard back from the game. Every test
            // waits for it before touching other dashboard state.
            Assert.True(Harness.Eventually(() => dashboard.WorldName != null));
            return dashboard;
        }

        /// <summary>
        /// Returns Eventually's result, so it is false if the exact command line never reaches the
        /// game; a line that differs by one space or letter case does not count.
        /// </summary>
        static bool Sent(Game game, string commandLine)
        {
            return Harness.Eventually(() => game.CommandLines.Contains(commandLine));
        }

        /// <summary>
        /// For actions with no result; reads that need a value back call Platform.OnMain directly
        /// and use what it returns.
        /// </summary>
        static void OnMain(Harness harness, Action action)
        {
            harness.Platform.OnMain(action);
        }

        [Fact]
        public void PlayersReachTheRosterAndTheMap()
        {
            using (var game = ConnectTests.StartGame())
            using (var harness = new Harness("teacher-token"))
            {
                var dashboard = Dashboard(harness);
                Assert.Equal("Teacher", dashboard.WorldName);
                var alex = game.World.Find("Alex");
                // The game starts with two players, Alex among them. Both the roster and the map
                // must list them before joins and leaves are tested.
                Assert.True(Harness.Eventually(() => harness.Platform.OnMain(() => dashboard.Roster.Players.Count == 2 && dashboard.Map.Players.ContainsKey(alex.Id))));

                var sam = game.Join("Sam");
                Assert.True(Harness.Eventually(() => harness.Platform.OnMain(() => dashboard.Roster.Added.Contains("Sam") && dashboard.Map.Added.Contains(sam.Id))));
                // The game's AARRGGBB colour ff5555ff reaches the map as the app's decimal value.
                Assert.Equal("ff5555ff", sam.Color);
                // 0xff5555ff is larger than int.MaxValue, so the unchecked cast wraps it to
                // -11184641, and that decimal string is what the map entry holds.
                Assert.Equal(unchecked((int)0xff5555ff).ToString(), harness.Platform.OnMain(() => dashboard.Map.Players[sam.Id].Color));
                game.Leave("Alex");
                Assert.True(Harness.Eventually(() => harness.Platform.OnMain(() => dashboard.Roster.Removed.Contains("Alex") && dashboard.Map.Removed.Contains(alex.Id))));

                // The game puts a teleported player at the block centre, so /tp to x 40, z -20
                // shows up on the map as 40.5 and -19.5.
                OnMain(harness, () => dashboard.Sender.Send("/tp Sam 40 70 -20"));
                Assert.True(Harness.Eventually(() => harness.Platform.OnMain(() =>
                    dashboard.Map.Players.TryGetValue(sam.Id, out var p) && p.Pos.X == 40.5f && p.Pos.Z == -19.5f)));
            }
        }

        [Fact]
        public void MapShowsTheGamesChunksAndTeleports()
        {
            using (var game = ConnectTests.StartGame())
            using (var harness = new Harness("teacher-token"))
            {
                var dashboard = Dashboard(harness);
                var map = dashboard.Map;
                var origin = new MapModel.WorldPos(0, 0);
                // The chunk at world position (0, 0) must load without any request from the test.
                Assert.True(Harness.Eventually(() => harness.Platform.OnMain(() => map.Chunks.ContainsKey(origin))));
                var chunk = harness.Platform.OnMain(() => map.Chunks[origin]);
                // The 256 entries cover one 16 by 16 chunk column by column. Index i gives x = i %
                // 16 and z = i / 16, so i = 17 is x 1, z 1. The surface height is capped at 255 to
                // match what the chunk stores.
                for (int i = 0; i < 256; i++)
                {
                    int x = i % 16, z = i / 16, top = Math.Min(game.World.SurfaceHeight(x, z), 255);
                    int color = game.World.ColumnColor(x, z, top);
                    Assert.Equal(top, chunk.BlockHeights[i]);
                    // Each pixel takes red, green and blue from bits 16 to 23, 8 to 15 and 0 to 7
                    // of the game's column colour, with alpha fixed at 255. For example, 0x336699
                    // gives (51, 102, 153, 255).
                    Assert.Equal(((color >> 16) & 0xff, (color >> 8) & 0xff, color & 0xff, 255), (chunk.Pixels[i].R, chunk.Pixels[i].G, chunk.Pixels[i].B, chunk.Pixels[i].A));
                }

                // A lower slice, chosen as a slider drag does, is drawn once it has arrived.
                for (int height = 70; height >= 61; height--)
                {
                    // Ten heights from 70 down to 61, 30 ms apart, stand in for a slider being
                    // dragged.
                    OnMain(harness, () => map.HeightChanged(height));
                    System.Threading.Thread.Sleep(30);
                }
                // One reset per HeightChanged call, so ten for the ten heights.
                Assert.Equal(10, map.Resets);
                // The request for the final slice ends with its height, 61.
                Assert.True(Sent(game, "getchunkdata overworld 0 0 61"));
                Assert.True(Harness.Eventually(() => harness.Platform.OnMain(() => map.Chunks.ContainsKey(origin) && map.Chunks[origin].Height == 61)));
                OnMain(harness, () => map.HeightChanged(255));
                // This is asserted without Eventually, so the full-height chunk must be in place
                // as soon as HeightChanged(255) returns.
                Assert.True(harness.Platform.OnMain(() => map.Chunks.ContainsKey(origin) && map.Chunks[origin].Height == 255));

                // Dropping a roster player on a loaded block teleports them; an unknown block sends nothing.
                var alex = game.World.Find("Alex");
                // The drop uses whatever coordinates were set last. The y sent is 66 rather than
                // the 64 given, and the test pins that down.
                OnMain(harness, () => { map.CoordinatesChanged(new Vec3(3, 64, 5)); map.RosterDrop(alex.Id); });
                Assert.True(Sent(game, "tp Alex 3 66 5"));
                Assert.True(Harness.Eventually(() => alex.X == 3.5f && alex.Z == 5.5f));
                OnMain(harness, () => map.TeleportAll());
                Assert.True(Sent(game, "tp @a 3 66 5"));
                // Block (5000, 64, 5000) is not loaded, so neither the drop nor TeleportAll may
                // send a tp.
                OnMain(harness, () => { map.CoordinatesChanged(new Vec3(5000, 64, 5000)); map.RosterDrop(alex.Id); map.TeleportAll(); });
                // The absence of a command cannot be polled, so the test waits a fixed second
                // before checking the log.
                System.Threading.Thread.Sleep(1000);
                Assert.DoesNotContain(game.CommandLines, line => line.StartsWith("tp") && line.Contains("5000"));
            }
        }

        [Fact]
        public void MuteToggleAndAbilityPollShowTheGamesState()
        {
            using (var game = ConnectTests.StartGame())
            using (var harness = new Harness("teacher-token"))
            {
                var dashboard = Dashboard(harness);
                var alex = game.World.Find("Alex");
                OnMain(harness, () => dashboard.Roster.ToggleMute(alex.Id));
                // Checked at once: the roster flips its local mute state before the game confirms
                // anything.
                Assert.True(harness.Platform.OnMain(() => dashboard.Roster.Players[alex.Id].Abilities.Muted));
                Assert.True(Sent(game, "ability Alex mute True"));
                Assert.True(Harness.Eventually(() => alex.Muted));

                // The game state is changed behind the app's back. Only the ability poll can bring
                // the roster back in line.
                alex.Muted = false;   // changed in the game; the poll brings it back
                Assert.True(Harness.Eventually(() => harness.Platform.OnMain(() => !dashboard.Roster.Players[alex.Id].Abilities.Muted)));
            }
        }

        [Fact]
        public void ChatShowsParsedMessagesCommandsAndErrors()
        {
            using (var game = ConnectTests.StartGame())
            using (var harness = new Harness("teacher-token"))
            {
                var dashboard = Dashboard(harness);
                var chat = dashboard.Chat;
                // The section-sign codes must make the first run red (255, 85, 85) and the second
                // run bold.
                game.Chat("Alex", "\u00a7cRed \u00a7lbold");
                Assert.True(Harness.Eventually(() => chat.PlayerMessages.Any(m => m.From.Name == "Alex")));
                var message = chat.PlayerMessages.First(m => m.From.Name == "Alex");
                Assert.Equal(game.World.Find("Alex").Id, message.From.ID);
                // Runs with no text are dropped, so only the two runs that carry words are
                // compared.
                var runs = message.ParsedTextList.Where(r => r.Text.Length > 0).ToList();
                Assert.Equal(new[] { "Red ", "bold" }, runs.Select(r => r.Text));
                Assert.Equal((255, 85, 85), (runs[0].Color.R, runs[0].Color.G, runs[0].Color.B));
                Assert.Equal(TextParser.FontFormat.Bold, runs[1].Format);

                // Text without a leading slash is chat and comes back as a Say message.
                OnMain(harness, () => dashboard.Sender.Send("hello all"));
                Assert.True(Harness.Eventually(() => chat.PlayerMessages.Any(m => m.Type == PlayerMessage.MessageType.Say && m.Message == "hello all")));
                // Replies to slash commands, successes and errors alike, land in CommandMessages.
                OnMain(harness, () => dashboard.Sender.Send("/weather rain 100"));
                Assert.True(Harness.Eventually(() => chat.CommandMessages.Contains("Changing to rain weather")));
                OnMain(harness, () => dashboard.Sender.Send("/tp Nobody 1 2 3"));
                Assert.True(Harness.Eventually(() => chat.CommandMessages.Contains("No targets matched selector: Nobody")));
                // The game reply to /tell must not show among command messages. The test sleeps
                // first because the absence can only be checked after a wait.
                OnMain(harness, () => dashboard.Sender.Send("/tell Alex psst"));
                Assert.True(Sent(game, "tell Alex psst"));
                System.Threading.Thread.Sleep(500);
                Assert.DoesNotContain(chat.CommandMessages, m => m.Contains("whisper"));

                // Exactly one log file, named after the world, must exist while connected.
                var logDir = Path.Combine(CompanionApp.DocumentsDir, "ChatLogs");
                Assert.True(Harness.Eventually(() => Directory.Exists(logDir) && Directory.GetFiles(logDir, "Teacher_*.txt").Length == 1));
                // Leaving for the server list ends the game subscription. The log is read only
                // after that, once the session is over.
                OnMain(harness, () => harness.App.ReplaceController(new ServerListRootController()));
                Assert.True(Harness.Eventually(() => game.Subscribed.Length == 0));
                var log = File.ReadAllText(Directory.GetFiles(logDir).Single());
                // The log keeps the raw section-sign codes and ends each line with CRLF.
                Assert.Contains("Alex: \u00a7cRed \u00a7lbold\r\n", log);
                Assert.Contains("Changing to rain weather\r\n", log);
                Assert.Contains("No targets matched selector: Nobody\r\n", log);
            }
        }

        [Fact]
        public void ClockShowsTheDaytimeAgainAfterEachReply()
        {
            using (var game = ConnectTests.StartGame())
            using (var harness = new Harness("teacher-token"))
            {
                var dashboard = Dashboard(harness);
                // Times records each value the clock shows, so the later Contains matches any
                // reply received after the change.
                Assert.True(Harness.Eventually(() => dashboard.Clock.Times.Count >= 1));
                game.World.Time = 30000;
                // A game time of 30000 must reach the clock as 6000.
                Assert.True(Harness.Eventually(() => dashboard.Clock.Times.Contains(6000)));
            }
        }

        [Fact]
        public void WorldRulesMenuReadsAndSetsTheRules()
        {
            using (var game = ConnectTests.StartGame())
            using (var harness = new Harness("teacher-token"))
            {
                var dashboard = Dashboard(harness);
                var menu = dashboard.Menu;
                // These are set before the menu opens, so the values it shows must come from
                // reading the game.
                game.World.Rules["pvp"] = false;
                game.World.Paused = true;
                OnMain(harness, () => dashboard.MenuButton.Press(true));
                Assert.True(menu.Shown);
                Assert.True(Harness.Eventually(() => harness.Platform.OnMain(() =>
                    menu.Rules.TryGetValue(MCGameRule.Pvp, out var pvp) && !pvp && menu.Rules.TryGetValue(MCGameRule.GlobalPause, out var paused) && paused)));
                // Rules the test did not touch show the game's starting state: player damage on,
                // clear weather and immutable world off.
                Assert.True(harness.Platform.OnMain(() => menu.Rules[MCGameRule.PlayerDamage] && !menu.Rules[MCGameRule.ClearWeather] && !menu.Rules[MCGameRule.ImmutableWorld]));
                // With && binding tighter than ||, this rejects any gamerule line with a value and
                // any globalpause line with an argument. Opening the menu must only read rules.
                Assert.DoesNotContain(game.CommandLines, line => line.Split(' ').Length > 2 && line.StartsWith("gamerule") || line.StartsWith("globalpause "));

                OnMain(harness, () => menu.RuleChange(MCGameRule.Pvp, true));
                OnMain(harness, () => menu.RuleChange(MCGameRule.PlayerDamage, false));
                OnMain(harness, () => menu.RuleChange(MCGameRule.ClearWeather, true));
                OnMain(harness, () => menu.RuleChange(MCGameRule.GlobalPause, false));
                OnMain(harness, () => menu.RuleChange(MCGameRule.ImmutableWorld, true));
                // Only the last change is awaited; the checks after it rely on the earlier
                // commands having reached the game first.
                Assert.True(Sent(game, "immutableworld True"));
                Assert.True(Harness.Eventually(() => game.World.Immutable && !game.World.Paused));
                Assert.True(game.World.Rules["pvp"]);
                // Turning PlayerDamage off must switch off fall, drowning and fire damage
                // together.
                Assert.False(game.World.Rules["falldamage"] || game.World.Rules["drowningdamage"] || game.World.Rules["firedamage"]);
                // ClearWeather on must both clear the weather and stop the weather cycle.
                Assert.Equal("clear", game.World.Weather);
                Assert.False(game.World.Rules["doweathercycle"]);
            }
        }

        [Fact]
        public void ExitButtonClosesTheSocketAndGoesBackToTheServerList()
        {
            using (var game = ConnectTests.StartGame())
            using (var harness = new Harness("teacher-token"))
            {
                var dashboard = Dashboard(harness);
                OnMain(harness, dashboard.ExitClick);
                harness.View<ServerListRootView>();
                // Connected is checked as soon as closewebsocket is seen, and a normal exit must
                // leave no error message.
                Assert.True(Sent(game, "closewebsocket"));
                Assert.False(game.Connected);
                Assert.Null(dashboard.DisconnectError);
            }
        }

        [Fact]
        public void LostConnectionOrRoundEndShowsTheErrorBeforeLeaving()
        {
            // A dropped connection and a round ending must both give the same disconnected
            // message.
            var endings = new Action<Game>[] { game => game.Drop(), game => game.EndRound() };
            foreach (var end in endings)
            {
                using (var game = ConnectTests.StartGame())
                using (var harness = new Harness("teacher-token"))
                {
                    var dashboard = Dashboard(harness);
                    end(game);
                    Assert.True(Harness.Eventually(() => dashboard.DisconnectError != null));
                    Assert.Equal(Properties.Loc.error_disconnnected, dashboard.DisconnectError);
                    // The dashboard stays on screen with the error until DisconnectOk is pressed.
                    Assert.IsType<DashboardView>(harness.Platform.CurrentView);
                    OnMain(harness, dashboard.DisconnectOk);
                    harness.View<ServerListRootView>();
                    Assert.True(Harness.Eventually(() => !game.Connected));
                }
            }
        }

        [Fact]
        public void CheatsOffOrNoOperatorShowsItsMessageAndCloses()
        {
            // With cheats true the game has cheats off and an operator, so the error is
            // cheatsdisabled. With false it has cheats on and no operator, so the error is notop.
            foreach (bool cheats in new[] { true, false })
            {
                using (var game = ConnectTests.StartGame())
                using (var harness = new Harness("teacher-token"))
                {
                    game.NotOperator = !cheats;
                    harness.Platform.UriLaunched = true;
                    harness.Start();
                    var dashboard = harness.View<DashboardView>();
                    game.CheatsOff = cheats;
                    Assert.True(Harness.Eventually(() => dashboard.DisconnectError != null));
                    Assert.Equal(cheats ? Properties.Loc.error_cheatsdisabled : Properties.Loc.error_notop, dashboard.DisconnectError);
                    OnMain(harness, dashboard.DisconnectOk);
                    // Confirming the message also closes the socket before returning to the server
                    // list.
                    Assert.True(Sent(game, "closewebsocket"));
                    harness.View<ServerListRootView>();
                }
            }
        }

        [Fact]
        public void TestScreenGetsAReplyToEachRequestAndEachEvent()
        {
            using (var game = ConnectTests.StartGame())
            using (var harness = new Harness("teacher-token"))
            {
                // Steve joins before the dashboard connects, so the player commands have a target;
                // the kill at 277 names him.
                game.Join("Steve");
                Dashboard(harness);
                OnMain(harness, () => harness.App.PushController(new TestRootController()));
                var test = harness.View<TestRootView>();

                OnMain(harness, test.TestCommands);
                // Each of these eight request types must log a valid response.
                var twoWay = new[] { "ChunkRequest", "LoadedChunksRequest", "TimeRequest", "PlayersRequest", "PlayerQueryRequest", "GetSpawnRequest", "GetFixedInvRequest", "GetGameRuleRequest" };
                foreach (var request in twoWay)
                    Assert.True(Harness.Eventually(() => harness.Platform.Log.Contains("Received valid response for request: " + request)), request);

                OnMain(harness, test.TestTelemetry);
                Assert.True(Sent(game, "kill Steve"));
                System.Threading.Thread.Sleep(500);
                game.Join("Ann");
                game.Leave("Ann");
                game.Chat("Alex", "hi");
                game.Build(3, 3, 2);
                OnMain(harness, () => MCMessage.Send(new TeleportRequest(new Player("Alex", ""), new BlockPos(200, 70, 200)), MCRequestPriority.High));
                // The joins, leave, chat, build and teleport above are what must each produce a
                // logged telemetry event of these types.
                foreach (var telemetry in new[] { "PlayerTravelled", "ChunkChanged", "ChunkLoaded", "PlayerJoin", "PlayerLeave", "PlayerMessage", "ChunkUnloaded" })
                    Assert.True(Harness.Eventually(() => harness.Platform.Log.Contains("Received valid telemetry response: " + telemetry)), telemetry);
            }
        }

        [Fact]
        public void QuitPopsTheScreensThenCallsBack()
        {
            using (var game = ConnectTests.StartGame())
            using (var harness = new Harness("teacher-token"))
            {
                var dashboard = Dashboard(harness);
                var app = harness.App;
                // With the authenticator failing, quitting must still call back while logging a
                // failed telemetry post.
                harness.Authenticator.Succeed = false;
                bool calledBack = false;
                OnMain(harness, () => app.UnInit(() => calledBack = true));
                // Checked without waiting: the map and API are torn down inside UnInit, before the
                // callback arrives.
                Assert.True(dashboard.Map.Uninitialized);
                Assert.Null(app.API);
                Assert.True(Harness.Eventually(() => calledBack));
                Assert.Contains("Error posting telemetry event", harness.Platform.Log);
            }
        }
    }
}
