/*
 * Subscribes to the PBX handler's call-control, device-maintenance, error and catch-all event
 * streams. Each event's description is logged, and call and device events are handed to per-event
 * classes whose constructors do the work. A one-shot watchdog also runs: the constructor arms
 * systemStatusTimer, each Ready system-status message re-arms it, and if it runs out the CSTA link
 * is marked disconnected and EventCstaHealthProblem is raised. Error events that name the
 * disconnected health state raise the same event. The constructor already calls SetupHandlers, so
 * RemoveHandlers is the matching teardown.
 */
using System;
using CSTAHandler;
using Event = CSTAHandler.Event;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
 
namespace SyroNix
{
    public class CSTAEventsHandler
    {
        /// <summary>
        /// Raised with systemStatusExpired when the watchdog runs out, and with disconnected when
        /// the PBX reports that error. It can therefore arrive on a thread-pool timer thread or on
        /// whichever thread raises ErrorEvents, so subscribers should not assume a particular
        /// thread.
        /// </summary>
        public event CstaHealthHandler EventCstaHealthProblem;

        private PBXWorker PBXWorker;
        /// <summary>
        /// One-shot watchdog created with period Timeout.Infinite, so it fires at most once per
        /// arming. Events_AllEvents pushes its due time forward with Change on every Ready status.
        /// </summary>
        private System.Threading.Timer systemStatusTimer;
        /// <summary>
        /// Watchdog window in milliseconds: the configured status tick plus a 3000 ms margin.
        /// </summary>
        private int StatusTickTime;

        public CSTAEventsHandler(PBXWorker PBXWorker)
        {
            this.PBXWorker = PBXWorker;
            SetupHandlers();

            // Example: a configured tick of 10000 ms gives a 13000 ms window, so a status message
            // up to 3 s late still re-arms the watchdog before it fires.
            StatusTickTime = PBXWorker.settings.CstaStatusTickTime + 3000;

            // The due time is StatusTickTime and the period is Infinite, so the callback runs once
            // unless Change moves the due time forward first.
            systemStatusTimer = new Timer(SystemStatusTimerExpired, null, StatusTickTime, Timeout.Infinite);
        }

        //Starts when timer expires and no SystemStatusEvent already awoke the timer.
        private void SystemStatusTimerExpired(object state)
        {
            // The shared connection flag is cleared before the event is raised, so code reading it
            // already sees the link as down when subscribers react. Because the timer is not
            // periodic, this runs once and only a later Ready status arms it again.
            GlobalTypes.CstaStatus.IsCstaConnected = false;

            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("System Status hasn't received from PBX!");
            FullLog.LogEvent("System Status hasn't received from PBX!", "", "", "");

            EventCstaHealthProblem?.Invoke(HealthStates.systemStatusExpired);
        }
       
        #region Event Handlers
        /// <summary>
        /// Every PBX error marks the CSTA link down, whatever its text. Only an error whose text
        /// equals the name of HealthStates.disconnected, ignoring case, is logged and raised as a
        /// health problem; other errors only reach the console through PrintDescription.
        /// ErrorMessage must not be null, because it is lower-cased.
        /// </summary>
        void Events_ErrorEvents(object sender, ErrorArgs Args)
        {
            GlobalTypes.CstaStatus.IsCstaConnected = false;
            PrintDescription(Args.ErrorMessage);
            // Example: an ErrorMessage of "Disconnected" or "DISCONNECTED" matches, because both
            // sides are lower-cased before the comparison.
            if (Args.ErrorMessage.ToLower() == $"{HealthStates.disconnected.ToString().ToLower()}")
            {
                FullLog.LogEvent("Disconnected error received from PBX.", "", "", "");

                EventCstaHealthProblem?.Invoke(HealthStates.disconnected);
            }
        }

