/*
 * Keeps a TCP link to a CSTA server, sends encoded messages, and splits the incoming byte stream
 * into messages, each led by a two-byte length prefix. Open connects and starts a background
 * thread that runs readMessages. That thread reads up to 4096 bytes at a time and appends them to
 * allUndevidedMessages. Only when CheckForIntegrity finds that the buffer ends exactly on a
 * message boundary does it pass each message to Callback with MESSAGE_ARRIVED. A read error or a
 * remote close marks the link down and reports LOGICAL_LINK_DOWN through the same Callback, unless
 * a newer client has replaced the one the thread was reading.
 */
using ASN1;
using LaNet.Log;
using LaNet.TCP.TcpConsole;
using LaNet.Utilits;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CSTAHandler
{
    internal class TCPConnector : IConnector
    {
        private Thread listenThread;

        internal TcpClient tcpClient;

        internal NetworkStream networkStream;

        /// <summary>
        /// Read by the reader loop on each pass. Clearing it stops that loop once its pending Read
        /// returns.
        /// </summary>
        private bool isConnected = false;

        /// <summary>
        /// Holds bytes received but not yet dispatched, and is null when empty. Open resets it, the
        /// reader thread grows it, and it is cleared once fully dispatched.
        /// </summary>
        private byte[] allUndevidedMessages;

        internal string IpAddress { get; set; }

        internal int Port { get; set; }

        /// <summary>
        /// Must equal the length of allUndevidedMessages, because ConcatinateRecievedMessage uses
        /// it to size and place the next chunk.
        /// </summary>
        private int lengthOfUndevidedMessages = 0;

        private CallbackDelegate CallBack;

        #region Ctor
        public TCPConnector()
        {
        }

        /// <summary>
        /// Creates a client that is not yet connected. Open replaces it because it is not
        /// connected, so this 1000 ms send timeout does not carry over.
        /// </summary>
        public TCPConnector(string ipAddress, int port)
        {
            this.IpAddress = ipAddress;
            this.Port = port;
            this.tcpClient = new TcpClient();
            this.tcpClient.SendTimeout = 1000;
        }
        #endregion

        /// <summary>
        /// Returns a RetVal code as an int instead of throwing. With no connected client, a new one
        /// is built and connected. If a client still reports Connected while isConnected is false
        /// (for example after a failed Send), it is replaced only after a successful ping.
        /// </summary>
        public int Open()
        {
            if (this.isConnected)
                return (int)RetVal.RET_ALREADY_CONNECTED;
            try
            {
                if (this.tcpClient == null || !this.tcpClient.Connected)
                {
                    this.tcpClient = new TcpClient();
                    this.tcpClient.SendTimeout = 1500;
                    // ReuseAddress is set before Connect so that it applies when the socket binds.
                    this.tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    this.tcpClient.Connect(this.IpAddress, this.Port);
                    this.networkStream = this.tcpClient.GetStream();
                    // Leftover bytes from an earlier connection are dropped, so the new stream
                    // starts on a message boundary.
                    this.allUndevidedMessages = null;
                    this.lengthOfUndevidedMessages = 0;
                    this.isConnected = true;
                    // The thread captures this client and stream at its start. A thread started
                    // for an older client sees the mismatch and stops.
                    listenThread = new Thread(readMessages);
                    listenThread.Name = "New CSTA listen thread";
                    listenThread.IsBackground = true;
                    listenThread.Start();

                    return (int)RetVal.RET_SUCCESS;
                }
                else
                {
                    // IsAvailable sends a single ping; if the host does not answer, no reconnect
                    // is attempted.
                    if (this.IsAvailable())
                    {
                        // The new client is installed before the old one is closed. The old
                        // reader's Read then fails, and because tcpClient has already changed,
                        // that thread exits without reporting link down.
                        TcpClient oldClient = tcpClient;
                        this.tcpClient = new TcpClient();
                        oldClient.Close();
                        this.tcpClient.SendTimeout = 1000;
                        this.tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        this.tcpClient.Connect(this.IpAddress, this.Port);
                        this.networkStream = this.tcpClient.GetStream();
                        this.allUndevidedMessages = null;
                        this.lengthOfUndevidedMessages = 0;
                        this.isConnected = true;
                        listenThread = new Thread(readMessages);
                        listenThread.Name = "Reconnected CSTA listen thread";
                        listenThread.IsBackground = true;
                        listenThread.Start();

                        return (int)RetVal.RET_SUCCESS;
                    }
                    else
                        return (int)RetVal.RET_FAILED;
                }
            }
            catch (SocketException ex)
            {
                LaNet.Log.LogUtils.WriteErrLog(ex, "Socket Exception at Start Listening:\r\n" + ex.StackTrace, true, "tcpConnectorError.txt");
                // Only these three socket errors get their own codes; every other one returns
                // RET_FAILED.
                switch (ex.SocketErrorCode)
                {
                    case SocketError.ConnectionRefused:
                        return (int)RetVal.RET_CSTA_COULD_NOT_CONNECT_OVERALL_SERVER;
                    case SocketError.TimedOut:
                        return (int)RetVal.RET_CSTA_APP_LINK_TIMER_EXPIRED;
                    case SocketError.HostUnreachable:
                        return (int)RetVal.RET_CSTA_DISCONNECTED_FROM_SERVER;
                }
                return (int)RetVal.RET_FAILED;
            }
            catch (Exception ex)
            {
                LogUtils.WriteErrLog(ex, "Exception at Start Listening:\r\n" + ex.StackTrace, true, "tcpConnectorError.txt");
                this.isConnected = false;
                return (int)RetVal.RET_FAILED;
            }
        }

        private void readMessages()
        {
            // The local copies fix which client this thread serves. The loop ends when Close
            // clears isConnected or when Open installs another client.
            TcpClient client = this.tcpClient;
            NetworkStream stream = this.networkStream;
            try
            {
                while (this.isConnected && client == this.tcpClient)
                {
                    Byte[] recievedMesage = new Byte[4096];
                    int i = stream.Read(recievedMesage, 0, 4096);
                    // A Read that returns 0 means the peer closed the connection. Throwing here
                    // sends that case to the link-down handling below.
                    if (i == 0)
                        throw new System.IO.IOException("Connection closed by remote host.");

                    allUndevidedMessages = ConcatinateRecievedMessage(recievedMesage, i);
                    bool checkPassed = CheckForIntegrity();
                    // If the buffer ends partway through a message, the bytes stay buffered and
                    // the next read appends to them.
                    if (checkPassed)
                        CreateRoseMessages(allUndevidedMessages);
                    else
                        continue;
                }
            }
            catch (System.IO.IOException ex)
            {
                // A thread whose client was replaced exits quietly. After Close has set tcpClient
                // to null, this test is false, so link down is still reported.
                if (this.tcpClient != null && client != this.tcpClient)
                    return;
                this.isConnected = false;
                LaNet.Log.LogUtils.WriteErrLog(ex, "Read Message IO Exception:\r\n" + ex.StackTrace, true, "tcpConnectorError.txt");
                this.Callback((int)Events.LOGICAL_LINK_DOWN, new Byte[0], 0, (int)LinkDownReasons.LINK_NORMAL);
            }
            catch (Exception ex)
            {
                LogUtils.WriteErrLog(ex, "Read Message Exception:\r\n" + ex.StackTrace, true, "tcpConnectorError.txt");
            }
        }

        /// <summary>
        /// Returns a new array made of the old buffer plus the first length bytes read. For
        /// example, 10 buffered bytes and a 6-byte read give a 16-byte array with the new bytes at
        /// offset 10.
        /// </summary>
        private Byte[] ConcatinateRecievedMessage(Byte[] recievedMessage, int length)
        {
            byte[] buffer = new byte[length];
            Array.Copy(recievedMessage, buffer, length);

            // The counter is raised first so that the offset on the copy below,
            // lengthOfUndevidedMessages - length, equals the old buffer length.
            lengthOfUndevidedMessages += length;

            Byte[] eCHOutProcOutUndividedMessageArray = new Byte[lengthOfUndevidedMessages];

            if (this.allUndevidedMessages != null)
                Array.Copy(this.allUndevidedMessages, eCHOutProcOutUndividedMessageArray, this.allUndevidedMessages.Length);
            Array.Copy(buffer, 0, eCHOutProcOutUndividedMessageArray, lengthOfUndevidedMessages - length, length);
            return eCHOutProcOutUndividedMessageArray;
        }

        /// <summary>
        /// Walks the buffer from one length prefix to the next and returns true only when the last
        /// message ends exactly at the end of the buffer. With an 8-byte buffer, a length of 3
        /// moves the index to 5 and then a length of 1 moves it to 8, which equals the length, so
        /// the result is true. A second length of 2 would reach 9 and return false, and the bytes
        /// would wait for the next read.
        /// </summary>
        private bool CheckForIntegrity()
        {
            // step only records progress for the error log.
            int step = 0;
            bool loopBreak = false;
            int lengthOfNextMessage = 0; // Length of Next CSTA msg
            int IndexOfRosOper = 0;
            byte[] currentByteArray;
            string ArrayString = "array = null";
            try
            {
                step = 1;
                if (this.allUndevidedMessages.Length < 2)
                    return false;
                while (!loopBreak)
                {
                    step = 2;
                    currentByteArray = null;
                    currentByteArray = allUndevidedMessages.Skip(IndexOfRosOper).ToArray();
                    // A single trailing byte cannot hold a whole length prefix, so the check waits
                    // for more data.
                    if (currentByteArray.Length == 1)
                        return false;
                    step = 3;
                    lengthOfNextMessage = (int)currentByteArray.Take(2).ToArray().bytesToInt();
                    if (lengthOfNextMessage == 0)
                    {
                        step = 4;
                        if (allUndevidedMessages != null)
                            step = 5;
                    }
                    step = 6;
                    if (this.allUndevidedMessages.Length >= 2)
                        IndexOfRosOper += lengthOfNextMessage + 2;
                    else
                    {
                        step = 7;
                        return false;
                    }
                    if (IndexOfRosOper >= this.allUndevidedMessages.Length)
                    {
                        step = 8;
                        loopBreak = true;
                        if (IndexOfRosOper == this.allUndevidedMessages.Length)
                            return true;
                    }
                    else
                    {
                        step = 9;
                        lengthOfNextMessage = IndexOfRosOper + 1;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                // On any exception, the whole buffer is logged as colon-separated decimal values.
                // The buffer is left unchanged and false is returned.
                ArrayString = "";
                for (int i = 0; i < allUndevidedMessages.Length; i++)
                    ArrayString += allUndevidedMessages[i].ToString() + ":";
                ArrayString = ArrayString.TrimEnd(':');

                LaNet.Log.LogUtils.WriteErrLog(e, "Integrity check error at step: " + step + "\r\n" +
                    "UndividedMessage Array Length: " + allUndevidedMessages.Length + "\r\n" +
                    "UndividedMessage Array : " + ArrayString + "\r\n" +
                    e.StackTrace, true, "tcpConnectorError.txt");
                return false;
            }
        }

        /// <summary>
        /// Runs only after CheckForIntegrity has returned true, so every prefix and body lies
        /// inside the buffer.
        /// </summary>
        private void CreateRoseMessages(byte[] arrayOfBytes)
        {
            var loopBreak = false;
            int IndexOfRosemsgOperation = 0;
            while (!loopBreak)
            {
                int lengthOfRoseMsg = (int)allUndevidedMessages.Skip(IndexOfRosemsgOperation).Take(2).ToArray().bytesToInt();
                var oneRoseMsg = new byte[lengthOfRoseMsg + 2];
                // A message of length L takes L + 2 bytes, and the callback receives them
                // including the two-byte prefix.
                Array.Copy(allUndevidedMessages, IndexOfRosemsgOperation, oneRoseMsg, 0, lengthOfRoseMsg + 2);

                // A failure inside the callback is logged to a dated Errors folder and does not
                // stop the messages that follow.
                try
                {
                    this.Callback((int)Events.MESSAGE_ARRIVED, oneRoseMsg, oneRoseMsg.Length, 0);
                }
                catch (Exception e)
                {
                    LaNet.Log.LogUtils.WriteErrLog(e, "CreateRoseMessages. CP Message Processing error:\r\n" + e.StackTrace, true,
                        System.IO.Path.Combine(PathCreator.SetDatedDirectiories(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Errors")), PathCreator.GetTimedFileName("PbxHandlerTcpErrors.txt")));
                }

                IndexOfRosemsgOperation += lengthOfRoseMsg + 2;
                // Because the buffer ended exactly on a boundary, nothing is left after the last
                // message, and both the buffer and its length are reset.
                if (IndexOfRosemsgOperation >= allUndevidedMessages.Length)
                {
                    allUndevidedMessages = null;
                    lengthOfUndevidedMessages = 0;
                    loopBreak = true;
                }
            }
        }

        /// <summary>
        /// Writes the whole message synchronously on the caller's thread. Any failure, a send
        /// timeout included, clears isConnected without calling Callback and returns
        /// RET_SERVER_ERROR.
        /// </summary>
        public int Send(byte[] message)
        {
            if (!this.isConnected)
                return (int)RetVal.RET_SMP_FAILED_TO_SEND_MESSAGE;
            try
            {
                // When PBXHandler.recordHex is set, the outgoing bytes are echoed to the TCP
                // console as lowercase two-digit hex.
                if(PBXHandler.recordHex)
                {
                    StringBuilder hex = new StringBuilder();
                    foreach (byte b in message)
                        hex.AppendFormat("{0:x2}", b);
                    string hexString = hex.ToString();
                    TcpConsole.WriteLine(@"Sent Invoke Hex: " + hexString);
                }
                
                this.networkStream.Write(message, 0, message.Length);

                return (int)RetVal.RET_SUCCESS;
            }
            catch (Exception ex)
            {
                LogUtils.WriteErrLog(ex, "Exception at TCP Connector Send:\r\n" + ex.StackTrace, true, "tcpConnectorError.txt");
                this.isConnected = false;
                return (int)RetVal.RET_SERVER_ERROR;
            }
        }

        /// <summary>
        /// isConnected is cleared first so that the reader loop will not go on. Each teardown step
        /// has its own try, so a failure while closing the stream does not skip the socket
        /// shutdown. Because tcpClient ends as null, the reader's later read failure still raises
        /// LOGICAL_LINK_DOWN.
        /// </summary>
        public int Close()
        {
            try
            {
                this.isConnected = false;
                try
                {
                    if (this.networkStream != null)
                    {
                        networkStream.Flush();
                        networkStream.Close();
                        networkStream = null;
                    }
                }
                catch { }

                try
                {
                    if (this.tcpClient != null && this.tcpClient.Client != null)
                    {
                        this.tcpClient.Client.Shutdown(SocketShutdown.Both);
                        this.tcpClient.Client.Close(0);
                    }
                }
                catch { }

                if (this.tcpClient != null)
                {
                    this.tcpClient.Close();
                    this.tcpClient = null;
                }
                return (int)RetVal.RET_SUCCESS;
            }
            catch (Exception)
            {
                return (int)RetVal.RET_TRANSPORT_ERROR;
            }
        }

        /// <summary>
        /// Sends one ping and reports whether it succeeded; a Ping exception propagates to Open's
        /// catch.
        /// </summary>
        private bool IsAvailable()
        {
            PingReply repiley;
            Ping pingSender = new Ping();
            repiley = pingSender.Send(this.IpAddress);
            return repiley.Status == IPStatus.Success;
        }

        /// <summary>
        /// Called from the reader thread both for arrived messages and for link down.
        /// </summary>
        public CallbackDelegate Callback
        {
            get { return this.CallBack; }
            set { this.CallBack = value; }
        }

        public bool IsConnected()
        {
            return isConnected;
        }

        /// <summary>
        /// Lets IConnector callers set isConnected directly. Setting it to false stops the reader
        /// loop after its next read returns.
        /// </summary>
        bool IConnector.IsConnected
        {
            get
            {
                return isConnected;
            }
            set
            {
                isConnected = value;
            }
        }
    }
}
