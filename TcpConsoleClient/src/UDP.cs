/*
 * Holds an endpoint with its UDP client, and the callback signature for received broadcasts.
 */
using System.Net;
using System.Net.Sockets;

namespace TcpConsoleClient
{
    public class UdpState
    {
        public IPEndPoint e;
        public UdpClient u;
    }

    public delegate void UDP_Broadcast_Received(string mess, IPEndPoint endPoint);
}
