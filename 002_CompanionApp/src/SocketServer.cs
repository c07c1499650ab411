using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using vtortola.WebSockets;
using vtortola.WebSockets.Rfc6455;

/// <summary>
/// Hosts a websocket listener on a random port, filters incoming clients by IP, and hands received
/// messages to a caller-supplied synchronized queue for the main thread to consume.
/// </summary>
public class SocketServer
{
    // These can be set by the user
    // they are set to empty funcs below in case the user forgets to set them
    public Action<WebSocketMessageType, byte[]> OnReceive { get; set; } = (a, b) => { };
    public Action<string> OnStart { get; set; } = (a) => { };
    public Action<string> OnClose { get; set; } = (a) => { };

    // No need to set these
    public int BoundPort { get; private set; }

    // This is where you would put any client subprotocols you want to support (or require?)
    private readonly string[] sSubprotocols = new string[] {"com.microsoft.minecraft.wsencrypt", "text"};

    // Constants
    const int sMinPort = 1024;
    /// <summary>
    /// Init picks a random port between these two bounds, inclusive of both ends.
    /// </summary>
    const int sMaxPort = 1899;

    // private fields
    CancellationTokenSource mCancellation;
    WebSocketListener mServer;
    /// <summary>
    /// Guarded by mSocketMutex in Broadcast, Close, the accept loop and removal.
    /// </summary>
    List<WebSocket> mSockets = new List<WebSocket>();
    Mutex mSocketMutex = new Mutex();
    List<ShouldAcceptConnection> mShouldAccept = new List<ShouldAcceptConnection>();
    Mutex mShouldAcceptMutex = new Mutex();

    // private function available variables
    private Task mAcceptingTask;
    private Action<Action> mCallOnMainThread;
    private Action<string> mLogger;
    private Queue mMessages;

    public bool HasConnections 
    {
        get
        {
            // Reads the count without taking mSocketMutex, so the value can be stale by the time
            // the caller acts on it.
            return mSockets != null && mSockets.Count != 0;
        }
    }

    /// <summary>
    /// The queue must be synchronized because connection tasks enqueue into it from pool threads.
    /// Passing Queue.Synchronized(new Queue()) satisfies the check below.
    /// </summary>
    public void Init(Queue threadsafeMessageQueue, Action<Action> callOnMainThread, Action<string> logger) 
    {
        mCallOnMainThread = callOnMainThread;
        mLogger = logger;
        if (!threadsafeMessageQueue.IsSynchronized)
        {
            // Thrown after the callbacks are stored but before any listener or task is created.
            throw new ArgumentException();
        }
        mMessages = threadsafeMessageQueue;

        PostLog("Starting Echo Server");

        // register for unhandled exceptions
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        // prepare helpers and shared objects
        mCancellation = new CancellationTokenSource();

        // get someplace to host the websocket server
        BoundPort = GetFreePortInRange(sMinPort, sMaxPort);
        IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, BoundPort);

        mServer = new WebSocketListener(endpoint, new WebSocketListenerOptions
        {
            // We listen for websocket connections
            SubProtocols = sSubprotocols,

            // We close connections if we don't receive activity
            // for(50) seconds. This'll prevent dead clients to take
            // up resources on long-running servers.
            PingTimeout = TimeSpan.FromSeconds(50),
            NegotiationTimeout = TimeSpan.FromSeconds(50),

            // We keep parallel threads to negotiate connections
            // total of 16 for an incoming burst of 256 connections
            ParallelNegotiations = 16,
            NegotiationQueueCapacity = 256,
            TcpBacklog = 1000,

            // The server itself is composed by pluggable pieces
            // this happens here:
            BufferManager = System.ServiceModel.Channels.BufferManager.CreateBufferManager(9000 * 1024, 9 * 1024),

        });

        // Giving our server a standard to speak
        var rfc = new WebSocketFactoryRfc6455(mServer);

        // Registering the Deflate extension:
        rfc.MessageExtensions.RegisterExtension(new vtortola.WebSockets.Deflate.WebSocketDeflateExtension());

        // We register our Rfc Handler now:
        mServer.Standards.RegisterStandard(rfc);

        // Finally, we can start the server listener
        mServer.Start();

        // Notify that Server has successfully administered default Init Tasks
        PostLog("Socket server started at " + endpoint.ToString());

