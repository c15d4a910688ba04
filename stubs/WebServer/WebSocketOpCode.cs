// Stand-in for the WebSockets.Server web framework (not available as a package): the RFC 6455 frame opcodes.
namespace WebSockets.Common
{
    public enum WebSocketOpCode
    {
        ContinuationFrame = 0,
        TextFrame = 1,
        BinaryFrame = 2,
        ConnectionClose = 8,
        Ping = 9,
        Pong = 10
    }
}
