/*
 * Turns incoming WebSocket frames from the server into static events that the rest of the client
 * subscribes to, and answers some frames directly over the same socket. OnMessage sorts each frame
 * by kind. Ping payloads are passed on as text. Text frames are JSON-parsed and routed by their
 * header in ResolveJsonData, or handled as plain commands in ResolveTextData when no header
 * parses. Binary frames are saved to disk using the file intent that the last FILE_INTEND message
 * stored, so that message must arrive before the binary data. File transfer runs as a handshake:
 * the server announces a file, the client asks for it, the bytes arrive, and the client replies
 * with FILE_CACHED.
 */
using GlobalTypes.Interaction;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrivoLor.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WebSocketSharp;
using Item = GlobalTypes.Queue.Item.QueueItem;

namespace PrivoLor.WebSockets.MessageProcessor
{
    public delegate void LoginResultHandler(Jlogin result);
    /// <summary>
    /// The optional prm tells subscribers why items arrived: true for an on-demand queue,
    /// "QUEUE_FINALIZED", "FORCE_ENQUEUED", or null for a plain queue update.
    /// </summary>
    public delegate void QueueTtemsRecieved(List<Item> items, object prm=null);
    public delegate void ItemChangesReceivedHandler(List<Item> items);
    public delegate void ItemAddedAcknowledgeHandler(List<Item> items);
    public delegate void ItemDeletedAcknowledgeHandler(List<Item> items);
    public delegate void UpdateRequestReceivedHandler(Jupdate items);
    public delegate void RequestAcktReceivedHandler(Jrequest jrequest);

    public delegate void FileReceivedAcknowledgeHandler(JfileIntent jfileIntent);

    public delegate void InfoElementReceivedHandler(Jinfo infoelement);

    public delegate void PingReceivedHandler(string data);


    /// <summary>
    /// One instance serves one socket and its connection arguments, but every instance raises the
    /// same static events.
    /// </summary>
    class MessageHandler
    {
        /// <summary>
        /// The events are static, so subscribers hear messages from every MessageHandler instance
        /// and are not tied to one connection.
        /// </summary>
        public static event LoginResultHandler EventLoginResultReceived;
        public static event QueueTtemsRecieved EventQueueItemsReceived;
        public static event ItemChangesReceivedHandler EventItemChangesReceived;
        public static event ItemAddedAcknowledgeHandler EventItemAddedAcknowledge;
        public static event ItemDeletedAcknowledgeHandler EventItemDeletedAcknowledge;
        public static event UpdateRequestReceivedHandler EventUpdateRequestReceived;
        public static event InfoElementReceivedHandler EventInfoElementReceived;
        public static event RequestAcktReceivedHandler EventRequestAcknowledgeReceived;

        public static event FileReceivedAcknowledgeHandler EventFileReceivedAcknowledge;

        public static event PingReceivedHandler EventPingReceived;

        /// <summary>
        /// Used to send replies, such as file requests and FILE_CACHED acknowledgements, back to
        /// the server that sent the message.
        /// </summary>
        private WebSocket ws;
        /// <summary>
        /// Receives the rnd value from the server's "rnd" text message before the login is started
        /// with it.
        /// </summary>
        private ConnectionArgs connectionArgs;

        /// <summary>
        /// Set by a FILE_INTEND message and read when the next binary frame arrives, to choose
        /// where the bytes are saved and to build the FILE_CACHED reply.
        /// </summary>
        private JfileIntent jfileIntent;

        /// <summary>
        /// The files this client has offered the server (their full names); only these are sent
        /// when the server asks for a file.
        /// </summary>
        public static readonly HashSet<string> OfferedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public MessageHandler(WebSocket ws, ConnectionArgs connectionArgs)
        {
            this.ws = ws;
            this.connectionArgs = connectionArgs;
            
        }

