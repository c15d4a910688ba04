/*
 * Runs outbound calls for one SIP account and can play an IVR scenario on them. The constructor
 * copies the account's credentials. In signal-wait mode it also attaches a Bralerio or CSTA
 * synchro provider. It then creates a SIPClient and subscribes to its events. IvrCall stores the
 * queue item and arms its ring timer, then starts a thread that builds the IVR. When the scenario
 * has loaded, IVR_Call_Start dials. A SIP answer, or in signal-wait mode a matching Established
 * event, starts the IVR; IVR completion leads to Bye, and SIPCallEnded fills in the result, raises
 * EventCallManagerCallEnd, closes the IVR and sets IsFree. RunningItem, ivr, ivrMode and
 * isTransfering are shared by all these handlers, and Register, Unregister and Close manage the
 * registration agent and shutdown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LaNet.TCP.TcpConsole;
using NAudio.Wave;
using SIPSorcery.SIP;
using SIPSorcery.Sys;
using CallManager.IVR;
using CallManager.Signaling;
using LaNet.Integration;
using GlobalTypes;
using GlobalTypes.Call;
using GlobalTypes.AppData;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.Log;
using GlobalTypes.Queue.Item;
using GlobalTypes.Queue.Queue;
using GlobalTypes.Integration;
using SIPSorcery.SIP.App;
using QueueItem = GlobalTypes.Queue.Item.QueueItem;

namespace CallManager
{
    /// <summary>
    /// Holds at most one running queue item at a time in RunningItem. IvrCall clears IsFree and
    /// overwrites RunningItem, and SIPCallEnded sets IsFree back to true once the item is finished.
    /// </summary>
    public class CallManager : INotifyPropertyChanged, IDisposable
    {
        #region Forms communication events

        /// <summary>
        /// Raised by the registration handlers with a result text and the account id. Close also
        /// attaches ShutdownAgent here for a while, so the result of its unregister triggers the
        /// shutdown.
        /// </summary>
        public event RegistrationResultHandler EventRegistrationResultReceived;

        //Form deligates and handlers     
        public event CallStatetHandler EventCallStateChanged;

        /// <summary>
        /// Raised with no arguments on every set of IsFree or CurrentSipCallID, even when the value
        /// does not change.
        /// </summary>
        public event CallManagerCallChanged EventCallManagerCallChanged;

        private bool isFree;
        public bool IsFree
        {
            get { return isFree; }
            set
            {
                // The write and the notification happen together under a lock on the instance, so
                // two setters cannot interleave. The getter reads without the lock.
                lock (this)
                {
                    isFree = value;
                    if (EventCallManagerCallChanged != null)
                        EventCallManagerCallChanged();
                }
            }
        }

        public Dictionary<string, Call> Calls { get; set; }

        private Guid accountID;
        /// <summary>
        /// Setting the Guid also stores its text form in StrAccountID. Setting StrAccountID on its
        /// own leaves AccountID unchanged.
        /// </summary>
        public Guid AccountID
        {
            get { return accountID; }
            set
            {
                accountID = value;
                StrAccountID = value.ToString();
            }
        }

        private string strAccountID;
        public string StrAccountID
        {
            get { return strAccountID; }
            set
            {
                strAccountID = value;
            }
        }

        #endregion

        #region PROPERTIES

        public event PropertyChangedEventHandler PropertyChanged;

        #region Synchro datas

        /// <summary>
        /// Set to true by the constructor when the account waits for a signal. IVR_Call_Start then
        /// prepares synchro data before it dials.
        /// </summary>
        public bool IsSyncroRequired { get; set; }
        #endregion

        #endregion

        #region Data Fields

        public Settings settings;

        #endregion

        #region Thread
        /// <summary>
        /// Created anew by each IvrCall. Its body only builds the IVR and loads the scenario.
        /// </summary>
        Thread ivrThread;
        #endregion
        #region Auth SIP Datas

        /// <summary>
        /// Filled from sipAccount in the constructor. Register uses the username, password and
        /// server to build the registration agent and its SIP URIs.
        /// </summary>
        public string m_sipUsername;
        public string m_sipAuthID;
        public string m_sipPassword;
        public string m_sipServer;
        public string m_sipProxy;
        public string m_sipFromName;

        public string accountName;

        #endregion

        #region SIPClient
        public SIPClient sipClient;
        /// <summary>
        /// Set to sipClient when IVR_Call_Start dials, and cleared again in SIPCallEnded.
        /// </summary>
        IVoIPClient activeClient;

        #endregion
        #region SIPRegistration

        /// <summary>
        /// Created on the first Register and reused by later ones. The RegistrationRemoved handler
        /// sets it to null, so the next Register builds a new agent.
        /// </summary>
        private SIPRegistrationUserAgent _sipRegistrationClient;

        #endregion
        #region Proxy

        /// <summary>
        /// Set only when the account has a ProxyIP. Otherwise it stays null and is passed as null
        /// to the registration agent.
        /// </summary>
        public SIPSorcery.SIP.SIPEndPoint proxyEndPoint;

        #endregion

        #region Timers

        /// <summary>
        /// One-shot timer that Close starts when it has to unregister first. ShutdownAgent disposes
        /// it.
        /// </summary>
        private Timer shutdownAgentTimer;

        #endregion

        #region Current call identificators
        /// <summary>
        /// Written by UniqueIdReceived. RetriveOnTransferFailed uses it to find the connection
        /// whose held call should be retrieved.
        /// </summary>
        public string CurrentSipCallID {
            get { return currentCallID; }
            set { currentCallID = value;
                if (EventCallManagerCallChanged != null)
                    EventCallManagerCallChanged();
            }
        }

        #endregion
        #region IVR
        string heldCallID;
        public IVR.IVR ivr;

        #endregion
        /// <summary>
        /// Copied from RegistrationData at construction. The Bralerio call-data request subtracts
        /// it from local time.
        /// </summary>
        public TimeSpan timeDelta;

        public SipAccount sipAccount;
        /// <summary>
        /// Static, so all managers share it, and each constructor overwrites it with its own
        /// setting.
        /// </summary>
        public static IPAddress DefaultLocalAddress;

        /// <summary>
        /// The state last passed to SetStatusText. The Established handlers forward it in
        /// EventCallStateChanged.
        /// </summary>
        public GlobalTypes.Call.CallStates callState;
        public SynchroDataProvider synchroDataProvider;

        public CstaSynchroDataProvider cstaSynchroDataProvider;

        /// <summary>
        /// Expected call data for the CSTA path. It is built in IVR_Call_Start, may be replaced by
        /// ack or Originated events, and is checked by cstaSynchroDataProvider_EventEstablished.
        /// </summary>
        public CstaSynchroData cstaSynchroData;
        /// <summary>
        /// Expected call data for the Bralerio path. It is stored from the provider's ack and
        /// Originated events and compared in SynchroDataProvider_EventEstablished.
        /// </summary>
        public SynchroData synchroData;
        /// <summary>
        /// The queue item of the call in progress. Most handlers below read
        /// RunningItem.QueueItemCall directly, so Call or IvrCall must set it before SIP events for
        /// the call arrive.
        /// </summary>
        public QueueItem RunningItem { get; set; }

        string currentCallID;

        //if true - current call is a test call for ivr. Answer request from remote party must be at once!
        bool ivrMode = false;

        //if true - we are performing consultation call - and answer request from remote party must be at once (set by the IVR node that starts a transfer)
        internal bool isTransfering = false;

        #region events



        public event CallEndedHandler EventCallEnded;
        /// <summary>
        /// Raised once per finished item from SIPCallEnded, with the running item. If nothing is
        /// subscribed, only a console warning is written.
        /// </summary>
        public event CallManagerCallEndEvent EventCallManagerCallEnd;

        #endregion


        /// <summary>
        /// Taken from the queue when one is given, otherwise built from the current time in the
        /// constructor. IvrCall replaces it when it gets a queue.
        /// </summary>
        public string   queueName;
        string audioDeviceFriendlyName=String.Empty;

        /// <summary>
        /// Any exception in setup is caught and only written to TcpConsole, so the caller can get
        /// an instance whose later steps never ran, for example one without a sipClient.
        /// </summary>
        public CallManager(Settings settings, SipAccount sipAccount = null, QueueData queue = null)
        {
            try{
                // No handler can be attached yet at this point, so setting IsFree here only stores
                // true.
                IsFree = true;

                this.settings = settings;

                timeDelta = RegistrationData.timeDelta;
                // Without a queue, the name follows the pattern QND_dd-MM-yyyy HH_mm_ss from local
                // time, with day, month, hour, minute and second padded to two digits.
                if(queue!=null)
                    queueName = queue.QueueName;
                else
                    queueName = "QND_" + DateTime.Now.Day.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Year.ToString() + " " + DateTime.Now.Hour.ToString().PadLeft(2, '0') + "_" + DateTime.Now.Minute.ToString().PadLeft(2, '0') + "_" + DateTime.Now.Second.ToString().PadLeft(2, '0');

                 // The AccountID setter also fills StrAccountID.
                 AccountID=sipAccount.accountID;
                accountName = sipAccount.AccountName;
                // A configured SIP_IP wins; otherwise LocalIPConfig picks the default IPv4
                // address. A malformed SIP_IP makes IPAddress.Parse throw, and the outer catch
                // takes it.
                DefaultLocalAddress = !String.IsNullOrEmpty(settings.SIP_IP) ? IPAddress.Parse(settings.SIP_IP) : LocalIPConfig.GetDefaultIPv4Address();
                
                // The account Id is used as both the SIP username and the auth ID.
                m_sipUsername = sipAccount.Id;
                m_sipPassword = sipAccount.Password.ToString();
                m_sipAuthID = sipAccount.Id;
                m_sipServer = sipAccount.ServerStrIP;
                m_sipProxy = sipAccount.ProxyStrIP;

                if (sipAccount.ProxyIP != null)
                {
                    proxyEndPoint = new SIPEndPoint(new IPEndPoint(sipAccount.ProxyIP, sipAccount.ProxyPort));
                }
                m_sipFromName = sipAccount.Ext;

                this.sipAccount = sipAccount;

                // In signal-wait mode, CSTA or Bralerio events must confirm the connection before
                // the IVR starts. IsSyncroRequired makes IVR_Call_Start prepare the matching data.
                if (sipAccount.WaitSignalToStartIVR)
                {
                    // Only one provider is created. Bralerio is used when settings enable it, and
                    // CSTA is used otherwise.
                    if (settings.IsBralerioUsed)
                    {
                        synchroDataProvider = new SynchroDataProvider();
                        // Handlers are removed before they are added so each stays attached only
                        // once. On a provider that was just created, the removals find nothing to
                        // remove.
                        synchroDataProvider.EventCallDataRequestAck -= SynchroDataProvider_EventCallDataRequestAck;
                        synchroDataProvider.EventEstablished -= SynchroDataProvider_EventEstablished;
                        synchroDataProvider.EventOriginated -= SynchroDataProvider_EventOriginated;

                        synchroDataProvider.EventCallDataRequestAck += SynchroDataProvider_EventCallDataRequestAck;
                        synchroDataProvider.EventEstablished += SynchroDataProvider_EventEstablished;
                        synchroDataProvider.EventOriginated += SynchroDataProvider_EventOriginated;
                    }
                    else
                    {
                        cstaSynchroDataProvider = new CstaSynchroDataProvider();
                        cstaSynchroDataProvider.EventCallDataRequestAck -=
                            cstaSynchroDataProvider_EventCallDataRequestAck;
                        cstaSynchroDataProvider.EventEstablished -= cstaSynchroDataProvider_EventEstablished;
                        cstaSynchroDataProvider.EventOriginated -= cstaSynchroDataProvider_EventOriginated;

                        cstaSynchroDataProvider.EventCallDataRequestAck +=
                            cstaSynchroDataProvider_EventCallDataRequestAck;
                        cstaSynchroDataProvider.EventEstablished += cstaSynchroDataProvider_EventEstablished;
                        cstaSynchroDataProvider.EventOriginated += cstaSynchroDataProvider_EventOriginated;
                    }
                    IsSyncroRequired = true;
                }
                // The client gets this manager, and its events below feed the call flow.
                // Initialization may lead to registration, answers and ends drive the IVR, and
                // status and transfer failures are routed to the handlers here.
                sipClient = new SIPClient(this);
                
                sipClient.EventSipClientInitialized += sipClient_EventSipClientInitialized;

                sipClient.SessionInProgressReceived += SessionInProgressReceived;
                sipClient.EventCallAnswer += SIPCallAnswered;
                sipClient.EventSipCallEnded += SIPCallEnded;
                // Every SIP status report goes through SetStatusText. That method records response
                // codes and Q.850 causes on the running item and raises EventCallStateChanged.
                sipClient.EventStatusMessage += (message, sipCallId, callState, sipResponseCode, cause) =>
                {
                    SetStatusText(message, sipCallId, callState, sipResponseCode, cause);
                };

                sipClient.EventTransferFailed += (errorCode) =>
                {
                    RetriveOnTransferFailed(errorCode);
                };
            }
            catch(Exception er)
            {
                TcpConsole.WriteLine("Call manager instantiation error: \n" + er.Message);
            }
        }
        /// <summary>
        /// Registration starts only for accounts that require it. The account id is passed as
        /// Register's sender argument, which Register does not read.
        /// </summary>
        void sipClient_EventSipClientInitialized(Guid accountId)
        {
            if (sipAccount.RegistrationRequired)
            {
                Register(accountId);
            }
        }

        /// <summary>
        /// Manual dial path. It wraps a new Call with undefined state and result in a new QueueItem
        /// and turns IVR mode off. Unlike IvrCall, it does not clear IsFree, arm a ring timer or
        /// build an IVR.
        /// </summary>
        public void Call(object phone)
        {
            Call item = new Call(null)
            {
                AccountID = this.AccountID,
            AccountName=sipAccount.AccountName,
            PureAccountName=sipAccount.AccountName,
            CallAction = GlobalTypes.Call.CallControlAction.Undefined,
            CallState = GlobalTypes.Call.CallStates.Undefined,
                Phone                 =phone as string,
                Prefix                ="",
            CallResult =CallResults.Undefined,
            IvrScenarios = null,
            ResponseCode = -1,
            Q850cause = 0,
            CallAnswerTime = null,
            CallStartTime = null,
            CallEndTime = null,
        };

            RunningItem = new QueueItem();
            RunningItem.QueueItemCall = item;

            ivrMode = false;
            // Dialing runs on the thread pool so the caller returns at once. Until sipClient.Call
            // returns, the item's SipCallId stays null.
            ThreadPool.QueueUserWorkItem(a =>
            {
                RunningItem.QueueItemCall.SipCallId = sipClient.Call(phone.ToString(),false);
            });
        }

        /// <summary>
        /// A non-null ID from sipClient.Hold counts as success. The outcome goes to Console, not
        /// TcpConsole.
        /// </summary>
        public void HoldCall()
        {
            if (RunningItem != null)
            {
                string callId = sipClient.Hold(RunningItem.QueueItemCall.SipCallId);
                if (callId != null)
                {
                    Console.WriteLine("Call held.");
                }
                else
                {
                    Console.WriteLine("Couldn't hold the call.");
                }
            }
        }

        public void UnholdCall()
        {
            if (RunningItem != null)
            {
                string callId = sipClient.Hold(RunningItem.QueueItemCall.SipCallId);
                sipClient.Retrieve(callId);
            }
        }

        /// <summary>
        /// The running call is put on hold first. REFER is sent only when the connection for the
        /// returned ID reports IsReferAvailable.
        /// </summary>
        public void Refer(string destination)
        {
            if (RunningItem != null)
            {
                string callId = sipClient.Hold(RunningItem.QueueItemCall.SipCallId);
                if (callId != null)
                {
                    if (sipClient.sipConnections[callId].IsReferAvailable)
                    {
                        sipClient.ReferCall(destination);
                    }
                    else
                    {
                        Console.WriteLine("Server not supports REFER.");
                    }
                }
                else
                {
                    Console.WriteLine("Couldn't hold the call.");
                }
            }
        }

        //IVR case
        public bool IvrCall(QueueItem item, QueueData queue = null)
        {
            // Entry point for queue-driven IVR calls, and it always returns true. Dialing does not
            // happen here: the thread started below loads the scenario, and
            // Ivr_EventScenarioLoaded then calls IVR_Call_Start.
            RunningItem = item;
            IsFree = false;
            if (queue != null)
                queueName = queue.QueueName;

            // The answer time, end time, cause and state are reset so that values from an earlier
            // attempt of the same item do not affect this one's result.
            item.QueueItemCall.IsInitialized = true;
            RunningItem.QueueItemCall.StopRingTimer();
            RunningItem.QueueItemCall.Q850cause = 0;
            RunningItem.QueueItemCall.CallEndTime = null;
            RunningItem.QueueItemCall.CallAnswerTime = null;
            RunningItem.QueueItemCall.CallState = GlobalTypes.Call.CallStates.Undefined;

            // The handler is removed before the timer is set up and added again afterwards, so an
            // item reused across attempts keeps one subscription. When it fires,
            // Call_EventRingTimeExpired cancels the call or hangs it up.
            RunningItem.QueueItemCall.EventRingTimeExpired -= Call_EventRingTimeExpired;

            //Setup Ring Timer
            RunningItem.QueueItemCall.SetupRingTimer(RunningItem.QueueItemOptions.RingTime);
            RunningItem.QueueItemCall.CallStartTime = DateTime.Now;

            RunningItem.QueueItemCall.EventRingTimeExpired += Call_EventRingTimeExpired;
            sipClient.consoleEnabled = false;

            // The log is written when LogLevel is above 4 or the Calls category is enabled. The
            // same test appears in several handlers below.
            if (settings.LogLevel > 4 || RegistrationData.LogCategories.Contains(LogCategory.Calls))
                TcpConsole.WriteLine("\r\nCALL MANAGER.\r\nNew IVR Call Requested. AccountID: " + RunningItem.QueueItemCall.AccountName +
                    "[" + RunningItem.QueueItemCall.AccountID.ToString() + "]\r\nPhone: " + RunningItem.QueueItemCall.Phone + "\r\nUniqueID: " + (RunningItem.QueueItemCall.SipCallId == null ? "Not set yet" : RunningItem.QueueItemCall.SipCallId) +
                    "\r\nSipConnections Count: " + sipClient.sipConnections.Count.ToString());
            
            // With IVR mode on, SIPCallAnswered and RetriveOnTransferFailed act; with it off, they
            // return without doing anything.
            ivrMode = true;
            //IVR Thread
            ivrThread = new Thread(() =>
            {
                // The IVR is built for this phone and call, its events are wired, and
                // PopulateSteps loads the scenario. Loading leads to Ivr_EventScenarioLoaded and
                // so to dialing.
                ivr = new IVR.IVR(this, RunningItem.QueueItemCall.Phone, RunningItem.QueueItemCall);
                ivr.EventDtmfToneDetected += Ivr_EventDtmfToneDetected;
                ivr.EventIvrCompleted += Ivr_EventIvrCompleted;
                ivr.EventScenarioLoaded += Ivr_EventScenarioLoaded;

                ivr.PopulateSteps();
            });

            ivrThread.Name = "IVR Thread " + RunningItem.QueueItemCall.Phone;
            ivrThread.Priority = ThreadPriority.Highest;
            // As a foreground thread it keeps the process alive until PopulateSteps returns.
            ivrThread.IsBackground = false;
            ivrThread.Start();

            return true;
        }

        /// <summary>
        /// Dials the running item once its scenario is loaded. It logs the steps, ends the item at
        /// once when no phone is set, and otherwise prepares synchro data, may refresh
        /// registration, then dials.
        /// </summary>
        private void IVR_Call_Start()
        {
            if (ivr != null && settings.LogLevel > 4 )
            {
                TcpConsole.WriteLine("Scenario steps: " + ivr.steps.Count.ToString());
                string message = string.Empty;
                foreach (var step in ivr.steps)
                {
                    message += "\r\nStep No " + ivr.steps.IndexOf(step).ToString();
                    foreach (var b in step.Nodes)
                    {
                        message += "\r\n   Nodename :" + b.NodeName;
                    }
                }
                TcpConsole.WriteLine(message);
            }
            // SIPCallEnded ignores IDs that differ from the item's stored SipCallId. Passing the
            // stored ID, even when it is null, sends the item through the normal end path, which
            // also sets IsFree.
            if (string.IsNullOrEmpty(RunningItem.QueueItemCall.Phone))
            {
                
                RunningItem.QueueItemCall.StopRingTimer();
                SetStatusText("No call destination was specified.", null, GlobalTypes.Call.CallStates.NotSet);
                SIPCallEnded(RunningItem.QueueItemCall.SipCallId);
                
            }
            else
            {
                if (IsSyncroRequired)
                {
                    SetStatusText("Send Call Data request for destination " + RunningItem.QueueItemCall.Phone + "...(time delta: " + timeDelta.ToString() + ")", null, CallStates.NotSet);
                    if (settings.IsBralerioUsed)
                    {
                        // The Bralerio path sends a call-data request stamped with local time minus
                        // timeDelta. The CSTA path only stores the expected data locally, for
                        // cstaSynchroDataProvider_EventEstablished to check.
                        synchroDataProvider.OnEventCallDataRequest(new SynchroData(-1, sipAccount.Ext, RunningItem.QueueItemCall.Phone, AccountID, DateTime.Now - timeDelta));
                    }
                    else
                    {
                        // The CSTA record uses the current time without timeDelta and also carries
                        // the item's prefix.
                        cstaSynchroData = new CstaSynchroData(-1, sipAccount.Ext, RunningItem.QueueItemCall.Phone, AccountID, DateTime.Now, RunningItem.QueueItemCall.Prefix);
                    }
                }

                activeClient = sipClient;

                // The registration is refreshed only when the account asks for it and an agent
                // already exists. No agent is created here.
                if(sipAccount.RegisterBeforeCall && _sipRegistrationClient!=null)
                    _sipRegistrationClient.Start();
                SetStatusText("Calling " + RunningItem.QueueItemCall.Phone + ".", null, CallStates.NotSet);



                RunningItem.QueueItemCall.PureAccountName = sipAccount.AccountName;
                // Subscribing before sipClient.Call lets an ID reported during dialing still reach
                // UniqueIdReceived, which unsubscribes itself after one use.
                sipClient.EventUniqueIDIsAvailable += UniqueIdReceived;
                // The dial string is the account prefix, then the item prefix, then the phone. For
                // example, account prefix 9, empty item prefix and phone 5551234 give 95551234.
                string callId = sipClient.Call(sipAccount.Prefix + RunningItem.QueueItemCall.Prefix + RunningItem.QueueItemCall.Phone, false);

                // An empty call ID is recorded as response 500, and the running item is ended
                // under its stored SipCallId.
                if (string.IsNullOrEmpty(callId))
                {
                    RunningItem.QueueItemCall.ResponseCode = 500;
                    SIPCallEnded(RunningItem.QueueItemCall.SipCallId);
                }
            }
        }

        /// <summary>
        /// Acts only in IVR mode during a transfer, and only on error 486. It retrieves the held
        /// call under CurrentSipCallID, attaches IVR audio to that connection and restarts the IVR
        /// at node point (0, 15). Other codes leave isTransfering set and change nothing.
        /// </summary>
        private void RetriveOnTransferFailed(int errorCode)
        {
            if (ivrMode && isTransfering)
            {
                if (errorCode == 486)
                {
                    isTransfering = false;
                    heldCallID = String.Empty;
                    System.Threading.Thread.Sleep(500);
                    sipClient.RetriveHeldCallOnTransferFail(CurrentSipCallID);

                    // After retrieval, IVR prompts must feed this connection's audio channel
                    // again, or the restarted IVR plays to nothing.
                    ivr.EventMessageSampleReady += sipClient.sipConnections[CurrentSipCallID].mediaManager._audioChannel.AudioSampleAvailable;

                    System.Threading.Thread.Sleep(100);
                    ivr.StartIVR(new GlobalTypes.IVR.IvrNodePoint(0, 15, GlobalTypes.IVR.PhoneKey.Unknown));
                }
            }
        }

        /// <summary>
        /// Only IVR mode reacts to an answer. During a transfer the IVR resumes at node point (0,
        /// 20). In signal-wait mode only silence is played until an Established event starts the
        /// IVR. Otherwise the call is marked answered and the IVR starts right away.
        /// </summary>
        private void SIPCallAnswered(int responseCode, string callID)
        {
            if (ivrMode)
            {
                foreach (var item in sipClient.sipConnections)
                {
                    // Removing and then adding keeps exactly one IVR audio subscription per
                    // connection, even when answers arrive several times.
                    ivr.EventMessageSampleReady -= item.Value.mediaManager._audioChannel.AudioSampleAvailable;
                    ivr.EventMessageSampleReady += item.Value.mediaManager._audioChannel.AudioSampleAvailable;
                }
                if (isTransfering)
                {
                    ivr.StartIVR(new GlobalTypes.IVR.IvrNodePoint(0, 20, GlobalTypes.IVR.PhoneKey.Unknown));
                }
                else
                {
                    if (sipAccount.WaitSignalToStartIVR)
                    {
                        ivr.StartPlaySilence();
                    }
                    else
                    {

                        if (ivr.ivrConfig.IsDtmfRequired)
                        {
                            ivr.SetupDtmfDetector();
                        }

                        if (sipClient.sipConnections.ContainsKey(callID) && sipClient.sipConnections[callID].mediaManager.IsRemoteAudioRequired)
                        {
                            // Remote audio is wired only for connections that exist and ask for
                            // it.
                            sipClient.sipConnections[callID].mediaManager._rtpManager.OnRemoteAudioSampleReady += sipClient.sipConnections[callID].mediaManager.RemoteAudioSampleReceived;

                            // Recording starts only with a file name and response code 200. The
                            // writer uses NAudio's 8000 Hz, 16-bit, mono format, and the file is
                            // created at this point.
                            if (!String.IsNullOrEmpty(sipClient.sipConnections[callID].mediaManager.RecordFileName) && responseCode == 200)
                            {
                                if (sipClient.sipConnections[callID].mediaManager._audioChannel != null)
                                {
                                    sipClient.IsReadyToRecord = true;
                                    sipClient.sipConnections[callID].mediaManager._audioChannel.wfWriter = new WaveFileWriter(sipClient.sipConnections[callID].mediaManager.RecordFileName, new WaveFormat(8000, 16, 1));
                                    sipClient.sipConnections[callID].mediaManager._audioChannel.wfWriter.Flush();
                                }
                            }
                        }
                        ivr.StopPlaySlilence();
                        // The answer time set here is what SIPCallEnded compares with
                        // MinimumListenedTime.
                        RunningItem.QueueItemCall.CallAnswerTime = DateTime.Now;
                        RunningItem.QueueItemCall.CallState = GlobalTypes.Call.CallStates.Answered;
                        // Stopping both timers keeps the ring timeout and the queue's repeat from
                        // firing on a call that is now live.
                        RunningItem.QueueItemCall.StopRingTimer();
                        RunningItem.StopRepeatTimer();

                        ivr.StartIVR();
                    }
                }
            }
        }

        private void SessionInProgressReceived()
        {
            if (settings.RecordSessionInProgress)
            {
                // Early-media audio attaches to sipClient's own mediaManager, not to a
                // per-connection one.
                sipClient.mediaManager._rtpManager.OnRemoteAudioSampleReady += sipClient.mediaManager.SessionInProgressAudioSampleReceived;
            }
        }

        /// <summary>
        /// Finishes the running item when its own SIP call ends. Events for other call IDs return
        /// at once.
        /// </summary>
        private void SIPCallEnded(string callID)
        {
            if (callID != RunningItem.QueueItemCall.SipCallId) return;
            RunningItem.QueueItemCall.CallEndTime = DateTime.Now;
            RunningItem.QueueItemCall.CallState = GlobalTypes.Call.CallStates.Ended;
            RunningItem.QueueItemCall.EventRingTimeExpired -= Call_EventRingTimeExpired;


            // MinimumListenedTime -1 turns the check off. Otherwise the result becomes Success
            // only when answered time exceeds the minimum: with a minimum of 20, 25 seconds from
            // answer to end succeeds and exactly 20 does not. A shorter call keeps whatever result
            // it already had.
            if (RunningItem.QueueItemCall.MinimumListenedTime != -1)
            {
                if (RunningItem.QueueItemCall.CallAnswerTime != null && (RunningItem.QueueItemCall.CallEndTime - RunningItem.QueueItemCall.CallAnswerTime).Value.TotalSeconds >
                    RunningItem.QueueItemCall.MinimumListenedTime)
                {
                    RunningItem.QueueItemCall.CallResult = GlobalTypes.Call.CallResults.Success;
                }
            }
            // A call that ends while the current node is recording a message now counts as
            // Success, however long it lasted.
            if (ivr?.CurrentNode?.currentAction?.actionType == GlobalTypes.IVR.IvrActions.RecordMessageNow && ivr.CurrentNode.IsRecordNow)
            {
                RunningItem.QueueItemCall.CallResult = GlobalTypes.Call.CallResults.Success;
            }
            if (settings.LogLevel > 4 || RegistrationData.LogCategories.Contains(LogCategory.Calls))
            {
                TcpConsole.WriteLine("\r\nCALL MANAGER:\r\nCall Ended Event Received.\r\nCall UniqueID: " + RunningItem.QueueItemCall.ItemID.ToString() 
                    + "\r\nCall State: " + RunningItem.QueueItemCall.CallState.PlainName() + "\r\nCall Sip Call ID: " + RunningItem.QueueItemCall.SipCallId + "\r\nCall Entered Buttons: " + RunningItem.QueueItemCall.EnteredButtons + "\r\nCall Result: " + RunningItem.QueueItemCall.CallResult.PlainName());
            }
            // A 401 on the call starts registration again, so the next call can authenticate.
            if (RunningItem.QueueItemCall.ResponseCode == 401)
            {
                TcpConsole.WriteLine(new string('-', 20) + "Start REGISTER after failed call.");
                Register(AccountID);
            }
            // Subscribers get the finished item before the IVR is closed and IsFree is set again.
            if (EventCallManagerCallEnd != null)
            {
                EventCallManagerCallEnd(RunningItem);
            }
            else
            {
                TcpConsole.WriteLine(new string('!',50) + "\r\nCall Manager cannot start CallEnded Event - no subscriptions for it!\r\nCall Phone: " + RunningItem.QueueItemCall.Phone + "\r\n" + new string('!', 50));
            }

            CloseIVR();

            if (activeClient != null)
            {
                activeClient = null;
            }

            // IsFree is set last, so the manager reports itself free only after the end event and
            // cleanup have run.
            IsFree = true;
        }

        /// <summary>
        /// The handler removes itself, so it runs once per ring timer. A call still calling or
        /// ringing is cancelled; any other state gets a BYE.
        /// </summary>
        private void Call_EventRingTimeExpired(Call call)
        {
            // The call argument is not read; the handler acts on RunningItem's call. Bye is called
            // without confirmed, so an expired timer never forces Success.
            if (RunningItem.QueueItemCall != null)
            {
                RunningItem.QueueItemCall.EventRingTimeExpired -= Call_EventRingTimeExpired;
                if (RunningItem.QueueItemCall.CallState == GlobalTypes.Call.CallStates.Calling || RunningItem.QueueItemCall.CallState == GlobalTypes.Call.CallStates.Ringing)
                {
                    CancelCall(RunningItem.QueueItemCall);
                }
                else
                {
                    Bye(RunningItem.QueueItemCall);
                }
            }
        }

        /// <summary>
        /// A Bralerio Originated event replaces the stored record only when it belongs to this
        /// account.
        /// </summary>
        void SynchroDataProvider_EventOriginated(SynchroData synchroData)
        {
            if (this.synchroData.AccountID == synchroData.AccountID)
            {
                this.synchroData = synchroData;
            }
        }

        /// <summary>
        /// The ack is stored as is and becomes the record that the Established handler compares
        /// with.
        /// </summary>
        void SynchroDataProvider_EventCallDataRequestAck(SynchroData synchroData)
        {
            this.synchroData = synchroData;
        }

        /// <summary>
        /// Starts the IVR only when destination, originator and CallID all equal the stored
        /// Bralerio record. On a match it does the same DTMF and recording setup as the answer
        /// path, but without its response-code check. Unlike SIPCallAnswered, it does not set
        /// CallState or stop the ring and repeat timers.
        /// </summary>
        void SynchroDataProvider_EventEstablished(SynchroData synchroData)
        {
            if (this.synchroData.Destination != null)
            {
                if (synchroData.Destination == this.synchroData.Destination &&
                    synchroData.Originator == this.synchroData.Originator && synchroData.CallID == this.synchroData.CallID)
                {
                    if (settings.LogLevel > 2 || RegistrationData.LogCategories.Contains(LogCategory.Calls))
                    {
                        TcpConsole.WriteLine("\n" + new string('o', 50) + "\nSynchro Datas match at Established Event.\n" + new string('o', 50) + "\n");
                    }

                    // The state last stored by SetStatusText is forwarded with response code 200.
                    if (EventCallStateChanged != null)
                        EventCallStateChanged(callState, AccountID, RunningItem.QueueItemCall.ItemID, 200);

                    string callID = RunningItem.QueueItemCall.SipCallId;
                    if (ivr.ivrConfig.IsDtmfRequired)
                    {
                        ivr.SetupDtmfDetector();
                    }
                  
                    if (sipClient.sipConnections.ContainsKey(callID) && sipClient.sipConnections[callID].mediaManager.IsRemoteAudioRequired)
                    {
                        sipClient.sipConnections[callID].mediaManager._rtpManager.OnRemoteAudioSampleReady += sipClient.sipConnections[callID].mediaManager.RemoteAudioSampleReceived;
                        if (!String.IsNullOrEmpty(sipClient.sipConnections[callID].mediaManager.RecordFileName))
                        {
                            sipClient.IsReadyToRecord = true;
                            if (sipClient.sipConnections[callID].mediaManager._audioChannel != null)
                            {
                                sipClient.IsReadyToRecord = true;
                                sipClient.sipConnections[callID].mediaManager._audioChannel.wfWriter = new WaveFileWriter(sipClient.sipConnections[callID].mediaManager.RecordFileName, new WaveFormat(8000, 16, 1));
                                sipClient.sipConnections[callID].mediaManager._audioChannel.wfWriter.Flush();
                            }
                        }
                    }
                    RunningItem.QueueItemCall.CallAnswerTime = DateTime.Now;

                    ivr.StopPlaySlilence();
                    ivr.StartIVR();
  

                }
                else
                {
                    if (settings.LogLevel > 2 || RegistrationData.LogCategories.Contains(LogCategory.Calls))
                    {
                        TcpConsole.WriteLine("Synchro Datas DON'T match at Established Event!");
                    }
                }
            }
        }

        void cstaSynchroDataProvider_EventOriginated(CstaSynchroData synchroData)
        {
            if (cstaSynchroData.AccountID == synchroData.AccountID)
            {
                cstaSynchroData = synchroData;
            }
        }

        void cstaSynchroDataProvider_EventCallDataRequestAck(CstaSynchroData synchroData)
        {
            cstaSynchroData = synchroData;
        }

        /// <summary>
        /// The CSTA event carries no data, so any record that is still pending, not marked for
        /// deletion and has a destination counts as a match. A null ivr skips both the DTMF setup
        /// and the IVR start.
        /// </summary>
        void cstaSynchroDataProvider_EventEstablished()
        {
            if (cstaSynchroData!=null && !cstaSynchroData.MarkedToDelete && cstaSynchroData.Destination != null)
            {
                if (settings.LogLevel > 2 || RegistrationData.LogCategories.Contains(LogCategory.Calls))
                {
                    TcpConsole.WriteLine("\n" + new string('o', 50) + "\nSynchro Datas match at Established Event.\n" + new string('o', 50) + "\n");
                    
                }


                if (EventCallStateChanged != null)
                    EventCallStateChanged(callState, AccountID, RunningItem.QueueItemCall.ItemID, 200);
                string callID = RunningItem.QueueItemCall.SipCallId;

                if (ivr!=null && ivr.ivrConfig.IsDtmfRequired)
                {
                    ivr.SetupDtmfDetector();
                }
                if (sipClient.sipConnections.ContainsKey(callID) && sipClient.sipConnections[callID].mediaManager.IsRemoteAudioRequired)
                {
                    // The record check here reads sipClient's own mediaManager. No WaveFileWriter
                    // is created on this path.
                    if (!String.IsNullOrEmpty(sipClient.mediaManager.RecordFileName))
                    {
                        sipClient.IsReadyToRecord = true;
                    }
                    sipClient.sipConnections[callID].mediaManager._rtpManager.OnRemoteAudioSampleReady += sipClient.sipConnections[callID].mediaManager.RemoteAudioSampleReceived;
                }
                RunningItem.QueueItemCall.CallAnswerTime = DateTime.Now;

                if (ivr != null)
                {
                    ivr.StopPlaySlilence();
                    ivr.StartIVR();
                }
            }
            else
            {
                if (settings.LogLevel > 2 || RegistrationData.LogCategories.Contains(LogCategory.Calls))
                {
                    TcpConsole.WriteLine("No one request matches Established Event data!");
                }
            }
        }

        /// <summary>
        /// The handler removes itself so a scenario load starts dialing only once. It then calls
        /// IVR_Call_Start on the thread that raised the event.
        /// </summary>
        private void Ivr_EventScenarioLoaded()
        {
            if (ivr != null)
            {
                ivr.EventScenarioLoaded -= Ivr_EventScenarioLoaded;
            }

            if (settings.LogLevel >= 1 || RegistrationData.LogCategories.Contains(LogCategory.Instances))
                TcpConsole.WriteLine("IVR Scenario Loaded for Call Manager: " + ivr.callManager.sipAccount.AccountName);

            IVR_Call_Start();
        }

        private void Ivr_EventDtmfToneDetected( GlobalTypes.IVR.PhoneKey phoneKey)
        {
            // DTMF reports go through SetStatusText with state IvrStarted, so
            // EventCallStateChanged subscribers also see them.
            SetStatusText("CM: " + accountName + new string('-', 10) + "DTMF Received: " + phoneKey.ToString(),null, CallStates.IvrStarted);
        }


        /// <summary>
        /// Disconnect hangs up and leaves the call result as it is. ApprovedExit and IvrTransfer
        /// hang up with confirmed, which marks the call Success and IsConfirmed. Any other value
        /// does nothing.
        /// </summary>
        private void Ivr_EventIvrCompleted( GlobalTypes.IVR.ExitInstructions finalAction)
        {
            if (finalAction == GlobalTypes.IVR.ExitInstructions.Disconnect)
            {
                isTransfering = false;
                Bye(null);
            }
            else if (finalAction == GlobalTypes.IVR.ExitInstructions.ApprovedExit)
            {
                isTransfering = false;
                Bye("confirmed");
            }
            else if (finalAction == GlobalTypes.IVR.ExitInstructions.IvrTransfer)
            {
                isTransfering = false;
                Bye("confirmed");
            }
        }

        #region Account Proc

        /// <summary>
        /// The sender argument is not read. The first call builds a registration agent with the
        /// client transport, the optional proxy, a UDP sip URI of username at server, the
        /// credentials, and a contact URI at the transport's default local endpoint. It wires the
        /// result handlers and starts the agent. Later calls just start the existing agent again.
        /// </summary>
        public void Register(object sender)
        {
            if (_sipRegistrationClient == null)
            {
                TcpConsole.WriteLine(String.Format("\nStart Registration: initializing regClient for {0}",sipAccount.AccountName));
                _sipRegistrationClient = new SIPRegistrationUserAgent(
                sipClient.SIPClientTransport,
                proxyEndPoint,
                null,
                new SIPURI(m_sipUsername, m_sipServer, null, SIPSchemesEnum.sip, SIPProtocolsEnum.udp),
                sipAccount.Id,
                m_sipPassword,
                null,
                m_sipServer,
                new SIPURI(m_sipUsername, sipClient.SIPClientTransport.GetDefaultSIPEndPoint().GetIPEndPoint().ToString(), null),
                600,
                null,
                null,
                delegate(SIPMonitorEvent message) { TcpConsole.WriteLine(message.Message); });

                _sipRegistrationClient.RegistrationSuccessful -= sipRegistrationClient_RegistrationSuccessful; _sipRegistrationClient.RegistrationFailed -= sipRegistrationClient_RegistrationFailed;
                _sipRegistrationClient.RegistrationRemoved -= sipRegistrationClient_RegistrationRemoved;
                _sipRegistrationClient.RegistrationTemporaryFailure -= sipRegistrationClient_RegistrationTemporaryFailure;


                _sipRegistrationClient.RegistrationSuccessful += sipRegistrationClient_RegistrationSuccessful; _sipRegistrationClient.RegistrationFailed += sipRegistrationClient_RegistrationFailed;
                _sipRegistrationClient.RegistrationRemoved += sipRegistrationClient_RegistrationRemoved;
                _sipRegistrationClient.RegistrationTemporaryFailure += sipRegistrationClient_RegistrationTemporaryFailure;

                _sipRegistrationClient.Start();
                // The state shows Offline until one of the registration handlers records the
                // outcome.
                sipAccount.RegisterState = GlobalTypes.Configurations.SIP.RegisterStates.Offline;
            }
            else
            {
                TcpConsole.WriteLine(String.Format("\nStart Registration: regClient already exists for {0}",sipAccount.AccountName));
                _sipRegistrationClient.Start();
            }


        }

        /// <summary>
        /// Stops the agent but keeps the reference, so Register can start it again.
        /// </summary>
        public void Unregister(object sender)
        {
            if (_sipRegistrationClient != null) { _sipRegistrationClient.Stop(); }
        }

        /// <summary>
        /// Returns false when no agent exists yet.
        /// </summary>
        public bool IsRegistered()
        {
            return _sipRegistrationClient != null ? _sipRegistrationClient.m_isRegistered : false;
        }

        #endregion

        /// <summary>
        /// Stores the ID on the item and in CurrentSipCallID, which raises
        /// EventCallManagerCallChanged. It then unsubscribes itself, so each dial records one ID.
        /// </summary>
        private void UniqueIdReceived(string callID)
        {
            RunningItem.QueueItemCall.SipCallId = callID;
            CurrentSipCallID = callID;
            sipClient.EventUniqueIDIsAvailable -= UniqueIdReceived;
            if (settings.LogLevel > 3)
            {
                TcpConsole.WriteLine("UniqueID received from EventUniqueIDIsAvailable :" + RunningItem.QueueItemCall.SipCallId);
            }
        }
        /// <summary>
        /// Detaches the IVR from this manager and from every connection's audio channel, then
        /// closes it. If Close throws, the error is logged and ivr stays set.
        /// </summary>
        private void CloseIVR()
        {
            if (ivr != null)
            {
                ivr.EventDtmfToneDetected -= Ivr_EventDtmfToneDetected;
                foreach (var item in sipClient.sipConnections)
                {
                    if (item.Value.mediaManager != null && item.Value.mediaManager._audioChannel != null)
                    {
                        ivr.EventMessageSampleReady -= item.Value.mediaManager._audioChannel.AudioSampleAvailable;

                        ivr.EventIvrCompleted -= Ivr_EventIvrCompleted;
                    }
                }
                try
                {
                    ivr?.Close();
                    ivr = null;
                }
                catch (Exception e)
                {
                    TcpConsole.WriteLine("IVR Close Error!\r\n" + e.Message);
                }
            }

        }

        /// <summary>
        /// The sender argument is not read. The IVR is closed before the cancel so no prompts keep
        /// feeding the call, and sipClient.Cancel is given no call ID.
        /// </summary>
        public void CancelCall( object sender)
        {
            if (settings.LogLevel > 3)
            {
                TcpConsole.WriteLine("Call Cancel Command Received.\r\nCall State: " + RunningItem.QueueItemCall.CallState.PlainName()  + "\r\nCall uniqueID: " + RunningItem.QueueItemCall.SipCallId
                    + "\r\nCall Result: " + RunningItem.QueueItemCall.CallResult.PlainName());
            }

            if (ivr != null)
            {
                CloseIVR();
            }
            
            sipClient.Cancel();
        }

        /// <summary>
        /// Only the text confirmed marks the call Success and IsConfirmed; null or any other value
        /// leaves the result as it is. Every connection is hung up, from the last to the first.
        /// </summary>
        public void Bye( object data)
        {
            if (data != null && data.ToString() == "confirmed")
            {
                RunningItem.QueueItemCall.CallResult = GlobalTypes.Call.CallResults.Success;
                RunningItem.QueueItemCall.IsConfirmed = true;

            }

            isTransfering = false;
            if (ivr != null)
            {
                CloseIVR();
            }

            if (settings.LogLevel > 2)
            {
                TcpConsole.WriteLine("\r\nCALL MANAGER.\r\nBye requested.\r\nCurrent Call ID: " + CurrentSipCallID + "\r\nCurrent CALL UniqueID: " + RunningItem.QueueItemCall.SipCallId);
            }

            if (sipClient?.sipConnections.Count > 0)
            {
                // A fresh list is taken on each pass and the index runs downward, so entries that
                // Hangup removes do not shift the ones still to be visited. An index that no
                // longer exists is caught and logged.
                for (int i = sipClient.sipConnections.Count - 1; i > -1; i--)
                {
                    try
                    {
                        sipClient.Hangup(sipClient.sipConnections.ToList()[i].Key);
                    }
                    catch
                    {
                        if (settings.LogLevel > 2)
                        {
                            TcpConsole.WriteLine("Out of range exception in sipConnections HangUp.");
                        }
                    }
                }
            }
        }


        //notifies the form when a call is started, ended or status update
        void SetStatusText(string text, string sipCallId, GlobalTypes.Call.CallStates callState = CallStates.NotSet, int sipResponseCode = -1, int cause = 0)
        {
            // Texts starting with Regist return here, so registration messages never change
            // callState or raise call events. Registration results are reported only through
            // EventRegistrationResultReceived.
            if (text.StartsWith("Regist")) return;
            this.callState = callState;

            if (settings.LogLevel > 2 || RegistrationData.LogCategories.Contains(LogCategory.Calls))
            {
                TcpConsole.WriteLine(DateTime.Now.ToString() + "\r\n");
                TcpConsole.WriteLine("\r\nCALL MANAGER.\r\n\tSET STATUS HANDLER: " + text + "\r\n\tCall State: " + callState.PlainName() + " Response Code: " + sipResponseCode.ToString());
            }


            // The response code is stored only for Response states that carry a real code. A cause
            // is stored only when it is nonzero.
            if (callState == GlobalTypes.Call.CallStates.Response && sipResponseCode != -1)
            {
                RunningItem.QueueItemCall.ResponseCode = sipResponseCode;
            }
            if (cause != 0)
            {
                RunningItem.QueueItemCall.Q850cause = cause;
            }
            // In signal-wait mode a SIP answer is reported as Established, while the IVR itself
            // waits for the synchro event.
            if (callState == GlobalTypes.Call.CallStates.Answered && sipAccount.WaitSignalToStartIVR)
            {
                if (RunningItem.QueueItemCall != null)
                {
                    EventCallStateChanged?.Invoke(CallStates.Established, AccountID, RunningItem.QueueItemCall.ItemID, sipResponseCode);
                }
                if (settings.LogLevel > 4)
                {
                    TcpConsole.WriteLine(RunningItem.QueueItemCall.GetCallParametersDescription());
                }
            }
            else
            {
                if (RunningItem.QueueItemCall != null)
                {
                    // A status with a call ID is forwarded only when it matches the running item's
                    // ID. A status without an ID is always forwarded.
                    if (sipCallId != null)
                    {
                        if (sipCallId == RunningItem.QueueItemCall.SipCallId)
                        {
                            EventCallStateChanged?.Invoke(callState, AccountID, RunningItem.QueueItemCall.ItemID, sipResponseCode);
                        }
                    }
                    else
                    {
                        EventCallStateChanged?.Invoke(callState, AccountID, RunningItem.QueueItemCall.ItemID, sipResponseCode);
                    }
                }

                if (settings.LogLevel > 4 || RegistrationData.LogCategories.Contains(LogCategory.Calls))
                {
                    TcpConsole.WriteLine(RunningItem.QueueItemCall?.GetCallParametersDescription());
                }
            }
        }

        #region Registration Handles

        /// <summary>
        /// Each registration handler stores RegisterState and raises
        /// EventRegistrationResultReceived. The SetStatusText call returns at once because its text
        /// starts with Regist.
        /// </summary>
        void sipRegistrationClient_RegistrationTemporaryFailure(SIPURI arg1, string arg2)
        {
            sipAccount.RegisterState = GlobalTypes.Configurations.SIP.RegisterStates.RegisterFaildTemporariry;
            SetStatusText("Registration Temporary Failure", null, CallStates.NotSet);

            if (EventRegistrationResultReceived != null)
            {
                EventRegistrationResultReceived("Registration Temporary Failure", sipAccount.accountID);
            }
        }

        /// <summary>
        /// After a removal the agent is detached and dropped, so the next Register creates a fresh
        /// one.
        /// </summary>
        void sipRegistrationClient_RegistrationRemoved(SIPURI obj)
        {
            sipAccount.RegisterState = GlobalTypes.Configurations.SIP.RegisterStates.Idle;
            SetStatusText("Registration Removed", null, CallStates.NotSet);

            if (EventRegistrationResultReceived != null)
            {
                EventRegistrationResultReceived("Registration Removed", sipAccount.accountID);
            }


            _sipRegistrationClient.RegistrationRemoved -= sipRegistrationClient_RegistrationRemoved;
            _sipRegistrationClient.RegistrationSuccessful -= sipRegistrationClient_RegistrationSuccessful;
            _sipRegistrationClient.RegistrationFailed -= sipRegistrationClient_RegistrationFailed;
            _sipRegistrationClient.RegistrationTemporaryFailure -= sipRegistrationClient_RegistrationTemporaryFailure;

            _sipRegistrationClient = null;
        }

        void sipRegistrationClient_RegistrationFailed( SIPURI arg1,  string arg2)
        {
            sipAccount.RegisterState = GlobalTypes.Configurations.SIP.RegisterStates.RegisterFailed;
            SetStatusText("Registration Failure", null,CallStates.NotSet);
            if (EventRegistrationResultReceived != null)
            {
                EventRegistrationResultReceived("Registration Failure", sipAccount.accountID);
            }
        }

        void sipRegistrationClient_RegistrationSuccessful(SIPURI obj)
        {
            sipAccount.RegisterState = GlobalTypes.Configurations.SIP.RegisterStates.Registered;
            SetStatusText("Registered " + sipAccount.AccountName, null, CallStates.NotSet);
            if (EventRegistrationResultReceived != null)
            {
                EventRegistrationResultReceived("Registered", sipAccount.accountID);
            }
        }

        #endregion
        #region Properties change

        /// <summary>
        /// An empty name, the default, means all properties changed under INotifyPropertyChanged
        /// rules.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }




        #endregion

        #region Shutdown of Call Manager

        /// <summary>
        /// Detaches the Bralerio handlers and closes the IVR. A registered account is unregistered
        /// first, and ShutdownAgent then runs on the registration result, while a one-shot timer
        /// shuts the SIP client down after 1000 ms. Otherwise ShutdownAgent runs at once.
        /// </summary>
        public void Close()
        {
            if (synchroDataProvider != null)
            {
                synchroDataProvider.EventCallDataRequestAck -= SynchroDataProvider_EventCallDataRequestAck;
                synchroDataProvider.EventEstablished -= SynchroDataProvider_EventEstablished;
                synchroDataProvider.EventOriginated -= SynchroDataProvider_EventOriginated;
            }
            if (ivr != null)
            {
                CloseIVR();
            }
            if (_sipRegistrationClient != null && _sipRegistrationClient.m_isRegistered)
            {
                EventRegistrationResultReceived += ShutdownAgent;
                TcpConsole.WriteLine(DateTime.Now.ToString() + "." + DateTime.Now.Millisecond.ToString() + " - Start unregister...");
                Unregister(null);

                shutdownAgentTimer = new Timer(ShutdownAgentTimerCallback, null, 1000, System.Threading.Timeout.Infinite);
            }
            else
            {
                ShutdownAgent("Unregister not required", AccountID);
            }
        }

        /// <summary>
        /// Any registration result triggers this, including a removal or a failure. It closes the
        /// agent, shuts the client down, unhooks itself and disposes the timer.
        /// </summary>
        private void ShutdownAgent(string message, Guid accountCuid)
        {
            TcpConsole.WriteLine(DateTime.Now.ToString() + "." + DateTime.Now.Millisecond.ToString() + " - Start UA shutdown...\nUnregister result: " + message);
            _sipRegistrationClient?.Close();

            sipClient?.Shutdown();
            EventRegistrationResultReceived -= ShutdownAgent;
            shutdownAgentTimer?.Dispose();
        }

        /// <summary>
        /// Only shuts the SIP client down; it leaves the agent and the ShutdownAgent subscription
        /// untouched.
        /// </summary>
        private void ShutdownAgentTimerCallback(object sender)
        {
            TcpConsole.WriteLine(DateTime.Now.ToString() + "." + DateTime.Now.Millisecond.ToString() + " - Shutdown timer elapsed.");
            if (sipClient != null)
            {
                sipClient.Shutdown();
            }
        }

        /// <summary>
        /// Close, the shutdown timer and the finalizer can all reach sipClient.Shutdown, so it may
        /// run more than once for one manager.
        /// </summary>
        public void Dispose()
        {
            if (sipClient != null)
            {
                sipClient.Shutdown();
            }
        }

        ~CallManager()
        {
            Dispose();
        }

        #endregion
    }
}