        //This function will be fired for every message; only SystemStatusArg messages are handled.
        public void Events_AllEvents(Message message)
        {
            // The work is deferred onto a 16 ms one-shot System.Timers.Timer, so this handler
            // returns to the PBX handler at once. The body then runs on a thread-pool thread, so
            // messages arriving close together are not guaranteed to be processed in order.
            System.Timers.Timer oneTime = new System.Timers.Timer(16);
            // With AutoReset false, Elapsed fires a single time for each message.
            oneTime.AutoReset = false;
            oneTime.Elapsed += (sender, e) =>
            {
                // Each message gets its own timer that is never reused, so the timer is disposed
                // inside its own Elapsed handler.
                oneTime.Dispose();
                // Every message type other than SystemStatusArg is ignored here; the typed
                // handlers below cover call and device events.
                if (message is SystemStatusArg sysStatArg)
                {
                    PrintDescription(message.GetMessageDescription());

                    // Only Ready feeds the watchdog. ShutdownSucceded and any other status leave
                    // the countdown running, so it expires unless a Ready status arrives in time.
                    if (sysStatArg.Status == SystemStatus.Ready)
                    {
                        //Got a SystemStatus message, timer countdown restarts.
                        systemStatusTimer.Change(StatusTickTime, Timeout.Infinite);
                    }
                    else if (sysStatArg.Status == SystemStatus.ShutdownSucceded)
                    {
                        //Disconnected from pbx need to reconnect.
                        return;
                    }
                }
            };
            oneTime.Start();
        }
        #endregion

        #region Service Events
        private void CallControl_ServiceInitiatedEvent(ServiceInitiatedEvent message)
        {
            PrintDescription(message.GetMessageDescription());
            // As in the other service handlers, the created object is discarded. Its constructor
            // classifies the cross-reference string and sends the notification, so constructing it
            // is the whole effect.
            var service = new ServiceInitiated(message, this.PBXWorker);
        }

        
        private void CallControl_OriginatedEvent(OriginatedEvent message)
        {
            PrintDescription(message.GetMessageDescription());
            var service = new Originated(message, PBXWorker);
        }
        //This is ringing event, so we send Ringing CST.
        private void CallControl_DeliveredEvent(DeliveredEvent message)
        {
            PrintDescription(message.GetMessageDescription());
            var service = new Delivered(message, PBXWorker);
        }
        private void CallControl_RingerStateEvent(RingerStatusEvent message)
        {
            //Не се използва дори и в демото на таблиците никъде не е регистриран евента. 
            PrintDescription(message.GetMessageDescription());
        }

        //AgentBusyEvent (Byes the most) - is not written in DMO but used NOWHERE in program. If we change cso file this should be an exception!!
        private void AgentBusyEvent(AgentBusyEvent message)
        {
            PrintDescription(message.GetMessageDescription());
            PrintDescription(message.GetMessageDescription());
        }
        private void AgentReadyEvent(AgentReadyEvent message)
        {
            PrintDescription(message.GetMessageDescription());
        }
        private void AgentNotReadyEvent(AgentNotReadyEvent message)
        {
            PrintDescription(message.GetMessageDescription());
        }
        private void ForwardingEvent(ForwardingEvent message)
        {
        }

        //This is JustDisconnect case, so we send canceling state when 
        //callled device is the same as subscribed station but only of network calls.
        private void CallControl_ConnectionClearedEvent(ConnectionClearedEvent message)
        {
            PrintDescription(message.GetMessageDescription());
            var service = new ConnectionCleared(message, PBXWorker);
        }
        private void CallControl_FailedEvent(FailedEvent message)
        {
            PrintDescription(message.GetMessageDescription());
            var service = new Failed(message, PBXWorker);
        }
        private void CallControl_EstablishedEvent(EstablishedEvent message)
        {
            PrintDescription(message.GetMessageDescription());
            var service = new Established(message, PBXWorker);

        }
        /// <summary>
        /// The diverted, held, retrieved, network-reached, queued and conferenced handlers are
        /// subscribed but only log. No notification is sent for those events.
        /// </summary>
        private void CallControl_DivertedEvent(DivertedEvent message)
        {
            PrintDescription(message.GetMessageDescription());
        }

