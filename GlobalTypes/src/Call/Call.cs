/*
 * Tracks one outbound call for a queue item: its SIP id, phone, timestamps, IVR data and the
 * control action offered next. Setting CallState drives the rest: a changed value picks
 * CallAction, stamps CallEndTime for ended states, updates CallResult and, for some states, raises
 * PropertyChanged, which the constructor routes to the owning QueueItem. The ring timeout hooks
 * the shared GlobalEvents tick and raises EventRingTimeExpired once elapsed seconds reach
 * RingDuration. ResetCall returns the object to idle with CallState notifications muted until
 * InitializeCall sets IsInitialized again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;

using GlobalTypes.AppData;
using GlobalTypes.IVR;
using GlobalTypes.Queue.Item;
using GlobalTypes.TTS;
using GlobalTypes.Log;
using Newtonsoft.Json;

using LaNet.TCP.TcpConsole;


namespace GlobalTypes.Call
{
    public class Call: System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        public event RingTimeExpiredHandler EventRingTimeExpired;

        private Guid itemID;
        public Guid ItemID
        {
            get { return itemID; }
            set { itemID = value; NotifyPropertyChanged("ItemID"); }
        }
        /// <summary>
        /// Excluded from JSON. While false, state changes still update CallAction and CallResult
        /// but raise no CallState notification.
        /// </summary>
        [JsonIgnore]
        public bool IsInitialized { get; set; }
        private string accountName;
        public string AccountName
        {
            get
            {
                return accountName;
            }
            set
            {
                this.accountName = value;
                NotifyPropertyChanged("AccountName");
            }
        }
        public string PureAccountName { get; set; }
        public Guid AccountID { get; set; }
        public string Prefix { get; set; }
        public string Phone { get; set; }
        public DateTime? CallStartTime { get; set; }
        public DateTime? CallAnswerTime { get; set; }
        public DateTime? CallEndTime { get; set; }
        
        public CallResults CallResult { get; set; }
        private CallStates callState;
        public CallStates CallState
        {
            get
            {
                return callState;
            }
            set
            {
                // Side effects run only on a real change. Example: ringing to answered sets
                // CallAction to Bye, makes CallResult unsuccessful unless it is already
                // successful, and notifies CallState if initialized. Answered to failed stamps
                // CallEndTime but sends no CallState notification, because failed is not in the
                // list below.
                bool changed = false;
                if (this.callState != value)
                {
                    changed = true;
                }
                this.callState = value;
                if (changed == true)
                {
                    SetCallControlAction(value);
                    ResolveCallResult(value);
                    if (callState == CallStates.answered || callState == CallStates.trying || callState == CallStates.ringing ||
                        callState == CallStates.idle || callState == CallStates.ending)
                    {
                        if (IsInitialized)
                        {
                            if (callState == CallStates.ending)
                            {
                                // Clearing AccountName raises its own notification before the
                                // CallState one.
                                AccountName = string.Empty;
                            }
                            NotifyPropertyChanged("CallState");
                        }
                    }
                }
            }
        }
        public string IvrScenario { get; set; }
        public List<string> IvrScenarios { get; set; }
        public double MinimumListenedTime { get; set; } = 10;
        public CallControlAction callAction;
        public CallControlAction CallAction
        {
            get
            {
                return callAction;
            }
            set
            {
                callAction = value;
                NotifyPropertyChanged("CallAction");
            }
        }
        private string sipCallID;
        /// <summary>
        /// Unlike ItemID, setting this raises no notification.
        /// </summary>
        public string SipCallId
        {
            get
            {
                return sipCallID;
            }
            set
            {
                sipCallID = value;
            }
        }
        public int RingDuration { get; set; }
        public double MinimumPercent { get; set; }
        public bool RecordRequired { get; set; }
        public bool CustomerMessageRecordRequired { get; set; }
        public string RecordFileName { get; set; }
        public string CustomerMessageFileName { get; set; }
        public int ResponseCode { get; set; }
        public int Q850cause { get; set; }
        public bool IsConfirmed { get; set; }
        public bool IsTransfered { get; set; }

        public string EnteredButtons { get; set; }
        public string TransferDestination { get; set; }
        /// <summary>
        /// A given item's OnEventItemStateChanged receives every PropertyChanged this call raises,
        /// and with null there is no such subscriber. Either way the call starts initialized.
        /// </summary>
        public Call(QueueItem item)
        {
            if(item!=null)
            {
                PropertyChanged -= item.OnEventItemStateChanged;
                PropertyChanged += item.OnEventItemStateChanged;
            }
            InitializeCall();
        }
        /// <summary>
        /// Empties the IVR, button, transfer, SIP id and collected-key data, turns recording off
        /// and sets IsInitialized so CallState changes notify again. State, timestamps and the ring
        /// timer are left to ResetCall.
        /// </summary>
        public void InitializeCall()
        {
            IvrScenarios = new List<string>();
            EnteredButtons = PhoneKey.None.ToString();
            TransferDestination = string.Empty;
            SipCallId = string.Empty;
            this.IsInitialized = true;
            this.EnteredButtons = string.Empty;
            this.CallNodeActionsWithCollectedKeys = new List<NodeActionsWithCollectedKeys>();
            this.RecordRequired = false;
        }
        /// <summary>
        /// Stores the limit in seconds, stamps CallStartTime and hooks the shared tick. Each call
        /// adds one subscription and StopRingTimer removes one, so the two should stay paired.
        /// </summary>
        public void SetupRingTimer(int ringDuration)
        {
            this.RingDuration = ringDuration;

            GlobalEvents.EventRepeatTimerTick += RingTimer_Elapsed;
            IsRingEventSet = true; 
            this.CallStartTime = DateTime.Now;

        }
        /// <summary>
        /// Removing an unsubscribed handler is a no-op, so ResetCall and Dispose call this
        /// unconditionally.
        /// </summary>
        public void StopRingTimer()
        {
            IsRingEventSet = false;
            GlobalEvents.EventRepeatTimerTick -= RingTimer_Elapsed;
        }

        /// <summary>
        /// With RingDuration 25 and a start of 10:00:00, a tick at 10:00:24 does nothing, while one
        /// at 10:00:25 or later unsubscribes and then raises the event. Precision is bounded by the
        /// tick interval, and a null start time skips the check.
        /// </summary>
        private void RingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this.CallStartTime != null)
            {
                if ((DateTime.Now - this.CallStartTime.Value).TotalSeconds >= RingDuration)
                {
                    StopRingTimer();
                    if (EventRingTimeExpired != null)
                    {
                        EventRingTimeExpired(this);
                    }
                }
            }
        }
        /// <summary>
        /// Clearing IsInitialized first keeps the move to idle from notifying CallState, though the
        /// resulting CallAction of Call is still notified. The SIP id is kept and only logged.
        /// </summary>
        public void ResetCall()
        {
            this.IsInitialized = false;
            string oldSipCallId = string.Empty;
            this.CallStartTime = null;
            this.CallAnswerTime = null;
            this.CallEndTime = null;
            oldSipCallId = this.SipCallId;
            this.CallState = CallStates.idle;
            StopRingTimer();
            this.EnteredButtons = string.Empty;
            this.Q850cause = 0;
            if(RegistrationData.LogLevel> 3 || RegistrationData.LogCategories.Contains(LogCategory.calls))
            {
                TcpConsole.WriteLine("\r\nCALL.\r\n\t\tCall " + oldSipCallId + " RESET.");
            }

        }
        /// <summary>
        /// An answered report counts only with SIP code 200: the default -1, or any other code,
        /// sets failed and returns. With 200 the answer time is stamped and the ring timeout
        /// stopped first. Other states apply as given.
        /// </summary>
        public void SetCallState(CallStates _callState, Guid _itemID, int sipResponseCode = -1)
        {
            if (_callState == CallStates.answered)
            {
                if (sipResponseCode != 200)
                {
                    CallState = CallStates.failed;
                    return;
                }
                else
                {
                    CallAnswerTime = DateTime.Now;
                    StopRingTimer();
                }
            }
            CallState = _callState;
        }
        /// <summary>
        /// Idle and undefined offer Call, and failed, byeByRemote and canceled also stamp
        /// CallEndTime. Trying and ringing offer Cancel, while the answered, talk, hold, DTMF and
        /// transfer states offer Bye. States without a case, such as ending, leave CallAction
        /// unchanged.
        /// </summary>
        public void SetCallControlAction(CallStates callState)
        {
            switch (callState)
            {
                case CallStates.idle:
                    CallAction = CallControlAction.Call;
                    break;
                case CallStates.undefined:
                    CallAction = CallControlAction.Call;
                    break;
                case CallStates.failed:
                    CallAction = CallControlAction.Call;
                    CallEndTime = DateTime.Now;
                    break;
                case CallStates.byeByRemote:
                    CallAction = CallControlAction.Call;
                    CallEndTime = DateTime.Now;
                    break;
                case CallStates.canceled:
                    CallAction = CallControlAction.Call;
                    CallEndTime = DateTime.Now;
                    break;

                case CallStates.trying:
                    CallAction = CallControlAction.Cancel;
                    break;
                case CallStates.ringing:
                    CallAction = CallControlAction.Cancel;
                    break;
                
                case CallStates.answeredRinging:
                    CallAction = CallControlAction.Bye;
                    break;
                case CallStates.talk:
                    CallAction = CallControlAction.Bye;
                    break;
                case CallStates.answered:
                    CallAction = CallControlAction.Bye;
                    break;
                case CallStates.dtmfReceived:
                    CallAction = CallControlAction.Bye;
                    break;
                case CallStates.hold:
                    CallAction = CallControlAction.Bye;
                    break;
                case CallStates.transfer:
                    CallAction = CallControlAction.Bye;
                    break;
            }
        }
        public void ResolveCallResult(CallStates callState)
        {
            // Once successful, CallResult stays so; anything else becomes unsuccessful on every
            // state change, whatever state is passed.
            if (CallResult == CallResults.successful)
                return;
            CallResult = CallResults.unsuccessful;
        }
        public string GetCallParametersDescription()
        {
            string res = string.Empty;
            res = string.Format("\r\nItem ID: {0} \r\nSip Call Id: {1} \r\nPhone: {2} \r\nCall State: {3} \r\nCall Result: {4} \r\nTimer started: {5}",
                this.ItemID.ToString(),
                this.SipCallId, this.Phone,this.CallState.PlainName(),this.CallResult.PlainName(), string.Empty);
            return res;
        }
        public bool IsRingEventSet { get; set; }
        public string VariableString { get; set; }
        public List<NodeActionsWithCollectedKeys> CallNodeActionsWithCollectedKeys { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName = "")
        {
            // Notifications go out only when propagation is not blocked and the process is not
            // server side; otherwise all are dropped.
            if(RegistrationData.BlockPropertChangedPropagation == false)
            {
                if (!RegistrationData.IsServerSide)
                {
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                    }
                }
            }
        }

        public void Dispose()
        {
            // Detaches only the ring timer; PropertyChanged subscribers stay attached.
            StopRingTimer();
        }
    }
}
