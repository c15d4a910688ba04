using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace LaNet.TCP.TcpConsole
{
    /// <summary>
    /// The program's console: the local console, and one remote session of TcpConsoleClient.
    /// Until an instance is made, the static methods are plain Console calls.
    ///
    /// Remote protocol (UTF-8 text, one socket write per message, no framing):
    /// - UDP: the client broadcasts "Remote Console Started. Listen UDP at: ip:port" to ports
    ///   60656..60675; the server, bound to the first free one, answers by unicast
    ///   "name:serverIp:tcpPort:connectWindowMs" and listens on tcpPort for that long.
    /// - The client connects to tcpPort and sends its IP as the handshake; the server connects back
    ///   to clientIp:tcpPort+50. Typed lines come on the first connection ("KeyEnterPressed" is an
    ///   empty line; "close", "console" and "remoteClosed" end the session), the output goes on the
    ///   second one, where "__HEARTBEAT" is sent alone and answered by "__HEARTBEAT_ACK".
    /// - "Remote Console Closed:tcpPort" on UDP ends the session too.
    /// </summary>
    public class TcpConsole
    {
        public const int FirstUdpPort = 60656;
        public const int UdpPortCount = 20;
        private const string StartedPrefix = "Remote Console Started. Listen UDP at: ";
        private const string ClosedPrefix = "Remote Console Closed:";
        private const string Heartbeat = "__HEARTBEAT";
        private const string HeartbeatAck = "__HEARTBEAT_ACK";
        private const int MaxChunkBytes = 4000;
        private const int QuietMs = 300;
        private const int GatherMs = 20;

        private static volatile TcpConsole current;

        private readonly string serverName;
        private readonly bool localConsole;
        private readonly int connectWindowMs;
        private readonly int heartbeatMs;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        private readonly object stateLock = new object();
        private readonly object outLock = new object();
        private readonly StringBuilder outBuffer = new StringBuilder();
        private UdpClient udp;
        private TcpListener listener;
        private volatile Session session;
        private volatile bool stopped;

        /// <summary>UDP port this server answers discovery on (60656..60675).</summary>
        public int UdpPort { get; private set; }

        /// <summary>TCP port of the command connection; the client listens on TcpPort + 50.</summary>
        public int TcpPort { get; private set; }

        /// <summary>True while a remote client is connected.</summary>
        public bool RemoteConnected => session != null;

        /// <summary>
        /// Starts the console and makes it the one the static methods use.
        /// </summary>
        /// <param name="serverName">Name shown by the client (no ':').</param>
        /// <param name="localConsole">Also read and write the local console (console mode).</param>
        /// <param name="connectWindowMs">How long the server waits for a client after answering it.</param>
        /// <param name="firstTcpPort">TCP port of the server on the first UDP port; the n-th server on
        /// this host uses firstTcpPort + n.</param>
        /// <param name="heartbeatMs">Heartbeat period; a session with no answer for 3.5 periods ends.</param>
        public TcpConsole(string serverName, bool localConsole, int connectWindowMs = 30000, int firstTcpPort = 5000, int heartbeatMs = 10000)
        {
            this.serverName = serverName.Replace(":", "");
            this.localConsole = localConsole;
            this.connectWindowMs = connectWindowMs;
            this.heartbeatMs = heartbeatMs;

            for (int n = 0; n < UdpPortCount && udp == null; n++)
            {
                // Bound exclusively, so a port another server holds is skipped (Mono would share it).
                UdpClient u = new UdpClient(AddressFamily.InterNetwork) { ExclusiveAddressUse = true };
                try
                {
                    u.Client.Bind(new IPEndPoint(IPAddress.Any, FirstUdpPort + n));
                    udp = u;
                    UdpPort = FirstUdpPort + n;
                    TcpPort = firstTcpPort + n;
                }
                catch (SocketException)
                {
                    u.Close();
                }
            }

            current = this;

            if (udp != null)
                StartThread(UdpLoop);
            else if (localConsole)
                Console.WriteLine("TcpConsole: no free UDP port in " + FirstUdpPort + ".." + (FirstUdpPort + UdpPortCount - 1) + ", remote console off.");

            if (localConsole)
                StartThread(LocalReadLoop);
        }

        public static void WriteLine(string text)
        {
            TcpConsole c = current;
            if (c == null)
                Console.WriteLine(text);
            else
                c.Output(text, true);
        }

        public static void Write(string text)
        {
            TcpConsole c = current;
            if (c == null)
                Console.Write(text);
            else
                c.Output(text, false);
        }

        /// <summary>
        /// The next line typed locally or remotely; null once the console is stopped (or, without
        /// an instance, at the end of the local input).
        /// </summary>
        public static string ReadLine()
        {
            TcpConsole c = current;
            if (c == null)
                return Console.ReadLine();
            string line;
            try
            {
                return c.lines.TryTake(out line, Timeout.Infinite) ? line : null;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Ends the remote session and the discovery; the static methods fall back to Console.
        /// </summary>
        public void Stop()
        {
            stopped = true;
            lock (stateLock)
            {
                if (current == this) current = null;
                try { udp?.Close(); } catch { }
                StopListener();
            }
            EndSession(session);
            lines.CompleteAdding();
        }

        /// <summary>
        /// Ends the remote session only; the console keeps answering discovery.
        /// </summary>
        public void EndSession()
        {
            EndSession(session);
        }

        private void Output(string text, bool newLine)
        {
            if (localConsole)
            {
                if (newLine) Console.WriteLine(text); else Console.Write(text);
            }
            if (session == null)
                return;
            lock (outLock)
            {
                outBuffer.Append(text);
                if (newLine) outBuffer.Append("\r\n");
                Monitor.PulseAll(outLock);
            }
        }

        private static void StartThread(ThreadStart start)
        {
            Thread t = new Thread(start);
            t.IsBackground = true;
            t.Start();
        }

        private void LocalReadLoop()
        {
            while (!stopped)
            {
                string line;
                try
                {
                    line = Console.ReadLine();
                }
                catch
                {
                    return;
                }
                // End of the local input (e.g. stdin of a service): only remote lines remain.
                if (line == null)
                    return;
                try { lines.Add(line); } catch { return; }
            }
        }

        /* ------------------------------ discovery ------------------------------ */

        private void UdpLoop()
        {
            while (!stopped)
            {
                IPEndPoint from = null;
                byte[] bytes;
                try
                {
                    bytes = udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                string mess = Encoding.UTF8.GetString(bytes);
                try
                {
                    if (mess.StartsWith(StartedPrefix))
                        Discovered(mess.Substring(StartedPrefix.Length));
                    else if (mess.StartsWith(ClosedPrefix) && mess.Substring(ClosedPrefix.Length).Trim() == TcpPort.ToString())
                        EndSession(session);
                }
                catch (Exception)
                {
                    // A malformed datagram is ignored.
                }
            }
        }

        private void Discovered(string clientUdpEndpoint)
        {
            int colon = clientUdpEndpoint.LastIndexOf(':');
            IPAddress clientIp = IPAddress.Parse(clientUdpEndpoint.Substring(0, colon).Trim());
            int clientPort = Convert.ToInt32(clientUdpEndpoint.Substring(colon + 1).Trim());
            IPEndPoint client = new IPEndPoint(clientIp, clientPort);

            lock (stateLock)
            {
                if (stopped || session != null)
                    return;
                if (listener == null)
                {
                    TcpListener l = new TcpListener(IPAddress.Any, TcpPort);
                    try
                    {
                        l.Start();
                    }
                    catch (SocketException e)
                    {
                        if (localConsole) Console.WriteLine("TcpConsole: cannot listen on TCP port " + TcpPort + ": " + e.Message);
                        return;
                    }
                    listener = l;
                    Thread accept = new Thread(() => AcceptLoop(l));
                    accept.IsBackground = true;
                    accept.Start();
                }
            }

            byte[] reply = Encoding.UTF8.GetBytes(serverName + ":" + LocalAddressFor(client) + ":" + TcpPort + ":" + connectWindowMs);
            udp.Send(reply, reply.Length, client);
        }

        private static IPAddress LocalAddressFor(IPEndPoint remote)
        {
            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                s.Connect(remote);
                return ((IPEndPoint)s.LocalEndPoint).Address;
            }
        }

        private void AcceptLoop(TcpListener l)
        {
            TcpClient cmd = null;
            try
            {
                IAsyncResult ar = l.BeginAcceptTcpClient(null, null);
                if (ar.AsyncWaitHandle.WaitOne(connectWindowMs))
                    cmd = l.EndAcceptTcpClient(ar);
            }
            catch (Exception)
            {
            }
            lock (stateLock)
            {
                if (listener == l) StopListener();
            }
            if (cmd != null)
                StartSession(cmd);
        }

        private void StopListener()
        {
            try { listener?.Stop(); } catch { }
            listener = null;
        }

        /* ------------------------------ session ------------------------------ */

        private class Session
        {
            public TcpClient Cmd;
            public TcpClient Out;
            public NetworkStream OutStream;
            public DateTime LastAck;
            public volatile bool Ended;
        }

        private void StartSession(TcpClient cmd)
        {
            Session s = new Session { Cmd = cmd };
            try
            {
                NetworkStream cmdStream = cmd.GetStream();
                byte[] buffer = new byte[4096];
                cmd.ReceiveTimeout = 5000;
                int n = cmdStream.Read(buffer, 0, buffer.Length);
                cmd.ReceiveTimeout = 0;
                string handshake = Encoding.UTF8.GetString(buffer, 0, n);

                // The handshake is the client's IP; a "cnct ..." line may follow in the same read.
                Match m = Regex.Match(handshake, @"^\s*(\d{1,3}(\.\d{1,3}){3})");
                IPAddress clientIp = m.Success ? IPAddress.Parse(m.Groups[1].Value) : ((IPEndPoint)cmd.Client.RemoteEndPoint).Address;
                string rest = m.Success ? handshake.Substring(m.Length) : handshake;

                for (int attempt = 0; attempt < 25 && s.Out == null && !stopped; attempt++)
                {
                    try
                    {
                        TcpClient o = new TcpClient(AddressFamily.InterNetwork);
                        o.NoDelay = true;
                        o.Connect(clientIp, TcpPort + 50);
                        s.Out = o;
                    }
                    catch (SocketException)
                    {
                        Thread.Sleep(200);
                    }
                }
                if (s.Out == null)
                {
                    cmd.Close();
                    return;
                }
                s.OutStream = s.Out.GetStream();
                s.LastAck = DateTime.Now;

                lock (stateLock)
                {
                    if (stopped)
                    {
                        Close(s);
                        return;
                    }
                    lock (outLock) outBuffer.Clear();
                    session = s;
                }

                StartThread(() => SendLoop(s));
                if (rest.Length == 0 || HandleInput(s, rest))
                    ReadLoop(s, cmdStream);
            }
            catch (Exception)
            {
                EndSession(s);
                Close(s);
            }
        }

        private void ReadLoop(Session s, NetworkStream cmdStream)
        {
            byte[] buffer = new byte[4096];
            while (!s.Ended)
            {
                int n;
                try
                {
                    n = cmdStream.Read(buffer, 0, buffer.Length);
                }
                catch (Exception)
                {
                    n = 0;
                }
                if (n == 0)
                {
                    EndSession(s);
                    return;
                }
                if (!HandleInput(s, Encoding.UTF8.GetString(buffer, 0, n)))
                    return;
            }
        }

        /// <summary>
        /// One read from the client. Returns false when the session has ended.
        /// </summary>
        private bool HandleInput(Session s, string text)
        {
            if (text.Contains(HeartbeatAck))
            {
                s.LastAck = DateTime.Now;
                text = text.Replace(HeartbeatAck, "");
                if (text.Length == 0)
                    return true;
            }
            switch (text)
            {
                case "KeyEnterPressed":
                    lines.Add(string.Empty);
                    return true;
                case "close":
                case "console":
                case "remoteClosed":
                    EndSession(s);
                    return false;
            }
            // The client also sends its own connect command.
            if (text.StartsWith("cnct ") || text.StartsWith("-c "))
                return true;
            lines.Add(text);
            return true;
        }

        private void SendLoop(Session s)
        {
            DateTime lastSend = DateTime.MinValue;
            DateTime nextHeartbeat = DateTime.Now.AddMilliseconds(heartbeatMs);
            bool lastWasHeartbeat = false;
            try
            {
                while (!s.Ended)
                {
                    DateTime now = DateTime.Now;
                    if (now >= nextHeartbeat)
                    {
                        if ((now - s.LastAck).TotalMilliseconds > heartbeatMs * 3.5)
                        {
                            EndSession(s);
                            return;
                        }
                        // Sent alone: the client recognises only a read that is exactly the heartbeat.
                        Quiet(lastSend);
                        Send(s, Heartbeat);
                        lastSend = DateTime.Now;
                        lastWasHeartbeat = true;
                        nextHeartbeat = lastSend.AddMilliseconds(heartbeatMs);
                        continue;
                    }

                    string chunk = null;
                    lock (outLock)
                    {
                        if (outBuffer.Length == 0)
                            Monitor.Wait(outLock, (int)Math.Max(1, Math.Min(500, (nextHeartbeat - now).TotalMilliseconds)));
                    }
                    if (s.Ended) return;
                    // Lines written together go out in one message, so the client shows them as
                    // written rather than glued together.
                    Thread.Sleep(GatherMs);
                    lock (outLock)
                    {
                        if (outBuffer.Length > 0)
                            chunk = TakeChunk();
                    }
                    if (chunk == null)
                        continue;
                    if (lastWasHeartbeat)
                        Quiet(lastSend);
                    // The client adds a line break to every message it prints; an empty message
                    // would not arrive.
                    Send(s, chunk.Length == 0 ? " " : chunk);
                    lastSend = DateTime.Now;
                    lastWasHeartbeat = false;
                }
            }
            catch (Exception)
            {
                EndSession(s);
            }
        }

        private static void Quiet(DateTime lastSend)
        {
            double wait = QuietMs - (DateTime.Now - lastSend).TotalMilliseconds;
            if (wait > 0) Thread.Sleep((int)wait);
        }

        /// <summary>
        /// Takes at most MaxChunkBytes of output, cut after a line where possible, without the one
        /// line break the client adds itself. Called under outLock.
        /// </summary>
        private string TakeChunk()
        {
            string all = outBuffer.ToString();
            int take = all.Length;
            if (Encoding.UTF8.GetByteCount(all) > MaxChunkBytes)
            {
                take = 0;
                int bytes = 0;
                while (take < all.Length)
                {
                    int len = char.IsHighSurrogate(all[take]) && take + 1 < all.Length ? 2 : 1;
                    int b = Encoding.UTF8.GetByteCount(all.Substring(take, len));
                    if (bytes + b > MaxChunkBytes) break;
                    bytes += b;
                    take += len;
                }
                int lineEnd = all.LastIndexOf("\r\n", take - 1, take, StringComparison.Ordinal);
                if (lineEnd > 0) take = lineEnd + 2;
            }
            outBuffer.Remove(0, take);
            string chunk = all.Substring(0, take);
            if (chunk.EndsWith("\r\n")) chunk = chunk.Substring(0, chunk.Length - 2);
            return chunk;
        }

        private static void Send(Session s, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            s.OutStream.Write(data, 0, data.Length);
        }

        private void EndSession(Session s)
        {
            if (s == null)
                return;
            lock (stateLock)
            {
                if (session == s) session = null;
            }
            s.Ended = true;
            lock (outLock) Monitor.PulseAll(outLock);
            Close(s);
        }

        private static void Close(Session s)
        {
            try { s.Out?.Close(); } catch { }
            try { s.Cmd?.Close(); } catch { }
        }
    }
}