        // The accept loop runs on the thread pool; UnInit waits on this task to finish.
        mAcceptingTask = Task.Run(() => AcceptWebSocketClients(mServer, mCancellation.Token));
    }

    /// <summary>
    /// Stop comes before Cancel so the pending accept is torn down before the loop checks the token
    /// and exits.
    /// </summary>
    public void UnInit()
    {
        // Closing server websocket
        PostLog("Server stopping");
        AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
        mServer.Stop();

        // Closing server listen thread
        mCancellation.Cancel();
        // Blocks the caller until the accept loop exits. When called from PostOnClosed this runs
        // on a connection task's thread.
        mAcceptingTask.Wait();  // block start thread until above threads close or timeout
    }

    // Used to specify filters on received connections (using callbacks)
    // Ex. only accept certain IP addresses, only accept certain roles, etc.
    public delegate bool ShouldAcceptConnection(string address);

    public void RegisterShouldAccept(ShouldAcceptConnection callback)
    {
        mShouldAcceptMutex.WaitOne();
        mShouldAccept.Add(callback);
        mShouldAcceptMutex.ReleaseMutex();
    }

    public void UnregisterShouldAccept(ShouldAcceptConnection callback)
    {
        mShouldAcceptMutex.WaitOne();
        mShouldAccept.Remove(callback);
        mShouldAcceptMutex.ReleaseMutex();
    }

    public bool Broadcast(string packet)
    {
        return BroadcastType(packet, null);
    }
    
    public bool Broadcast(byte[] packet)
    {
        return BroadcastType(null, packet);
    }

    /// <summary>
    /// Exactly one of the two packets is non-null; a non-null string wins and is sent as text,
    /// otherwise the bytes go as one binary message.
    /// </summary>
    private bool BroadcastType(string strPacket, byte[] bytePacket)
    {
        mSocketMutex.WaitOne();

        // Returns true if at least one client received the packet, and false when there are no
        // clients at all.
        bool success = false;
        foreach(WebSocket websocket in mSockets)
        {
            try
            {
                if (strPacket != null)
                {
                    websocket.WriteString(strPacket);
                }
                else
                {
                    using (var wtr = websocket.CreateMessageWriter(WebSocketMessageType.Binary))
                    {
                        wtr.Write(bytePacket, 0, bytePacket.Length);
                    }
                }
                success = true;
            }
            // Any write failure, such as a socket already disposed, is logged so the mutex is
            // always released.
            catch (Exception e)
            {
                PostLog("Socket error: " + e.Message);
                // the connection is left open
            }
        }

        mSocketMutex.ReleaseMutex();
        return success;
    }

    /// <summary>
    /// Expects "address:port" as produced by IPEndPoint.ToString() for IPv4. An IPv6 endpoint would
    /// split on the wrong colon, and a malformed string throws before the mutex is taken.
    /// </summary>
    public void Close(string endpoint)
    {
        // Parse the endpoint into an IPEndPoint
        string[] splitEndpoint = endpoint.Split(':');
        System.Net.IPEndPoint remoteEndpoint = new System.Net.IPEndPoint(IPAddress.Parse(splitEndpoint[0]), int.Parse(splitEndpoint[1]));

        // find the client with that endpoint
        mSocketMutex.WaitOne();
        foreach (WebSocket websocket in mSockets)
        {
            if (remoteEndpoint.Equals(websocket.RemoteEndpoint))
            {
                websocket.Close();
                // Only the first socket with a matching endpoint is closed.
                break;
            }
        }
        mSocketMutex.ReleaseMutex();
    }

    ////////////////////////////////////////////////////////////
    /// private functions for internal workings of the server //
    ////////////////////////////////////////////////////////////
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        PostLog(string.Format("Unhandled Exception: {0}", e.ExceptionObject as Exception));
    }

    async Task AcceptWebSocketClients(WebSocketListener server, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                var ws = await server.AcceptWebSocketAsync(token).ConfigureAwait(false);
                if (ws == null)
                {
                    continue; // cannot accept null...
                }

                // Run the registered connection filters -- they only take the IP Address
                bool accept = false;
                string IPaddress = ws.RemoteEndpoint.Address.ToString();

                mShouldAcceptMutex.WaitOne();
                foreach (var shouldAccept in mShouldAccept)
                {
                    accept = shouldAccept(IPaddress);
                    if (!accept) break;
                }
                // The mutex is released before the socket is closed or logged so filter
                // registration is not held up by network work.
                mShouldAcceptMutex.ReleaseMutex();

                if (!accept)
                {
                    PostLog("Rejected connection: " + ws.RemoteEndpoint.ToString());
                    ws.Close();
                    continue;
                }

                PostLog("Accepted connection: " + ws.RemoteEndpoint.ToString());
                mSocketMutex.WaitOne();
                mSockets.Add(ws);
                mSocketMutex.ReleaseMutex();

                // Fire and forget. HandleConnectionAsync is async void, so failures surface only
                // through its own catch blocks.
                _ = Task.Run(() => HandleConnectionAsync(ws, token));
            }
            catch (Exception ex)
            {
                var baseError = ex.GetBaseException();
                PostLog("Error Accepting client: " + baseError.GetType().Name + ": " + baseError.Message);
            }
        }
        PostLog("Server Stop accepting clients");
    }

    /// <summary>
    /// The loop ends when the socket disconnects or the token is cancelled. Every exit removes the
    /// socket from mSockets; only the disconnected case restarts the server.
    /// </summary>
    async void HandleConnectionAsync(WebSocket ws, CancellationToken cancellation)
    {
        OnStart(ws.RemoteEndpoint.ToString());

        try
        {
            while (ws.IsConnected && !cancellation.IsCancellationRequested)
            {
                using (WebSocketMessageReadStream readStream = await ws.ReadMessageAsync(cancellation).ConfigureAwait(false))
                {
                    // A null stream means no message was produced this round; the loop re-checks
                    // the connection state instead.
                    if (readStream == null)
                        continue;

                    byte[] packet;
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        await readStream.CopyToAsync(memStream);
                        packet = memStream.ToArray();
                    }

                    if (packet == null)
                        continue;

                    // The message type is read before the stream's using block disposes it.
                    PostOnReceived(readStream.MessageType, packet);
                }
            }

            // If found ourselves not streaming/connected, but the socket is open, close it
            if (!ws.IsConnected)
            {
                ws.Close();
                string IP = ws.RemoteEndpoint.ToString();

                // Erase it from the session list
                mSocketMutex.WaitOne();
                mSockets.Remove(ws);
                mSocketMutex.ReleaseMutex();

                PostOnClosed(IP);
            }
        }
        catch (TaskCanceledException)
        {
            // ignore 'close' sockets
        }
        catch (Exception ex)
        {
            PostLog("Error Handling connection: " + ex.GetBaseException().Message);
            try
            {
                ws.Close();
            }
            catch
            {
                // ignore it.
            }
        }
        finally
        {
            // Runs on every exit path, including after PostOnClosed has already restarted the
            // server.
            mSocketMutex.WaitOne();
            mSockets.Remove(ws);
            mSocketMutex.ReleaseMutex();
            ws.Dispose();
        }
    }

    // Use this function to trigger events on the main thread and get around any multithreading problems
    void PostOnReceived(WebSocketMessageType type, byte[] message)
    {
        mMessages.Enqueue(new SocketMessage(type, message));
    }

    // Use this function to trigger events on the main thread and get around any multithreading problems
    void PostLog(string message)
    {
        mCallOnMainThread(() => { mLogger(message); });
    }

    // Restarts the server, then notifies the close on the main thread
    void PostOnClosed(string closedIp)
    {
        UnInit();
        // Re-running Init binds a new random port each time. A client that closes therefore has to
        // reconnect on a new BoundPort.
        Init(mMessages, mCallOnMainThread, mLogger);
        // OnClose is marshalled to the main thread after the restart, so it sees the new BoundPort.
        mCallOnMainThread(() => { OnClose(closedIp); });
    }

    /// <summary>
    /// Gets a free TCP Port
    /// </summary>
    /// <returns>The free TCP Port</returns>
    int GetFreePortInRange(int startInclusive, int endInclusive)
    {
        // Port 0 is only a placeholder; the loop replaces it with a random port before every bind.
        IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
        using (var tcpListener = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp))
        {
            Random r = new Random();
            while (true)
            {
                try
                {
                    // Random.Next has an exclusive upper bound, so +1 makes endInclusive
                    // reachable. The range 1024 to 1899 gives 876 candidate ports.
                    endPoint.Port = r.Next(startInclusive, endInclusive + 1);
                    tcpListener.Bind(endPoint);
                    // The probe socket is released before returning so the websocket listener can
                    // bind the same port. Another process may take it in between.
                    tcpListener.Dispose();
                    // If every port in the range is taken, this loop never terminates.
                    return endPoint.Port;

                }
                catch (System.Net.Sockets.SocketException)
                {
                    // try again
                }
            }
        }
    }

    public class SocketMessage
    {
        public WebSocketMessageType type;
        public byte[] bytes;

        public SocketMessage(WebSocketMessageType type, byte[] bytes)
        {
            this.type = type;
            this.bytes = bytes;
        }
    }
}
