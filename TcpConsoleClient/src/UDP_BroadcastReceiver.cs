/*
 * Waits on a UDP socket bound to a given local address and port until one non-empty datagram
 * arrives, then reports it as UTF-8 text through an event. UdpCancellation clears the active flag,
 * which ends the receive loop. Timeouts and other failures become error strings instead.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TcpConsoleClient
{
	public class UDP_BroadcastReceiver : IDisposable
	{
		int count = 0;
		UdpClient udpClient;

		public UdpClient udpBroadcastReceiver;
		bool active;

		IPAddress myIp;
		
		public UDP_BroadcastReceiver() 
		{
		}

		public void StartReceiver(string ip, int udpPort, int timeout)
		{
			string mess = String.Empty;
			IPEndPoint remoteIpEndPoint = null;

			try
			{
				using (udpBroadcastReceiver = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), udpPort)))
				{
					// Removing the handler before adding it keeps repeated calls from subscribing
					// it twice.
					UDP_BroadcastReceivedEvent -= StartTcpConsoleClient.UdpReceiver_UDP_BroadcastReceivedEvent;
					UDP_BroadcastReceivedEvent += StartTcpConsoleClient.UdpReceiver_UDP_BroadcastReceivedEvent;

					active = true;

					// Receive throws a TimedOut SocketException if no datagram arrives in time;
					// e.g. timeout 1000 gives a 3500 ms wait.
					udpBroadcastReceiver.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout + 2500);

					int payloadLength = -1;
					try
					{
						while (active)
						{
							byte[] bytes = udpBroadcastReceiver.Receive(ref remoteIpEndPoint);
							payloadLength = bytes.Length;

							if (bytes != null && payloadLength != 0)
							{
								mess = System.Text.Encoding.UTF8.GetString(bytes);

								UdpCancellation();
							}
						}

						UdpCancellation();
					}
					catch (SocketException e)
					{
						// Other socket errors leave mess empty.
						if (e.SocketErrorCode == SocketError.TimedOut)
						{
							mess = "error TimedOutException at UDP Port " + udpPort;
						}

						UdpCancellation();
					}
					catch (Exception)
					{
						mess = "error UniversalFailure";
						UdpCancellation();
					}
				}
			}
			catch (Exception)
			{
				UdpCancellation();
			}

			// The event is raised once per call, after the socket is disposed; remoteIpEndPoint
			// stays null if nothing was received.
			On_UDP_BroadcastReceivedEvent(mess, remoteIpEndPoint);
		}

		public event UDP_Broadcast_Received UDP_BroadcastReceivedEvent;
		protected virtual void On_UDP_BroadcastReceivedEvent(string mess, System.Net.IPEndPoint endPoint)
		{
			if (UDP_BroadcastReceivedEvent != null) UDP_BroadcastReceivedEvent(mess, endPoint);
		}

		public void UdpCancellation()
		{
			active = false;
		}

		public void Dispose()
		{
		}
		~UDP_BroadcastReceiver()
		{
			Dispose();
		}
	}
}
