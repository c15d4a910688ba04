using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LaNet.TCP
{
    public delegate void RvdMessEventHandler(Socket socket, string rvdMess, string errorMess, bool error);
    public delegate void ExceptionEventHandler(Socket socket, string errorMess, SocketError errCode);
    public delegate void ServerActionEventHandler(int socketId, string mess);

    /// <summary>
    /// TCP client of the integration server. Each message is UTF-8 XML ended by one NUL byte, in
    /// both directions. Received messages come as RvdMessEvent on the receiving thread; a failed
    /// connect, send or receive and a connection closed by the server come as ExceptionEvent.
    /// </summary>
    public class BralerioAppsSyncClient : IDisposable
    {
        private readonly string ip;
        private readonly int port;
        private readonly object sendLock = new object();
        private volatile bool closing;

        public Socket socket;
        public IPEndPoint myEndPoint;
        public int SocketID { get; set; }

        public event RvdMessEventHandler RvdMessEvent;
        public event ExceptionEventHandler ExceptionEvent;
        public event ServerActionEventHandler ServerActionEvt;

        public BralerioAppsSyncClient(string ip, int port)
        {
            this.ip = ip;
            this.port = port;
        }

        /// <summary>
        /// Makes the socket; myEndPoint is the server's endpoint, or null when ip/port are not valid.
        /// </summary>
        public void SetupClient()
        {
            try
            {
                myEndPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            }
            catch (Exception)
            {
                myEndPoint = null;
            }
        }

        /// <summary>
        /// Connects, raises ServerActionEvt and starts receiving; false (after ExceptionEvent) on failure.
        /// </summary>
        public bool Connect(string serverIp, int serverPort)
        {
            try
            {
                if (socket == null)
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(new IPEndPoint(IPAddress.Parse(serverIp), serverPort));
            }
            catch (SocketException e)
            {
                ExceptionEvent?.Invoke(socket, e.Message, e.SocketErrorCode);
                return false;
            }
            Socket s = socket;
            // The listeners set up for the link before the first message can arrive.
            ServerActionEvt?.Invoke(SocketID, "Connected");
            Thread receiver = new Thread(() => ReceiveLoop(s));
            receiver.IsBackground = true;
            receiver.Start();
            return true;
        }

        /// <summary>
        /// Sends one message. The two flags are the callers' own; every message goes out the same way.
        /// </summary>
        public void Send(string message, bool flag1, bool flag2)
        {
            Socket s = socket;
            if (s == null)
                return;
            byte[] body = Encoding.UTF8.GetBytes(message);
            byte[] data = new byte[body.Length + 1];
            Buffer.BlockCopy(body, 0, data, 0, body.Length);
            try
            {
                lock (sendLock)
                    s.Send(data);
            }
            catch (SocketException e)
            {
                if (!closing) ExceptionEvent?.Invoke(s, e.Message, e.SocketErrorCode);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void ReceiveLoop(Socket s)
        {
            byte[] buffer = new byte[8192];
            System.IO.MemoryStream pending = new System.IO.MemoryStream();
            try
            {
                while (true)
                {
                    int n = s.Receive(buffer);
                    if (n == 0)
                    {
                        if (!closing) ExceptionEvent?.Invoke(s, "Connection closed by the server.", SocketError.ConnectionReset);
                        return;
                    }
                    for (int i = 0; i < n; i++)
                    {
                        if (buffer[i] != 0)
                        {
                            pending.WriteByte(buffer[i]);
                            continue;
                        }
                        string mess = Encoding.UTF8.GetString(pending.ToArray());
                        pending.SetLength(0);
                        RvdMessEvent?.Invoke(s, mess, null, false);
                    }
                }
            }
            catch (SocketException e)
            {
                if (!closing) ExceptionEvent?.Invoke(s, e.Message, e.SocketErrorCode);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Disconnect()
        {
            closing = true;
            try
            {
                socket?.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
        }

        public void Close()
        {
            closing = true;
            try
            {
                socket?.Close();
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
