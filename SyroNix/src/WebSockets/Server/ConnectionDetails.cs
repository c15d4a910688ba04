/*
 * Holds the state of one client connection. The constructor fixes the stream, client, path,
 * connection type and headers, and the settable members are filled in later as messages are
 * handled.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace WebSockets.Server
{
    public class ConnectionDetails
    {
        public Stream Stream { get; private set; }
        public TcpClient TcpClient { get; private set; }
        public ConnectionType ConnectionType { get; private set; }
        public string Header { get; private set; }
        public IDictionary<string, string> PostParameters { get; private set; }
        public Dictionary<string, string> Headers { get; private set; }
        public string PostPayloadContent { get; set; }
        public string Login { get; set; }
        public int Rnd { get; set; }
        public string md5text { get; set; }
        /// <summary>
        /// While true, SendData skips routine sends and only sendAnyway messages go out; such a
        /// send can set it back to false.
        /// </summary>
        public bool UseOnDemandUpdate { get; set; }
        public string Path { get; private set; }
        /// <summary>
        /// Null until assigned; SendData then catches the resulting exception and goes on to send
        /// the report.
        /// </summary>
        public GlobalTypes.Configurations.Users.Rights userRights { get; set; }

        public ConnectionDetails(Stream stream, TcpClient tcpClient, string path, ConnectionType connectionType, Dictionary<string, string> headers)
        {
            Stream = stream;
            TcpClient = tcpClient;
            Path = path;
            ConnectionType = connectionType;
            Headers = headers;
        }
    }
}