        /// <summary>
        /// A frame is checked for ping, text and binary in turn with separate ifs, so each kind
        /// that the frame reports is handled.
        /// </summary>
        public void OnMessage(object sender, MessageEventArgs e)
        {
            if (e.IsPing)
            {
                string str = Encoding.UTF8.GetString(e.RawData);
                EventPingReceived?.Invoke(str);
            }

            if (e.IsText)
            {
                string contentText = e.Data;
                // A null header means the text did not parse as JSON, for example "rnd:42", and it
                // is treated as a plain command.
                Jheader jheader = GetJsonHeader(contentText);
                if (jheader == null)
                {
                    ResolveTextData(contentText);
                }
                else
                {
                    ResolveJsonData(jheader, contentText);
                }
            }
            if (e.IsBinary)
            {
                // These folders are relative to the process's current working directory, except
                // the report folder built later from the application base directory.
                if (!Directory.Exists("Scenarios"))
                {
                    Directory.CreateDirectory("Scenarios");
                }
                if (!Directory.Exists("Sounds"))
                {
                    Directory.CreateDirectory("Sounds");
                }
                if (!Directory.Exists("Reports"))
                {
                    Directory.CreateDirectory("Reports");
                }

                using (MemoryStream memoryStream = new MemoryStream(e.RawData))
                {
                    // This default is used when no intent is stored, the extension matches no
                    // known kind, or the target path would leave its folder.
                    string filename = "serverfile";
                    string eventCode = string.Empty;
                    if (jfileIntent!=null)
                    {
                        string ext = Path.GetExtension(jfileIntent.FILENAME);
                        // Remove(0, 1) strips the leading dot, so ".wav" is looked up as "wav" in
                        // the audio extension list.
                        if (!string.IsNullOrEmpty(ext) && GlobalTypes.AudioExts.Exts.Contains(ext.Remove(0, 1)))
                        {
                            string soundFile = Path.Combine("Sounds", jfileIntent.FILENAME);
                            // The name comes from the server, so a name such as "../x.wav" that
                            // resolves outside Sounds is not used and the default file name is
                            // kept.
                            if (IsInsideFolder("Sounds", soundFile))
                            {
                                filename = soundFile;
                            }
                        }
                        if (ext == ".scn")
                        {
                            string scenarioFile = Path.Combine("Scenarios", jfileIntent.FILENAME);
                            if (IsInsideFolder("Scenarios", scenarioFile))
                            {
                                filename = scenarioFile;
                            }
                        }
                        if (ext == ".xlsx")
                        {
                            // The report name is parsed from its last 24 characters, split on '-':
                            // the first part is the queue name, the second is the scenario, and
                            // the first four characters of the third part are the day.
                            int length = jfileIntent.FILENAME.Length;                            
                            int startChar = length -24;
                            string curr = jfileIntent.FILENAME.Remove(0, startChar);
                            string queueName = curr.Split('-')[0]; 
                            string scenario = curr.Split('-')[1];
                            string  day = curr.Split('-')[2].Remove(4);


                            string reportsRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports");
                            // Reports are filed as Reports/day/scenario/queueName under the
                            // application base directory, and the folder is created only after
                            // both paths pass the containment check.
                            string innerPath2= Path.Combine(reportsRoot, day, scenario, queueName);
                            string reportFile = innerPath2 + @"//" + jfileIntent.FILENAME;
                            if (IsInsideFolder(reportsRoot, innerPath2) && IsInsideFolder(reportsRoot, reportFile))
                            {
                                if (!Directory.Exists(innerPath2))
                                {
                                    Directory.CreateDirectory(innerPath2);
                                }

                                filename = reportFile;
                                // Only a report saved in this way marks the info event as
                                // EXCEL_REPORT_RECEIVED; every other saved file reports an empty
                                // code.
                                eventCode= "EXCEL_REPORT_RECEIVED";
                            }
                        }
                    }
                    
                    // FileMode.Create overwrites an existing file of the same name.
                    using (FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                    {
                        memoryStream.WriteTo(fileStream);
                    }
                    // The stored intent is sent back with its header switched to FILE_CACHED,
                    // which closes the transfer handshake with the server.
                    jfileIntent.Header = Jheaders.FILE_CACHED;
                    ws?.Send(jfileIntent.SerializeObjectNoCache());

                    // Subscribers also learn locally where the file was written, through a
                    // QUEUE_STATE info element whose DATA entry holds the saved path.
                    Jinfo jinfo = new Jinfo();
                    jinfo.INFO = "QUEUE_STATE";
                    jinfo.INFOVALUE = eventCode;
                    jinfo.INFODICTIONARY = new Dictionary<string, string>();
                    jinfo.INFODICTIONARY.Add("DATA", filename);

                    EventInfoElementReceived?.Invoke(jinfo);
                }

            }
        }

        /// <summary>
        /// Each header value is tested with its own if, and the matching branch deserializes the
        /// full text into the type that value carries.
        /// </summary>
        private void ResolveJsonData(Jheader jheader, string data)
        {
            if (jheader.Header == Jheaders.LOGINRESULT)
            {
                Jlogin jlogin = (Jlogin)GetJsonObject(typeof(Jlogin), data);
                EventLoginResultReceived?.Invoke(jlogin);
            };

            if (jheader.Header == Jheaders.QUEUE)
            {
                Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                if (jqueue.ITEMS != null)
                {
                    // When USE_ON_DEMAND is "TRUE" the event fires here with true. If no
                    // QUEUE_STATE key is present, the else below then fires it a second time with
                    // no marker.
                    if (jqueue.RESULT != null && jqueue.RESULT.ADICTIONARY != null && jqueue.RESULT.ADICTIONARY.ContainsKey("USE_ON_DEMAND"))
                    {
                        if (jqueue.RESULT.ADICTIONARY["USE_ON_DEMAND"]=="TRUE")
                        {
                            EventQueueItemsReceived?.Invoke(jqueue.ITEMS,true);
                        }
                    }

                    // When QUEUE_STATE is present but holds anything other than QUEUE_FINALIZED,
                    // no event is raised for this queue.
                    if (jqueue.RESULT != null && jqueue.RESULT.ADICTIONARY != null && jqueue.RESULT.ADICTIONARY.ContainsKey("QUEUE_STATE"))
                    {                        
                        if (jqueue.RESULT.ADICTIONARY["QUEUE_STATE"] == "QUEUE_FINALIZED")
                        {
                            EventQueueItemsReceived?.Invoke(jqueue.ITEMS, "QUEUE_FINALIZED");
                        }
                    }
                    else
                    {
                        EventQueueItemsReceived?.Invoke(jqueue.ITEMS);
                    }
                }
                else
                {
                    Console.WriteLine("Received Queue is null.");
                }
            };

            if (jheader.Header == Jheaders.FORCEENQUEUE)
            {
                Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                if (jqueue.ITEMS != null)
                {
                    EventQueueItemsReceived?.Invoke(jqueue.ITEMS,"FORCE_ENQUEUED");
                }
                else
                {
                    Console.WriteLine("Received Queue is null.");
                }
            };

            // The server asks for a file by its full path, and the file is sent only if that path
            // is in OfferedFiles. The lookup ignores case, and WebSocketSharp sends the file's
            // contents as a binary frame.
            if (jheader.Header == Jheaders.FILE_TRANSFER_REQUESTED)
            {
                JfileIntent jfileIntent = (JfileIntent)GetJsonObject(typeof(JfileIntent), data);
                if (OfferedFiles.Contains(jfileIntent.FULLORIGINFILENAME))
                {
                    FileInfo fileInfo = new FileInfo(jfileIntent.FULLORIGINFILENAME);
                    ws?.Send(fileInfo);
                }
                
            };

            // The announced file is stored for the binary frame to come and echoed back as
            // FILE_TRANSFER_REQUESTED, which asks the server to send the bytes.
            if (jheader.Header == Jheaders.FILE_INTEND)
            {
                JfileIntent jfileIntent = (JfileIntent)GetJsonObject(typeof(JfileIntent), data);
                this.jfileIntent = jfileIntent;
                jfileIntent.Header = Jheaders.FILE_TRANSFER_REQUESTED;

                ws?.Send(jfileIntent.SerializeObjectNoCache());
            };
            

            // The server confirms that it has stored a file this client sent.
            if (jheader.Header == Jheaders.FILE_CACHED)
            {
                JfileIntent jfileIntent = (JfileIntent)GetJsonObject(typeof(JfileIntent), data);
                EventFileReceivedAcknowledge?.Invoke(jfileIntent);
            };

            if (jheader.Header == Jheaders.QUEUEITEMCHANGE)
            {
                Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                if (jqueue.ITEMS != null)
                {
                    EventItemChangesReceived?.Invoke(jqueue.ITEMS);
                }                
            };

            // Remote changes reach subscribers through the same event as QUEUEITEMCHANGE, so they
            // cannot tell the two apart.
            if (jheader.Header == Jheaders.QUEUE_ITEM_REMOTECHANGED)
            {
                Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                if (jqueue.ITEMS != null)
                {
                    EventItemChangesReceived?.Invoke(jqueue.ITEMS);
                }
            };

            if (jheader.Header == Jheaders.QUEUEITEMADD)
            {
                Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                if (jqueue.ITEMS != null)
                {
                    EventItemAddedAcknowledge?.Invoke(jqueue.ITEMS);
                }
            };

            if (jheader.Header == Jheaders.QUEUEITEMDEL)
            {
                Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                if (jqueue.ITEMS != null)
                {
                    EventItemDeletedAcknowledge?.Invoke(jqueue.ITEMS);
                }
            };           

            if (jheader.Header == Jheaders.UPDATEPROVIDERIP)
            {
                Jupdate jupdate = (Jupdate)GetJsonObject(typeof(Jupdate), data);
                // The update is passed on only when its USERS list is present.
                if (jupdate.USERS != null)
                {                    
                    EventUpdateRequestReceived?.Invoke(jupdate);
                }
            };

            if (jheader.Header == Jheaders.INFO)
            {

                Jinfo jinfo = (Jinfo)GetJsonObject(typeof(Jinfo), data);
                // Info elements with an empty or missing INFO name are dropped.
                if (!string.IsNullOrEmpty(jinfo.INFO))
                {
                    EventInfoElementReceived?.Invoke(jinfo);
                }
            };
            if (jheader.Header == Jheaders.REQUESTACKNOWLEDGE)
            {
                Jrequest jrequest = (Jrequest)GetJsonObject(typeof(Jrequest), data);
                if (jrequest != null)
                {
                    EventRequestAcknowledgeReceived?.Invoke(jrequest);
                }
            };

        }

        /// <summary>
        /// Only text that starts with "rnd" has an effect. For "rnd:42:a:b", rnd becomes 42 and
        /// Login gets "a:b". For "rnd:42", Login gets "". Text after the prefix that is not a
        /// number makes Convert.ToInt32 throw.
        /// </summary>
        private void ResolveTextData(string data)
        {
            if (data.StartsWith("rnd"))
            {
                connectionArgs.rnd = System.Convert.ToInt32(data.Split(':')[1]);

                LoginHandler loginHandler = new LoginHandler(connectionArgs, ws);
                loginHandler.Login(data.Split(':').Length == 4 ? data.Split(':')[2] + ":" + data.Split(':')[3] : "");
            }
            else 
                switch (data.ToLower())
                {
                    case "loginapproved":
                        break;
                    case "loginrejected":
                        break;
                    case "queueinitialization":
                        break;
                    case "queuechanged":
                        break;
                }
        }




        /// <summary>
        /// Both paths are resolved to absolute form and compared without case. A separator is added
        /// to the folder, so "SoundsX\f" does not count as inside "Sounds", while "Sounds\..\f"
        /// resolves outside it and returns false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Any parse failure is swallowed and returns null, which is how OnMessage tells plain text
        /// from JSON.
        /// </summary>
        private Jheader GetJsonHeader(string contentText)
        {

            ExpandoObjectConverter expandoObjectConverter = new ExpandoObjectConverter();

            try
            {
                Jheader jheader = JsonConvert.DeserializeObject<Jheader>(contentText, expandoObjectConverter);
                return jheader;
            }
            catch
            {

                return null;
            }

        }

        /// <summary>
        /// Returns null for a type not in this list or when parsing throws. Callers cast the result
        /// to the type they asked for.
        /// </summary>
        private object GetJsonObject(System.Type jType, string contentText)
        {
            ExpandoObjectConverter expandoObjectConverter = new ExpandoObjectConverter();

            try
            {
                if (jType == typeof(Jlogin))
                {
                    Jlogin jlogin = JsonConvert.DeserializeObject<Jlogin>(contentText, expandoObjectConverter);
                    return jlogin;
                }
                else
                if (jType == typeof(Jqueue))
                {
                    Jqueue jqueue = JsonConvert.DeserializeObject<Jqueue>(contentText, expandoObjectConverter);
                    return jqueue;
                }
                else
                if (jType == typeof(JfileIntent))
                {
                    JfileIntent jfileIntent = JsonConvert.DeserializeObject<JfileIntent>(contentText, expandoObjectConverter);
                    return jfileIntent;
                }
                else
                if (jType == typeof(Jupdate))
                {
                    Jupdate jupdate = JsonConvert.DeserializeObject<Jupdate>(contentText, expandoObjectConverter);
                    return jupdate;
                }
                else
                if (jType == typeof(Jinfo))
                {
                    Jinfo jinfo = JsonConvert.DeserializeObject<Jinfo>(contentText, expandoObjectConverter);
                    return jinfo;
                }
                else
                if (jType == typeof(Jrequest))
                {
                    Jrequest jrequest = JsonConvert.DeserializeObject<Jrequest>(contentText, expandoObjectConverter);
                    return jrequest;
                }
                else
                {
                    return null;
                }
                    

                
            }
            catch (System.Exception)
            {                
                return null;
            }

        }
    }
}
