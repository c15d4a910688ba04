/*
 * Routes each text message arriving on a MuxWebSocketService connection and returns the reply text
 * to send back. Handle first tries to read a JSON header. Text that does not parse falls into a
 * small switch of plain-text console commands, and parsed messages are dispatched by their Header
 * value. Queue, file and request messages are deserialized into typed objects, handed to
 * subscribers through the public events, and answered with an acknowledgement. Login messages go
 * through CheckLogin, which compares a challenge response against the value the "random" command
 * stored on the connection, then checks credentials. Queue polling reads and clears the
 * IsItemChanged flag on the core's shared queue items.
 */
using LaNet.Utilits;
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using GlobalTypes.AppData;
using GlobalTypes.Interaction;
using GlobalTypes.Queue.Item;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GlobalTypes.Configurations.Users;
using System.Collections.Concurrent;
namespace WebSockets.Server.WebSocket
{

    /// <summary>
    /// Обработка входящих сообщений в MuxWebSocketService.cs
    /// </summary>
    class MessageHandler
    {
        
        /// <summary>
        /// Shared core object. The handlers read its queue items, queue manager, settings, queue
        /// data and finalized snapshot from here.
        /// </summary>
        public SyroNix.Core core;
        /// <summary>
        /// Owning service. Its _connectionDetails supplies the remote endpoint string passed with
        /// every queue event below.
        /// </summary>
        private MuxWebSocketService muxWebSocketService;

        /// <summary>
        /// Raised by every queue branch of Handle with the parsed Jqueue, its ITEMS list, the
        /// incoming header and the sender's endpoint text. Subscribers apply the change.
        /// </summary>
        public event QueueChangesReceived EventQueueItemChangesReceived;
        /// <summary>
        /// Raised when a JSCN_PARAMETERS_SENT message arrives, before the intent is echoed back as
        /// an acknowledgement.
        /// </summary>
        public event FileIntentReceivedHandler EventFileIntentReceived;
        /// <summary>
        /// Raised when the peer acknowledges that scenario parameters were received.
        /// </summary>
        public event FileIntentAcknowledgeReceivedHandler EventFileAcknowledgeReceived;
        /// <summary>
        /// Raised for JREQUEST_FROM_CLIENT, before the request is echoed back.
        /// </summary>
        public event RequestRecievedHandler EventRequestReceived;
        /// <summary>
        /// Raised when a client reports that it sent a sound file to the server.
        /// </summary>
        public event FileReceivedAcknowledgeHandler EventFileReceivedAcknowledge;
        /// <summary>
        /// Raised for JQUEUE_FORCESEND_ACK. It carries no data, and the reply to that message is
        /// empty.
        /// </summary>
        public event ForceQueueSendAcknowledgeHandler EventForceQueueSendAcknowledged;

        public MessageHandler(SyroNix.Core core, MuxWebSocketService muxWebSocketService)
        {
            // Only stores the references. The events stay without subscribers until other code
            // attaches handlers.
            this.muxWebSocketService = muxWebSocketService;
            this.core = core;
        }

