// Stand-in for the WebSockets.Server web framework (not available as a package): the connection kinds, the service a connection is
// handed to, the factory that makes it and the logger it writes to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace WebSockets.Server
{
    public enum ConnectionType
    {
        Http,
        WebSocket
    }

    /// <summary>
    /// A connection taken over by a service; Respond runs it until it closes.
    /// </summary>
    public interface IService : IDisposable
    {
        void Respond();
    }

    /// <summary>
    /// Makes the service for one upgraded connection, from the parts of its ConnectionDetails.
    /// </summary>
    public delegate IService ServiceFactory(Stream stream, TcpClient tcpClient, string path, ConnectionType connectionType, Dictionary<string, string> headers);

    public interface IWebSocketLogger
    {
        void Error(Type type, Exception exception);
    }
}
