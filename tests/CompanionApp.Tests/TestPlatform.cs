/*
 * Lets tests drive the app core without a real UI. TestPlatform runs a background "Main" thread
 * that executes queued actions in order. It also records log and warning text, and builds
 * recording views whose public fields capture what the core shows and which callbacks it
 * registers. Tests use OnMain to run work on that thread and block for the result, and use
 * Harness.Eventually to poll from their own thread until a view or state appears. Harness creates
 * a ClassroomMode on the platform with TestAuthenticator after the Services static setup has
 * pointed XDG_CONFIG_HOME at a temp folder and started one sign-in service per process on a free
 * loopback port.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using CompanionApp;
using static CompanionApp.ExternalServersFile;
using static CompanionApp.MapModel;
using static CompanionApp.PlayerRosterModel;
using static CompanionApp.ServerFinder;
using static CompanionApp.ServerListModel;

namespace CompanionApp.Tests
{
    /// <summary>
    /// The platform the tests run the core on: one main thread fed from a queue, a view factory
    /// of recording views, and a documents folder of its own.
    /// </summary>
    public class TestPlatform : IAppPlatform, IViewFactory, IDisposable
    {
        /// <summary>
        /// This queue is the only way into the main thread. CompleteAdding in Dispose ends the
        /// consuming loop, and then the thread exits.
        /// </summary>
        private readonly BlockingCollection<Action> mQueue = new BlockingCollection<Action>();
        /// <summary>
        /// AssertMainThread compares against this thread's identity.
        /// </summary>
        private readonly Thread mMain;

        /// <summary>
        /// Collects DebugLog and Warning text and any exception that escapes a queued action. It is
        /// concurrent because both the main thread and test threads write or read it. Harness.View
        /// dumps it when an expected view never shows up.
        /// </summary>
        public ConcurrentQueue<string> Log { get; } = new ConcurrentQueue<string>();
        /// <summary>
        /// Written by CreateView on the main thread and read by test threads through Harness.View
        /// polling.
        /// </summary>
        public IRootView CurrentView { get; private set; }
        public bool UriLaunched { get; set; }
        /// <summary>
        /// A fresh GUID in "N" format gives each platform its own folder, so two platforms never
        /// share documents.
        /// </summary>
        public string DocumentsDir { get; } = Path.Combine(Path.GetTempPath(), "companion-tests-" + Guid.NewGuid().ToString("N"));

        public TestPlatform()
        {
            // Created before the thread starts, so the folder exists before any queued action can
            // use GetDocumentsDir.
            Directory.CreateDirectory(DocumentsDir);
            mMain = new Thread(() =>
            {
                // GetConsumingEnumerable blocks while the queue is empty. It ends only after
                // CompleteAdding, once the queue is drained, so actions run one at a time in the
                // order they were added.
                foreach (var action in mQueue.GetConsumingEnumerable())
                {
                    // Catching here keeps one failing action from stopping the thread. The
                    // exception goes to Log rather than to any test.
                    try { action(); }
                    catch (Exception e) { Log.Enqueue("main thread: " + e); }
                }
            }) { IsBackground = true, Name = "Main" };
            // As a background thread it cannot keep the test process alive if a platform is never
            // disposed.
            mMain.Start();
        }

        /// <summary>
        /// The IsAddingCompleted check skips actions posted after Dispose instead of queueing them.
        /// </summary>
        public void CallOnMainThread(Action dispatch) { if (!mQueue.IsAddingCompleted) mQueue.Add(dispatch); }
        public void DebugLog(string message) { Log.Enqueue(message); }
        public void Warning(string message) { Log.Enqueue(message); }
        public void SetView(IRootView newView) { CurrentView = newView; }
        public IViewFactory GetViewFactory() { return this; }
        public string GetOSVersion() { return "Test 1.0"; }
        /// <summary>
        /// Throws on any other thread, so core code that checks this fails when a test calls it
        /// directly rather than through OnMain.
        /// </summary>
        public void AssertMainThread() { if (Thread.CurrentThread != mMain) throw new InvalidOperationException("not on main thread"); }
        public bool isURILaunched() { return UriLaunched; }
        public string GetDocumentsDir() { return DocumentsDir; }
        /// <summary>
        /// Each call returns a new real handler, so HTTP from the core goes over real sockets.
        /// </summary>
        public HttpMessageHandler GetHttpHandler() { return new HttpClientHandler(); }

        /// <summary>
        /// Runs the function on the main thread and waits for its result.
        /// </summary>
        public T OnMain<T>(Func<T> func)
        {
            // Created before the action is queued, so the main thread can signal it even if the
            // action finishes before Wait is called.
            var done = new TaskCompletionSourceLite<T>();
            // Exceptions from func are captured and rethrown to the caller by Wait. Without this
            // they would only reach the thread loop's Log. If the platform is disposed, the action
            // is never queued and Wait times out.
            CallOnMainThread(() => { try { done.Set(func()); } catch (Exception e) { done.Fail(e); } });
            // Calling OnMain from the main thread itself would block that thread on an action
            // queued behind it, until the 30-second timeout.
            return done.Wait();
        }

        /// <summary>
        /// Wraps the action as a Func returning 0 so it reuses the generic waiting path.
        /// </summary>
        public void OnMain(Action action) { OnMain(() => { action(); return 0; }); }

        /// <summary>
        /// Every view created here also becomes CurrentView. Harness.View finds the screens the
        /// core opens this way.
        /// </summary>
        public IRootView CreateView(RootViewType viewType)
        {
            IRootView view;
            switch (viewType)
            {
                case RootViewType.AuthenticationRootView: view = new AuthView(); break;
                case RootViewType.TestRootView: view = new TestRootView(); break;
                case RootViewType.ServerListRootView: view = new ServerListRootView(); break;
                case RootViewType.WSServerWaitRootView: view = new WaitView(); break;
                case RootViewType.MapRootView: view = new DashboardView(); break;
                // Unlisted view types return null and leave CurrentView unchanged.
                default: return null;
            }
            SetView(view);
            return view;
        }

        public void Dispose()
        {
            // Does not wait for the main thread. The thread finishes the actions already queued
            // and then exits.
            mQueue.CompleteAdding();
        }
    }

    /// <summary>
    /// A one-shot result slot. Set or Fail stores the value or error before releasing the event, so
    /// Wait reads them only after they are written.
    /// </summary>
    public class TaskCompletionSourceLite<T>
    {
        private readonly ManualResetEventSlim mDone = new ManualResetEventSlim();
        private T mResult;
        private Exception mError;

        public void Set(T result) { mResult = result; mDone.Set(); }
        public void Fail(Exception e) { mError = e; mDone.Set(); }

        public T Wait()
        {
            // The 30-second bound makes a hung or blocked main thread fail the test instead of
            // hanging it.
            if (!mDone.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("main thread did not answer");
            // The main-thread exception becomes InnerException, which keeps its original stack
            // trace.
            if (mError != null)
                throw new Exception("on main thread", mError);
            return mResult;
        }
    }

    /// <summary>
    /// Always answers with the tokens it was given, or fails when told to.
    /// </summary>
    public class TestAuthenticator : IADAuthenticator
    {
        /// <summary>
        /// Harness overwrites this with its constructor argument before the app starts.
        /// </summary>
        public string IdentityToken = "";
        public string AccessToken = "access";
        public bool Succeed = true;
        /// <summary>
        /// Counts only BeginADLogin calls. RefreshADLogin does not increment it.
        /// </summary>
        public int Logins;

        public void BeginADLogin(ADLoginCallback callback)
        {
            Logins++;
            // The callback runs synchronously on the calling thread before BeginADLogin returns.
            callback(IdentityToken, AccessToken, Succeed);
        }

        /// <summary>
        /// Answers with the same tokens and outcome as BeginADLogin but is not counted in Logins.
        /// </summary>
        public void RefreshADLogin(ADLoginCallback callback) { callback(IdentityToken, AccessToken, Succeed); }
        public bool IsLoginExpired() { return false; }
    }

    public class AuthView : IAuthenticationRootView
    {
        /// <summary>
        /// Keeps the callback the controller registers, so a test can press the login button by
        /// invoking it on the main thread.
        /// </summary>
        public Action Login;
        /// <summary>
        /// Only the status is kept. The message text is dropped.
        /// </summary>
        public ConcurrentQueue<AuthenticationViewController.LoginStatus> Statuses = new ConcurrentQueue<AuthenticationViewController.LoginStatus>();
        public void RegisterLoginButton(Action callback) { Login = callback; }
        public void ShowStatus(AuthenticationViewController.LoginStatus status, string message) { Statuses.Enqueue(status); }
    }

    public class TestRootView : ITestRootView
    {
        /// <summary>
        /// Only these two registrations keep their callbacks. The other Register methods discard
        /// theirs.
        /// </summary>
        public Action TestCommands, TestTelemetry;
        public void RegisterOnMapButton(Action callback) { }
        public void RegisterOnTestCommandsButton(Action callback) { TestCommands = callback; }
        public void RegisterOnPrintOutstanding(Action callback) { }
        public void RegisterOnPrintOutstandingTelemetry(Action callback) { }
        public void RegisterOnTestTelemetryButton(Action callback) { TestTelemetry = callback; }
        public void RegisterOnServerListButton(Action callback) { }
        public void RegisterOnAuthenticationButton(Action callback) { }
        public void RegisterOnWSServerWaitButton(Action callback) { }
    }

    public class ServerListRootView : IServerListRootView
    {
        public ServerListView List = new ServerListView();
        public AddServerMenuView Menu = new AddServerMenuView();
        public AddServerButtonView Button = new AddServerButtonView();
        public Action WaitButton;
        public IServerListView GetServerListView() { return List; }
        public IAddServerMenuView GetAddServerMenuView() { return Menu; }
        public IAddServerButtonView GetAddServerButtonView() { return Button; }
        public void RegisterWaitConnectionButtonCallback(Action callback) { WaitButton = callback; }
    }

    public class ServerListView : IServerListView
    {
        /// <summary>
        /// Keyed by hostname, so Add and Update for the same host replace the entry and Remove
        /// drops it.
        /// </summary>
        public Dictionary<string, Server> Servers = new Dictionary<string, Server>();
        public Dictionary<string, ExternalServerStatus> Externals = new Dictionary<string, ExternalServerStatus>();
        public ConcurrentQueue<ConnectStatus> Progress = new ConcurrentQueue<ConnectStatus>();
        public ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
        public Action<string> Select;
        public Action<ExternalServer> RemoveExternal;
        /// <summary>
        /// External servers are keyed by Server.Hostname inside the status, with the same replace
        /// and remove rules.
        /// </summary>
        public void AddExternalServer(ExternalServerStatus external) { Externals[external.Server.Hostname] = external; }
        public void RemoveExternalServer(ExternalServerStatus external) { Externals.Remove(external.Server.Hostname); }
        public void UpdateExternalServer(ExternalServerStatus external) { Externals[external.Server.Hostname] = external; }
        public void AddServer(Server server) { Servers[server.Hostname] = server; }
        public void RemoveServer(Server server) { Servers.Remove(server.Hostname); }
        public void UpdateServer(Server server) { Servers[server.Hostname] = server; }
        public void RegisterOnServerSelect(Action<string> callback) { Select = callback; }
        public void RegisterOnRemoveExternalServerClick(Action<ExternalServer> callback) { RemoveExternal = callback; }
        /// <summary>
        /// Status and message go into separate queues in the same order, so the nth entries of the
        /// two queues belong together.
        /// </summary>
        public void ShowConnectProgress(ConnectStatus status, string message) { Progress.Enqueue(status); Messages.Enqueue(message); }
    }

    public class AddServerMenuView : IAddServerMenuView
    {
        public bool Shown;
        /// <summary>
        /// The add callback takes three strings and returns the controller's status, so a test can
        /// invoke it and check the outcome.
        /// </summary>
        public Func<string, string, string, ServerListController.ServerAddStatus> Add;
        public void Show(bool isVisible) { Shown = isVisible; }
        public void RegisterOnAddServerClick(Func<string, string, string, ServerListController.ServerAddStatus> callback) { Add = callback; }
        public void RegisterOnBackClick(Action callback) { }
    }

    public class AddServerButtonView : IAddServerButtonView
    {
        public Action Click;
        public void RegisterOnClick(Action callback) { Click = callback; }
    }

    public class WaitView : IWSServerWaitRootView
    {
        public string CommandText;
        public ConcurrentQueue<WSServerWaitRootController.ConnectState> States = new ConcurrentQueue<WSServerWaitRootController.ConnectState>();
        /// <summary>
        /// The controller's callback returns whether the screen should exit. A test invokes it to
        /// press the exit button.
        /// </summary>
        public Func<bool> Exit;
        public void SetWaitCommandText(string text) { CommandText = text; }
        public void ShowConnectState(WSServerWaitRootController.ConnectState state, string message) { States.Enqueue(state); }
        public void RegisterOnExitButton(Func<bool> shouldExit) { Exit = shouldExit; }
    }

    public class DashboardView : IDashboardRootView
    {
        public MapView Map = new MapView();
        public CoordsView Coords = new CoordsView();
        public RosterView Roster = new RosterView();
        public ChatBoxView Chat = new ChatBoxView();
        public ChatSenderView Sender = new ChatSenderView();
        public ClockView Clock = new ClockView();
        public HamburgerMenuView Menu = new HamburgerMenuView();
        public HamburgerButtonView MenuButton = new HamburgerButtonView();
        public string WorldName;
        public string DisconnectError;
        public Action DisconnectOk, ExitClick;
        public IMapView GetMapView() { return Map; }
        public IMapCoordinatesView GetMapCoordinatesView() { return Coords; }
        public IPlayerRosterView GetRosterView() { return Roster; }
        public IChatBoxView GetChatBoxView() { return Chat; }
        public IChatMessageSenderView GetChatMessageSenderView() { return Sender; }
        public IClockView GetClockView() { return Clock; }
        public IHamburgerMenuView GetHamburgerMenuView() { return Menu; }
        public IHamburgerButtonView GetHamburgerMenuButtonView() { return MenuButton; }
        public void ShowDisconnectError(string error) { DisconnectError = error; }
        public void RegisterDisconnectErrorOk(Action callback) { DisconnectOk = callback; }
        public void RegisterExitClick(Action callback) { ExitClick = callback; }
        public void SetWorldName(string newName) { WorldName = newName; }
    }

    public class MapView : IMapView
    {
        public Action<int> HeightChanged;
        public Action<Vec3> CoordinatesChanged;
        public Action<string> RosterDrop;
        public Action TeleportAll;
        public Dictionary<WorldPos, ChunkData> Chunks = new Dictionary<WorldPos, ChunkData>();
        public Dictionary<string, PlayerData> Players = new Dictionary<string, PlayerData>();
        public List<string> Added = new List<string>(), Removed = new List<string>();
        public int Resets;
        public void RegisterOnHeightChanged(Action<int> onHeightchanged) { HeightChanged = onHeightchanged; }
        public void RegisterOnCoordinatesChanged(Action<Vec3> callback) { CoordinatesChanged = callback; }
        public void RegisterOnNoCoordinates(Action callback) { }
        /// <summary>
        /// Keyed by Pos, so a later chunk at the same position replaces the earlier one and the map
        /// holds the latest data per position.
        /// </summary>
        public void UpdateMap(List<ChunkData> dirtyChunks) { foreach (var c in dirtyChunks) Chunks[c.Pos] = c; }
        public void UpdatePlayers(Dictionary<string, PlayerData> playerData, List<string> removedPlayers, List<string> addedPlayers)
        {
            // Players is replaced by a copy of each snapshot, so it holds only the latest one.
            // Added and Removed accumulate across every update.
            Players = new Dictionary<string, PlayerData>(playerData);
            Added.AddRange(addedPlayers);
            Removed.AddRange(removedPlayers);
        }
        /// <summary>
        /// Besides counting resets, clearing Chunks means it afterwards reflects only chunks sent
        /// after the last reset.
        /// </summary>
        public void ResetMap() { Resets++; Chunks.Clear(); }
        public void RegisterOnRosterDrop(Action<string> onRosterDrop) { RosterDrop = onRosterDrop; }
        public void SetModel(IModel model) { }
        public bool Uninitialized;
        public void Initialize() { }
        /// <summary>
        /// Sets a flag so a test can check that teardown reached the map view.
        /// </summary>
        public void Uninit() { Uninitialized = true; }
        public void RegisterTeleportAllCallback(Action teleportAll) { TeleportAll = teleportAll; }
        public void PanToPlayer(string playerID) { }
    }

    public class CoordsView : IMapCoordinatesView
    {
        public void Set(float x, float y, float z) { }
        public void Clear() { }
    }

    public class RosterView : IPlayerRosterView
    {
        public Dictionary<string, RosterPlayer> Players = new Dictionary<string, RosterPlayer>();
        public List<string> Added = new List<string>(), Removed = new List<string>();
        public Action<string> ToggleMute;
        public void UpdatePlayers(Dictionary<string, RosterPlayer> playerData, List<RosterPlayer> removedPlayers, List<RosterPlayer> addedPlayers)
        {
            // Same pattern as MapView: latest snapshot copied, while the names of added and
            // removed players accumulate.
            Players = new Dictionary<string, RosterPlayer>(playerData);
            Added.AddRange(addedPlayers.Select(p => p.Name));
            Removed.AddRange(removedPlayers.Select(p => p.Name));
        }
        public void Init(IMapView mapView, IChatMessageSenderView chatMessageView) { }
        public void RegisterToggleMute(Action<string> callback) { ToggleMute = callback; }
    }

    public class ChatBoxView : IChatBoxView
    {
        public ConcurrentQueue<PlayerMessage> PlayerMessages = new ConcurrentQueue<PlayerMessage>();
        public ConcurrentQueue<string> CommandMessages = new ConcurrentQueue<string>();
        public void OnPlayerMessage(PlayerMessage message) { PlayerMessages.Enqueue(message); }
        public void OnCommandMessage(string message) { CommandMessages.Enqueue(message); }
    }

    public class ChatSenderView : IChatMessageSenderView
    {
        public Action<string> Send;
        public void Clear() { }
        public void RegisterOnSendMessage(Action<string> callback) { Send = callback; }
        public void StartTell(string playerName) { }
    }

    public class ClockView : IClockView
    {
        public ConcurrentQueue<int> Times = new ConcurrentQueue<int>();
        /// <summary>
        /// Records only the response's Time. The request is ignored.
        /// </summary>
        public void OnTimeResponse(TimeResponse response, TimeRequest request) { Times.Enqueue(response.Time); }
    }

    public class HamburgerMenuView : IHamburgerMenuView
    {
        public bool Shown;
        public Dictionary<MCGameRule, bool> Rules = new Dictionary<MCGameRule, bool>();
        public Action<MCGameRule, bool> RuleChange;
        public void Show(bool isVisible) { Shown = isVisible; }
        /// <summary>
        /// Echoes each state change to the registered callback, as if the user had toggled the
        /// rule. A controller calling SetRuleState therefore also receives its own RuleChange, and
        /// nothing is echoed before registration.
        /// </summary>
        public void SetRuleState(MCGameRule rule, bool value) { Rules[rule] = value; RuleChange?.Invoke(rule, value); }
        public void RegisterOnRuleChange(Action<MCGameRule, bool> callback) { RuleChange = callback; }
    }

    public class HamburgerButtonView : IHamburgerButtonView
    {
        public Action<bool> Press;
        public void RegisterOnButtonPress(Action<bool> onButtonPress) { Press = onButtonPress; }
    }
}

namespace CompanionApp.Tests
{
    /// <summary>
    /// One app on its own test platform, started as AppDelegate starts it and uninitialised at
    /// the end, with the stand-in sign-in service set up for it.
    /// </summary>
    public class Harness : IDisposable
    {
        /// <summary>
        /// Each harness owns its platform, and with it a separate main thread and documents folder.
        /// </summary>
        public TestPlatform Platform { get; } = new TestPlatform();
        public TestAuthenticator Authenticator { get; } = new TestAuthenticator();
        public ClassroomMode App { get; private set; }

        public Harness(string identityToken, bool adSucceeds = true)
        {
            // This first touch of Services also runs its static constructor, so XDG_CONFIG_HOME is
            // set before this harness creates any app.
            Services.StartSignIn();
            Authenticator.IdentityToken = identityToken;
            Authenticator.Succeed = adSucceeds;
        }

        public ClassroomMode Start()
        {
            // Each test starts with no saved servers.
            var saved = Path.Combine(CompanionApp.Appdata, "external_servers.txt");
            // The path comes from CompanionApp.Appdata, and the file is removed before the app is
            // constructed.
            if (File.Exists(saved))
                File.Delete(saved);
            App = new ClassroomMode(Platform, Authenticator);
            CompanionApp.Set(App);
            // Start blocks until Init returns on the main thread. An exception from Init surfaces
            // here as the inner exception.
            Platform.OnMain(App.Init);
            return App;
        }

        public T View<T>() where T : class
        {
            T view = null;
            // Polls every 50 ms for up to 15 s. The lambda captures the matching view so it can be
            // returned.
            Eventually(() => (view = Platform.CurrentView as T) != null);
            Platform.OnMain(() => 0);   // the Init that made the view has finished
            // If no view was found, the message includes the current view and the whole platform
            // log.
            return view ?? throw new Exception("no " + typeof(T).Name + " shown but " + Platform.CurrentView + "; log:\n" + string.Join("\n", Platform.Log));
        }

        public void Dispose()
        {
            // Skips app teardown when Start never ran or API is null. The platform is disposed
            // either way.
            if (App != null && App.API != null)
            {
                // The screens beneath are initialised again as the stack pops; a failing login
                // keeps them idle.
                Authenticator.Succeed = false;
                var done = new ManualResetEventSlim();
                // UnInit receives done.Set as its completion callback. OnMain waits only for the
                // call, and completion may arrive later.
                Platform.OnMain(() => App.UnInit(done.Set));
                // Waits up to 10 s. The result is ignored, so disposal continues even if
                // completion is never signalled.
                done.Wait(TimeSpan.FromSeconds(10));
            }
            Platform.Dispose();
        }

        /// <summary>
        /// Returns true as soon as the condition holds. With the default 15000 ms and 50 ms sleeps,
        /// that is roughly 300 checks. A final check after the deadline counts a condition that
        /// became true during the last sleep.
        /// </summary>
        public static bool Eventually(Func<bool> condition, int timeoutMs = 15000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < deadline)
            {
                if (condition())
                    return true;
                Thread.Sleep(50);
            }
            return condition();
        }
    }

    /// <summary>
    /// The stand-ins the tests run against, started once for the test run.
    /// </summary>
    public static class Services
    {
        /// <summary>
        /// Shared by all harnesses in the process, and written only inside the lock in StartSignIn.
        /// </summary>
        static LoginService.SignInService sSignIn;

        /// <summary>The app keeps its saved servers under the user's config folder: a test one.</summary>
        public static readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "companion-config-" + Guid.NewGuid().ToString("N"));

        static Services()
        {
            // A static constructor runs before the first access to any Services member, so the
            // variable is set before StartSignIn or ConfigDir is used.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigDir);
        }

        public static void StartSignIn()
        {
            // Locking on the type serializes concurrent callers, so only the first one starts the
            // service and the rest return early.
            lock (typeof(Services))
            {
                if (sSignIn != null)
                    return;
                // The user lines go into a fresh temp file whose path is passed to the service.
                var users = Path.GetTempFileName();
                File.WriteAllLines(users, new[]
                {
                    "teacher-token teacher tenant-1 11111111-1111-1111-1111-111111111111",
                    "student-token student tenant-1 22222222-2222-2222-2222-222222222222",
                    "guest-token guest tenant-1 33333333-3333-3333-3333-333333333333",
                });
                // Binding port 0 lets the OS pick a free loopback port. Stopping the listener
                // releases it for the service to bind.
                var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                probe.Start();
                int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // Log is set to a lambda that discards the service's output.
                sSignIn = new LoginService.SignInService(users, "http://127.0.0.1:" + port + "/") { Log = s => { } };
                // The service's own Url is published through COMPANION_SIGNIN_URL for code that
                // reads that variable.
                Environment.SetEnvironmentVariable("COMPANION_SIGNIN_URL", sSignIn.Url);
            }
        }
    }
}
