// Stand-in for the vtortola.WebSockets library (see ../WebSocketListener.cs): the RFC 6455
// standard, which the listener itself speaks; it only keeps the registered extensions.
using System.Collections.Generic;

namespace vtortola.WebSockets.Rfc6455
{
    public class WebSocketMessageExtensionCollection
    {
        public List<IWebSocketMessageExtension> Extensions { get; } = new List<IWebSocketMessageExtension>();

        public void RegisterExtension(IWebSocketMessageExtension extension)
        {
            Extensions.Add(extension);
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
