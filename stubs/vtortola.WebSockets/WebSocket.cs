// Stand-in for the vtortola.WebSockets library (see WebSocketListener.cs): a connected server
// socket. Whole messages are read; writes are serialized so several threads may send.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using NetWebSocket = System.Net.WebSockets.WebSocket;
using NetMessageType = System.Net.WebSockets.WebSocketMessageType;

namespace vtortola.WebSockets
{
    public enum WebSocketMessageType
    {
        Text,
        Binary
    }

    /// <summary>
    /// Unlike vtortola.WebSockets, where this is an abstract stream that reads frames from the
    /// socket as it is read, here it is a MemoryStream over bytes already received. It can
    /// therefore still be read after the socket is gone.
    /// </summary>
    public class WebSocketMessageReadStream : MemoryStream
    {
        public WebSocketMessageType MessageType { get; }

        public WebSocketMessageReadStream(byte[] message, WebSocketMessageType type) : base(message, false)
        {
            MessageType = type;
        }
    }

    /// <summary>
    /// Buffers what is written and sends it as one message when disposed.
    /// </summary>
    public class WebSocketMessageWriteStream : MemoryStream
    {
        private readonly WebSocket mSocket;
        private readonly WebSocketMessageType mType;

        public WebSocketMessageWriteStream(WebSocket socket, WebSocketMessageType type)
        {
            mSocket = socket;
            mType = type;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && mSocket != null)
                mSocket.Send(ToArray(), mType);
            base.Dispose(disposing);
        }
    }

    public class WebSocket : IDisposable
    {
        private static readonly TimeSpan sCloseTimeout = TimeSpan.FromSeconds(5);

        private readonly TcpClient mClient;
        private readonly NetWebSocket mSocket;
        private readonly SemaphoreSlim mSendLock = new SemaphoreSlim(1, 1);
        private bool mLost;

        public IPEndPoint RemoteEndpoint { get; }

        public bool IsConnected
        {
            get { return !mLost && mSocket.State == System.Net.WebSockets.WebSocketState.Open; }
        }

        internal WebSocket(TcpClient client, NetWebSocket socket, IPEndPoint remote)
        {
            mClient = client;
            mSocket = socket;
            RemoteEndpoint = remote;
        }

        public void WriteString(string text)
        {
            Send(System.Text.Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text);
        }

        public WebSocketMessageWriteStream CreateMessageWriter(WebSocketMessageType type)
        {
            return new WebSocketMessageWriteStream(this, type);
        }

        internal void Send(byte[] message, WebSocketMessageType type)
        {
            var netType = type == WebSocketMessageType.Text ? NetMessageType.Text : NetMessageType.Binary;
            mSendLock.Wait();
            try
            {
                mSocket.SendAsync(new ArraySegment<byte>(message), netType, true, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception e) when (!(e is WebSocketException))
            {
                throw new WebSocketException("Send failed: " + e.Message, e);
            }
            finally
            {
                mSendLock.Release();
            }
        }

        /// <summary>
        /// Gives the next whole message, or null once the connection has closed or dropped.
        /// </summary>
        public async Task<WebSocketMessageReadStream> ReadMessageAsync(CancellationToken token)
        {
            var buffer = new byte[8192];
            using (var message = new MemoryStream())
            {
                while (true)
                {
                    System.Net.WebSockets.WebSocketReceiveResult result;
                    try
                    {
                        result = await mSocket.ReceiveAsync(new ArraySegment<byte>(buffer), token).ConfigureAwait(false);
                    }
                    catch (Exception) when (!token.IsCancellationRequested)
                    {
                        mLost = true;
                        return null;
                    }

                    if (result.MessageType == NetMessageType.Close)
                    {
                        Close();
                        return null;
                    }

                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        var type = result.MessageType == NetMessageType.Text ? WebSocketMessageType.Text : WebSocketMessageType.Binary;
                        return new WebSocketMessageReadStream(message.ToArray(), type);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the close frame; the read loop sees the peer's answer.
        /// </summary>
        public void Close()
        {
            var state = mSocket.State;
            if (state != System.Net.WebSockets.WebSocketState.Open && state != System.Net.WebSockets.WebSocketState.CloseReceived)
                return;
            if (!mSendLock.Wait(sCloseTimeout))
                return;
            try
            {
                using (var timeout = new CancellationTokenSource(sCloseTimeout))
                {
                    mSocket.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "", timeout.Token).GetAwaiter().GetResult();
                }
            }
            catch (Exception)
            {
                mLost = true;
            }
            finally
            {
                mSendLock.Release();
            }
        }

        public void Dispose()
        {
            mSocket.Dispose();
            mClient.Dispose();
        }
    }
}
