// Stand-in for the WebSockets.Server web framework (not available as a package): listens on a port; a web socket upgrade goes to the
// service the factory makes (kept in openConnections while it lives), any other request to the SimHttpServer routes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SimHttpServer;
using SimHttpServer.Models;

namespace WebSockets.Server
{
    public class WebServer : IDisposable
    {
        /// <summary>
        /// The open web socket services. The list is replaced, never changed in place, so a caller's foreach is not
        /// disturbed by a connection that opens or closes meanwhile.
        /// </summary>
        public static List<IService> openConnections = new List<IService>();
        private static readonly object connectionsLock = new object();

        private readonly ServiceFactory serviceFactory;
        private readonly List<Route> routes;
        private readonly IWebSocketLogger logger;
        private TcpListener listener;

        public WebServer(ServiceFactory serviceFactory, List<Route> routes, IWebSocketLogger logger)
        {
            this.serviceFactory = serviceFactory;
            this.routes = routes;
            this.logger = logger;
        }

        public void Listen(IPAddress address, int port)
        {
            listener = new TcpListener(address, port);
            listener.Start();
            Thread acceptThread = new Thread(AcceptConnections) { IsBackground = true, Name = "WebServer " + port };
            acceptThread.Start();
        }

        public string GetAllConnectionDetails()
        {
            List<IService> connections = openConnections;
            StringBuilder sb = new StringBuilder();
            sb.Append("Open web socket connections: ").Append(connections.Count);
            foreach (IService service in connections)
            {
                sb.Append("\r\n").Append(service);
            }
            return sb.ToString();
        }

        public void Dispose()
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
            foreach (IService service in openConnections)
            {
                service.Dispose();
            }
        }

        internal static void AddConnection(IService service)
        {
            lock (connectionsLock)
            {
                List<IService> connections = new List<IService>(openConnections);
                connections.Add(service);
                openConnections = connections;
            }
        }

        internal static void RemoveConnection(IService service)
        {
            lock (connectionsLock)
            {
                if (!openConnections.Contains(service))
                {
                    return;
                }
                List<IService> connections = new List<IService>(openConnections);
                connections.Remove(service);
                openConnections = connections;
            }
        }

        private void AcceptConnections()
        {
            TcpListener current = listener;
            while (true)
            {
                TcpClient tcpClient;
                try
                {
                    tcpClient = current.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                Thread connectionThread = new Thread(() => HandleConnection(tcpClient)) { IsBackground = true };
                connectionThread.Start();
            }
        }

        private void HandleConnection(TcpClient tcpClient)
        {
            IService service = null;
            try
            {
                Stream stream = tcpClient.GetStream();
                HttpRequest request = HttpProcessor.ReadRequest(stream);
                if (request == null)
                {
                    return;
                }
                ConnectionType connectionType = IsWebSocketUpgrade(request) ? ConnectionType.WebSocket : ConnectionType.Http;
                if (connectionType == ConnectionType.WebSocket)
                {
                    if (!request.Headers.ContainsKey("Sec-WebSocket-Key"))
                    {
                        HttpProcessor.WriteResponse(stream, new HttpResponse { ContentAsUTF8 = "Bad Request", ReasonPhrase = "Bad Request", StatusCode = "400" });
                        return;
                    }
                    service = serviceFactory(stream, tcpClient, request.Path, connectionType, request.Headers);
                    AddConnection(service);
                    service.Respond();
                }
                else
                {
                    HttpProcessor.WriteResponse(stream, RouteRequest(request));
                }
            }
            catch (Exception ex)
            {
                if (!(ex is IOException) && !(ex is ObjectDisposedException))
                {
                    logger.Error(GetType(), ex);
                }
            }
            finally
            {
                if (service != null)
                {
                    RemoveConnection(service);
                    service.Dispose();
                }
                tcpClient.Close();
            }
        }

        /// <summary>
        /// The matching route's response; 404 when none matches, 204 when the route gives none, 500 when it throws.
        /// </summary>
        private HttpResponse RouteRequest(HttpRequest request)
        {
            Route route = HttpProcessor.FindRoute(routes, request);
            if (route == null)
            {
                return new HttpResponse { ContentAsUTF8 = "Not Found", ReasonPhrase = "Not Found", StatusCode = "404" };
            }
            try
            {
                return route.Callable(request) ?? new HttpResponse { ReasonPhrase = "No Content", StatusCode = "204" };
            }
            catch (Exception ex)
            {
                logger.Error(GetType(), ex);
                return new HttpResponse { ContentAsUTF8 = "Internal Server Error", ReasonPhrase = "Internal Server Error", StatusCode = "500" };
            }
        }

        private static bool IsWebSocketUpgrade(HttpRequest request)
        {
            string upgrade;
            string connection;
            return request.Method == "GET"
                && request.Headers.TryGetValue("Upgrade", out upgrade) && upgrade.Equals("websocket", StringComparison.OrdinalIgnoreCase)
                && request.Headers.TryGetValue("Connection", out connection) && connection.IndexOf("upgrade", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
