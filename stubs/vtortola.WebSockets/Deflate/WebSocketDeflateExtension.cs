// Stand-in for the vtortola.WebSockets library (see ../WebSocketListener.cs). The handshake
// offers no extension, so a client that asks for permessage-deflate is answered without it,
// as RFC 7692 lets a server do.
namespace vtortola.WebSockets
{
    public interface IWebSocketMessageExtension
    {
    }
}

namespace vtortola.WebSockets.Deflate
{
    public class WebSocketDeflateExtension : IWebSocketMessageExtension
    {
    }
}
