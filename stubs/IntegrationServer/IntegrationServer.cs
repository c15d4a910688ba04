// Stand-in for the integration server (a host, not available as a package): a plain XML-over-TCP server on 127.0.0.1 for trying
// SyroNix's connector. Messages are LaNet xmlBuilder documents (MESSAGE/CTG/...), UTF-8, each ended by one NUL
// byte, as LaNet.TCP.BralerioAppsSyncClient frames them. On connect it asks for a login (SETUP PLSLOGIN with a
// CHECK number, CSTA_STATUS and SOCKET_ID) and approves it only for its configured user: the login name, the MD5
// of the password and the MD5 of the negated CHECK must match. It answers HEARTBEAT with HEARTBEAT_ACK and its
// time (SERVER_TIME_HEX, the hex text of DateTime.Ticks), and a CALL_SYNCHRO_DATA_REQUEST (base64 BinaryFormatter
// of LaNet.Integration.SynchroData) with CALL_SYNCHRO_DATA_REQUEST_ACK carrying the call id it gives the call.
// When it is told that the PBX saw such a call originate or get answered (Originated/Established, or the console
// commands of Program.cs) it sends CALL_SYNCHRO_DATA_ORIGINATED / _ESTABLISHED for that request. Stop sends
// SERVERSTOPPED to every client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using GlobalTypes.Configurations;
using LaNet.Integration;
using LaNet.Utilits;
using LaNet.XmlUtils;

namespace IntegrationServer
{
    public class IntegrationServer
    {
        private readonly string login;
        private readonly string pswMd5;
        private readonly Action<string> log;
        private readonly Random random = new Random();
        private TcpListener listener;
        private readonly List<Session> sessions = new List<Session>();
        private int socketCounter;
        private long callCounter;
        // Requests answered and not established yet, oldest first.
        private readonly List<Request> requests = new List<Request>();

        private class Request
        {
            public Session Session;
            public SynchroData Data;
        }

        /// <param name="login">the one user this server knows</param>
        /// <param name="password">its password (kept as MD5, as the client sends it)</param>
        public IntegrationServer(string login, string password, Action<string> log)
        {
            this.login = login;
            this.pswMd5 = EnrMD5.Result(password);
            this.log = log ?? (s => { });
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0 picks a free port) and returns the port.
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Tells every client the server stops, then closes the links and stops listening.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            Session[] open;
            lock (sessions)
                open = sessions.ToArray();
            foreach (Session s in open)
            {
                XmlDocument doc = xmlBuilder.SetupBaseDoc("SETUP");
                xmlBuilder.AddNode(doc, "SETUP", null, null, null, "COMMAND", null, null, "SERVERSTOPPED");
                s.Send(doc);
                s.Close();
            }
        }

        /// <summary>
        /// The PBX saw the call of the oldest open request from originator to destination originate:
        /// its client gets CALL_SYNCHRO_DATA_ORIGINATED. False when no such request is open.
        /// </summary>
        public bool Originated(string originator, string destination)
        {
            return Report(originator, destination, "CALL_SYNCHRO_DATA_ORIGINATED", false);
        }

        /// <summary>
        /// The call was answered: its client gets CALL_SYNCHRO_DATA_ESTABLISHED and the request is closed.
        /// </summary>
        public bool Established(string originator, string destination)
        {
            return Report(originator, destination, "CALL_SYNCHRO_DATA_ESTABLISHED", true);
        }

        private bool Report(string originator, string destination, string command, bool close)
        {
            Request request;
            lock (requests)
            {
                request = requests.FirstOrDefault(r => r.Data.Originator == originator && r.Data.Destination == destination);
                if (request != null && close)
                    requests.Remove(request);
            }
            if (request == null)
            {
                log("no open synchro request " + originator + " -> " + destination);
                return false;
            }
            SynchroData data = new SynchroData(request.Data.CallID, request.Data.Originator, request.Data.Destination,
                request.Data.AccountID, command == "CALL_SYNCHRO_DATA_ORIGINATED" ? DateTime.Now : request.Data.OriginatedTimestamp);
            request.Session.Send(Integration(command, data));
            log("call " + data.CallID + " (" + originator + " -> " + destination + "): " + command);
            return true;
        }

