using System;
using System.IO;
using System.Linq;
using GameServer;
using Xunit;
using static CompanionApp.ServerFinder;
using static CompanionApp.ServerListController;
using static CompanionApp.WSServerWaitRootController;

namespace CompanionApp.Tests
{
    public class ConnectTests
    {
        /// <summary>
        /// Tests use this address as the key in list.Servers and list.Externals and in the expected
        /// /connect text, so the app must see the game under this address and no other.
        /// </summary>
        public const string ThisMachine = "10.200.0.2";   // the namespace's LAN address (.ci/netns)

        /// <summary>
        /// A null options argument gives a default GameOptions, and logging is silenced. The two
        /// joined players are why the tests expect Players to be 2, and 3 once Sam joins.
        /// </summary>
        public static Game StartGame(GameOptions options = null)
        {
            var game = new Game(options ?? new GameOptions()) { Log = s => { } };
            game.Join("Teacher");
            game.Join("Alex");
            return game;
        }

        /// <summary>
        /// Starts the app and gives the list inside the ServerListRootView, so callers must not
        /// call harness.Start again.
        /// </summary>
        static ServerListView ServerList(Harness harness)
        {
            harness.Start();
            return harness.View<ServerListRootView>().List;
        }

        /// <summary>
        /// Gives false if Eventually stops waiting before the hostname appears, so each caller
        /// asserts the result.
        /// </summary>
        static bool Shows(Harness harness, ServerListView list, string hostname)
        {
            return Harness.Eventually(() => harness.Platform.OnMain(() => list.Servers.ContainsKey(hostname)));
        }

        /// <summary>Selects the server and waits for the status the list shows after Connecting.</summary>
        static ConnectStatus Connect(Harness harness, ServerListView list, string hostname)
        {
            harness.Platform.OnMain(() => list.Select(hostname));
            // Connecting is complete as soon as any progress state other than Connecting is
            // recorded, or the dashboard opens. It waits longer here than the default, because a
            // refused or timed-out request takes longer to report.
            Assert.True(Harness.Eventually(() => list.Progress.Any(s => s != ConnectStatus.Connecting) || harness.Platform.CurrentView is DashboardView, 30000));
            // The dashboard takes precedence over the list's last state: it counts as Connected
            // whatever Progress holds. Otherwise the last recorded state is the answer, for
            // example Rejected after Connecting.
            return harness.Platform.CurrentView is DashboardView ? ConnectStatus.Connected : list.Progress.Last();
        }

        [Fact]
        public void ServerListShowsAFoundGameUntilItStopsAnswering()
        {
            using (var harness = new Harness("teacher-token"))
            {
                var list = ServerList(harness);
                using (var game = StartGame(new GameOptions { Name = "Clase de Español" }))
                {
                    Assert.True(Shows(harness, list, ThisMachine));
                    var server = harness.Platform.OnMain(() => list.Servers[ThisMachine]);
                    // The non-ASCII world name checks that the name reaches the list intact, not
                    // just that some name arrives.
                    Assert.Equal("Clase de Español", server.Name);
                    Assert.Equal(2, server.Players);
                    Assert.Equal(30, server.MaxPlayers);
                }
                // The game was disposed when its using block ended, so the entry must drop out
                // once the game stops answering. The longer wait of 12000 allows for this.
                Assert.True(Harness.Eventually(() => harness.Platform.OnMain(() => !list.Servers.ContainsKey(ThisMachine)), 12000));
            }
        }

