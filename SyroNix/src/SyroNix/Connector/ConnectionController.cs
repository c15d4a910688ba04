/*
 * Manages one client connection to a sync server: Connect builds the TCP client on a worker task
 * and blocks for the result, and the client's events then drive everything else. A connect event
 * creates or rebinds the message receiver and request transmitter, and a successful login starts a
 * one-second heartbeat timer. Incoming text is either a close or stop notice that tears the client
 * down, or is handed to the receiver. State changes reach subscribers through
 * ConnectionStateChangedEvent, and Close, Dispose and the finalizer release the timer and the
 * client.
 */
using GlobalTypes;
using LaNet;
using LaNet.Log;
using LaNet.PROTOCOL;
using LaNet.TCP;
using LaNet.TCP.TcpConsole;
using LaNet.XmlUtils;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SyroNix.Connector
{
    public class ConnectionController
    {
        private Core core;
        private Timer heartBeatTimer;
        private GeneralData gd;
        public string serverIP, port;
        /// <summary>
        /// Countdown in heartbeat ticks. It starts at 0, so the first tick already goes below zero
        /// and sends a heartbeat.
        /// </summary>
        public int stepsToDie;
        public BralerioAppsSyncClient BralerioServerTcpClient;
        internal MessageReceiver messageReceiver;
        internal RequestTransmitter requestTransmitter;
        private CancellationTokenSource cancellationTokenSource;

        public ConnectionController(Core core, GeneralData gd)
        {
            this.core = core;
            this.serverIP = gd.serverIP;
            this.port = gd.serverPort;
            this.gd = gd;
        }
        /// <summary>
        /// Starts ThreadedConnect on the thread pool and blocks the caller on Result until it
        /// finishes. The token is only checked before the task starts.
        /// </summary>
        public bool Connect(bool reconnect = false)
        {
            cancellationTokenSource = new CancellationTokenSource();
            return Task<bool>.Run(() => ThreadedConnect(), cancellationTokenSource.Token).Result;
        }

        /// <summary>
        /// Subscribes to the client's events before SetupClient and Connect so that the connect
        /// event can reach tcpClientConnected. If setup leaves no endpoint, it removes the message
        /// and exception handlers, closes the client and returns false.
        /// </summary>
        private bool ThreadedConnect()
        {
            BralerioServerTcpClient = new BralerioAppsSyncClient(serverIP, Convert.ToInt32(port));
            BralerioServerTcpClient.RvdMessEvent += tcpClient_RvdMessEvent;
            BralerioServerTcpClient.ExceptionEvent += tcpClient_Exception;
            BralerioServerTcpClient.ServerActionEvt += tcpClientConnected;

            BralerioServerTcpClient.SetupClient();
            if (BralerioServerTcpClient.myEndPoint != null)
            {
                return BralerioServerTcpClient.Connect(serverIP, Convert.ToInt32(port));
            }
            else
            {
                BralerioServerTcpClient.RvdMessEvent -= tcpClient_RvdMessEvent;
                BralerioServerTcpClient.ExceptionEvent -= tcpClient_Exception;
                BralerioServerTcpClient.Close();
                BralerioServerTcpClient = null;
                return false;
            }
        }

        

        /// <summary>
        /// Exceptions from disposal or disconnect are swallowed, so calling it on a connection that
        /// is already broken has no effect on the caller.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                   if (heartBeatTimer != null)
                {
                    heartBeatTimer.Dispose();
                }
                if (BralerioServerTcpClient != null)
                {
                    BralerioServerTcpClient.RvdMessEvent -= tcpClient_RvdMessEvent;
                    BralerioServerTcpClient.ExceptionEvent -= tcpClient_Exception;
                    BralerioServerTcpClient.Disconnect();
                    BralerioServerTcpClient.Close();
                    BralerioServerTcpClient = null;
                }
            }
            catch(Exception )
            {

            }
        }
        /// <summary>
        /// Tells the server that this client is closing. Send failures are ignored, so the method
        /// can run before Disconnect even when the link is already down.
        /// </summary>
        public void SayBye()
        {
            if (BralerioServerTcpClient != null)
            {
                var xmlToSend = xmlBuilder.SetupBaseDoc("SETUP");
                xmlBuilder.AddNode(xmlToSend, "SETUP", null, null, null, "COMMAND", null, null, "CLIENTCLOSED");
                try
                {
                    requestTransmitter.SendRequest("SETUP", "CLIENTCLOSED", "", xmlToSend);
                }
                catch
                {

                }
            }
        }
        public void SayByAndDisconnect()
        {
            SayBye();
            Disconnect();
        }
        /// <summary>
        /// Unlike SayBye, a send failure here propagates and Close is then skipped. Nothing happens
        /// when there is no client.
        /// </summary>
        public void SayByeAndCloseController()
        {
            if (BralerioServerTcpClient != null)
            {
                var xmlToSend = xmlBuilder.SetupBaseDoc("SETUP");
                xmlBuilder.AddNode(xmlToSend, "SETUP", null, null, null, "COMMAND", null, null, "CLIENTCLOSED");
                requestTransmitter.SendRequest("SETUP", "CLIENTCLOSED", "", xmlToSend);
                Close();
            }
        }

        /// <summary>
        /// Runs every second once login succeeds. After a send, stepsToDie is 20, and it takes 21
        /// more ticks (19 down to -1) to reach the next send, so a heartbeat goes out about every
        /// 21 seconds. While the client is null the counter keeps falling.
        /// </summary>
        public void heartBeatTimer_Elapsed(object state)
        {
            stepsToDie--;
            if (stepsToDie < 0)
            {
                if (BralerioServerTcpClient != null)
                {
                    var xmlToSend = xmlBuilder.SetupBaseDoc("HEARTBEAT");
                    xmlBuilder.AddNode(xmlToSend, "HEARTBEAT", null, null, null, "HEARTBEAT", null, null, "HEARTBEAT");
                    // Reports whether the core has finished initializing, as "True" or "False".
                    xmlBuilder.AddNode(xmlToSend, "HEARTBEAT", null, null, null, "USERREADY", null, null, core.completelyInitialized.ToString());
                    BralerioServerTcpClient.Send(xmlToSend.OuterXml, false, false);
                    stepsToDie = 20;
                }
            }
        }

        /// <summary>
        /// Runs on every successful connect. On a reconnect the existing receiver and transmitter
        /// are pointed at the new client instead of being rebuilt.
        /// </summary>
        private void tcpClientConnected(int socketId, string mess)
        {
            if (messageReceiver == null)
            {
                messageReceiver = new MessageReceiver(BralerioServerTcpClient, gd, core);
                // Removing the handler before adding it keeps exactly one LoginResultReceived
                // subscription, however many times the client reconnects.
                messageReceiver.LoginResultEvent -= LoginResultReceived;
                messageReceiver.LoginResultEvent += LoginResultReceived;
            }
            else
            {
                messageReceiver.UpdateTcpClient(BralerioServerTcpClient);
                messageReceiver.LoginResultEvent -= LoginResultReceived;
                messageReceiver.LoginResultEvent += LoginResultReceived;
            }
            if (requestTransmitter == null)
            {
                requestTransmitter = new RequestTransmitter(BralerioServerTcpClient, this.core);
            }
            else
            {
                requestTransmitter.UpdateTcpClient(BralerioServerTcpClient);
            }
            On_ConnectionStateChangedEvent(ConnectionStates.Connected);
        }

        /// <summary>
        /// The checks run in order and ignore case: a message holding both "&gt;CLOSE&lt;" and
        /// "&gt;INI&lt;" ends the connection as Disconnected, and one holding SERVERSTOPPED or
        /// SERVERCLOSED ends it as ServerClosed. Any other text goes to the message receiver.
        /// </summary>
        private void tcpClient_RvdMessEvent(System.Net.Sockets.Socket socket, string rvdMess, string errorMess, bool error)
        {
            if (rvdMess != null)
            {
                // If the client or socket is already null, this branch does nothing and the
                // message is tested against the server-stop markers next.
                if (rvdMess.ToUpper().Contains(">CLOSE<") && rvdMess.ToUpper().Contains(">INI<"))
                {
                    if (BralerioServerTcpClient != null && socket != null)
                    {

                        BralerioServerTcpClient.ExceptionEvent -= tcpClient_Exception;
                        socket.Close();
                        BralerioServerTcpClient.Dispose();
                        BralerioServerTcpClient = null;
                        On_ConnectionStateChangedEvent(ConnectionStates.Disconnected);
                        RemoveSubscribingForEvents();
                        return;
                    }
                }
                if (rvdMess.ToUpper().Contains("SERVERSTOPPED") || rvdMess.ToUpper().Contains("SERVERCLOSED"))
                {
                    if (BralerioServerTcpClient != null && socket != null)
                    {
                        BralerioServerTcpClient.ExceptionEvent -= tcpClient_Exception;
                        socket.Close();
                        BralerioServerTcpClient.Dispose();
                        BralerioServerTcpClient = null;
                        On_ConnectionStateChangedEvent(ConnectionStates.ServerClosed);
                        RemoveSubscribingForEvents();
                    }
                }
                else
                {
                    try
                    {
                        // Processing errors are logged together with the full message text, so one
                        // bad message cannot take down the receive path.
                        messageReceiver.V2_ReceivedMessProcessing(rvdMess);
                    }
                    catch (Exception excp)
                    {
                        LogUtils.WriteErrLog(excp, "Error with received message processing.\r\nMessagetext: \r\n" + rvdMess, true, "asyncErrorLog.txt");
                    }
                }
            }
        }

        private void tcpClient_Exception(System.Net.Sockets.Socket socket, string errorMess, System.Net.Sockets.SocketError errCode)
        {

            // Every case only breaks, so all error codes follow the same teardown below.
            switch (errCode)
            {
                case System.Net.Sockets.SocketError.ConnectionReset:
                    break;
                case System.Net.Sockets.SocketError.ConnectionRefused:
                    break;
                case System.Net.Sockets.SocketError.HostNotFound:
                    break;
                case System.Net.Sockets.SocketError.ConnectionAborted:
                    break;
                case System.Net.Sockets.SocketError.TimedOut:
                    break;
            }
            CloseSocketClient(socket);
            // The error code's enum name, such as "ConnectionRefused", is passed on as the
            // rejection reason.
            core?.On_ConnectionRejectedEvent(errCode.ToString());
            On_ConnectionStateChangedEvent(ConnectionStates.ConnectionLost);
        }

        /// <summary>
        /// On success, the connection name must parse as an integer to become the socket ID. The
        /// heartbeat then starts after 1000 ms and repeats every 1000 ms. A rejection whose cause
        /// starts with "Server is collecting" is reported as ServerCollecting and keeps the
        /// connection open; any other rejection disconnects.
        /// </summary>
        private void LoginResultReceived(GeneralData gd)
        {
            TcpConsole.WriteLine("ConnectionController.LoginResultReceived: " + gd.startJob.ToString());
            if (gd.startJob)
            {
                BralerioServerTcpClient.SocketID = Convert.ToInt32(gd.myConnectionName);
                heartBeatTimer = new Timer(heartBeatTimer_Elapsed, null, 1000, 1000);
            }
            else
            {
                if (gd.rejectCause.StartsWith("Server is collecting"))
                {
                    On_ConnectionStateChangedEvent(ConnectionStates.ServerCollecting);
                }
                else Disconnect();
            }
        }
        private void RemoveSubscribingForEvents()
        {
            messageReceiver.LoginResultEvent -= LoginResultReceived;
        }

        public event ConnectionConrollerDisposed ConnectionControllerDisposedEvent;

        protected virtual void On_ConnectionControllerDisposedEvent()
        {
            if (ConnectionControllerDisposedEvent != null) ConnectionControllerDisposedEvent();
        }

        public event ConnectionStateChangedHandler ConnectionStateChangedEvent;

        protected virtual void On_ConnectionStateChangedEvent(ConnectionStates state)
        {
            if (ConnectionStateChangedEvent != null) ConnectionStateChangedEvent(state);
        }

        /// <summary>
        /// Also clears the receiver's client reference through the static
        /// MessageReceiver.SetTcpClientTo.
        /// </summary>
        private void CloseSocketClient(System.Net.Sockets.Socket socket)
        {
            if (socket != null) socket.Close();
            if (BralerioServerTcpClient != null)
            {
                BralerioServerTcpClient.Close();
                BralerioServerTcpClient = null;
                MessageReceiver.SetTcpClientTo(null);
            }
        }
        /// <summary>
        /// Subscribers to ConnectionControllerDisposedEvent are notified only after the resources
        /// have been released.
        /// </summary>
        public void Close()
        {
            Dispose();
            On_ConnectionControllerDisposedEvent();
        }


        #region destructors
        /// <summary>
        /// Unhooks the handlers before disconnecting, so teardown does not call back into this
        /// controller. The finalizer calls this too, so the same steps can run again after Close.
        /// </summary>
        public void Dispose()
        {
            if (heartBeatTimer != null) heartBeatTimer.Dispose();
            if (BralerioServerTcpClient != null)
            {
                BralerioServerTcpClient.RvdMessEvent -= tcpClient_RvdMessEvent;
                BralerioServerTcpClient.ExceptionEvent -= tcpClient_Exception;
                BralerioServerTcpClient.Disconnect();
                if (BralerioServerTcpClient.socket != null)
                {
                    BralerioServerTcpClient.socket.Dispose();
                }
                BralerioServerTcpClient.Close();
            }
        }

        ~ConnectionController()
        {
            Dispose();
        }
        #endregion
    }
}
