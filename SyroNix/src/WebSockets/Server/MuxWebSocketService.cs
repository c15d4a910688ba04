/*
 * Runs one WebSocket session for a client. The constructor hooks its MessageHandler to handlers on
 * the core, subscribes to the static Core tick events and the queue manager, and RemoveHandlers
 * undoes this when the connection closes. Text frames starting with settingsfile, accountsfile or
 * activate are handled here, and all other text goes to MessageHandler, whose reply is sent back.
 * A binary frame is saved as a file when a file intent is pending and is otherwise read as a UTF-8
 * message. Fragmented frames are joined in fields before handling, and heartbeats are pings
 * carrying a timestamp that OnPong checks.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using WebSockets.Server.WebSocket;
using System.Threading;
using GlobalTypes.Interaction;
using WebSockets.Common;
using WebSockets.Events;
using SyroNix;
using LaNet.Log;
using Newtonsoft.Json;

namespace WebSockets.Server
{
    class MuxWebSocketService : WebSocketService
    {

        public event FileDownloadeHandler EventFileDownloaded;
        /// <summary>
        /// Private event raised only through On_EventFromMuxWeb; the constructor routes it to
        /// Core.ProcessMuxWebEvent.
        /// </summary>
        event EvenForCoreFired EventFromMuxWeb;

        /// <summary>
        /// The null check stops a NullReferenceException when no handler is attached.
        /// </summary>
        protected virtual void On_EventFromMuxWeb(MuxWebEvent mwevent)
        {
            if (EventFromMuxWeb != null)
            {
                EventFromMuxWeb(mwevent);
            }
        }

        public Timer TickTimer { get; set; }
        /// <summary>
        /// Reassembly buffers for fragmented messages; null means no message is in progress.
        /// </summary>
        private byte[] multiframBinary;
        /// <summary>
        /// Set when a file intent arrives, consumed and cleared by the next complete binary frame.
        /// </summary>
        private JfileIntent jfileIntent;
        private readonly WebSocketLogger _logger;
        private MessageHandler messageHandler;
        private string multifarameText = null;
        public ConnectionDetails _connectionDetails;
        public SyroNix.Core core;
        private readonly int id;
        public MuxWebSocketService(ConnectionDetails connectionDetails, WebSocketLogger logger, Core core)
                : base(connectionDetails.Stream, connectionDetails.TcpClient, connectionDetails.Headers, true, logger)
        {
            
            this.core = core;
            
            // Random.Next excludes its upper bound, so id lies between 100 and 1230677.
            id = new Random().Next(100, 1230678);
            _logger = logger;
            _connectionDetails = connectionDetails;
            messageHandler = new MessageHandler(core, this);
            // Each subscription here keeps this session reachable from the core; the matching
            // removals are in RemoveHandlers.
            messageHandler.EventQueueItemChangesReceived += new QueueChangesReceived(core.QueueItemsChangeRequestReceivedHandler);
            messageHandler.EventFileIntentReceived += MessageHandler_EventFileIntentReceived;
            messageHandler.EventFileAcknowledgeReceived += core.EventFileIntentACK_Handler;
            messageHandler.EventRequestReceived+=core.EventRequestReceived;
            messageHandler.EventFileReceivedAcknowledge += core.EventFileReceivedACK_Handler;
            messageHandler.EventForceQueueSendAcknowledged += core.EventForceQueueSendAcknowledged;
            EventFileDownloaded += core.EventFileDownloadedHandler;
            // Static events: every open session adds its own SendData and SendFile, so one tick
            // reaches all subscribed clients.
            Core.EventDataTick += new DataTickHandler(SendData);
            Core.EventFileInfoTick += new FileInfoTickHandler(SendFile);
            EventFromMuxWeb += Core.ProcessMuxWebEvent;
            core.queueManager.EventQueueMessage += new GlobalTypes.Interaction.QueueManagerMessageHandler(EventQueueMesageHandler);
            // Closing the connection runs RemoveHandlers, which detaches the handlers and disposes
            // the heartbeat timer.
            ConnectionClose += RemoveHandlers;
        }

        /// <summary>
        /// Changes the header and CLIENTID of the object it receives before serializing and sending
        /// it to this client.
        /// </summary>
        private void EventQueueMesageHandler(Jinfo jinfo)
        {
            jinfo.Header = Jheaders.ack_comm_log;
            jinfo.CLIENTID = "SYSTEM";
            SendLocalData(jinfo.SerializeObjectNoCache());
        }

        private void MessageHandler_EventFileIntentReceived(JfileIntent jfileIntent)
        {
            this.jfileIntent = jfileIntent;
        }

        /// <summary>
        /// A heartbeat goes out right away on both paths. With dispose false, a timer sends one
        /// after 1 second and then every 10 seconds; with dispose true, the timer is disposed if it
        /// exists.
        /// </summary>
        public void SetupTimer(bool dispose)
        {
            TickTimerCallBack(this);
            if (dispose)
            {
                if (TickTimer != null)
                {
                    TickTimer.Dispose();
                }
            }
            else
            {
                TickTimer = new Timer(TickTimerCallBack, this, 1000, 10000);
            }
        }

        private void RemoveHandlers(object sender, WebSockets.Events.ConnectionCloseEventArgs e)
        {

            // A new delegate over the same target and method compares equal, so this removes the
            // one added in the constructor.
            Core.EventDataTick -= new DataTickHandler(SendData);
            Core.EventFileInfoTick -= new FileInfoTickHandler(SendFile);
            EventFromMuxWeb -= Core.ProcessMuxWebEvent;

            RoutesSetup.EventForceBan -= SendForceBan;

            messageHandler.EventQueueItemChangesReceived -= core.QueueItemsChangeRequestReceivedHandler;
            messageHandler.EventFileIntentReceived -= MessageHandler_EventFileIntentReceived;
            messageHandler.EventFileAcknowledgeReceived -= core.EventFileIntentACK_Handler;
            messageHandler.EventRequestReceived -= core.EventRequestReceived;
            messageHandler.EventFileReceivedAcknowledge -= core.EventFileReceivedACK_Handler;
            EventFileDownloaded -= core.EventFileDownloadedHandler;

            core.queueManager.EventQueueMessage -= new GlobalTypes.Interaction.QueueManagerMessageHandler(EventQueueMesageHandler);
            SetupTimer(true);
        }

        private void TickTimerCallBack(Object state)
        {
            // The payload is the local time and the ocm setting joined by '!'; OnPong reads back
            // the part before '!'.
            SendHeartbeatTick(DateTime.Now.ToString() + "!" + core.settings.ocm.ToString());
        }
        private void SendHeartbeatTick(string message)
        {
            byte[] inf = Encoding.UTF8.GetBytes(message);

            Send(WebSocketOpCode.Ping, inf);
        }


        /// <summary>
        /// On request data
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isReport"></param>
        /// <returns></returns>
        bool SendData(string message, bool isReport, bool sendAnyway, bool resetOnDemand = false)
        {
            // A report with a null message, or with IsReportAvailable false, is refused with
            // false. sendAnyway sends whatever the on-demand flag says and can clear the flag.
            // Otherwise the message goes out only while UseOnDemandUpdate is false, and true is
            // returned even when nothing was sent.
            if (isReport)
            {
                if (message == null)
                {
                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Send data - message is null!!!");
                    return false;
                }
                try
                {
                    if (_connectionDetails.userRights.IsReportAvailable == false)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Send data ERROR!\n" + ex.Message + "\n" + ex.StackTrace);
                }
            }
            if (sendAnyway)
            {
                Send(message);
                if (resetOnDemand == true)
                {
                    _connectionDetails.UseOnDemandUpdate = false;
                }
                return true;
            }

            if (_connectionDetails.UseOnDemandUpdate == false)
            {
                Send(message);
            }

            return true;
        }

        private void SendLocalData(string message)
        {
            Send(message);
        }

        /// <summary>
        /// Sends the fixed text "youareforcebanned" as a text frame.
        /// </summary>
        public void SendForceBan()
        {
            Send("youareforcebanned");
        }

        /// <summary>
        /// Throws for a null or missing file, then reads the whole file into memory and sends it as
        /// one binary frame.
        /// </summary>
        public void SendFile(FileInfo fileInfo)
        {
            if (fileInfo == null) throw new ArgumentNullException("fileInfo");
            if (!fileInfo.Exists)
            {
                const string message = "The file does not exist.";
                throw new ArgumentException(message, "fileInfo");
            }
            // send the files content to the client
            using (var stream = new MemoryStream())
            {
                using (var fileStream = fileInfo.OpenRead())
                {
                    fileStream.CopyTo(stream);
                }

                Send(WebSocketOpCode.BinaryFrame, stream.ToArray());
                
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("".PadRight(40, '*') + "\nFile " + fileInfo.FullName + " SENT.");
            }
        }

        public void SendFinish(string message)
        {
            Send(message);
        }

        /// <summary>
        /// The reply defaults to the text echoed after "- ", and each command branch replaces it.
        /// For settingsfile and accountsfile the rest of the text, plus a newline, is written over
        /// the existing XML file. FileMode.Truncate throws if that file does not exist. The
        /// acknowledgement is sent even when the rest is blank and nothing is written.
        /// </summary>
        protected override void OnTextFrame(string text)
        {
            string answ_message = "- "+text;

            if(text.StartsWith("settingsfile"))
            {
                answ_message = "settingsAckNew settings saved! \r\nRestart service?";
                if (!string.IsNullOrWhiteSpace(text.Remove(0, "settingsfile".Length)))
                {
                    using (FileStream fs = File.Open(Core.WebRoot + @"\Config\settings.xml", FileMode.Truncate))
                    using (StreamWriter w = new StreamWriter(fs, Encoding.UTF8))
                    {

                        w.WriteLine(text.Remove(0, "settingsfile".Length));
                    }
                    LogUtils.WriteLog("Writting new settings to: ", Core.WebRoot + @"\Config\settings.xml", true, "log.txt");

                    // The count excludes the prefix: "settingsfile" is 12 characters, so a
                    // 512-character message reports 500.
                    Console.WriteLine("Settings saved. File Length: "+ (text.Length - "settingsfile".Length).ToString());
                }
                else
                {
                    Console.WriteLine("Settings save command received. But rest behind command is missed");
                }
            }
            else if (text.StartsWith("accountsfile"))
            {
                answ_message = "accountsAckNew accounts saved!";
                if (!string.IsNullOrWhiteSpace(text.Remove(0, "accountsfile".Length)))
                {
                    using (FileStream fs = File.Open(Core.WebRoot + @"\Config\accounts.xml", FileMode.Truncate))
                    using (StreamWriter w = new StreamWriter(fs, Encoding.UTF8))
                    {
                        w.WriteLine(text.Remove(0, "accountsfile".Length));
                    }
                    LogUtils.WriteLog("Writting new accounts to: ", Core.WebRoot + @"\Config\accounts.xml", true, "log.txt");
                    
                    Console.WriteLine("Accounts saved. File Length: "+ (text.Length - "accountsfile".Length).ToString());
                }
                else
                {
                    Console.WriteLine("Accounts save command received. But rest behind command is missed");
                }
            }
            else if (text.StartsWith("activate"))
            {
                try
                {
                    // "activate ABC" yields "ABC". A bare "activate" throws
                    // IndexOutOfRangeException, which the catch turns into the missing-key reply.
                    // A double space yields an empty code and goes to the else branch.
                    string code = text.Split(' ')[1];
                    if (!string.IsNullOrEmpty(code))
                    {
                        Console.WriteLine("Received registration key: " + code);
                        answ_message = "Start software activation...";
                        MuxWebEvent e = new MuxWebEvent();
                        e.args = new MuxWebEventArgs() {EventType = EvtTypes.activate, EventStringArg = code};
                        On_EventFromMuxWeb(e);
                    }
                    else
                    {
                        answ_message = "Registration Key absents!";
                    }
                }catch{answ_message = "Registration Key absents!";}
            }
            else
            {
                // Passed by ref, so the handler can replace or update the connection's details,
                // such as its rights or on-demand flag.
                answ_message = messageHandler.Handle(text, ref _connectionDetails);
            }
            // An empty reply sends nothing; the log keeps at most the first 100 characters,
            // followed by "...".
            if (!string.IsNullOrEmpty(answ_message))
            {
                Send(answ_message);
                string gif = answ_message.Length > 100 ? answ_message.Substring(0, 100) + "..." : answ_message;
                _logger.Information(GetType(), gif, new object[] { });
            }
        }

        /// <summary>
        /// Fragments are appended until the last one arrives, then handled as one text: "ab" (not
        /// last) then "cd" (last) gives OnTextFrame("abcd").
        /// </summary>
        protected override void OnTextMultiFrame(string text, bool isLastFrame)
        {
            if (multifarameText == null)
            {
                multifarameText = text;
                if (isLastFrame)
                {
                    OnTextFrame(multifarameText);
                    multifarameText = null;
                }

            }
            else
            {
                if (!isLastFrame)
                {
                    multifarameText += text;
                }
                else
                {
                    multifarameText += text;
                    OnTextFrame(multifarameText);
                    multifarameText = null;
                }
            }
        }

        protected override void OnBinaryFrame(byte[] payload)
        {
            base.OnBinaryFrame(payload);

            if (jfileIntent != null)
            {
                // The Downloaded folder is relative to the process's working directory.
                if (!Directory.Exists("Downloaded"))
                {
                    Directory.CreateDirectory("Downloaded");
                }
                using (MemoryStream stream = new MemoryStream(payload))
                using (FileStream fileStream = new FileStream("Downloaded/" + Path.GetFileName(jfileIntent.FILENAME), FileMode.Create, FileAccess.Write))
                {
                    stream.WriteTo(fileStream);
                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nFile received: " + jfileIntent.FILENAME + "\r\nLength: " + jfileIntent.FILELENGTH + "\r\n" + jfileIntent.INSTRUCTION);
                }
                EventFileDownloaded?.Invoke(jfileIntent, _connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                // The client sends its next file when this one is confirmed.
                jfileIntent.Header = Jheaders.JSOUND_FILE_WAS_SENT_BY_CLIENT_TO_SERVER;
                Send(jfileIntent.SerializeObjectNoCache());
                // Clearing the intent makes the next binary frame count as a message again.
                jfileIntent = null;
            }
            else
            {
                // Any exception from the handler or from Send is caught, so no reply goes out for
                // that frame.
                string message = Encoding.UTF8.GetString(payload);
                try
                {
                    string answ = messageHandler.Handle(message, ref _connectionDetails);
                    if (!string.IsNullOrEmpty(answ))
                    {
                        Send(answ);
                        string gif = answ.Length > 100 ? answ.Substring(0, 100) + "..." : answ;
                        _logger.Information(GetType(), gif, new object[] { });
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// The first fragment is copied into a new buffer. Each later fragment grows the buffer and
        /// lands at the old end: 1000 bytes then 500 give 1500 bytes with the second part at offset
        /// 1000. Any exception drops the partial message.
        /// </summary>
        protected override void OnBinaryMultiFrame(byte[] payload, bool isLastFrame)
        {
            base.OnBinaryMultiFrame(payload, isLastFrame);
            try
            {
                if (multiframBinary == null)
                {
                    multiframBinary = new byte[payload.Length];
                    Array.Copy(payload, multiframBinary, payload.Length);
                    if (isLastFrame)
                    {
                        OnBinaryFrame(multiframBinary);
                        multiframBinary = null;
                    }
                }
                else
                {
                    if (!isLastFrame)
                    {
                        Array.Resize(ref multiframBinary, multiframBinary.Length + payload.Length);
                        Array.Copy(payload, 0, multiframBinary, multiframBinary.Length - payload.Length,
                            payload.Length);
                    }
                    else
                    {
                        Array.Resize(ref multiframBinary, multiframBinary.Length + payload.Length);
                        Array.Copy(payload, 0, multiframBinary, multiframBinary.Length - payload.Length,
                            payload.Length);
                        OnBinaryFrame(multiframBinary);
                        multiframBinary = null;
                    }
                }
            }
            catch (Exception)
            {
                multiframBinary = null;
            }

        }

        protected override void OnPong(byte[] payload)
        {
            // A pong whose text before '!' is not a date in the current culture makes
            // DateTime.Parse throw.
            DateTime answTime = DateTime.Parse(Encoding.UTF8.GetString(payload).Split('!')[0]);
            // A heartbeat echoed more than 20 seconds after it was sent prints a warning.
            if (DateTime.Now - answTime > new TimeSpan(0, 0, 20))
            {
                Console.WriteLine("Mised pong reply!");
            }
        }



        #region Serialization
        public T Deserialize<T>(string toDeserialize)
        {
            // XmlSerializer wraps malformed XML in an InvalidOperationException.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            StringReader textReader = new StringReader(toDeserialize);
            return (T)xmlSerializer.Deserialize(textReader);
        }

        private string Serialize<T>(T toSerialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            // StringWriter reports UTF-16, so the XML declaration says utf-16.
            StringWriter textWriter = new StringWriter();
            xmlSerializer.Serialize(textWriter, toSerialize);
            return textWriter.ToString();
        }
        #endregion
    }
}