        [Fact]
        public void AddingAServerChecksItAndSavesIt()
        {
            using (var game = StartGame())
            using (var harness = new Harness("teacher-token"))
            {
                var list = ServerList(harness);
                var root = (ServerListRootView)harness.Platform.CurrentView;
                Assert.True(Shows(harness, list, ThisMachine));
                harness.Platform.OnMain(root.Button.Click);
                Assert.True(root.Menu.Shown);

                // Each field is invalid: the name is empty, the octet 300 is outside 0 to 255, and
                // the port 70000 is above 65535.
                var bad = harness.Platform.OnMain(() => root.Menu.Add("", "10.200.0.300", "70000"));
                // All three flags are set together, and the message lists the fields in the order
                // IP address, name, port.
                Assert.Equal(ServerAddStatusFlags.InvalidIP | ServerAddStatusFlags.InvalidName | ServerAddStatusFlags.InvalidPort, bad.Flags);
                Assert.Equal("Invalid input: IP address, name, port", bad.Message);

                var good = harness.Platform.OnMain(() => root.Menu.Add("Lab", ThisMachine, "19132"));
                Assert.Equal(ServerAddStatusFlags.Success, good.Flags);
                // The found server moves to the saved list and is listed there only, kept up to date.
                Assert.True(harness.Platform.OnMain(() => list.Externals.ContainsKey(ThisMachine) && !list.Servers.ContainsKey(ThisMachine)));
                // The saved entry must show this third player, which proves that saved servers are
                // still polled after being saved.
                game.Join("Sam");
                Assert.True(Harness.Eventually(() => harness.Platform.OnMain(() => list.Externals[ThisMachine].Players == 3)));
                Assert.True(harness.Platform.OnMain(() => list.Externals[ThisMachine].Active && !list.Servers.ContainsKey(ThisMachine)));
                // The name and port differ from the first entry, so the rejection comes from the
                // IP address alone.
                var duplicate = harness.Platform.OnMain(() => root.Menu.Add("Lab again", ThisMachine, "19141"));
                Assert.Equal(ServerAddStatusFlags.DuplicateIP, duplicate.Flags);

                // One line for each saved server, its fields separated by tabs and ending in a
                // newline.
                Assert.Equal("1\tLab\t10.200.0.2\t19132\n", File.ReadAllText(Path.Combine(CompanionApp.Appdata, "external_servers.txt")));
                // A new model built on the main thread finds the saved server, so it is loaded
                // back with its name and port.
                var saved = harness.Platform.OnMain(() => new ServerListModel()).HostnameToExternalServer[ThisMachine].Server;
                Assert.Equal(("Lab", 19132), (saved.ServerName, saved.Port));

                // The same game saved under another of its addresses shows there as well.
                harness.Platform.OnMain(() => root.Menu.Add("Lab B", "127.0.0.1", "19132"));
                // A second address for the same game is kept as a separate entry, and it becomes
                // active on its own.
                Assert.True(Harness.Eventually(() => harness.Platform.OnMain(() => list.Externals["127.0.0.1"].Active && list.Externals["127.0.0.1"].NetworkName == "Classroom world")));
            }
        }

        [Fact]
        public void RemovingASavedServerDropsItFromViewAndFile()
        {
            using (var harness = new Harness("teacher-token"))
            {
                var list = ServerList(harness);
                var root = (ServerListRootView)harness.Platform.CurrentView;
                // No game runs in this test, so only the saved list and the file are being
                // checked.
                harness.Platform.OnMain(() => root.Menu.Add("Lab", ThisMachine, "19140"));
                var saved = list.Externals[ThisMachine].Server;

                harness.Platform.OnMain(() => list.RemoveExternal(saved));
                Assert.Empty(list.Externals);
                // Removing the last saved server leaves the file empty rather than deleting it.
                Assert.Equal("", File.ReadAllText(Path.Combine(CompanionApp.Appdata, "external_servers.txt")));

                // Selecting it after its removal fails at once, and the next selection is taken.
                for (int i = 1; i <= 2; i++)
                {
                    // Each round must add exactly one more FailedToRequest. A count of 2 on the
                    // second round shows that a failed selection does not block the next one.
                    harness.Platform.OnMain(() => list.Select(ThisMachine));
                    Assert.True(Harness.Eventually(() => list.Progress.Count(s => s == ConnectStatus.FailedToRequest) == i));
                }
            }
        }

        [Fact]
        public void TrafficAfterTheKeyExchangeIsEncryptedUntilTheSocketCloses()
        {
            using (var game = StartGame())
            using (var harness = new Harness("teacher-token"))
            {
                var list = ServerList(harness);
                Assert.True(Shows(harness, list, ThisMachine));
                Assert.Equal(ConnectStatus.Connected, Connect(harness, list, ThisMachine));
                // The game must receive exactly this JSON role token during connecting.
                Assert.Equal("{\"guid\":\"11111111-1111-1111-1111-111111111111\"}", game.LastRoleToken);
                var dashboard = harness.View<DashboardView>();
                Assert.True(harness.App.API.EncryptionEnabled);
                Assert.True(game.Encrypted);

                // The clock's time request goes out encrypted and its encrypted reply is shown.
                int before = game.EncryptedMessages;
                // Clearing the clock's times and waiting for a new one forces a fresh request and
                // reply after connecting. The growth in EncryptedMessages shows they went through
                // the encrypted channel.
                dashboard.Clock.Times.Clear();
                Assert.True(Harness.Eventually(() => !dashboard.Clock.Times.IsEmpty));
                Assert.True(game.EncryptedMessages > before);

                game.Drop();
                // Encryption is tied to the socket, so the app turns it off once the game drops
                // the connection.
                Assert.True(Harness.Eventually(() => !harness.App.API.EncryptionEnabled));
            }
        }

