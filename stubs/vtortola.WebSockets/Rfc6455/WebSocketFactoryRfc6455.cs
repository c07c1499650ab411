// Stand-in for the vtortola.WebSockets library (see ../WebSocketListener.cs): the RFC 6455
// standard, which the listener itself speaks. The handshake offers no extension, so a registered
// one is not kept.
namespace vtortola.WebSockets.Rfc6455
{
    public class WebSocketMessageExtensionCollection
    {
        public void RegisterExtension(IWebSocketMessageExtension extension)
        {
        }
    }

    public class WebSocketFactoryRfc6455 : WebSocketFactory
    {
        public WebSocketMessageExtensionCollection MessageExtensions { get; } = new WebSocketMessageExtensionCollection();

        public WebSocketFactoryRfc6455(WebSocketListener listener)
        {
        }
    }
}
