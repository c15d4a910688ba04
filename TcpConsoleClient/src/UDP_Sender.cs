/*
 * Wraps a UdpClient that sends datagrams to a given endpoint. The second constructor turns a
 * socket option on and binds a local endpoint. FindInactiveUdpPort looks for a free local UDP
 * port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TcpConsoleClient
{
	public class UDP_Sender : IDisposable
	{
		public UdpClient sender;
		public int listenedChannelIdx = -1; 

		public UDP_Sender()
		{
			sender = new UdpClient();
		}
		public UDP_Sender(SocketOptionName socketOptoionBroadcast, IPEndPoint localUDP_Endpoint)
		{
			sender = new UdpClient();
			// Whatever option is passed is switched on before the socket is bound.
			sender.Client.SetSocketOption(SocketOptionLevel.Socket, socketOptoionBroadcast, true);
			sender.Client.Bind(localUDP_Endpoint);
		}

		public void Send(byte[] payload, IPEndPoint remoteUdpEndPoint)
		{
			try
			{
				sender.Send(payload, payload.Length, remoteUdpEndPoint);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.Message);
				// After printing the error, this waits for a key press, so the caller blocks.
				System.Console.ReadKey();
			}
		}

		public int FindInactiveUdpPort(int startingAtPort)
		{
			// The search starts one above the given port and covers 500 ports; e.g. 5000 checks
			// 5001 through 5500.
			startingAtPort++;
			int range = 500;//maximum number of ports to search

			IEnumerable<int> possiblePorts = Enumerable.Range(startingAtPort, range);

			IEnumerable<int> usedPorts =
			  from p in possiblePorts
			  join used in IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners()
			  on p equals used.Port
			  select p;

			IEnumerable<int> unusedPorts =
			  (from p in possiblePorts
			   select p).Except(usedPorts);

			// FirstOrDefault yields 0 when every port in the range is in use, and that case
			// returns -1.
			int firstUnusedPort = unusedPorts.FirstOrDefault();
			if (firstUnusedPort > 0)
			{
				System.Console.WriteLine(firstUnusedPort);
				return firstUnusedPort;
			}

			return -1;
		}

		public void Close()
		{
			Dispose();
		}

		public void Dispose()
		{
			// Close and the finalizer both come here.
			if (sender != null) sender.Close();
		}
		~UDP_Sender()
		{
			Dispose();
		}
	}
}