        [Fact]
        public void SavedServerIsPingedAndConnects()
        {
            using (var game = StartGame(new GameOptions { Port = 19140, Name = "Lab B" }))
            using (var harness = new Harness("teacher-token"))
            {
                var list = ServerList(harness);
                var root = (ServerListRootView)harness.Platform.CurrentView;
                harness.Platform.OnMain(() => root.Menu.Add("Lab", ThisMachine, "19140"));
                // Only the saved endpoint reaches this port, and the game answers it with its name.
                Assert.True(Harness.Eventually(() => harness.Platform.OnMain(() =>
                    list.Externals[ThisMachine].Active && list.Externals[ThisMachine].NetworkName == "Lab B" && list.Externals[ThisMachine].Players == 2)));
                Assert.Equal(ConnectStatus.Connected, Connect(harness, list, ThisMachine));
            }
        }

        [Fact]
        public void RefusedOrUnansweredRequestShowsItsStatus()
        {
            using (var game = StartGame(new GameOptions { Refuse = true }))
            using (var harness = new Harness("teacher-token"))
            {
                var list = ServerList(harness);
                Assert.True(Shows(harness, list, ThisMachine));
                // With Refuse set, the game finds the list entry but refuses the connect request,
                // which the app shows as Rejected.
                Assert.Equal(ConnectStatus.Rejected, Connect(harness, list, ThisMachine));
            }
            using (var harness = new Harness("teacher-token"))
            {
                var list = ServerList(harness);
                var root = (ServerListRootView)harness.Platform.CurrentView;
                // No game listens on 19150, so the request goes unanswered and the outcome is
                // Timeout.
                harness.Platform.OnMain(() => root.Menu.Add("Nobody", ThisMachine, "19150"));
                Assert.Equal(ConnectStatus.Timeout, Connect(harness, list, ThisMachine));
            }
        }

        [Fact]
        public void HostChecksRefuseOrFallBack()
        {
            // A lower protocol version means the game is out of date, and a higher major version
            // means the app is. Cheats off and a host that is not an education host are both
            // refused. A failing geteduclientinfo still connects, because the app falls back
            // instead of refusing.
            var cases = new (GameOptions options, bool cheatsOff, ConnectStatus expected)[]
            {
                (new GameOptions { Protocol = 0x01010000 }, false, ConnectStatus.MinecraftOutOfDate),
                (new GameOptions { Protocol = 0x02000000 }, false, ConnectStatus.ThisOutOfDate),
                (new GameOptions { Edu = false }, false, ConnectStatus.Rejected),
                (new GameOptions(), true, ConnectStatus.Rejected),
                (new GameOptions { ClientInfoFails = true }, false, ConnectStatus.Connected),
            };
            foreach (var c in cases)
            {
                using (var game = StartGame(c.options))
                using (var harness = new Harness("teacher-token"))
                {
                    // Set after the game has started but before the list opens, so it is in place
                    // when the app checks the host.
                    game.CheatsOff = c.cheatsOff;
                    var list = ServerList(harness);
                    Assert.True(Shows(harness, list, ThisMachine));
                    Assert.Equal(c.expected, Connect(harness, list, ThisMachine));
                    if (c.cheatsOff)
                        Assert.Equal(Properties.Loc.error_cheatsdisabled, list.Messages.Last());
                    if (c.expected != ConnectStatus.Connected)
                        Assert.True(Harness.Eventually(() => !game.Connected));
                }
            }
        }

