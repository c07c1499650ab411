// Stand-in for the vtortola.WebSockets library, which no package registry here serves.
// Only the members that SocketServer.cs calls are written. The listener does the RFC 6455
// server handshake on a TcpListener and hands the framing on to
// System.Net.WebSockets.WebSocket.CreateFromStream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace vtortola.WebSockets
{
    public class WebSocketListenerOptions
    {
        public string[] SubProtocols { get; set; } = new string[0];
        public TimeSpan PingTimeout { get; set; } = TimeSpan.FromSeconds(5);
        public TimeSpan NegotiationTimeout { get; set; } = TimeSpan.FromSeconds(5);
        /// <summary>
        /// This stub keeps ParallelNegotiations, NegotiationQueueCapacity and BufferManager but
        /// never reads them. Each AcceptWebSocketAsync call negotiates its own client before
        /// returning, whereas vtortola.WebSockets negotiates in the background, up to
        /// ParallelNegotiations at once.
        /// </summary>
        public int ParallelNegotiations { get; set; } = 1;
        public int NegotiationQueueCapacity { get; set; }
        public int TcpBacklog { get; set; } = 100;
        public System.ServiceModel.Channels.BufferManager BufferManager { get; set; }
    }

    public abstract class WebSocketFactory
    {
    }

    /// <summary>The listener speaks RFC 6455 itself, so a registered standard is not kept.</summary>
    public class WebSocketFactoryCollection
    {
        public void RegisterStandard(WebSocketFactory factory)
        {
        }
    }

    public class WebSocketException : Exception
    {
        public WebSocketException(string message, Exception inner) : base(message, inner) { }
    }

    public class WebSocketListener
    {
        const string sAcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private readonly IPEndPoint mEndpoint;
        private readonly WebSocketListenerOptions mOptions;
        private TcpListener mListener;

        public WebSocketFactoryCollection Standards { get; } = new WebSocketFactoryCollection();

        public WebSocketListener(IPEndPoint endpoint, WebSocketListenerOptions options)
        {
            mEndpoint = endpoint;
            mOptions = options;
        }

        public void Start()
        {
            mListener = new TcpListener(mEndpoint);
            mListener.Start(mOptions.TcpBacklog);
        }

        public void Stop()
        {
            var listener = mListener;
            mListener = null;
            listener?.Stop();
        }

        /// <summary>
        /// Accepts one TCP client and negotiates it; gives null when the handshake fails. Once
        /// the listener is stopped it only waits for the token.
        /// </summary>
        public async Task<WebSocket> AcceptWebSocketAsync(CancellationToken token)
        {
            TcpClient client = null;
            try
            {
                if (mListener != null)
                    client = await mListener.AcceptTcpClientAsync().ConfigureAwait(false);
            }
            catch (Exception) when (mListener == null)
            {
            }
            if (client == null)
            {
                await Task.Delay(Timeout.Infinite, token).ConfigureAwait(false);
                return null;
            }

            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                timeout.CancelAfter(mOptions.NegotiationTimeout);
                try
                {
                    return await NegotiateAsync(client, timeout.Token).ConfigureAwait(false);
                }
                catch (Exception) when (!token.IsCancellationRequested)
                {
                    client.Dispose();
                    return null;
                }
            }
        }

        private async Task<WebSocket> NegotiateAsync(TcpClient client, CancellationToken token)
        {
            var remote = (IPEndPoint)client.Client.RemoteEndPoint;
            var stream = client.GetStream();
            var headers = await ReadRequestHeadersAsync(stream, token).ConfigureAwait(false);

            string key;
            headers.TryGetValue("upgrade", out var upgrade);
            if (!headers.TryGetValue("sec-websocket-key", out key) || upgrade == null ||
                !upgrade.Equals("websocket", StringComparison.OrdinalIgnoreCase))
            {
                await WriteAsync(stream, "HTTP/1.1 400 Bad Request\r\nConnection: close\r\n\r\n", token).ConfigureAwait(false);
                client.Dispose();
                return null;
            }

            // The first of our own subprotocols that the client offers is chosen.
            string subProtocol = null;
            if (headers.TryGetValue("sec-websocket-protocol", out var offered))
            {
                var offers = offered.Split(',').Select(s => s.Trim()).ToList();
                subProtocol = mOptions.SubProtocols.FirstOrDefault(offers.Contains);
            }

            string accept;
            using (var sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key.Trim() + sAcceptGuid)));
            }

            var response = new StringBuilder();
            response.Append("HTTP/1.1 101 Switching Protocols\r\n");
            response.Append("Upgrade: websocket\r\n");
            response.Append("Connection: Upgrade\r\n");
            response.Append("Sec-WebSocket-Accept: ").Append(accept).Append("\r\n");
            if (subProtocol != null)
                response.Append("Sec-WebSocket-Protocol: ").Append(subProtocol).Append("\r\n");
            response.Append("\r\n");
            await WriteAsync(stream, response.ToString(), token).ConfigureAwait(false);

            // PingTimeout is only passed on as the keep-alive interval of System.Net.WebSockets,
            // which sends a frame at that interval but does not drop a silent peer.
            // vtortola.WebSockets closes a connection whose ping goes unanswered within that time.
            var socket = System.Net.WebSockets.WebSocket.CreateFromStream(stream, true, subProtocol, mOptions.PingTimeout);
            return new WebSocket(client, socket, remote);
        }

        private static async Task<Dictionary<string, string>> ReadRequestHeadersAsync(Stream stream, CancellationToken token)
        {
            // Read byte by byte up to the blank line, so no frame data is taken from the stream.
            var raw = new List<byte>();
            var one = new byte[1];
            while (raw.Count < 16384)
            {
                int read = await stream.ReadAsync(one, 0, 1, token).ConfigureAwait(false);
                if (read == 0)
                    throw new IOException("Connection closed during the handshake");
                raw.Add(one[0]);
                int n = raw.Count;
                if (n >= 4 && raw[n - 4] == '\r' && raw[n - 3] == '\n' && raw[n - 2] == '\r' && raw[n - 1] == '\n')
                    break;
            }

            var headers = new Dictionary<string, string>();
            var lines = Encoding.ASCII.GetString(raw.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    headers[line.Substring(0, colon).Trim().ToLowerInvariant()] = line.Substring(colon + 1).Trim();
            }
            return headers;
        }

        private static Task WriteAsync(Stream stream, string text, CancellationToken token)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length, token);
        }
    }
}
