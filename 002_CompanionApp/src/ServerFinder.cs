/*
 * Finds servers on the local network over UDP and sends them websocket connection requests.
 * StartSearch starts a listener task and a one-second timer; each tick ages the known servers,
 * drops those past the timeout, and pings every subnet broadcast address plus saved hosts from one
 * socket, whose pongs the listener parses into Server records kept per display hostname and
 * reported through the found, update and lost callbacks. RequestConnection resends a request
 * packet to one host until the API reports a connection, the host answers with a failure packet,
 * or ten seconds pass. The timer, listener, DNS tasks and callers share state under two mutexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CompanionApp.Properties;

namespace CompanionApp
{
    public class ServerFinder
    {
        /// <summary>
        /// Hostname holds the sender's IP text, or the name the user typed when that IP came from a
        /// saved server; HostGuid is zero when the pong omits it.
        /// </summary>
        public class Server
        {
            public string Hostname { get; set; }
            public string Identifier { get; set; }
            public string Name { get; set; }
            public int Protocol { get; set; }
            public string AppVersion { get; set; }
            public int Players { get; set; }
            public int MaxPlayers { get; set; }
            public ulong HostGuid { get; set; }
        }

        public enum ConnectStatus
        {
            Connecting,
            Connected,
            FailedToRequest,
            Rejected,
            Timeout,
            ThisOutOfDate,
            MinecraftOutOfDate,
            FailedGetInfo
        }

        private class ActiveServer
        {
            public ActiveServer(Server server)
            {
                Active = server;
            }

            public Server Active { get; set; }
            /// <summary>
            /// Seconds since the last pong: each timer tick adds one period and each pong resets it
            /// to zero.
            /// </summary>
            public float StaleSeconds { get; set; }
        }

        public class KnownServer
        {
            public KnownServer(string hostname, int port)
            {
                Hostname = hostname;
                Port = port;
            }

            public string Hostname { get; private set; }
            public int Port { get; private set; }
        }

        /// <summary>
        /// Field positions in the semicolon-separated pong payload; Count is seven, and HostGuid is
        /// the only optional field.
        /// </summary>
        private enum PongInfo
        {
            ServerIdentifier,
            Name,
            Protocol,
            AppVersion,
            Players,
            MaxPlayers,
            HostGuid,
            Count
        }

        private Action<Server> mOnServerFound;
        private Action<Server> mOnServerUpdate;
        private Action<Server> mOnServerLost;
        /// <summary>
        /// Bound to an ephemeral port in the constructor; pings and connection requests leave from
        /// it, so replies arrive on the same socket that Listen reads.
        /// </summary>
        private UdpClient mClient = new UdpClient();
        private CancellationTokenSource mSearchingCancel = new CancellationTokenSource();
        /// <summary>
        /// Keyed by display hostname, which is the sender IP unless mIpToHostname maps it to a
        /// saved name.
        /// </summary>
        private Dictionary<string, ActiveServer> mActiveServers = new Dictionary<string, ActiveServer>();
        /// <summary>
        /// mBroadcastAddrs is rebuilt before every ping from the interfaces plus mKnownAddrs, so
        /// only mKnownAddrs keeps saved hosts across rebuilds.
        /// </summary>
        private List<IPEndPoint> mBroadcastAddrs = new List<IPEndPoint>();
        private List<IPEndPoint> mKnownAddrs = new List<IPEndPoint>();
        private Dictionary<string, string> mIpToHostname = new Dictionary<string, string>();
        /// <summary>
        /// Random per instance; sent in every ping and failure acknowledgement.
        /// </summary>
        private Guid mGuid = Guid.NewGuid();

        /// <summary>
        /// Written by the connect attempt, OnConnected and HandleConnectFailure; only the
        /// Connecting state is moved to Connected or Rejected.
        /// </summary>
        ConnectStatus mConnectStatus = ConnectStatus.Connecting;
        CancellationTokenSource mConnectCancel = new CancellationTokenSource();

        /// <summary>
        /// The first guards mActiveServers and mIpToHostname, the second the address lists and
        /// every send on mClient. Where both are held, the address mutex is taken first.
        /// </summary>
        Mutex mActiveServersMutex = new Mutex();
        Mutex mBroadcastAddrsMutex = new Mutex();

        /// <summary>
        /// Fixed marker copied into every outgoing packet by AppendOfflineId.
        /// </summary>
        static readonly byte[] sOfflineMessageDataId = new byte[]
            {0x00, 0xFF, 0xFF, 0x00, 0xFE, 0xFE, 0xFE, 0xFE, 0xFD, 0xFD, 0xFD, 0xFD, 0x12, 0x34, 0x56, 0x78};

        private const byte sIdUnconnectedPing = 1;
        private const byte sIdUnconnectedPong = 28;
        private const byte sIdOutOfBandInternal = 13;
        private const byte sIdRequestWebsocketConnection = 137;
        private const byte sIdAckFailedWebsocketRequest = 138;
        private const int sMCPort = 19132;
        /// <summary>
        /// Length the address string is padded to with null characters in the connection request.
        /// </summary>
        private const int sMaxAddressStringSize = 45;
        private const float sPingPeriodSeconds = 1f;
        /// <summary>
        /// Stale limit in seconds; see CheckForStaleServers for the effective delay.
        /// </summary>
        private const float sServerTimeout = 5f;
        private const float sConnectRequestTimeoutSeconds = 10f;
        private const float sConnectRequestResendIntervalSeconds = 1f;
        private const string sServerIdentifier = "MCEE";

        private System.Threading.Timer mPingTimer;
        private MCAPI mAPI;
        private string mExpectedAddress;

        #region Public API

        public ServerFinder(MCAPI api)
        {
            mAPI = api;
            mClient.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
            api.ClientConnected += OnConnected;
        }

        ~ServerFinder()
        {
            mAPI.ClientConnected -= OnConnected;
        }

        void OnConnected(object sender, MCAPI.ClientConnectedEventArgs args)
        {
            // Only a pending attempt moves to Connected; cancelling ends the resend loop early so
            // AttemptConnection reports the status.
            if(mConnectStatus == ConnectStatus.Connecting)
            {
                mConnectStatus = ConnectStatus.Connected;
                //We should never get here with a null cancellation token
                mConnectCancel.Cancel();
            }
        }

        /// <summary>
        /// Starts a loop to search for servers.
        /// </summary>
        /// <param name="callbackFound">callback will be called when a new server is found.</param>
        /// <param name="callbackUpdate">callback will be called when data for an existing server is updated.</param>
        /// <param name="callbackLost">callback will be called when a server is considered lost (timed out or removed).</param>
        /// <param name="knownServers">Hosts to always consider when searching.</param>
        public void StartSearch(Action<Server> callbackFound, Action<Server> callbackUpdate,
            Action<Server> callbackLost, List<KnownServer> knownServers)
        {
            // A search stopped earlier starts again with a fresh token.
            if (mSearchingCancel.IsCancellationRequested)
            {
                mSearchingCancel = new CancellationTokenSource();
            }
            // Handlers are combined, so calling StartSearch again adds more; StopSearch replaces
            // them with empty delegates.
            this.mOnServerFound += callbackFound;
            this.mOnServerUpdate += callbackUpdate;
            this.mOnServerLost += callbackLost;
            StoreBroadcastAddrs();

            // Saved hosts are resolved on background tasks, so the first pings may go out before
            // they are in mKnownAddrs.
            StoreKnownAddrs(knownServers);

            Task.Run(() => { Listen(); }, mSearchingCancel.Token);
            // Due time zero makes the first stale check and ping run immediately, then once per
            // period.
            mPingTimer = new System.Threading.Timer(OnTimer, null, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(sPingPeriodSeconds));
        }

        public void RemoveServer(KnownServer server)
        {
            // Writer the hostname back to IP so we can remove it
            // from the list in broadcast addrs

            mBroadcastAddrsMutex.WaitOne();

            IPAddress myIpAddress;
            // Reverses the hostname to its cached IP; when none is cached the hostname is parsed
            // as given, which works for servers already keyed by their bare IP.
            string ipString = CachedIpFromHostname(server.Hostname);
            if(IPAddress.TryParse(ipString, out myIpAddress))
            {
                // Removing from mKnownAddrs is what keeps it gone, since mBroadcastAddrs is
                // rebuilt from it before the next ping.
                mKnownAddrs.Remove(new IPEndPoint(myIpAddress, server.Port));
                mBroadcastAddrs.Remove(new IPEndPoint(myIpAddress, server.Port));
            }

            mBroadcastAddrsMutex.ReleaseMutex();

            mActiveServersMutex.WaitOne();

            // The active entry and name mapping go too, so a later pong from that IP, if any, is
            // treated as a new server under its bare IP.
            mActiveServers.Remove(server.Hostname);
            mIpToHostname.Remove(ipString);

            mActiveServersMutex.ReleaseMutex();
        }

        public void RequestConnection(string hostname, int port, string roleGuid, Action<ConnectStatus> callback)
        {
            AttemptConnection(hostname, port, roleGuid, callback);
        }

        public void StopSearch()
        {
            // The cancelled token makes the next OnTimer tick clear its reference and return;
            // Change(-1, -1) disables further ticks.
            mSearchingCancel.Cancel();
            mPingTimer.Change(-1, -1);
            mPingTimer = null;
            // No-op delegates instead of null, so a pong already being handled invokes nothing
            // rather than throwing.
            mOnServerFound = delegate { };
            mOnServerUpdate = delegate { };
            mOnServerLost = delegate { };
        }

        public void AddServer(KnownServer server)
        {
            // Use a background thread to add them so the network request
            // doesn't hang the UI thread.
            Task.Run(() =>
            {
                AddFromKnown(server);
            });
        }
        #endregion

        #region Networking Private
        async void AttemptConnection(string hostname, int port, string roleGuid, Action<ConnectStatus> callback)
        {
            mConnectStatus = ConnectStatus.Connecting;
            // A new token per attempt, which OnConnected and HandleConnectFailure cancel through
            // the field.
            mConnectCancel = new CancellationTokenSource();

            // A port of 0 falls back to sMCPort.
            if(port == 0)
            {
                port = sMCPort;
            }
            IPAddress addr = ResolveIp(hostname);

            //For some reason this isn't stored correctly in IPAddress.Any
            string ipAddr = mAPI.LookupMyIPv4();
            // The local IPv4 address from the API is written into the request packet; without it,
            // or without a resolvable host, the attempt fails before sending.
            IPAddress myIp = ipAddr == null ? null : IPAddress.Parse(ipAddr);

            if(addr == null || myIp == null)
            {
                callback(ConnectStatus.FailedToRequest);
                return;
            }

            IPEndPoint expectedSender = new IPEndPoint(addr, port);
            // Stored as text for ShouldAccept, which the API is given for the duration of the
            // attempt and which matches only this address.
            mExpectedAddress = expectedSender.Address.ToString();

            mAPI.RegisterShouldAccept(ShouldAccept);

            List<byte> packet = CreateConnectRequestPacket(roleGuid, myIp);
            if(packet == null)
            {
                PostLog("Failed to create connection request packet");
                callback(ConnectStatus.FailedToRequest);
                return;
            }

            var buffer = packet.ToArray();
            // Waits until OnConnected or HandleConnectFailure cancels the token or the timeout
            // passes; the status each of those sets is what the callback receives.
            await SendConnectionRequestPacket(buffer, expectedSender, mConnectCancel.Token);

            mAPI.UnregisterShouldAccept(ShouldAccept);
            callback(mConnectStatus);
        }

        bool ShouldAccept(string address)
        {
            return address == mExpectedAddress;
        }

        async Task SendConnectionRequestPacket(byte[] packet, IPEndPoint ep, CancellationToken cancel)
        {
            float elapsed = 0;
            // Trace: a send, then a one-second wait, ten times; with no cancel, elapsed reaches 10
            // after the tenth wait and the loop ends.
            while(!cancel.IsCancellationRequested && elapsed < sConnectRequestTimeoutSeconds)
            {
                //Connection hasn't made any progress so just send our current request again
                SendTo(ep, packet);
                // The delay is not given the token, so a cancel is only noticed after the current
                // wait ends.
                await Task.Delay(TimeSpan.FromSeconds(sConnectRequestResendIntervalSeconds));
                //We don't very granular control with the cancellation, but it doesn't really matter since we're only confirming we're cancelling.
                elapsed += sConnectRequestResendIntervalSeconds;
            }

            if(elapsed >= sConnectRequestTimeoutSeconds)
            {
                mConnectStatus = ConnectStatus.Timeout;
            }
        }

        /// <summary>
        /// Layout: request id byte, the 16-byte marker, the 45-character padded address, then the
        /// token's characters with no length or terminator.
        /// </summary>
        List<byte> CreateConnectRequestPacket(string tokenPayload, IPAddress myIp)
        {
            List<byte> packet = new List<byte>();
            packet.Add(sIdRequestWebsocketConnection);
            AppendOfflineId(packet);
            AppendSystemAddress(packet, myIp);
            AppendASCIIString(packet, tokenPayload);

            return packet;
        }

        /// <summary>
        /// Each char is cast to its low byte, so only ASCII text survives unchanged.
        /// </summary>
        void AppendASCIIString(List<byte> packet, string str)
        {
            foreach(char c in str)
            {
                packet.Add((byte)c);
            }
        }

        void AppendSystemAddress(List<byte> packet, IPAddress myIp)
        {
            //Since we aren't sure what size the current platform will use for storing IP addresses we're required to serialize
            //into an ipv6 string form.

            //Form = <ip>|<port><null terminated zeroes>
            string ipInfoString = myIp.ToString() + "|" + mAPI.WebSocketPort;
            char terminator = '\0';
            while(ipInfoString.Count() < sMaxAddressStringSize)
            {
                ipInfoString += terminator;
            }
            AppendASCIIString(packet, ipInfoString);
        }

        void AddFromKnown(KnownServer server)
        {
            // DNS resolution runs here on a background task; a name that does not resolve to IPv4
            // is dropped silently.
            IPAddress ip = ResolveIp(server.Hostname);
            if(ip != null)
            {
                mBroadcastAddrsMutex.WaitOne();
                mKnownAddrs.Add(new IPEndPoint(ip, server.Port));
                // Remembering the hostname lets pongs from this IP be shown under the name the
                // user typed. HandlePong reads the map under the active servers mutex.
                mActiveServersMutex.WaitOne();
                mIpToHostname[ip.ToString()] = server.Hostname;
                mActiveServersMutex.ReleaseMutex();
                mBroadcastAddrsMutex.ReleaseMutex();
            }
        }

        string CachedIpFromHostname(string hostname)
        {
            // Falls back to the hostname itself, which covers servers shown under their raw IP.
            string ip = HostnameToIp(hostname);
            if(ip != null)
            {
                return ip;
            }
            return hostname;
        }

        string HostnameToIp(string hostname)
        {
            // Linear reverse search over the IP-to-name map; the first IP mapped to this name
            // wins.
            foreach(KeyValuePair<string, string> entry in mIpToHostname)
            {
                if(entry.Value == hostname)
                {
                    return entry.Key;
                }
            }
            return null;
        }

        IPAddress ResolveIp(string hostname)
        {
            try
            {
                // Only the first IPv4 address is used; DNS errors and bad names give null, as does
                // a name with no IPv4 address.
                foreach(IPAddress addr in Dns.GetHostAddresses(hostname))
                {
                    if(addr.AddressFamily == AddressFamily.InterNetwork)
                    {
                        //Just take the first retult for now
                        return addr;
                    }
                }
            }
            catch(ArgumentException) {}
            catch(SocketException) {}
            return null;
        }

        private void CheckForStaleServers(float secondsElapsed)
        {
            mActiveServersMutex.WaitOne();

            List<ActiveServer> toKill = new List<ActiveServer>();
            foreach(ActiveServer server in mActiveServers.Values)
            {
                // Checked before incrementing: after a pong resets it to 0, ticks raise it to 5
                // and the sixth tick removes the server, so about six seconds without a pong.
                if(server.StaleSeconds >= sServerTimeout)
                {
                    toKill.Add(server);
                }
                server.StaleSeconds += secondsElapsed;
            }

            foreach(ActiveServer server in toKill)
            {
                // Keyed by Active.Hostname, the same display name HandlePong used as the key.
                mActiveServers.Remove(server.Active.Hostname);
                //Don't remove from mIpToHostname, KnownServers can return

            }

            mActiveServersMutex.ReleaseMutex();
            //Don't want to call this with the mutex locked since it calls removeserver
            foreach(ActiveServer server in toKill)
            {
                // Each removed server is reported once, with its last pong data.
                mOnServerLost(server.Active);
            }
        }

        private void OnTimer(Object stateInfo)
        {
            // After StopSearch the tick only drops the timer reference.
            if(mSearchingCancel.IsCancellationRequested)
            {
                mPingTimer = null;
                return;
            }

            // Staleness is aged by the period first, then a new ping goes out.
            CheckForStaleServers(sPingPeriodSeconds);
            SendPing();
        }

        private void StoreBroadcastAddrs()
        {
            // Gets list of interfaces that have a default gateway
            mBroadcastAddrs.Clear();

            foreach(NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                if(n.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties props = n.GetIPProperties();
                    UnicastIPAddressInformationCollection unicast = props.UnicastAddresses;

                    //Skip virtual interfaces
                    if(n.GetIPProperties().GatewayAddresses.Count() == 0)
                    {
                        continue;
                    }

                    foreach(UnicastIPAddressInformation unicastAddr in unicast)
                    {
                        // Only non-loopback IPv4 addresses; each gives its subnet broadcast
                        // address on the default port.
                        if(unicastAddr.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(unicastAddr.Address))
                        {
                            byte[] localmaskBytes = unicastAddr.Address.GetAddressBytes();
                            byte[] rangemaskBytes = unicastAddr.IPv4Mask.GetAddressBytes();

                            byte[] broadcastBytes = new byte[4];
                            for(int i = 0; i < 4; ++i)
                            {
                                broadcastBytes[i] = (byte)(localmaskBytes[i] | ~rangemaskBytes[i]);
                            }
                            mBroadcastAddrs.Add(new IPEndPoint(new IPAddress(broadcastBytes), sMCPort));
                        }
                    }
                }
            }
            // Saved servers are pinged on every rebuild as well.
            mBroadcastAddrs.AddRange(mKnownAddrs);
        }

        private void StoreKnownAddrs(List<KnownServer> known)
        {
            // A null list just means no saved hosts.
            if(known == null)
            {
                return;
            }
            foreach(var addr in known)
            {
                // Each saved host is resolved and added on its own task, in no fixed order.
                AddServer(addr);
            }
        }

        void AppendTimestamp(List<byte> packet)
        {
            //Timestamp, just always use 0
            packet.Add(0);
            packet.Add(0);
            packet.Add(0);
            packet.Add(0);
            packet.Add(0);
            packet.Add(0);
            packet.Add(0);
            packet.Add(0);
        }

        void AppendGuid(List<byte> packet)
        {
            byte[] guid = mGuid.ToByteArray();
            packet.AddRange(guid);
        }

        private void Broadcast(List<byte> packet)
        {
            byte[] asArray = packet.ToArray();
            int packetLen = asArray.Count();
            mBroadcastAddrsMutex.WaitOne();

            //Update our store of possible subnets to send to (in case it changed while we've been active)
            StoreBroadcastAddrs();

            // Broadcast must be enabled on the socket for sends to subnet broadcast addresses.
            mClient.EnableBroadcast = true;
            mClient.MulticastLoopback = false;
            foreach(IPEndPoint ip in mBroadcastAddrs)
            {
                try
                {
                    // A failed send to one address is skipped so the rest still get the ping.
                    mClient.Send(asArray, packetLen, ip);
                }
                catch(SocketException)
                {
                    // Can happen if we accidentally send over seemingly not-available subnet, just ignore it
                }
            }
            mBroadcastAddrsMutex.ReleaseMutex();
        }

        private void SendTo(IPEndPoint endpoint, byte[] buffer)
        {
            // Takes the address mutex too, so these sends never interleave with a broadcast round
            // on mClient.
            mBroadcastAddrsMutex.WaitOne();
            try
            {
                mClient.Send(buffer, buffer.Count(), endpoint);
            }
            catch(SocketException)
            {
                // See above
            }
            mBroadcastAddrsMutex.ReleaseMutex();
        }

        private void SendTo(IPEndPoint endpoint, List<byte> packet)
        {
            SendTo(endpoint, packet.ToArray());
        }

        /// <summary>
        /// Loops with no exit: one datagram per iteration, dispatched on its first byte, with other
        /// ids dropped. Any exception, including parse errors from HandlePong, is logged and the
        /// loop continues.
        /// </summary>
        private async void Listen()
        {
            while(true)
            {
                try
                {
                    UdpReceiveResult received = await mClient.ReceiveAsync();

                    if(received.Buffer.Count() == 0)
                    {
                        continue;
                    }

                    switch(received.Buffer[0])
                    {
                    case sIdOutOfBandInternal:
                        HandleConnectFailure(received.Buffer, received.RemoteEndPoint);
                        break;
                    case sIdUnconnectedPong:
                        HandlePong(received.Buffer, received.RemoteEndPoint);
                        break;
                    }
                }
                catch(Exception e)
                {
                    PostLog("UDP Listener exception: " + e.Message);
                }
            }
        }
        #endregion

        #region Networking Packets
        void AppendOfflineId(List<byte> packet)
        {
            foreach(byte b in sOfflineMessageDataId)
            {
                packet.Add(b);
            }
        }

        private void SendPing()
        {
            // Ping layout: id byte, 8 zero timestamp bytes, the 16-byte marker and the 16 GUID
            // bytes, 41 in all.
            List<byte> packet = new List<byte>(37);
            packet.Add(sIdUnconnectedPing);
            AppendTimestamp(packet);
            AppendOfflineId(packet);
            AppendGuid(packet);
            Broadcast(packet);
        }

        void HandleConnectFailure(byte[] received, IPEndPoint sender)
        {
            // Any out-of-band packet, from any sender, counts as a rejection while an attempt is
            // pending; otherwise only the acknowledgement is sent.
            if(mConnectStatus == ConnectStatus.Connecting)
            {
                mConnectStatus = ConnectStatus.Rejected;
                //Should never have a null token in this state
                mConnectCancel.Cancel();
            }

            //Still want to do this just for proper behavior at the backend in case the game's timeout is shorter
            List<byte> packet = new List<byte>();
            // Acknowledgement: ack id, the marker and this instance's GUID, sent back to the
            // sender.
            packet.Add(sIdAckFailedWebsocketRequest);
            AppendOfflineId(packet);
            AppendGuid(packet);

            SendTo(sender, packet);
        }

        private void HandlePong(byte[] received, IPEndPoint sender)
        {
            // Make sure it's greater than the header
            if(received.Count() < 35)
            {
                // Datagrams shorter than 35 bytes are ignored; the UTF-8 payload starts right
                // after those 35 bytes.
                return;
            }

            // Turn the UTF8 data back into our expected messages
            string payload = Encoding.UTF8.GetString(received, 35, received.Count() - 35);

            var split = payload.Split(';');
            // At least six fields are needed, Count minus the optional HostGuid, as in
            // identifier;name;protocol;version;players;max players; a seventh gives the host GUID.
            if(split.Count() < (int)PongInfo.Count - 1)
            {
                return;
            }

            Server info = new Server();
            info.Identifier = split[(int)PongInfo.ServerIdentifier];
            info.Name = split[(int)PongInfo.Name];
            // A non-numeric field throws here, before any mutex is taken; Listen logs it and the
            // pong is dropped.
            info.Protocol = int.Parse(split[(int)PongInfo.Protocol]);
            info.AppVersion = split[(int)PongInfo.AppVersion];
            info.Players = int.Parse(split[(int)PongInfo.Players]);
            info.MaxPlayers = int.Parse(split[(int)PongInfo.MaxPlayers]);
            //Optional paramater added in 0.3.0
            if(split.Count() > (int)PongInfo.HostGuid)
            {
                info.HostGuid = ulong.Parse(split[(int)PongInfo.HostGuid]);
            }
            else
            {
                info.HostGuid = 0;
            }
            // The sender IP is the default display name and key.
            info.Hostname = sender.Address.ToString();

            // Pongs with another identifier or an empty name are dropped before locking.
            if(info.Identifier != sServerIdentifier || info.Name == "")
            {
                // Not an MCEE server, so ignore it
                return;
            }

            mActiveServersMutex.WaitOne();

            // Check if we converted the IP address to a hostname for nice display and restore it
            string hostname;
            if(mIpToHostname.TryGetValue(info.Hostname, out hostname))
            {
                info.Hostname = hostname;
            }

            ActiveServer active;
            // A known key refreshes the entry: stale time goes back to zero and the newest data
            // replace the old.
            if(mActiveServers.TryGetValue(info.Hostname, out active))
            {
                active.StaleSeconds = 0;
                active.Active = info;
                // Found and update callbacks run while the active mutex is held.
                mOnServerUpdate(info);

            }
            else
            {
                bool found = false;
                // A new address whose host guid matches a listed server is ignored, so a host
                // reached on two interfaces shows once. Older servers all report a guid of zero,
                // which tells them nothing apart, so each of them is listed. A saved address is
                // kept all the same, so the saved entry shows the server it names.
                foreach(var v in mActiveServers)
                {
                    if(info.HostGuid != 0 && v.Value.Active.HostGuid == info.HostGuid && !mIpToHostname.ContainsKey(sender.Address.ToString()))
                    {
                        found = true;
                        break;
                    }
                }

                if(!found)
                {
                    // Found is reported once per key; later pongs for it take the update path.
                    mActiveServers[info.Hostname] = new ActiveServer(info);
                    mOnServerFound(info);
                }
            }

            mActiveServersMutex.ReleaseMutex();
        }
        #endregion

        private void PostLog(string log)
        {
            // Logging is marshalled to the main thread because PostLog is called from the listener
            // and connect tasks.
            CompanionApp.Get().Platform.CallOnMainThread(() => { CompanionApp.Get().Platform.DebugLog(log); });
        }
    }
}