        [Fact]
        public void WaitScreenAcceptsTheFirstGameAndOpensTheDashboard()
        {
            using (var game = StartGame())
            using (var second = StartGame(new GameOptions { Port = 19141 }))
            using (var harness = new Harness("student-token"))
            {
                harness.Start();
                var wait = harness.View<WaitView>();
                // The command is built from this machine's address and the port the app's socket
                // server is on.
                Assert.Equal("/connect " + ThisMachine + ":" + harness.App.API.WebSocketPort, wait.CommandText);
                Assert.Equal(ConnectState.Waiting, wait.States.Last());

                // Removing the "/connect " prefix leaves the IP:PORT argument that the game's
                // connect takes.
                game.Connect(wait.CommandText.Substring("/connect ".Length));
                Assert.True(Harness.Eventually(() => game.Connected));
                // The second game connects only after the first is connected, so the first game is
                // the one the app keeps.
                second.Connect(wait.CommandText.Substring("/connect ".Length));
                harness.View<DashboardView>();
                Assert.Contains(ConnectState.CheckingTenancy, wait.States);
                // Once a game is accepted, a later one is disconnected.
                Assert.True(Harness.Eventually(() => !second.Connected));
                Assert.True(game.Encrypted);
            }
        }

        [Fact]
        public void WaitScreenRefusesAGameThatFailsItsChecks()
        {
            // The wait screen checks more than the server list does: whether the connected player
            // is host, and the tenant, which must match the student's.
            var cases = new (GameOptions options, ConnectState expected)[]
            {
                (new GameOptions { Host = false }, ConnectState.NotConnectedHost),
                (new GameOptions { Tenant = "tenant-2" }, ConnectState.Rejected),
                (new GameOptions { Protocol = 0x02010000 }, ConnectState.ThisOutOfDate),
                (new GameOptions { Protocol = 0x01000000 }, ConnectState.MinecraftOutOfDate),
                (new GameOptions { Edu = false }, ConnectState.Rejected),
            };
            foreach (var c in cases)
            {
                using (var game = StartGame(c.options))
                using (var second = StartGame(new GameOptions { Port = 19141 }))
                using (var harness = new Harness("student-token"))
                {
                    harness.Start();
                    var wait = harness.View<WaitView>();
                    game.Connect(wait.CommandText.Substring("/connect ".Length));
                    Assert.True(Harness.Eventually(() => wait.States.Contains(c.expected)));
                    Assert.True(Harness.Eventually(() => !game.Connected));
                    // A refused game keeps the app on the wait screen instead of opening the
                    // dashboard.
                    Assert.IsType<WaitView>(harness.Platform.CurrentView);

                    // The server listens on a new port after the close, and the command names it.
                    Assert.True(Harness.Eventually(() => harness.Platform.Log.Count(line => line.StartsWith("Socket server started")) == 2));
                    // The port may change on restart, so the command text is checked again against
                    // the API's current port before the second game uses it.
                    Assert.True(Harness.Eventually(() => harness.Platform.OnMain(() => wait.CommandText == "/connect " + ThisMachine + ":" + harness.App.API.WebSocketPort)));
                    second.Connect(wait.CommandText.Substring("/connect ".Length));
                    harness.View<DashboardView>();
                    // The second game connecting and encrypting shows that a refusal leaves the
                    // wait screen able to accept a new game.
                    Assert.True(second.Encrypted);
                }
            }
        }

        [Fact]
        public void WaitScreenExitGoesBackToTheServerListForATeacher()
        {
            using (var harness = new Harness("teacher-token"))
            {
                var list = ServerList(harness);
                var root = (ServerListRootView)harness.Platform.CurrentView;
                harness.Platform.OnMain(root.WaitButton);
                var wait = harness.View<WaitView>();
                // The test expects Exit to return false for a teacher, and the app then shows the
                // server list again.
                Assert.False(harness.Platform.OnMain(wait.Exit));
                harness.View<ServerListRootView>();
            }
        }

        [Fact]
        public void LinkLaunchConnectsToTheGameOnThisMachine()
        {
            using (var game = StartGame())
            using (var harness = new Harness("teacher-token"))
            {
                // Set before Start, so the app starts as if launched from a link and opens the
                // dashboard for the local game without a server being selected.
                harness.Platform.UriLaunched = true;
                harness.Start();
                harness.View<DashboardView>();
                Assert.True(game.Encrypted);
            }
        }
    }
}