        private void CallControl_HeldEvent(HeldEvent message)
        {
            PrintDescription(message.GetMessageDescription());
        }
        private void CallControl_RetrievedEvent(RetrievedEvent message)
        {
            PrintDescription(message.GetMessageDescription());
        }
        private void CallControl_TransferredEvent(TransferredEvent message)
        {
            PrintDescription(message.GetMessageDescription());
            var service = new Transferred(message, PBXWorker);
        }
        private void CallControl_NetworkReachedEvent(NetworkReachedEvent message)
        {
            PrintDescription(message.GetMessageDescription());
        }
        private void CallControl_QueuedEvent(QueuedEvent message)
        {
            PrintDescription(message.GetMessageDescription());
        }
        private void CallControl_ConferencedEvent(ConferencedEvent message)
        {
            PrintDescription(message.GetMessageDescription());
        }
        #endregion

        #region Device Maintenance
        /// <summary>
        /// Device maintenance events follow the same pattern. OusEvent and InsEvent also update the
        /// stored device state, not only notify.
        /// </summary>
        private void DeviceMaintenance_OutOfServiceEvent(OutOfServiceEvent message)
        {
            PrintDescription(message.GetMessageDescription());
            var service = new OusEvent(message, PBXWorker);
            
        }

        private void DeviceMaintenance_BackInServiceEvent(BackInServiceEvent message)
        {
            PrintDescription(message.GetMessageDescription());
            var service = new InsEvent(message, this.PBXWorker);

        }
        #endregion
        #region TEMP
        /// <summary>
        /// Console output is printed only when LogLevel is above 1, so levels 2 and higher print.
        /// Any exception from the TCP console is swallowed, so a console failure does not abort the
        /// calling handler.
        /// </summary>
        private void PrintDescription(string description)
        {
            if (PBXWorker.settings.LogLevel > 1)
            {
                try
                {
                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine(description);
                }
                catch
                { }
            }
        }
        #endregion
        /// <summary>
        /// Must be paired one-to-one with RemoveHandlers. The constructor already calls it, so an
        /// extra call without a removal makes every handler run twice per event.
        /// </summary>
        public void SetupHandlers()
        {
            PBXWorker.pbxHandler.Events.CallControl.ServiceInitiatedEvent += new Event.ServiceInitiatedEventDelegate(CallControl_ServiceInitiatedEvent);
            PBXWorker.pbxHandler.Events.CallControl.DeliveredEvent += new Event.DeliveredEventDelegate(CallControl_DeliveredEvent);
            PBXWorker.pbxHandler.Events.CallControl.ConnectionClearedEvent += new Event.ConnectionClearedEventDelegate(CallControl_ConnectionClearedEvent);
            PBXWorker.pbxHandler.Events.CallControl.FailedEvent += new Event.FailedEventDelegate(CallControl_FailedEvent);
            PBXWorker.pbxHandler.Events.CallControl.EstablishedEvent += new Event.EstablishedEventDelegate(CallControl_EstablishedEvent);
            PBXWorker.pbxHandler.Events.CallControl.DivertedEvent += new Event.DivertedEventDelegate(CallControl_DivertedEvent);
            PBXWorker.pbxHandler.Events.CallControl.OriginatedEvent += new Event.OriginatedEventDelegate(CallControl_OriginatedEvent);
            PBXWorker.pbxHandler.Events.CallControl.HeldEvent += new Event.HeldEventDelegate(CallControl_HeldEvent);
            PBXWorker.pbxHandler.Events.CallControl.RetrievedEvent += new Event.RetrievedEventDelegate(CallControl_RetrievedEvent);
            PBXWorker.pbxHandler.Events.CallControl.TransferredEvent += new Event.TransferredEventDelegate(CallControl_TransferredEvent);
            PBXWorker.pbxHandler.Events.CallControl.NetworkReachedEvent += new Event.NetworkReachedEventDelegate(CallControl_NetworkReachedEvent);
            PBXWorker.pbxHandler.Events.CallControl.QueuedEvent += new Event.QueuedEventDelegate(CallControl_QueuedEvent);
            PBXWorker.pbxHandler.Events.CallControl.ConferencedEvent += new Event.ConferencedEventDelegate(CallControl_ConferencedEvent);
            PBXWorker.pbxHandler.Events.AllEvents += Events_AllEvents;

            PBXWorker.pbxHandler.Events.ErrorEvents += Events_ErrorEvents;

            //Device maintanance adding
            PBXWorker.pbxHandler.Events.DeviceMaintenance.BackInServiceEvent += DeviceMaintenance_BackInServiceEvent;
            PBXWorker.pbxHandler.Events.DeviceMaintenance.OutOfServiceEvent += DeviceMaintenance_OutOfServiceEvent;
        }
        /// <summary>
        /// Each removal uses a newly built delegate. This still cancels its counterpart in
        /// SetupHandlers, because delegate equality compares target and method.
        /// </summary>
        public void RemoveHandlers()
        {
            PBXWorker.pbxHandler.Events.CallControl.ServiceInitiatedEvent -= new Event.ServiceInitiatedEventDelegate(CallControl_ServiceInitiatedEvent);
            PBXWorker.pbxHandler.Events.CallControl.DeliveredEvent -= new Event.DeliveredEventDelegate(CallControl_DeliveredEvent);
            PBXWorker.pbxHandler.Events.CallControl.ConnectionClearedEvent -= new Event.ConnectionClearedEventDelegate(CallControl_ConnectionClearedEvent);
            PBXWorker.pbxHandler.Events.CallControl.FailedEvent -= new Event.FailedEventDelegate(CallControl_FailedEvent);
            PBXWorker.pbxHandler.Events.CallControl.EstablishedEvent -= new Event.EstablishedEventDelegate(CallControl_EstablishedEvent);
            PBXWorker.pbxHandler.Events.CallControl.DivertedEvent -= new Event.DivertedEventDelegate(CallControl_DivertedEvent);
            PBXWorker.pbxHandler.Events.CallControl.OriginatedEvent -= new Event.OriginatedEventDelegate(CallControl_OriginatedEvent);
            PBXWorker.pbxHandler.Events.CallControl.HeldEvent -= new Event.HeldEventDelegate(CallControl_HeldEvent);
            PBXWorker.pbxHandler.Events.CallControl.RetrievedEvent -= new Event.RetrievedEventDelegate(CallControl_RetrievedEvent);
            PBXWorker.pbxHandler.Events.CallControl.TransferredEvent -= new Event.TransferredEventDelegate(CallControl_TransferredEvent);
            PBXWorker.pbxHandler.Events.CallControl.NetworkReachedEvent -= new Event.NetworkReachedEventDelegate(CallControl_NetworkReachedEvent);
            PBXWorker.pbxHandler.Events.CallControl.QueuedEvent -= new Event.QueuedEventDelegate(CallControl_QueuedEvent);
            PBXWorker.pbxHandler.Events.CallControl.ConferencedEvent -= new Event.ConferencedEventDelegate(CallControl_ConferencedEvent);
            PBXWorker.pbxHandler.Events.AllEvents -= Events_AllEvents;

            PBXWorker.pbxHandler.Events.ErrorEvents -= Events_ErrorEvents;

            //Device maintanance adding
            PBXWorker.pbxHandler.Events.DeviceMaintenance.BackInServiceEvent -= DeviceMaintenance_BackInServiceEvent;
            PBXWorker.pbxHandler.Events.DeviceMaintenance.OutOfServiceEvent -= DeviceMaintenance_OutOfServiceEvent;
        }
    }
}