        private static XmlDocument Integration(string command, SynchroData data)
        {
            XmlDocument doc = xmlBuilder.SetupBaseDoc("INTEGRATION");
            xmlBuilder.AddNode(doc, "INTEGRATION", null, null, null, "COMMAND", null, null, command);
            xmlBuilder.AddNode(doc, "INTEGRATION", null, null, null, command, null, null, BinaryObjectSerialization.Serialization(data));
            return doc;
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Session s = new Session(this, listener.AcceptTcpClient(), Interlocked.Increment(ref socketCounter));
                    lock (sessions)
                        sessions.Add(s);
                    new Thread(s.Run) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        private class Session
        {
            private readonly IntegrationServer server;
            private readonly TcpClient client;
            private readonly NetworkStream stream;
            private readonly int socketId;
            private long check;
            private bool loggedIn;

            public Session(IntegrationServer server, TcpClient client, int socketId)
            {
                this.server = server;
                this.client = client;
                this.socketId = socketId;
                stream = client.GetStream();
            }

            public void Close()
            {
                client.Close();
            }

            public void Send(XmlDocument doc)
            {
                byte[] body = Encoding.UTF8.GetBytes(doc.OuterXml);
                byte[] data = new byte[body.Length + 1];
                Buffer.BlockCopy(body, 0, data, 0, body.Length);
                try
                {
                    lock (stream)
                        stream.Write(data, 0, data.Length);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                }
            }

            public void Run()
            {
                server.log("client " + socketId + " connected from " + client.Client.RemoteEndPoint);
                try
                {
                    lock (server.random)
                        check = server.random.Next(100000, int.MaxValue);
                    XmlDocument ask = xmlBuilder.SetupBaseDoc("SETUP");
                    xmlBuilder.AddNode(ask, "SETUP", null, null, null, "COMMAND", null, null, "PLSLOGIN");
                    xmlBuilder.AddNode(ask, "SETUP", null, null, null, "CHECK", null, null, check.ToString());
                    xmlBuilder.AddNode(ask, "SETUP", null, null, null, "CSTA_STATUS", null, null, "ready");
                    xmlBuilder.AddNode(ask, "SETUP", null, null, null, "SOCKET_ID", null, null, socketId.ToString());
                    Send(ask);

                    MemoryStream pending = new MemoryStream();
                    byte[] buffer = new byte[8192];
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            if (buffer[i] != 0)
                            {
                                pending.WriteByte(buffer[i]);
                                continue;
                            }
                            string message = Encoding.UTF8.GetString(pending.ToArray());
                            pending.SetLength(0);
                            if (!Handle(message))
                                return;
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                }
                finally
                {
                    client.Close();
                    lock (server.sessions)
                        server.sessions.Remove(this);
                    lock (server.requests)
                        server.requests.RemoveAll(r => r.Session == this);
                    server.log("client " + socketId + " gone");
                }
            }

            /// <summary>
            /// Handles one message; false ends the session.
            /// </summary>
            private bool Handle(string message)
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(message);
                }
                catch (XmlException)
                {
                    server.log("client " + socketId + ": not XML: " + message);
                    return true;
                }
                string ctg = xmlParser.FindNode(doc, "CTG");
                string command = xmlParser.FindNode(doc, "COMMAND");
                switch (ctg)
                {
                    case "SETUP":
                        if (command == "PLSLOGIN")
                            Login(doc);
                        else if (command == "CLIENTCLOSED")
                        {
                            server.log("client " + socketId + " said goodbye");
                            return false;
                        }
                        break;
                    case "HEARTBEAT":
                        if (loggedIn)
                        {
                            XmlDocument ack = xmlBuilder.SetupBaseDoc("HEARTBEAT");
                            xmlBuilder.AddNode(ack, "HEARTBEAT_ACK", null, null, null, "SERVER_TIME_HEX", null, null, DateTime.Now.Ticks.ToString("X"));
                            Send(ack);
                            server.log("client " + socketId + " heartbeat (user ready: " + xmlParser.FindNode(doc, "HEARTBEAT", null, null, "USERREADY") + ")");
                        }
                        break;
                    case "INTEGRATION":
                        if (loggedIn && command == "CALL_SYNCHRO_DATA_REQUEST")
                            SynchroRequest(xmlParser.FindNode(doc, "INTEGRATION", null, null, "CALL_SYNCHRO_DATA_REQUEST"));
                        break;
                    default:
                        server.log("client " + socketId + ": " + ctg + " " + command + " not handled");
                        break;
                }
                return true;
            }

