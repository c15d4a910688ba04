/*
 * Open brings up the PBX link first, and starts the listener and its background accept thread only
 * after that succeeds and only when no listener exists yet. The clients list is shared by the
 * accept thread, one reader thread per client, Relay and Close, and each access to it holds its
 * lock. Received frames reach the clients before Callback sees them, while a non-zero err_code
 * goes to Callback alone. Close stops the listener and closes every client before closing the PBX
 * link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LaNet.Log;

namespace CSTAHandler
{
    /// <summary>
    /// Link to the PBX shared with other clients: it holds one TCPConnector to the PBX and listens
    /// on listenPort; every frame from the PBX goes to Callback and to each client, and every frame
    /// a client sends goes on to the PBX.
    /// </summary>
    internal class MUXConnector : IConnector
    {
        private TCPConnector pbxConnector;
        private int listenPort;
        private TcpListener listener;
        private List<NetworkStream> clients = new List<NetworkStream>();
        private CallbackDelegate callback;

        public MUXConnector(string pbxIp, int pbxPort, int listenPort)
        {
            pbxConnector = new TCPConnector(pbxIp, pbxPort);
            this.listenPort = listenPort;
            pbxConnector.Callback = Relay;
        }

        public int Open()
        {
            int result = pbxConnector.Open();
            if (result == (int)RetVal.RET_SUCCESS && listener == null)
            {
                listener = new TcpListener(IPAddress.Any, listenPort);
                listener.Start();
                new Thread(AcceptClients) { IsBackground = true, Name = "MUX accept thread" }.Start();
            }
            return result;
        }

        public int Send(byte[] message)
        {
            return pbxConnector.Send(message);
        }

        public int Close()
        {
            listener?.Stop();
            listener = null;
            lock (clients)
            {
                foreach (NetworkStream client in clients)
                    client.Close();
                clients.Clear();
            }
            return pbxConnector.Close();
        }

        public bool IsConnected
        {
            get { return pbxConnector.IsConnected(); }
            set { ((IConnector)pbxConnector).IsConnected = value; }
        }

        public CallbackDelegate Callback
        {
            get { return callback; }
            set { callback = value; }
        }

        private void Relay(int id, byte[] buffer, int size, int err_code)
        {
            if (err_code == 0)
                lock (clients)
                {
                    // Iterating over a copy lets a failing client be removed from the list inside
                    // the loop without breaking the enumeration.
                    foreach (NetworkStream client in clients.ToArray())
                    {
                        try { client.Write(buffer, 0, size); }
                        catch (Exception) { clients.Remove(client); }
                    }
                }
            // Callback runs outside the lock, so a slow handler does not block clients from
            // joining or leaving.
            callback?.Invoke(id, buffer, size, err_code);
        }

        private void AcceptClients()
        {
            // The thread keeps the listener it was started for, and Close sets the field to null,
            // so the catch logs only the failures that Close did not cause.
            TcpListener current = listener;
            try
            {
                while (true)
                {
                    NetworkStream client = current.AcceptTcpClient().GetStream();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => ReadClient(client)) { IsBackground = true, Name = "MUX client thread" }.Start();
                }
            }
            catch (Exception ex)
            {
                if (listener == current)
                    LogUtils.WriteErrLog(ex, "MUX accept:\r\n" + ex.StackTrace, true, "tcpConnectorError.txt");
            }
        }

        /// <summary>
        /// Reads whole frames (2-byte length, then the PDU) from one client and sends them to the PBX.
        /// </summary>
        private void ReadClient(NetworkStream client)
        {
            try
            {
                while (true)
                {
                    byte[] header = ReadExactly(client, 2);
                    // The two header bytes are a big-endian length: a header of 0x01 0x2C gives a
                    // body of 300 bytes.
                    byte[] body = ReadExactly(client, (header[0] << 8) | header[1]);
                    // The header is put back in front of the body so that the PBX receives the
                    // frame exactly as the client sent it.
                    byte[] frame = new byte[body.Length + 2];
                    Array.Copy(header, frame, 2);
                    Array.Copy(body, 0, frame, 2, body.Length);
                    pbxConnector.Send(frame);
                }
            }
            catch (Exception)
            {
                // Any read or send failure, including the client closing its end, ends this
                // client: it is dropped from the fan-out list and its stream is closed.
                lock (clients)
                    clients.Remove(client);
                client.Close();
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                // A Read that returns 0 means the peer has closed, and throwing here ends
                // ReadClient's loop.
                if (n == 0)
                    throw new IOException("Client closed the connection.");
                read += n;
            }
            return buffer;
        }
    }
}