        /// <summary>
        /// Обработать входящее сообщение по json header
        /// </summary>
        /// <param name="data"></param>
        /// <param name="connectionDetails"></param>
        /// <returns></returns>
        public string Handle(string data, ref ConnectionDetails connectionDetails)
        {
            // The reply stays empty for unknown plain text, "check license", a header that matches
            // no branch, and the item-request branch. Those messages get an empty reply.
            string result = String.Empty;
            // Text that is not JSON, such as the plain command "random", fails to deserialize and
            // yields null. Null selects the plain-text command switch below.
            Jheader jheader = GetJsonHeader(data);
            if(jheader == null)
            {
                switch (data)
                {
                    case "random":
                        // The value also goes into the static SyroNix.Core.rnd, which every
                        // connection shares. connectionDetails keeps its own copy for CheckLogin
                        // to compare against.
                        SyroNix.Core.rnd = NextSecureRandom(2000, 102000);
                        // connectionDetails is passed by ref, so this assignment reaches the
                        // caller's variable even if ConnectionDetails is a value type.
                        connectionDetails.Rnd = SyroNix.Core.rnd;
                        // The reply has the form "rnd:" + number + ":" + remote endpoint. For
                        // example, a draw of 52000 starts the reply with "rnd:52000:".
                        result = "rnd:" + connectionDetails.Rnd.ToString() + ":" + connectionDetails.TcpClient.Client.RemoteEndPoint.ToString();
                        break;
                    case "show apps":
                        // The four console commands are passed verbatim to WS_Commander, and its
                        // output becomes the reply text.
                        result = SyroNix.CLI.WS_Commander.MakeCommand("show apps");
                        break;
                    case "show pbxs":
                        result = SyroNix.CLI.WS_Commander.MakeCommand("show pbxs");
                        break;
                    case "print settings":
                        result = SyroNix.CLI.WS_Commander.MakeCommand("print settings");
                        break;
                    case "get connections":
                        result = SyroNix.CLI.WS_Commander.MakeCommand("get connections");
                        break;
                    // Recognised, but it produces no reply text.
                    case "check license":
                        break;
                }
            }
            else
            {
                // Headers are tested in order through this else-if chain. The first match wins,
                // and a header matching none leaves the reply empty.
                if(jheader.Header == Jheaders.LOGIN)
                {
                    Jlogin jlogin = (Jlogin)GetJsonObject(typeof(Jlogin), data);
                    // CheckLogin always returns a serialized Jlogin with header LOGIN_ACK, whether
                    // the login is approved or rejected.
                    result = CheckLogin(jlogin, connectionDetails);
                }
                else if(jheader.Header == Jheaders.GET_CHANGES)
                {
                    // Incremental poll: only items flagged as changed since the previous poll are
                    // included.
                    Jqueue jqueue = new Jqueue();
                    jqueue.ITEMS = new List<QueueItem>();
                    foreach (QueueItem item in core.QueueItems)
                    {
                        
                        if (item.IsItemChanged)
                        {
                            jqueue.ITEMS.Add(item);
                            // Clearing the flag while collecting means each change is delivered
                            // once. A second GET_CHANGES straight after returns an empty ITEMS
                            // list unless items change again in between.
                            item.IsItemChanged = false;
                        }
                    }
                    
                    jqueue.Header = Jheaders.JQUEUELOAD_GETCHANGES;
                    // If serialization throws, the reply becomes an empty string instead of the
                    // exception reaching the caller.
                    try
                    {
                        result = JsonExtensions.SerializeObjectNoCache<Jqueue>(jqueue);
                    }
                    catch (Exception)
                    {
                        result = string.Empty;
                    }
                }
                else if(jheader.Header == Jheaders.GET_CHANGES_FORCE)
                {
                    // Forced poll: sends the whole live queue regardless of flags. Once the queue
                    // manager reports the queue as finalized, it sends the finalized snapshot
                    // instead.
                    Jqueue jqueue = new Jqueue();
                    // ITEMS must exist before SendFinalizedSnapshot runs, because that method
                    // appends to this list.
                    jqueue.ITEMS = new List<QueueItem>();
                    if (!core.queueManager.QueueIsFinalized)
                    {
                        foreach (QueueItem item in core.QueueItems)
                        {
                            jqueue.ITEMS.Add(item);
                            // Flags are reset so the next incremental GET_CHANGES does not resend
                            // items that were just delivered in full.
                            item.IsItemChanged = false;
                        }
                    }
                    else
                    {
                        SendFinalizedSnapshot(jqueue);
                    }
                    // Both poll kinds answer with the same header. A finalized snapshot is told
                    // apart only by the QUEUE_STATE entry in RESULT.
                    jqueue.Header = Jheaders.JQUEUELOAD_GETCHANGES;
                    try
                    {
                        result = JsonExtensions.SerializeObjectNoCache<Jqueue>(jqueue);
                    }
                    catch (Exception)
                    {
                        result = string.Empty;
                    }
                }
                else if (jheader.Header == Jheaders.JQUEUE_FORCESEND_ACK)
                {
                    // Only notifies subscribers. Nothing is parsed, and the reply is empty.
                    EventForceQueueSendAcknowledged?.Invoke();
                    result = string.Empty;
                }
                else if (jheader.Header == Jheaders.JQUEUEREPEAT || jheader.Header == Jheaders.JQUEUE_THIS_ITEM_SENT)
                {
                    // This and the following queue branches share three steps: parse the Jqueue,
                    // raise EventQueueItemChangesReceived, and reply with a header-only
                    // acknowledgement chosen from the incoming header.
                    Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue),data);
                    EventQueueItemChangesReceived?.Invoke(jqueue,jqueue.ITEMS,jheader,muxWebSocketService._connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                    Jheader aheader = new Jheader();
                    // JQUEUEREPEAT is answered with JQUEUEREPEAT_ACKNOWLEDGE, and
                    // JQUEUE_THIS_ITEM_SENT with JQUEUE_THIS_ITEM_SENT_ACK.
                    aheader.Header = jheader.Header == Jheaders.JQUEUEREPEAT ? Jheaders.JQUEUEREPEAT_ACKNOWLEDGE : Jheaders.JQUEUE_THIS_ITEM_SENT_ACK;
                    result = JsonExtensions.SerializeObjectNoCache<Jheader>(aheader);
                }
                else if(jheader.Header == Jheaders.JQUEUEREPEAT_MNY || jheader.Header == Jheaders.JQUEUEREPEAT_MNY_FINAL)
                {
                    // Set before the event is raised. It is true while the final batch
                    // (JQUEUEREPEAT_MNY_FINAL) is handled and false for an intermediate batch, so
                    // subscribers run with the value matching the batch.
                    RegistrationData.BlockPropertChangedPropagation = jheader.Header == Jheaders.JQUEUEREPEAT_MNY_FINAL;
                    if (core.settings.IsDebugOn)
                    {
                        // Debug aid that overwrites jsonqueue.txt with the raw message, since
                        // append is false. Only the latest batch remains. The relative path
                        // resolves against the process's current directory.
                        using(StreamWriter writer = new StreamWriter("jsonqueue.txt",false,System.Text.Encoding.UTF8))
                        {
                            writer.Write(data);
                        }
                    }
                    Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                    EventQueueItemChangesReceived?.Invoke(jqueue, jqueue.ITEMS, jheader, muxWebSocketService._connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                    Jheader aheader = new Jheader();
                    // Intermediate batches get JQUEUEREPEAT_ACKNOWLEDGE and the final batch gets
                    // JQUEUEREPEAT_ACKNOWLEDGE_FINAL, which lets the sender tell when the whole
                    // series was taken.
                    aheader.Header = jheader.Header == Jheaders.JQUEUEREPEAT_MNY ? Jheaders.JQUEUEREPEAT_ACKNOWLEDGE : Jheaders.JQUEUEREPEAT_ACKNOWLEDGE_FINAL;
                    result = JsonExtensions.SerializeObjectNoCache<Jheader>(aheader);
                }
                else if (jheader.Header == Jheaders.JQUEUEBREAK || jheader.Header == Jheaders.JQUEUENEXT)
                {
                    Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                    EventQueueItemChangesReceived?.Invoke(jqueue, jqueue.ITEMS, jheader, muxWebSocketService._connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                    Jheader aheader = new Jheader();
                    // JQUEUEBREAK is answered with JQUEUEBREAK_ACKNOWLEDGE, and JQUEUENEXT with
                    // JQUEUENEXT_ACKNOWLEDGE.
                    aheader.Header = jheader.Header == Jheaders.JQUEUEBREAK ? Jheaders.JQUEUEBREAK_ACKNOWLEDGE : Jheaders.JQUEUENEXT_ACKNOWLEDGE;
                    result = JsonExtensions.SerializeObjectNoCache<Jheader>(aheader);
                }
                else if (jheader.Header == Jheaders.JQUEUE_CLEAR_SETS)
                {
                    Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                    EventQueueItemChangesReceived?.Invoke(jqueue, jqueue.ITEMS, jheader, muxWebSocketService._connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                    Jheader aheader = new Jheader();
                    aheader.Header = Jheaders.JQUEUE_CLEAR_SETS_SENT_TO_SERVER;
                    result = JsonExtensions.SerializeObjectNoCache<Jheader>(aheader);
                }
                else if (jheader.Header == Jheaders.JQUEUEREDIAL_NO_ANSWER)
                {
                    Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                    EventQueueItemChangesReceived?.Invoke(jqueue, jqueue.ITEMS, jheader, muxWebSocketService._connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                    Jheader aheader = new Jheader();
                    aheader.Header = Jheaders.JQUEUEREDIAL_NO_ANSWER_SENT_TO_SERVER;
                    result = JsonExtensions.SerializeObjectNoCache<Jheader>(aheader);
                }
                else if (jheader.Header == Jheaders.JQUEUEREDIAL_BUSY)
                {
                    Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                    EventQueueItemChangesReceived?.Invoke(jqueue, jqueue.ITEMS, jheader, muxWebSocketService._connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                    Jheader aheader = new Jheader();
                    aheader.Header = Jheaders.JQUEUEREDIAL_BUSY_SENT_TO_SERVER;
                    result = JsonExtensions.SerializeObjectNoCache<Jheader>(aheader);
                }
                else if (jheader.Header == Jheaders.JQUEUE_SKIP)
                {
                    Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                    EventQueueItemChangesReceived?.Invoke(jqueue, jqueue.ITEMS, jheader, muxWebSocketService._connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                    Jheader aheader = new Jheader();
                    aheader.Header = Jheaders.JQUEUE_SKIP_SENT_TO_SERVER;
                    result = JsonExtensions.SerializeObjectNoCache<Jheader>(aheader);
                }
                else if(jheader.Header == Jheaders.JQUEUE_ITEM_SET_INLINED)
                {
                    Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                    EventQueueItemChangesReceived?.Invoke(jqueue, jqueue.ITEMS, jheader, muxWebSocketService._connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                    Jheader aheader = new Jheader();
                    aheader.Header = Jheaders.JQUEUE_ITEMS_INLINED_SENT_TO_SERVER;
                    result = JsonExtensions.SerializeObjectNoCache<Jheader>(aheader);
                }
                else if(jheader.Header == Jheaders.JQUEUE_SET_FINALIZE)
                {
                    Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                    EventQueueItemChangesReceived?.Invoke(jqueue, jqueue.ITEMS, jheader, muxWebSocketService._connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                    Jheader aheader = new Jheader();
                    // Finalize and set-inlined requests share the acknowledgement
                    // JQUEUE_SET_OPERATION_SENT_TO_SERVER, so the reply does not say which of the
                    // two was handled.
                    aheader.Header = Jheaders.JQUEUE_SET_OPERATION_SENT_TO_SERVER;
                    result = JsonExtensions.SerializeObjectNoCache<Jheader>(aheader);
                }
                else if (jheader.Header == Jheaders.JQUEUE_SET_INLINED)
                {
                    Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                    EventQueueItemChangesReceived?.Invoke(jqueue, jqueue.ITEMS, jheader, muxWebSocketService._connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                    Jheader aheader = new Jheader();
                    aheader.Header = Jheaders.JQUEUE_SET_OPERATION_SENT_TO_SERVER;
                    result = JsonExtensions.SerializeObjectNoCache<Jheader>(aheader);
                }
                else if(jheader.Header == Jheaders.JQUEUE_DELETE_WHOLE_PEDIGREE)
                {
                    Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                    EventQueueItemChangesReceived?.Invoke(jqueue, jqueue.ITEMS, jheader, muxWebSocketService._connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                    Jheader aheader = new Jheader();
                    aheader.Header = Jheaders.JQUEUE_PEDIGREE_OPERATION_SENT_TO_SERVER;
                    result = JsonExtensions.SerializeObjectNoCache<Jheader>(aheader);
                }
                else if(jheader.Header == Jheaders.JQUEUE_TIMERS_CHANGED)
                {
                    Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                    EventQueueItemChangesReceived?.Invoke(jqueue, jqueue.ITEMS, jheader, muxWebSocketService._connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                    Jheader aheader = new Jheader();
                    aheader.Header = Jheaders.JQUEUE_TIMERS_CHANGED_ACK;
                    result = JsonExtensions.SerializeObjectNoCache<Jheader>(aheader);
                }
                else if (jheader.Header == Jheaders.JQUEUE_START || jheader.Header == Jheaders.JQUEUE_ITEM_START || jheader.Header == Jheaders.JQUEUE_ITEM_STOP
                    || jheader.Header == Jheaders.JQUEUE_ITEM_STOPSUCCESSFUL || jheader.Header == Jheaders.JQUEUE_ITEM_RESET
                    || jheader.Header == Jheaders.JQUEUE_ITEMS_EDITED || jheader.Header == Jheaders.JQUEUE_ITEMS_REMOVED
                    || jheader.Header == Jheaders.StartAll || jheader.Header == Jheaders.StopAll)
                {
                    // The Monitor's item requests: the core applies them and sends the changed items back.
                    Jqueue jqueue = (Jqueue)GetJsonObject(typeof(Jqueue), data);
                    // No reply text is assigned here, so Handle returns an empty string for these
                    // headers.
                    EventQueueItemChangesReceived?.Invoke(jqueue, jqueue.ITEMS, jheader, muxWebSocketService._connectionDetails.TcpClient.Client.RemoteEndPoint.ToString());
                }
                else if(jheader.Header == Jheaders.JSCN_PARAMETERS_SENT)
                {
                    JfileIntent jfileIntent = (JfileIntent)GetJsonObject(typeof(JfileIntent), data);
                    // Handlers run before the Header is overwritten below. The same object is then
                    // reused as the acknowledgement.
                    EventFileIntentReceived?.Invoke(jfileIntent);

                    //ACK
                    jfileIntent.Header = Jheaders.JSCN_PARAMETERS_RECEIVED_ACK;

                    // The reply is the received intent with only its Header changed, so every
                    // other field is echoed to the sender.
                    result = JsonExtensions.SerializeObjectNoCache<JfileIntent>(jfileIntent);
                }
                else if(jheader.Header == Jheaders.JSCN_PARAMETERS_RECEIVED_ACK)
                {
                    JfileIntent jfileIntent = (JfileIntent)GetJsonObject(typeof(JfileIntent), data);
                    // The same JFILE_SEND_COMPLETE answer is built in the sound-file branch below.
                    EventFileAcknowledgeReceived?.Invoke(jfileIntent);

                    //ACK
                    Jinfo jinfo = new Jinfo();
                    // The acknowledgement carries the CLIENTID from the received intent and the
                    // fixed text "FileSent".
                    jinfo.Header = Jheaders.JFILE_SEND_COMPLETE;
                    jinfo.CLIENTID = jfileIntent.CLIENTID;
                    jinfo.INFO = "FileSent";

                    result = JsonExtensions.SerializeObjectNoCache<Jinfo>(jinfo);
                }
                else if(jheader.Header == Jheaders.JSOUND_FILE_WAS_SENT_BY_CLIENT_TO_SERVER)
                {
                    JfileIntent jfileIntent = (JfileIntent)GetJsonObject(typeof(JfileIntent), data);
                    EventFileReceivedAcknowledge?.Invoke(jfileIntent);

                    //ACK
                    Jinfo jinfo = new Jinfo();
                    jinfo.Header = Jheaders.JFILE_SEND_COMPLETE;
                    jinfo.CLIENTID = jfileIntent.CLIENTID;
                    jinfo.INFO = "FileSent";

                    result = JsonExtensions.SerializeObjectNoCache<Jinfo>(jinfo);
                }
                else if(jheader.Header == Jheaders.JREQUEST_FROM_CLIENT)
                {
                    Jrequest request = (Jrequest)GetJsonObject(typeof(Jrequest), data);
                    // Subscribers handle the request first. It is then echoed back unchanged apart
                    // from its Header.
                    EventRequestReceived?.Invoke(request);

                    //ACK
                    request.Header = Jheaders.JREQUEST_FROM_SERVER;
                    // The reply header JREQUEST_FROM_SERVER replaces JREQUEST_FROM_CLIENT, and all
                    // other request fields are returned as received.
                    result = JsonExtensions.SerializeObjectNoCache<Jrequest>(request);
                }
            }
            return result;
        }

        /// <summary>
        /// Случайное число в заданном диапазоне из криптографического генератора
        /// </summary>
        private static int NextSecureRandom(int minValue, int maxValue)
        {
            // Four random bytes form one unsigned 32-bit value.
            byte[] buffer = new byte[4];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(buffer);
            }
            uint value = BitConverter.ToUInt32(buffer, 0);
            // The result lies in [minValue, maxValue). For the call with 2000 and 102000 the
            // divisor is 100000, so a raw value of 250000 gives 250000 % 100000 = 50000, and the
            // result is 52000. Equal bounds would make the divisor zero.
            return minValue + (int)(value % (uint)(maxValue - minValue));
        }

        /// <summary>
        /// Получить объект заголовка сообщения
        /// </summary>
        /// <param name="contentText"></param>
        /// <returns></returns>
        private Jheader GetJsonHeader(string contentText)
        {
            ExpandoObjectConverter ecnv = new ExpandoObjectConverter();
            try
            {
                // Only the header is read here. The full message is deserialized again later by
                // GetJsonObject into its specific type.
                Jheader jobj = JsonConvert.DeserializeObject<Jheader>(contentText, ecnv);
                return jobj;
            }
            catch (Exception)
            {
                // Any exception, including malformed JSON, becomes null. Handle treats null as a
                // plain-text command.
                return null;
            }
            
        }
        /// <summary>
        /// Получить объект
        /// </summary>
        /// <param name="jType">Тип требуемого объекта</param>
        /// <param name="contentText"></param>
        /// <returns></returns>
        private object GetJsonObject(Type jType, string contentText)
        {
            ExpandoObjectConverter ecnv = new ExpandoObjectConverter();
            try
            {
                // Only these four types are supported. Any other type, or any parse failure,
                // returns null, and Handle casts the result straight to the requested type.
                if (jType == typeof(Jlogin))
                {
                    Jlogin jobj = JsonConvert.DeserializeObject<Jlogin>(contentText, ecnv);
                    return jobj;
                }
                else if (jType == typeof(Jqueue))
                {
                    Jqueue jobj = JsonConvert.DeserializeObject<Jqueue>(contentText, ecnv);
                    return jobj;
                }
                else if (jType == typeof(JfileIntent))
                {
                    JfileIntent jobj = JsonConvert.DeserializeObject<JfileIntent>(contentText, ecnv);
                    return jobj;
                }
                else if (jType == typeof(Jrequest))
                {
                    Jrequest jobj = JsonConvert.DeserializeObject<Jrequest>(contentText, ecnv);
                    return jobj;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Check login and pass, obtained from client
        /// </summary>
        /// <param name="jlogin"></param>
        /// <returns>Return no-object JSON string</returns>
        private string CheckLogin(Jlogin jlogin, ConnectionDetails connectionDetails)
        {
            // Header and RESULT are set first, so all three outcomes reply with a LOGIN_ACK
            // carrying a new RESULT.
            jlogin.Header = Jheaders.LOGIN_ACK;
            jlogin.RESULT = new Jdictionary();
            // Challenge check: SCHECK must equal EnrMD5.Result of the stored Rnd, negated and
            // written as decimal text. With Rnd 52000 the input string is "-52000".
            if (jlogin.SCHECK == EnrMD5.Result(((Convert.ToInt64(connectionDetails.Rnd)*-1)).ToString()))
            {
                // Credentials are checked only after the challenge matches. A challenge mismatch
                // gets 403 Forbidden, and a failed credential check gets 401.
                if(Authorization.CheckLogin(jlogin.SELECTEDLOGIN,jlogin.PASSWORD) == AuthResult.accepted)
                {
                    
                    // Single-controller rule: md5text is filled in on approval below, so any open
                    // connection with a non-empty md5text causes this login to be rejected with
                    // 403, naming that connection's login.
                    if (WebServer.openConnections.Count > 0)
                    {
                        foreach(MuxWebSocketService service in WebServer.openConnections)
                        {
                            if (!String.IsNullOrEmpty(service._connectionDetails.md5text))
                            {
                                jlogin.RESULT.ADICTIONARY = new Dictionary<string, string>();
                                jlogin.RESULT.ADICTIONARY.Add("rejected", "403 User '" + service._connectionDetails.Login + "' already controls the system");
                                return JsonExtensions.SerializeObjectNoCache<Jlogin>(jlogin);
                            }
                        }
                    }
                    
                    
                    User user = OCM_Users.GetUserByLogin(jlogin.SELECTEDLOGIN);
                    // Stores rights, login and the challenge response on the connection. The
                    // non-empty md5text is what the check above tests on later logins.
                    connectionDetails.userRights = user.UserRights;
                    connectionDetails.Login = jlogin.SELECTEDLOGIN;
                    connectionDetails.md5text = jlogin.SCHECK;
                    jlogin.USER = user;
                    jlogin.RESULT.ADICTIONARY = new Dictionary<string, string>();
                    jlogin.RESULT.ADICTIONARY.Add("approved", "200 OK");
                    // The version is the product version read from SyroNix.exe's file version
                    // information.
                    jlogin.RESULT.ADICTIONARY.Add("version", FileVersionInfo.GetVersionInfo("SyroNix.exe").ProductVersion);
                    // lstate is "True" whenever ocm is above zero, while lstatechns carries the
                    // raw ocm number.
                    jlogin.RESULT.ADICTIONARY.Add("lstate", (core.settings.ocm > 0).ToString());
                    jlogin.RESULT.ADICTIONARY.Add("lstatetype", core.GetLicType());
                    jlogin.RESULT.ADICTIONARY.Add("lstatechns", core.settings.ocm.ToString());
                    jlogin.RESULT.ADICTIONARY.Add("lstatecsta", core.settings.ocmcsta.ToString());
                    // HERE WE SEND SCENARIOS & SOUNDS LISTS
                    // A fresh program folder has none of these folders until a scenario, sound or report is saved.
                    foreach (string folder in new[] { "Scenarios", "Sounds", "NotSentReports" }) Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + folder);
                    // Scenarios lists only .scn files, Sounds lists every file, and NotSentReports
                    // lists only .xlsx files. Entries are full paths because BaseDirectory is an
                    // absolute path.
                    List<string> scns = Directory.GetFiles((AppDomain.CurrentDomain.BaseDirectory + "Scenarios"), "*.scn").ToList();
                    foreach (string strr in scns)
                    {
                        jlogin.SCNLIST.Add(strr);
                    }
                    List<string> snds = Directory.GetFiles((AppDomain.CurrentDomain.BaseDirectory + "Sounds")).ToList();
                    foreach(string sndfilePath in snds)
                    {
                        FileInfo fileInfo = new FileInfo(sndfilePath);
                        // Each sound is listed twice: as a path in SOUNDSLIST and as a Jfileinfo
                        // carrying its last-write time.
                        jlogin.SOUND_FILEINFO_LIST.Add(new Jfileinfo() { FILENAME = sndfilePath, LASTWRITE = fileInfo.LastWriteTime});
                        jlogin.SOUNDSLIST.Add(sndfilePath);
                    }
                    List<string> notSentReports = Directory.GetFiles((AppDomain.CurrentDomain.BaseDirectory + "NotSentReports"),"*.xlsx").ToList();
                    foreach(string report in notSentReports)
                    {
                        jlogin.NOT_SENT_REPORTS.Add(report);
                    }

                    // ARGLIST carries settings as "name=value" strings. The voice dictionaries
                    // below are embedded as serialized JSON after the equals sign.
                    jlogin.ARGLIST.Add("AWSAccessKeyId=" + this.core.settings.Akey);
                    jlogin.ARGLIST.Add("AWSSecretKey=" + this.core.settings.Skey);
                    jlogin.ARGLIST.Add("UseAwsTTS=" + this.core.settings.UseAwsTTS.ToString());
                    jlogin.ARGLIST.Add("UseWinTTS=" + this.core.settings.UseWinTTS.ToString());
                    jlogin.ARGLIST.Add("UseGoogleTTS=" + this.core.settings.UseGoogleTTS.ToString());
                    JVoicesDictionary awsVoices = new JVoicesDictionary();
                    awsVoices.JVOICEDICTIONARY = this.core.settings.AwsLangVoice;
                    jlogin.ARGLIST.Add("AwsVoices=" + JsonExtensions.SerializeObjectNoCache<JVoicesDictionary>(awsVoices));
                    JVoicesDictionary winVoices = new JVoicesDictionary();
                    winVoices.JVOICEDICTIONARY = this.core.settings.WinLangVoice;
                    jlogin.ARGLIST.Add("WinVoices=" + JsonExtensions.SerializeObjectNoCache<JVoicesDictionary>(winVoices));
                    jlogin.ARGLIST.Add("Active_Accounts=" + this.core.GetActiveAccountsDescription());
                    // With a non-empty live queue, the live item count is sent. Otherwise the
                    // finalized snapshot size is sent if a snapshot exists. With neither, no count
                    // entry is added.
                    if(this.core.QueueItems.Count == 0 && this.core.FinalQueueItemsSnapshot != null)
                    {
                        jlogin.ARGLIST.Add("QUEUE_FINALIZED_ITEMS=" + this.core.FinalQueueItemsSnapshot.Count.ToString());
                    }
                    if(this.core.QueueItems.Count != 0)
                    {
                        jlogin.ARGLIST.Add("QUEUE_ITEMS=" + this.core.QueueItems.Count.ToString());
                    }
                    jlogin.ARGLIST.Add("QUEUE_STATE=" + this.core.queueManager.IsRunning.ToString());
                    // A missing queueData or an empty queue name is reported as NONAME.
                    if(this.core.queueData != null && !String.IsNullOrEmpty(this.core.queueData.QueueName))
                    {
                        jlogin.ARGLIST.Add("QUEUE_NAME=" + this.core.queueData.QueueName);
                    }
                    else
                    {
                        jlogin.ARGLIST.Add("QUEUE_NAME=NONAME");
                    }
                    // Applying settings to client
                    jlogin.SERVER_SETTINGS = this.core.settings;

                    // Logs the accepted login with the number of scenarios and sounds sent.
                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("LoginAck ACCEPTED sent to client: "+jlogin.USER.Login + " SCNs: " + jlogin.SCNLIST.Count.ToString() + " SNDs: " + jlogin.SOUNDSLIST.Count.ToString());
                    return JsonExtensions.SerializeObjectNoCache<Jlogin>(jlogin);
                }
                else
                {
                    // Valid challenge but wrong login or password: 401 is returned and nothing is
                    // stored on the connection.
                    jlogin.RESULT.ADICTIONARY = new Dictionary<string, string>();
                    jlogin.RESULT.ADICTIONARY.Add("rejected","401 Not Authorized");
                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("LoginAck REJECTED sent to client: " + jlogin.SELECTEDLOGIN );
                    return JsonExtensions.SerializeObjectNoCache<Jlogin>(jlogin);
                }
            }
            else
            {
                // Challenge mismatch: credentials are not checked at all.
                jlogin.RESULT.ADICTIONARY = new Dictionary<string, string>();
                jlogin.RESULT.ADICTIONARY.Add("rejected", "403 Forbidden");
                return JsonExtensions.SerializeObjectNoCache<Jlogin>(jlogin);
            }
        }

        /// <summary>
        /// In case we receive a forced GetChanges request and the queue was finalized before that,
        /// we send the finalized items snapshot
        /// </summary>
        private void SendFinalizedSnapshot(Jqueue jqueue)
        {
            // An existing RESULT dictionary is reused so its entries are kept, otherwise a new one
            // is built. Either way, QUEUE_STATE becomes QUEUE_FINALIZED.
            if(jqueue.RESULT != null && jqueue.RESULT.ADICTIONARY != null)
            {
                jqueue.RESULT.ADICTIONARY.Add("QUEUE_STATE", "QUEUE_FINALIZED");
            }
            else
            {
                jqueue.RESULT = new Jdictionary();
                jqueue.RESULT.ADICTIONARY = new Dictionary<string, string>();
                jqueue.RESULT.ADICTIONARY.Add("QUEUE_STATE", "QUEUE_FINALIZED");
            }
            
            // Snapshot items are appended after whatever ITEMS already holds; from the forced poll
            // the list starts empty. Unlike the live-queue path, IsItemChanged flags are not
            // touched here.
            foreach(QueueItem item in this.core.FinalQueueItemsSnapshot)
            {
                jqueue.ITEMS.Add(item);
            }
        }
    }
}
