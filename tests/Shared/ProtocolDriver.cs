using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LaNet.TCP.TcpConsole;
using Xunit;

namespace Shared
{
    /// <summary>
    /// The remote console client's side of the protocol on 127.0.0.1, for the paths the real
    /// client cannot be made to take (no heartbeat answer, a goodbye while connected, typed lines
    /// without a terminal).
    /// </summary>
    internal sealed class ProtocolDriver : IDisposable
    {
        private UdpClient udp;
        private TcpClient cmd;
        private TcpClient output;
        private int serverUdpPort;

        /// <summary>The server's answer to the discovery, split on ':'.</summary>
        public string[] Answer { get; private set; }

        public static ProtocolDriver Connect(TcpConsole tc)
        {
            ProtocolDriver d = new ProtocolDriver();
            d.serverUdpPort = tc.UdpPort;
            d.udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            d.udp.Client.ReceiveTimeout = 5000;
            int myPort = ((IPEndPoint)d.udp.Client.LocalEndPoint).Port;
            d.SendUdp("Remote Console Started. Listen UDP at: 127.0.0.1:" + myPort);
            IPEndPoint from = null;
            // name:serverIp:tcpPort:connectWindowMs, from the address that reaches us.
            d.Answer = Encoding.UTF8.GetString(d.udp.Receive(ref from)).Split(':');
            int tcpPort = Convert.ToInt32(d.Answer[2]);

            TcpListener back = new TcpListener(IPAddress.Loopback, tcpPort + 50);
            back.Start();
            try
            {
                d.cmd = new TcpClient();
                d.cmd.Connect(IPAddress.Loopback, tcpPort);
                byte[] handshake = Encoding.UTF8.GetBytes("127.0.0.1");
                d.cmd.GetStream().Write(handshake, 0, handshake.Length);
                Task<TcpClient> accept = back.AcceptTcpClientAsync();
                Assert.True(accept.Wait(5000), "the server did not connect back");
                d.output = accept.Result;
                d.output.ReceiveTimeout = 5000;
            }
            finally
            {
                back.Stop();
            }
            return d;
        }

        public void SendUdp(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, serverUdpPort));
        }

        /// <summary>A typed line, on the command connection.</summary>
        public void Send(string line)
        {
            byte[] data = Encoding.UTF8.GetBytes(line);
            cmd.GetStream().Write(data, 0, data.Length);
        }

        public string ReadOutput()
        {
            byte[] buffer = new byte[4096];
            int n = output.GetStream().Read(buffer, 0, buffer.Length);
            return Encoding.UTF8.GetString(buffer, 0, n);
        }

        public void Dispose()
        {
            output?.Close();
            cmd?.Close();
            udp?.Close();
        }
    }
}
