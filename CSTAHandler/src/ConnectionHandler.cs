/*
 * Owns one connector to the PBX, either a direct TCP link or a multiplexed link with a local
 * listen port, and turns its callbacks into decoded Message events. Connect opens the connector
 * and hooks MessageRecieved as its callback. Each received buffer is trimmed to its reported size,
 * decoded and raised through Tick, while a nonzero error code raises ChErrorEvent and marks the
 * connection closed. MakeAssocciation depends on that path: it subscribes WaitForReply to Tick,
 * sends a fixed association request and blocks up to one second on an AutoResetEvent that the
 * handler signals. Send and the receive error path both clear ConnectionOpened on failure.
 */
using System;
using ASN1;
using System.Threading;
using LaNet;

namespace CSTAHandler
{
    public class ConnectionHandler
    {
        public PBXHandler pbxHandler;
        public CallbackDelegate Callback;
        public string ipAddress;
        public string port;
        /// <summary>
        /// Starts at -1 in both address-taking constructors; the parameterless constructor leaves
        /// it 0 and Connector null.
        /// </summary>
        public int invokeID;
        public IConnector Connector;
        public event MessageHandler Tick;
        public event ErrorHandler ChErrorEvent;
        public bool ConnectionOpened { get; private set; }
        public bool PrintMessage = true;
        private bool AssocciationSuccess = false;
        /// <summary>
        /// Signalled by WaitForReply and awaited by MakeAssocciation; it is reset before each
        /// request so an earlier signal cannot release the wait early.
        /// </summary>
        private AutoResetEvent waitForReply = new AutoResetEvent(false);


         public ConnectionHandler(string ipaddress, int port, PBXHandler pbxHandler)
        {
            this.ipAddress = ipaddress;
            this.port = port.ToString();
            this.pbxHandler = pbxHandler;
            Connector = new TCPConnector(ipaddress, port);
            this.invokeID = -1;
        }
        public ConnectionHandler()
        { }

        public ConnectionHandler(string ipAddressPBX, int portPBX, int TSPlistenPort, PBXHandler pbxHandler)
        {
            this.ipAddress = ipAddressPBX;
            this.port = portPBX.ToString();
            this.pbxHandler = pbxHandler;
            this.Connector = new MUXConnector(ipAddressPBX, portPBX, TSPlistenPort);
            this.invokeID = -1;

        }

        /// <summary>
        /// When already connected, returns OPENALLREADY without touching the connector; otherwise
        /// Open's integer result is read as a ConnectionResult, and any failure is returned with
        /// ConnectionOpened left unchanged.
        /// </summary>
        public ConnectionResult Connect()
        { 
            if (Connector.IsConnected == false)
            {
                int result = Connector.Open();

                switch (result)
                {
                    case (int)ConnectionResult.NOERROR:
                        ConnectionOpened = true;
                        // The callback is hooked only once, so reconnecting keeps an existing
                        // callback instead of replacing it.
                        if (Connector.Callback == null)
                            Connector.Callback = new CallbackDelegate(MessageRecieved);
                        break;
                    default:
                        return (ConnectionResult)result;
                }
                return ConnectionResult.NOERROR;
            }
            else
                return ConnectionResult.OPENALLREADY;
        }

        public void Close()
        {
            // The flag is cleared before the connector closes, so a callback raised during closing
            // already sees the link as closed.
            ConnectionOpened = false;
            Connector.Close();
        }


        /// <summary>
        /// Invoked by the connector; a nonzero err_code reports a disconnect with the PBX address,
        /// clears ConnectionOpened and skips decoding.
        /// </summary>
        private void MessageRecieved(int id, byte[] buffer, int size, int err_code)
        {
            if (err_code != 0)
            {
                if (ChErrorEvent != null)
                {
                    ChErrorEvent(this, new ErrorArgs()
                    {
                        ErrorType = UniversalFailure.UnspecifiedErrors,
                        ErrorMessage = "Disconnected. PBX IP:" + ipAddress + ":" + port
                    });
                }
                ConnectionOpened = false;
                return;
            }
            // For example, a 4096-byte buffer with size 37 becomes a 37-byte copy; a null buffer,
            // or a size equal to the buffer length, passes through unchanged.
            if (buffer != null && size >= 0 && size < buffer.Length)
            {
                byte[] received = new byte[size];
                Array.Copy(buffer, received, size);
                buffer = received;
            }
            // Decoding runs even when Tick has no subscribers, and a null decode result is never
            // raised.
            Message message = new Message().Decode(buffer, this);
            
                if (Tick != null)
                {
                    if (message != null)
                    {
                        // Attaches the trimmed bytes, not the connector's original buffer.
                        message.ByteMessage = buffer;
                        Tick(message);
                    }
                }
        }

        public int Send(Byte[] message)
        {
            int result = Connector.Send(message);
            if (result != 0)
                this.ConnectionOpened = false;
            return result;
        }

        /// <summary>
        /// Returns true without sending anything when ConnectionOpened is false; otherwise the
        /// result depends on a reply arriving within 1000 ms.
        /// </summary>
        public bool MakeAssocciation()
        {
            if (!ConnectionOpened)
                return true;
            AssocciationSuccess = false;
            waitForReply.Reset();
            // Subscribing before sending makes sure a fast reply still reaches WaitForReply.
            this.Tick += new MessageHandler(WaitForReply);
            byte[] abrtMessage = new byte[]{0x00,0x25,0x60,0x23,0x80,0x02,0x07,0x80,0xa1,0x07,
                0x06,0x05,0x2b,0x0c,0x00,0x81,0x5a,0xbe,0x14,0x28,
                0x12,0x06,0x07,0x2b,0x0c,0x00,0x82,0x1d,0x81,0x48,
                0xa0,0x07,0xa0,0x05,0x03,0x03,0x00,0x08,0x00};
            this.Send(abrtMessage);
            waitForReply.WaitOne(1000); //if previus Association state is error, CTSE not send anything to complete Association - stop program for a while
            // Unsubscribing after the wait keeps later messages from changing AssocciationSuccess.
            this.Tick -= new MessageHandler(WaitForReply);

            if (AssocciationSuccess)
            {
                this.Tick -= new MessageHandler(WaitForReply);
                return true;
            }

                return false;
        }
        /// <summary>
        /// Any message raised through Tick during the wait lands here, and the event is signalled
        /// even when the structure doesn't match, which leaves the result false.
        /// </summary>
        private void WaitForReply(Message message)
        {
            // Decodes the first child of the third top-level element as an integer, and 0 means
            // success; for example, value bytes {0x00} give true.
            if (message.tlv != null && message.tlv.TLVList.Count > 2 && message.tlv.TLVList[2].TLVList.Count > 0)
                AssocciationSuccess = UniversalTypes.FromByteArrayToInt(message.tlv.TLVList[2].TLVList[0].Value) == 0 ? true : false;
            waitForReply.Set();
        }

        internal void GenerateError(Invoke invoke, ErrorArgs eventArgs)
        {
            // Passes the invoke as the event sender, not this handler.
            if (ChErrorEvent != null)
                ChErrorEvent(invoke, eventArgs);
        }
    }
}
