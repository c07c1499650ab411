// Stand-in for the game, which is a host program and is not rebuilt here. It answers LAN pings
// and connect requests over UDP as the companion app's ServerFinder expects, connects back to the
// app's websocket, runs the app's commands against a small world of its own (World.cs), does the
// game's half of the key exchange, and sends the events the app subscribed to when its state
// changes. Started from Program.cs, or inside a test.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class GameOptions
    {
        public int Port = 19132;
        public string Name = "Classroom world";
        public string Version = "1.14.0";
        public bool Refuse;
        public uint Protocol = 0x01020000;
        public bool Edu = true;
        public bool Host = true;
        public string Tenant = "tenant-1";
        public bool ClientInfoFails;
    }

    public class Game : IDisposable
    {
        public const int CheatsDisabled = -2147483641;
        public const int ExecutionFail = -2147352576;

        static readonly byte[] sOfflineId = { 0x00, 0xFF, 0xFF, 0x00, 0xFE, 0xFE, 0xFE, 0xFE, 0xFD, 0xFD, 0xFD, 0xFD, 0x12, 0x34, 0x56, 0x78 };
        const byte IdUnconnectedPing = 1, IdUnconnectedPong = 28, IdOutOfBand = 13, IdConnectRequest = 137;

        public GameOptions Options { get; }
        public World World { get; } = new World();
        /// <summary>Every command is refused as with cheats off while this is set.</summary>
        public bool CheatsOff { get; set; }
        /// <summary>The app's user is no operator while this is set, so listd fails.</summary>
        public bool NotOperator { get; set; }
        public Action<string> Log { get; set; } = Console.WriteLine;
        public bool Connected { get { return mSocket != null && mSocket.State == WebSocketState.Open; } }
        public bool Encrypted { get { return mCrypto != null; } }
        public string LastRoleToken { get; private set; }
        public int EncryptedMessages { get; private set; }
        /// <summary>The events the app is subscribed to.</summary>
        public string[] Subscribed { get { lock (mSubscribed) return mSubscribed.ToArray(); } }
        /// <summary>Every command line the app sent, in order.</summary>
        public System.Collections.Concurrent.ConcurrentQueue<string> CommandLines { get; } = new System.Collections.Concurrent.ConcurrentQueue<string>();

        private readonly ulong mGuid = (ulong)new Random().Next() << 16;
        private readonly UdpClient mUdp;
        private readonly CancellationTokenSource mStop = new CancellationTokenSource();
        private readonly SemaphoreSlim mSendLock = new SemaphoreSlim(1, 1);
        private readonly HashSet<string> mSubscribed = new HashSet<string>();
        private ClientWebSocket mSocket;
        private GameCrypto mCrypto;
        private HashSet<(int, int)> mLoaded = new HashSet<(int, int)>();

        public Game(GameOptions options)
        {
            Options = options;
            mUdp = new UdpClient(new IPEndPoint(IPAddress.Any, options.Port)) { EnableBroadcast = true };
            Task.Run(ListenUdp);
        }

        public void Dispose()
        {
            mStop.Cancel();
            mUdp.Dispose();
            mSocket?.Abort();
        }

        #region UDP
        async Task ListenUdp()
        {
            while (!mStop.IsCancellationRequested)
            {
                UdpReceiveResult received;
                try { received = await mUdp.ReceiveAsync(); }
                catch (Exception) { if (mStop.IsCancellationRequested) return; continue; }

                var data = received.Buffer;
                if (data.Length == 0)
                    continue;
                if (data[0] == IdUnconnectedPing)
                    SendPong(data, received.RemoteEndPoint);
                else if (data[0] == IdConnectRequest)
                    OnConnectRequest(data, received.RemoteEndPoint);
            }
        }

        void SendPong(byte[] ping, IPEndPoint to)
        {
            int players;
            lock (World) players = World.Players.Count;
            string info = string.Join(";", "MCEE", Options.Name, "390", Options.Version, players, World.MaxPlayers, mGuid);
            var packet = new List<byte> { IdUnconnectedPong };
            packet.AddRange(ping.Skip(1).Take(8));                    // the ping's time
            packet.AddRange(BitConverter.GetBytes(mGuid));
            packet.AddRange(sOfflineId);
            var text = Encoding.UTF8.GetBytes(info);
            packet.Add((byte)(text.Length >> 8));
            packet.Add((byte)text.Length);
            packet.AddRange(text);
            mUdp.Send(packet.ToArray(), packet.Count, to);
        }

        void OnConnectRequest(byte[] data, IPEndPoint from)
        {
            const int addressStart = 1 + 16, addressSize = 45;
            if (data.Length < addressStart + addressSize)
                return;
            string address = Encoding.ASCII.GetString(data, addressStart, addressSize).TrimEnd('\0');
            LastRoleToken = Encoding.ASCII.GetString(data, addressStart + addressSize, data.Length - addressStart - addressSize);
            Log("connect request: " + address + " token " + LastRoleToken);

            if (Options.Refuse)
            {
                var failure = new List<byte> { IdOutOfBand };
                failure.AddRange(sOfflineId);
                mUdp.Send(failure.ToArray(), failure.Count, from);
                return;
            }
            if (mSocket == null)   // the app repeats its request until this one connects
                Connect(address.Replace('|', ':'));
        }

        /// <summary>Connects to the app's websocket at IP:PORT, as the game's /connect does.</summary>
        public void Connect(string endpoint)
        {
            var socket = new ClientWebSocket();
            socket.Options.AddSubProtocol("text");
            mSocket = socket;
            Task.Run(() => RunSession(socket, new Uri("ws://" + endpoint)));
        }

        /// <summary>Drops the connection without a close handshake.</summary>
        public void Drop()
        {
            mSocket?.Abort();
        }
        #endregion

        #region Websocket
        async Task RunSession(ClientWebSocket socket, Uri uri)
        {
            try
            {
                await socket.ConnectAsync(uri, mStop.Token);
                Log("connected to " + uri);
                var buffer = new byte[1 << 16];
                while (socket.State == WebSocketState.Open)
                {
                    var message = new List<byte>();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), mStop.Token);
                        message.AddRange(new ArraySegment<byte>(buffer, 0, result.Count));
                    } while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }
                    string text;
                    if (result.MessageType == WebSocketMessageType.Binary && mCrypto != null)
                    {
                        text = mCrypto.Decrypt(message.ToArray());
                        EncryptedMessages++;
                    }
                    else
                        text = Encoding.UTF8.GetString(message.ToArray());
                    await Handle(JObject.Parse(text));
                }
            }
            catch (Exception e)
            {
                Log("session ended: " + e.Message);
            }
            finally
            {
                Log("disconnected");
                lock (mSubscribed) mSubscribed.Clear();
                if (mSocket == socket)
                {
                    mCrypto = null;
                    mSocket = null;
                }
                socket.Dispose();
            }
        }

        async Task Send(JObject message, bool plain = false)
        {
            var socket = mSocket;
            if (socket == null)
                return;
            await mSendLock.WaitAsync();
            try
            {
                string text = message.ToString(Formatting.None);
                if (mCrypto != null && !plain)
                    await socket.SendAsync(new ArraySegment<byte>(mCrypto.Encrypt(text)), WebSocketMessageType.Binary, true, CancellationToken.None);
                else
                    await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e)
            {
                Log("send failed: " + e.Message);
            }
            finally
            {
                mSendLock.Release();
            }
        }

        async Task Handle(JObject request)
        {
            string purpose = (string)request["header"]?["messagePurpose"];
            Log("request: " + request.ToString(Formatting.None));
            if (purpose == "subscribe" || purpose == "unsubscribe")
            {
                string name = (string)request["body"]?["eventName"];
                lock (mSubscribed)
                {
                    if (purpose == "subscribe") mSubscribed.Add(name); else mSubscribed.Remove(name);
                }
                return;
            }
            if (purpose != "commandRequest")
                return;

            string requestId = (string)request["header"]["requestId"];
            string commandLine = ((string)request["body"]?["commandLine"] ?? "").Trim().TrimStart('/');
            var reply = new JObject { ["statusCode"] = 0 };
            var events = new List<Action>();
            string replyPurpose = "commandResponse";
            bool closeAfter = false;
            CommandLines.Enqueue(commandLine);
            try
            {
                if (CheatsOff && commandLine != "closewebsocket")
                    throw new CommandException(CheatsDisabled, "Cheats are not enabled in this world.");
                if (commandLine.StartsWith("enableencryption"))
                {
                    var args = commandLine.Split('"');
                    var crypto = new GameCrypto();
                    reply["publicKey"] = crypto.Complete(args[1], args[3]);
                    replyPurpose = "ws:encrypt";
                    await Send(Reply(requestId, replyPurpose, reply), plain: true);
                    mCrypto = crypto;
                    return;
                }
                lock (World)
                {
                    RunCommand(commandLine, reply, events);
                }
                closeAfter = commandLine == "closewebsocket";
            }
            catch (CommandException e)
            {
                reply["statusCode"] = e.Code;
                reply["statusMessage"] = e.Message;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                reply["statusCode"] = ExecutionFail;
                reply["statusMessage"] = "Syntax error: " + commandLine;
            }

            await Send(Reply(requestId, replyPurpose, reply));
            foreach (var send in events)
                send();
            if (closeAfter && mSocket != null)
                await mSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }

        static JObject Reply(string requestId, string purpose, JObject body)
        {
            return new JObject
            {
                ["header"] = new JObject { ["requestId"] = requestId, ["messagePurpose"] = purpose, ["version"] = 1, ["messageType"] = "commandResponse" },
                ["body"] = body,
            };
        }
        #endregion

        #region Commands
        class CommandException : Exception
        {
            public int Code { get; }
            public CommandException(int code, string message) : base(message) { Code = code; }
        }

        GamePlayer Player(string name)
        {
            return World.Find(name) ?? throw new CommandException(ExecutionFail, "No targets matched selector: " + name);
        }

        List<GamePlayer> Targets(string selector)
        {
            // Only "@a" and exact player names are accepted here. Other selectors such as @p, @r
            // or @s fail with "No targets matched selector", whereas the game resolves them.
            return selector == "@a" ? World.Players.ToList() : new List<GamePlayer> { Player(selector) };
        }

        void RunCommand(string line, JObject reply, List<Action> events)
        {
            var args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string command = args.Length > 0 ? args[0] : "";
            var host = World.Host;
            switch (command)
            {
                case "geteduclientinfo":
                    if (Options.ClientInfoFails)
                        throw new CommandException(ExecutionFail, "Unknown command: geteduclientinfo");
                    reply["tenantId"] = Options.Tenant;
                    reply["clientuuid"] = host?.Id ?? "";
                    reply["userId"] = "user-" + (host?.Name ?? "");
                    reply["playersessionuuid"] = Guid.NewGuid().ToString();
                    reply["isHost"] = Options.Host;
                    reply["isEdu"] = Options.Edu;
                    reply["companionProtocolVersion"] = Options.Protocol;
                    break;
                case "geteduserverinfo":
                    reply["companionProtocolVersion"] = Options.Protocol;
                    break;
                case "listd":
                    if (NotOperator)
                        throw new CommandException(ExecutionFail, "You do not have permission to use this command.");
                    reply["currentPlayerCount"] = World.Players.Count;
                    reply["maxPlayerCount"] = World.MaxPlayers;
                    reply["players"] = string.Join(", ", World.Players.Select(p => p.Name));
                    var details = new JObject
                    {
                        ["command"] = "listd",
                        ["result"] = new JArray(World.Players.Select(p => new JObject { ["color"] = p.Color, ["name"] = p.Name, ["randomId"] = 0, ["uuid"] = p.Id })),
                    };
                    reply["details"] = "###* " + details.ToString(Formatting.None) + " *###";
                    break;
                case "querytarget":
                    reply["details"] = new JArray(Targets(args[1]).Select(p => new JObject
                    {
                        ["uniqueId"] = p.Id, ["yRot"] = p.YRot, ["dimension"] = p.Dimension,
                        ["position"] = new JObject { ["x"] = p.X, ["y"] = p.Y, ["z"] = p.Z },
                    })).ToString(Formatting.None);
                    break;
                case "getchunks":
                    reply["data"] = new JArray(World.LoadedChunks().Select(c => new JArray(c.Item1, c.Item2))).ToString(Formatting.None);
                    break;
                case "getchunkdata":
                    reply["data"] = World.ChunkData(int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4]));
                    break;
                case "time":
                    if (args[1] == "set")
                    {
                        World.Time = int.Parse(args[2]);
                        reply["statusMessage"] = "Set the time to " + World.Time;
                        break;
                    }
                    int value = args[2] == "daytime" ? World.Time % 24000 : args[2] == "day" ? World.Time / 24000 : World.Time;
                    reply["body"] = args[2] + " is " + value;
                    reply["data"] = value;
                    break;
                case "gamerule":
                    if (args.Length == 3)
                    {
                        if (!World.Rules.ContainsKey(args[1]))
                            throw new CommandException(ExecutionFail, "Unknown game rule: " + args[1]);
                        // In this stub every rule value must parse as a bool, so an integer value
                        // fails as a syntax error. In the game, integer game rules accept numbers.
                        World.Rules[args[1]] = bool.Parse(args[2]);
                        reply["statusMessage"] = "Game rule " + args[1] + " has been updated to " + args[2];
                        break;
                    }
                    var rules = new JObject();
                    foreach (var rule in World.Rules.Where(r => args.Length == 1 || r.Key == args[1]))
                        rules[rule.Key] = rule.Value;
                    reply["details"] = rules.ToString(Formatting.None);
                    break;
                case "globalpause":
                    if (args.Length > 1) World.Paused = bool.Parse(args[1]);
                    reply["isPaused"] = World.Paused;
                    break;
                case "immutableworld":
                    if (args.Length > 1) World.Immutable = bool.Parse(args[1]);
                    reply["value"] = World.Immutable;
                    break;
                case "ability":
                    var target = Player(args[1]);
                    if (args.Length == 4)
                    {
                        bool on = bool.Parse(args[3]);
                        if (args[2] == "mute") target.Muted = on;
                        else if (args[2] == "mayfly") target.MayFly = on;
                        else if (args[2] == "worldbuilder") target.WorldBuilder = on;
                        else throw new CommandException(ExecutionFail, "Unknown ability: " + args[2]);
                        reply["statusMessage"] = "Ability " + args[2] + " set for " + target.Name;
                        break;
                    }
                    reply["details"] = new JObject { ["mute"] = target.Muted, ["mayfly"] = target.MayFly, ["worldbuilder"] = target.WorldBuilder }.ToString(Formatting.None);
                    break;
                case "getspawnpoint":
                    reply["details"] = new JArray(Targets(args[1]).Select(p => new JObject
                    {
                        ["playerId"] = p.Id, ["position"] = new JObject { ["x"] = p.SpawnX, ["y"] = p.SpawnY, ["z"] = p.SpawnZ },
                    })).ToString(Formatting.None);
                    break;
                case "getfixedinv":
                    reply["details"] = new JArray(World.FixedInventory.Select(i => new JObject { ["name"] = i.Key, ["aux"] = i.Value })).ToString(Formatting.None);
                    break;
                case "setfixedinvslots":
                    World.FixedInventorySlots = int.Parse(args[1]);
                    while (World.FixedInventory.Count > World.FixedInventorySlots)
                        World.FixedInventory.RemoveAt(World.FixedInventory.Count - 1);
                    reply["statusMessage"] = "Fixed inventory has " + World.FixedInventorySlots + " slots";
                    break;
                case "setfixedinvslot":
                    int slot = int.Parse(args[1]);
                    if (slot < 1 || slot > World.FixedInventorySlots)
                        throw new CommandException(ExecutionFail, "Slot " + slot + " is out of range");
                    while (World.FixedInventory.Count < slot)
                        World.FixedInventory.Add(new KeyValuePair<string, int>("air", 0));
                    World.FixedInventory[slot - 1] = new KeyValuePair<string, int>(args[2], int.Parse(args[3]));
                    reply["statusMessage"] = "Slot " + slot + " holds " + args[2];
                    break;
                case "tp":
                    var moved = Targets(args[1]);
                    float x = float.Parse(args[2], CultureInfo.InvariantCulture), y = float.Parse(args[3], CultureInfo.InvariantCulture), z = float.Parse(args[4], CultureInfo.InvariantCulture);
                    foreach (var p in moved)
                    {
                        p.X = x + 0.5f; p.Y = y; p.Z = z + 0.5f;
                        events.Add(TransformEvent(p));
                    }
                    events.Add(ChunkEvents());
                    reply["statusMessage"] = "Teleported " + string.Join(", ", moved.Select(p => p.Name));
                    break;
                case "say":
                    events.Add(MessageEvent("say", host?.Name ?? "Server", null, line.Substring(4)));
                    reply["statusMessage"] = "";
                    break;
                case "tell":
                case "w":
                case "msg":
                    var to = Player(args[1]);
                    events.Add(MessageEvent("tell", host?.Name ?? "Server", to.Name, string.Join(" ", args.Skip(2))));
                    reply["statusMessage"] = "You whisper to " + to.Name;
                    break;
                case "weather":
                    World.Weather = args[1];
                    reply["statusMessage"] = "Changing to " + args[1] + " weather";
                    break;
                case "op":
                case "deop":
                    // The stub only echoes a message here and changes no permission; in the game,
                    // op and deop grant or remove operator status. NotOperator is changed only
                    // through the console's "op on|off".
                    reply["statusMessage"] = (command == "op" ? "Opped: " : "De-opped: ") + Player(args[1]).Name;
                    break;
                case "kill":
                    foreach (var p in Targets(args[1]))
                    {
                        p.X = p.SpawnX; p.Y = p.SpawnY; p.Z = p.SpawnZ;
                        events.Add(TransformEvent(p));
                    }
                    reply["statusMessage"] = "Killed " + args[1];
                    break;
                case "closewebsocket":
                    break;
                default:
                    throw new CommandException(ExecutionFail, "Unknown command: " + command);
            }
        }
        #endregion

        #region Events
        bool IsSubscribed(string name)
        {
            lock (mSubscribed) return mSubscribed.Contains(name);
        }

        void SendEvent(string name, JObject body)
        {
            if (!IsSubscribed(name))
                return;
            body["eventName"] = name;
            var message = new JObject
            {
                ["header"] = new JObject { ["requestId"] = Guid.Empty.ToString(), ["messagePurpose"] = "event", ["version"] = 1, ["messageType"] = "event", ["eventName"] = name },
                ["body"] = body,
            };
            Send(message).Wait();
        }

        static JObject PlayerJson(GamePlayer p)
        {
            return new JObject
            {
                ["Name"] = p.Name, ["ID"] = p.Id, ["Color"] = p.Color, ["YRot"] = p.YRot, ["Dimension"] = p.Dimension,
                ["position"] = new JObject { ["X"] = p.X, ["Y"] = p.Y, ["Z"] = p.Z },
            };
        }

        Action TransformEvent(GamePlayer p)
        {
            var player = PlayerJson(p);
            return () => SendEvent("PlayerTransform", new JObject { ["player"] = player });
        }

        Action MessageEvent(string type, string sender, string receiver, string message)
        {
            return () => SendEvent("PlayerMessage", new JObject { ["type"] = type, ["sender"] = sender, ["receiver"] = receiver, ["message"] = message });
        }

        /// <summary>Loaded and unloaded events for the chunks that players' moves changed.</summary>
        Action ChunkEvents()
        {
            var now = World.LoadedChunks();
            var loaded = now.Except(mLoaded).ToList();
            var unloaded = mLoaded.Except(now).ToList();
            mLoaded = now;
            return () =>
            {
                foreach (var c in loaded)
                    SendEvent("ChunkLoaded", ChunkBody(c.Item1, c.Item2));
                foreach (var c in unloaded)
                    SendEvent("ChunkUnloaded", ChunkBody(c.Item1, c.Item2));
            };
        }

        static JObject ChunkBody(int x, int z)
        {
            return new JObject { ["chunk"] = new JObject { ["dimension"] = 0, ["x"] = x, ["z"] = z } };
        }
        #endregion

        #region Console and test actions
        public GamePlayer Join(string name)
        {
            GamePlayer player;
            Action chunks;
            lock (World)
            {
                player = World.Join(name);
                chunks = ChunkEvents();
            }
            SendEvent("PlayerJoin", new JObject { ["player"] = PlayerJson(player) });
            chunks();
            return player;
        }

        public void Leave(string name)
        {
            GamePlayer player;
            Action chunks;
            lock (World)
            {
                player = World.Find(name);
                if (player == null)
                    return;
                World.Players.Remove(player);
                chunks = ChunkEvents();
            }
            SendEvent("PlayerLeave", new JObject { ["player"] = new JObject { ["Name"] = player.Name, ["ID"] = player.Id } });
            chunks();
        }

        public void Chat(string name, string message)
        {
            MessageEvent("chat", name, null, message)();
        }

        /// <summary>Builds a column up by some blocks, which changes its chunk.</summary>
        public void Build(int x, int z, int blocks)
        {
            lock (World)
            {
                World.Built.TryGetValue((x, z), out int built);
                World.Built[(x, z)] = built + blocks;
            }
            SendEvent("ChunkChanged", ChunkBody((int)Math.Floor(x / 16.0), (int)Math.Floor(z / 16.0)));
        }

        public void EndRound()
        {
            SendEvent("MultiplayerRoundEnd", new JObject { ["properties"] = new JObject { ["RoundId"] = Guid.NewGuid().ToString() } });
        }

        /// <summary>
        /// join NAME, leave NAME, chat NAME TEXT, build X Z BLOCKS, end, cheats on|off, op on|off,
        /// connect IP:PORT, drop.
        /// </summary>
        public void RunConsoleLine(string line)
        {
            var args = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0)
                return;
            switch (args[0])
            {
                case "join": Join(args[1]); break;
                case "leave": Leave(args[1]); break;
                case "chat": Chat(args[1], args.Length > 2 ? args[2] : ""); break;
                case "build":
                    var xyz = line.Split(' ');
                    Build(int.Parse(xyz[1]), int.Parse(xyz[2]), int.Parse(xyz[3]));
                    break;
                case "end": EndRound(); break;
                case "connect": Connect(args[1]); break;
                case "drop": Drop(); break;
                case "cheats": CheatsOff = args[1] == "off"; break;
                case "op": NotOperator = args[1] == "off"; break;
                default: Log("unknown console command: " + line); break;
            }
        }
        #endregion
    }
}