            private void Login(XmlDocument doc)
            {
                string name = xmlParser.FindNode(doc, "PLSLOGIN_ACK", null, null, "LOGIN_NAME");
                string psw = xmlParser.FindNode(doc, "PLSLOGIN_ACK", null, null, "LOGIN_PSW");
                string answer = xmlParser.FindNode(doc, "PLSLOGIN_ACK", null, null, "CHECK");

                string refused = null;
                if (name != server.login || psw != server.pswMd5)
                    refused = "Wrong login or password";
                else if (answer != EnrMD5.Result((-check).ToString()))
                    refused = "Wrong check";

                XmlDocument reply = xmlBuilder.SetupBaseDoc("SETUP");
                if (refused != null)
                {
                    xmlBuilder.AddNode(reply, "SETUP", null, null, null, "COMMAND", null, null, "LOGIN_REFUSED");
                    xmlBuilder.AddNode(reply, "SETUP", null, null, null, "LOGIN_REFUSED", null, null, refused);
                    Send(reply);
                    server.log("client " + socketId + " login " + name + " refused: " + refused);
                    return;
                }
                loggedIn = true;
                xmlBuilder.AddNode(reply, "SETUP", null, null, null, "COMMAND", null, null, "LOGIN_APPROVED");
                xmlBuilder.AddNode(reply, "SETUP", null, null, null, "LOGIN_APPROVED", null, null, name);
                xmlBuilder.AddNode(reply, "SETUP", null, null, null, "CONNECTION_NAME", null, null, socketId.ToString());
                xmlBuilder.AddNode(reply, "SETUP", null, null, null, "USER_NICK", null, null, name);
                xmlBuilder.AddNode(reply, "SETUP", null, null, null, "USER_RID", null, null, "1");
                xmlBuilder.AddNode(reply, "SETUP", null, null, null, "USER_EXT", null, null, string.Empty);
                xmlBuilder.AddNode(reply, "SETUP", null, null, null, "USER_DBID", null, null, "1");
                xmlBuilder.AddNode(reply, "SETUP", null, null, null, "CALL_CONTROLL", null, null, string.Empty);
                Send(reply);
                server.log("client " + socketId + " login " + name + " approved");
            }

            private void SynchroRequest(string serialized)
            {
                object obj = null;
                if (!string.IsNullOrEmpty(serialized))
                    BinaryObjectSerialization.Deserialization(serialized, ref obj);
                SynchroData asked = obj as SynchroData;
                if (asked == null)
                {
                    server.log("client " + socketId + ": unreadable synchro request");
                    return;
                }
                SynchroData given = new SynchroData(Interlocked.Increment(ref server.callCounter), asked.Originator, asked.Destination,
                    asked.AccountID, asked.OriginatedTimestamp);
                lock (server.requests)
                    server.requests.Add(new Request { Session = this, Data = given });
                Send(Integration("CALL_SYNCHRO_DATA_REQUEST_ACK", given));
                server.log("client " + socketId + " synchro request: call " + given.CallID + " " + given.Originator + " -> " + given.Destination);
            }
        }
    }
}
