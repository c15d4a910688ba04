/*
 * Runs an outbound call queue: items sit in ten priority lists, and a 5-second timer walks every
 * list, moves each item through its states and starts calls on call managers picked round robin.
 * When a call manager reports a call end, ItemCallEnded finds the item, ResolveItemResult and
 * CheckCurrentPhoneAndTries turn the outcome into the next state, and finished items are dequeued.
 * Tries counts rounds through an item's phone list, while the sentinel -999 keeps an item cycling
 * between pauses. When a tick finds nothing left to process, FinalizeQueue stops the timers,
 * writes the queue record to the xlsx report, the database or both, and clears the shared state
 * held on the Core object.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using GlobalTypes;
using GlobalTypes.Queue;
using LaNet.TCP;
using LaNet.ExtendedTypes;
using GlobalTypes.Queue.Item;
using GlobalTypes.Call;
using System.Timers;
using GlobalTypes.Extensions;
using GlobalTypes.XLSX_Reports;
using CallManager;
using System.Data;
using SyroNix.HR_Timer;
using GlobalTypes.DB;
using GlobalTypes.AppData;
using System.Collections.Concurrent;
using GlobalTypes.IVR;
using GlobalTypes.Configurations.SIP;
using Newtonsoft.Json;
using GlobalTypes.Log;
using WebSockets.Server;
using GlobalTypes.Interaction;

namespace SyroNix
{
    // Manages the queue of items.
    public class QueueManagerT
    {
        // Types
        private const bool UPDATE = true;
        /// <summary>
        /// Sentinel value of QueueItemOptions.Tries: such an item never has a try consumed, and
        /// call resolution never dequeues it; each finished round or final result instead restarts
        /// its repeat timer and parks it in IS_IN_TIME. StartIdleItem also leaves it alone when it
        /// replaces negative tries with 3.
        /// </summary>
        private const int DialMode_BusyForPauseonly = -999;

        // Fields
        private Core core;
        /// <summary>
        /// Backing field for IsRunning; FinalizeQueue clears it through the property so the
        /// high-resolution timer stops with it.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Ticks every 20 ms into GlobalEvents.On_EventPacketTimerTick; the IsRunning setter starts
        /// and stops it, and the constructor leaves it stopped.
        /// </summary>
        public HighResolutionTimer highResolutionTimer;

        // Properties
        private System.Timers.Timer Q_Timer { get; set; }
        /// <summary>
        /// RepeatTimer (1 s) and KeyWaitTimer (100 ms) are wired to GlobalEvents handlers and are
        /// started and stopped together with Q_Timer in StartTimers and StopTimers.
        /// </summary>
        private System.Timers.Timer RepeatTimer { get; set; }
        private System.Timers.Timer KeyWaitTimer { get; set; }
        /// <summary>
        /// Setting this also starts or stops the high-resolution timer, so assigning false in
        /// FinalizeQueue halts the packet ticks as well.
        /// </summary>
        public bool IsRunning
        {
            get { return isRunning; }
            set
            {
                isRunning = value;
                if (isRunning)
                {
                    highResolutionTimer?.Start();
                }
                else
                {
                   highResolutionTimer?.Stop(true);
                }
            }
        }

        /// <summary>
        /// Set by a QueueNew start; StartIdleItem consumes it with a one-time 2 s pause after the
        /// first call, and ClearQueues resets it.
        /// </summary>
        public bool IsFirstCall { get; set; }
        /// <summary>
        /// Cleared by StartTimers and set by FinalizeQueue once the queue has run out of work.
        /// </summary>
        public bool QueueIsFinalized { get; set; }
        public GlobalTypes.Queue.Queue.QueueStates ManagerQueueState { get; set; }
        private string userActionString { get; set; }
        /// <summary>
        /// Every assignment, even of an unchanged value, pushes the string into core.queueData and
        /// out to the sinks: to the xlsx report when UseDB is off or AlwaysCreateExcelReport is on
        /// (and only once the report table has rows), and to the database when UseDB is on. Both
        /// sinks are written when UseDB and AlwaysCreateExcelReport are both set; the same two-sink
        /// rule recurs in every reporting step of this class.
        /// </summary>
        public string UserActionString
        {
            get { return userActionString; }
            set
            {
                userActionString = value;
                if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
                {
                    if (core.queueData != null)
                    {
                        core.queueData.UserActionString = userActionString;
                        if (core.xlsxReport != null && core.xlsxReport.QueueDataTable.Rows.Count > 0)
                        {
                            core.xlsxReport.SetValues(core.queueData);
                        }
                    }
                }
                if (core.settings.UseDB)
                {
                    DataBaseJob.ProcessQueueData(core.queueData, false);
                }
            }
        }
        /// <summary>
        /// Ten lists indexed by QueueItemInfo.Priority, so a priority outside 0 to 9 throws when
        /// enqueuing. The tick walks them from index 0 upward, so within one tick lower indexes
        /// take free call managers first.
        /// </summary>
        public BlockingList<QueueItem>[] PriorityQueues { get; set; }
        /// <summary>
        /// Stamped by a QueueNew start; PrepareStatesInfo reports the seconds elapsed since it when
        /// the queue finalizes.
        /// </summary>
        public DateTime QueueStartTime { get; set; }

        /// <summary>
        /// Round-robin cursor for GetFreeCallManagerID, advanced on every lookup and wrapped at the
        /// number of eligible managers.
        /// </summary>
        private int lastCheckedManagerIdx = 0;

        // Constructor
        public QueueManagerT(Core core)
        {
            this.core = core;
            userActionString = string.Empty;
            // All ten lists exist from construction, so the tick and the search methods can index
            // any priority until Close sets the array to null.
            PriorityQueues = new BlockingList<QueueItem>[10];
            for (int i = 0; i < 10; i++) PriorityQueues[i] = new BlockingList<QueueItem>();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so with AutoReset the
            // queue tick runs every 5 s off the caller's thread while started.
            Q_Timer = new System.Timers.Timer(5000);
            Q_Timer.AutoReset = true;
            Q_Timer.Elapsed += Q_Timer_Elapsed;

            RepeatTimer = new System.Timers.Timer(1000);
            RepeatTimer.AutoReset = true;
            RepeatTimer.Elapsed += GlobalEvents.On_EventRepeatTimerTick;

            KeyWaitTimer = new System.Timers.Timer(100);
            KeyWaitTimer.AutoReset = true;
            KeyWaitTimer.Elapsed += GlobalEvents.On_EventKeyWaitTimerTick;

            // Created and immediately stopped; only IsRunning turning true starts it.
            highResolutionTimer = new HighResolutionTimer();
            highResolutionTimer.Interval = 20;
            highResolutionTimer.Elapsed += new EventHandler<HighResolutionTimerElapsedEventArgs>(GlobalEvents.On_EventPacketTimerTick);
            highResolutionTimer.Stop(true);
            ManagerQueueState = GlobalTypes.Queue.Queue.QueueStates.INITIALIZED;
        }

        // Methods
        // Starts managing the queue
        public void StartTimers(StartStopModes mode = StartStopModes.QueueNew)
        {
            // When synchronization is required and its link is down, CheckForBralerioErrors has
            // already marked the queue FINALIZED_WITH_ERROR and raised the error message, so no
            // timer is started.
            if (CheckForBralerioErrors())
            {
            }
            else
            {
                // QueueNew resets the start clock and the first-call pause; any other mode resumes
                // with the existing QueueStartTime and report.
                if (mode == StartStopModes.QueueNew)
                {
                    QueueStartTime = DateTime.Now;
                    IsFirstCall = true;
                }

                if (core.settings.ocm == 0) TcpConsole.TcpConsole.WriteLine("\r\n" + DateTime.Now.ToString() + "\r\nLicense Not Found. Queue cannot start.");

                if (core.SynchroRequired && !core.settings.IsBralerioUsed && core.settings.ocmcsta == 0)
                {
                    TcpConsole.TcpConsole.WriteLine("\r\n" + DateTime.Now.ToString() + "\r\nCSTA integration not licensed. Queue cannot start.");
                }

                // ItemsQty is recomputed from the current list contents on each start, e.g. 3
                // items at priority 0 and 2 at priority 5 give 5.
                core.queueData.ItemsQty = 0;
                Q_Timer?.Start();
                RepeatTimer?.Start();
                KeyWaitTimer?.Start();
                // Also starts the high-resolution timer through the property setter.
                IsRunning = true;
                QueueIsFinalized = false;
                for (int i =0; i < 10; i++) core.queueData.ItemsQty += PriorityQueues[i].Count;
                // Counts items flagged UncompatibleScenario; the tick marks these UNAUDIBLE and
                // never calls them.
                int unsuccessfulattemps = 0;
                for (int i = 0; i < 10; i++)
                    for (int j = 0; j < PriorityQueues[i].Count; j++)
                        if (PriorityQueues[i][j].UncompatibleScenario)
                        {
                            unsuccessfulattemps++;
                        }
              
                core.queueData.StartTime = DateTime.Now;
                core.queueData.State = GlobalTypes.Queue.Queue.QueueStates.STARTED;
                if (!UserActionString.Contains("started")) UserActionString = string.Empty;

                if (core.queueData.ItemsQty == unsuccessfulattemps)
                {
                    core.queueData.State = GlobalTypes.Queue.Queue.QueueStates.INAUDIBLE;
                    UserActionString = string.Empty;
                }

                core.queueData.StartTime = DateTime.Now;
                core.queueData.State = GlobalTypes.Queue.Queue.QueueStates.ACTIVE;
                
                // An existing report with rows is updated in place; a new XlsxReport is built only
                // for QueueNew, so a resume without a report writes no xlsx data here.
                if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
                {
                    TcpConsole.TcpConsole.WriteLine("Creating xlsx file... (always create option is " + core.settings.AlwaysCreateExcelReport.ToString() + ")");
                    try
                    {
                        if (core.xlsxReport != null && core.xlsxReport.QueueDataTable.Rows.Count > 0)
                        {
                            core.xlsxReport.SetValues(core.queueData);
                        }
                        else
                        {
                            if (mode == StartStopModes.QueueNew)
                            {
                                core.xlsxReport = new XlsxReport(core.settings.FullLogFile);
                                core.xlsxReport.SetValues(core.queueData);
                            }
                        }
                    }
                    catch (Exception ex2)
                    {
                        // Report errors are only logged; the timers were started above and keep
                        // running.
                        TcpConsole.TcpConsole.WriteLine("Creating xlsx file - error!\n" + ex2.Message + "\n" + ex2.StackTrace);
                    }
                }
                if (core.settings.UseDB)
                {
                    DataBaseJob.ProcessQueueData(core.queueData, false);
                }
                CheckForBralerioErrors();
                TcpConsole.TcpConsole.WriteLine("\r\n" + DateTime.Now.ToString() + "\r\nQueue timers started.");
            }
        }

        // Stops managing the queue
        public void StopTimers()
        {
            // Stops the three periodic timers but not the high-resolution one, which follows
            // IsRunning; a tick already running on the thread pool can still finish after this
            // returns.
            Q_Timer?.Stop();
            RepeatTimer?.Stop();
            KeyWaitTimer?.Stop();
        }
        /// <summary>
        /// While paused no new call is started and no item advances through the tick, but
        /// ItemCallEnded still resolves calls that end, and RepeatTimer and KeyWaitTimer keep
        /// firing.
        /// </summary>
        public void PauseQ_Timer()
        {
            Q_Timer?.Stop();
        }
        public void ResumeQ_Timer()
        {
            Q_Timer?.Start();
        }
        /// <summary>
        /// Returns true, after reporting through MakeBralerioErrorMessage, only when
        /// core.SynchroRequired is set and the needed link is down: with IsBralerioUsed the
        /// controller connection must be Connected, otherwise PbxWorker must exist and its handler
        /// be connected. Without SynchroRequired it always returns false.
        /// </summary>
        private bool CheckForBralerioErrors()
        {
            if (core.SynchroRequired)
            {
                if (core.settings.IsBralerioUsed)
                {
                    if (core.cControllerState != ConnectionStates.Connected)
                    {
                        MakeBralerioErrorMessage("Bralerio is Disconnected!");
                        return true;
                    }
                }
                else
                {
                    if (core.PbxWorker == null || !core.PbxWorker.pbxHandler.IsConnected)
                    {
                        // The licensing note is appended when ocmcsta is zero or less.
                        MakeBralerioErrorMessage("CSTA integration error!" + (core.settings.ocmcsta <= 0 ? " This option not lisensed." : string.Empty));
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Marks the queue record FINALIZED_WITH_ERROR, writes it to the active sinks, logs the
        /// message and raises an ERROR Jinfo. The database completion handler is attached before
        /// ProcessQueueData so it is in place when completion is reported; it then replaces
        /// core.queueData.
        /// </summary>
        private void MakeBralerioErrorMessage(string message)
        {
            core.queueData.State = GlobalTypes.Queue.Queue.QueueStates.FINALIZED_WITH_ERROR;

            if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
            {
                if (core.xlsxReport != null && core.xlsxReport.QueueDataTable.Rows.Count > 0)
                {
                    core.xlsxReport.SetValues(core.queueData);
                }
            }

            if (core.settings.UseDB)
            {
                DataBaseJob.EventDatabaseReportCompleted += DataBaseJob_EventDatabaseReportCompleted;
                DataBaseJob.ProcessQueueData(core.queueData, false);
            }
            TcpConsole.TcpConsole.WriteLine(message);
            Jinfo ji = PrepareErrorInfo(message, true);
            EventQueueMesage?.Invoke(ji);
        }

        // Event handler for queue timer
        private void Q_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Apart from totalProcessed, the counters only feed the service log; totalProcessed
            // alone decides whether FinalizeQueue ends the queue.
            DateTime st = DateTime.Now;
            int totalProcessed = 0;
            int startedIdleCount = 0;
            int failedIdleCount = 0;
            int changedToReadyCount = 0;
            int startedReadyCount = 0;
            int failedReadyCount = 0;
            int inProgressCount = 0;
            int pauseCount = 0;
            int notRemovedCount = 0;
            int waitingForStartCount = 0;
            int totalPassed = 0;

            // Each list is first purged of items whose IsEnqueueed is false, which DequeueItem
            // sets; the LINQ query is copied into a list before any removal, so the list is not
            // changed while it is being enumerated.
            for (int i = 0; i < 10; i++)
            {
                var itemsToRemove = PriorityQueues[i].Where(itm => !itm.IsEnqueueed).ToList();
                foreach (var itemToRemove in itemsToRemove) PriorityQueues[i].Remove(itemToRemove);

                foreach (QueueItem item in PriorityQueues[i])
                {
                    totalPassed++;
                    // Incompatible items are marked UNAUDIBLE and never counted in totalProcessed,
                    // so they cannot keep the queue alive.
                    if (item.UncompatibleScenario)
                    {
                        item.QueueItemState = QueueItemStates.UNAUDIBLE;
                        continue;
                    }

                    // START_READY_TO_REPEAT, returned by ResolveItemResult for a busy answer with
                    // busy retries left, spends one tick here before becoming READY_TO_REPEAT, so
                    // the retry starts on the next tick at the earliest, about 5 s later.
                    if (item.QueueItemState == QueueItemStates.START_READY_TO_REPEAT)
                    {
                        item.QueueItemState = QueueItemStates.READY_TO_REPEAT;
                        changedToReadyCount++;
                        totalProcessed++;
                    }
                    else if (item.QueueItemState == QueueItemStates.INITIALIZED)
                    {
                        // An INITIALIZED item with a future QueueItemStart becomes
                        // TIME_READY_TO_IDLE and shows "Wait for start" as its account name; one
                        // already due is started at once.
                        if (DateTime.Now < item.QueueItemStart)
                        {
                            item.QueueItemCall.AccountName = "Wait for start";
                            item.QueueItemState = QueueItemStates.TIME_READY_TO_IDLE;
                            totalProcessed++;
                            continue;
                        }
                        else
                        {
                            // On success QueueItemStart is overwritten with the real start time.
                            // When no call is placed because no manager is free, the phone list is
                            // null or CSTA is down, the state is unchanged and the item is retried
                            // next tick; if IvrCall itself fails, the item is already IN_PROGRESS.
                            if (StartIdleItem(item))
                            {
                                item.QueueItemStart = DateTime.Now;
                                startedIdleCount++;
                            }
                            else
                            {
                                failedIdleCount++;
                            }
                            totalProcessed++;
                        }
                        
                    }
                    else
                    {
                        // The call starts only once the current time is strictly later than
                        // QueueItemStart; until then the item counts as waiting and keeps the
                        // queue alive.
                        if (item.QueueItemState == QueueItemStates.TIME_READY_TO_IDLE)
                        {
                            if (DateTime.Now > item.QueueItemStart)
                            {
                                if (StartIdleItem(item))
                                {
                                    item.QueueItemStart = DateTime.Now;
                                    startedIdleCount++;
                                }
                                else
                                {
                                    failedIdleCount++;
                                }
                                totalProcessed++;
                                continue;
                            }
                            else
                            {
                                waitingForStartCount++;
                                totalProcessed++;
                            }
                        }
                        // A repeat starts only if no other waiting item in this list has fewer
                        // SummaryAttempts. A held-back item falls through to the final else, is
                        // not counted this tick and is checked again next tick; with no free
                        // manager it also stays READY_TO_REPEAT.
                        if (item.QueueItemState == QueueItemStates.READY_TO_REPEAT)
                        {
                            if (CheckForMaximumAttempts(item, PriorityQueues[i]))
                            {
                                if (StartReadyToRepeatItem(item))
                                {
                                    startedReadyCount++;
                                }
                                else
                                {
                                    failedReadyCount++;
                                }
                                totalProcessed++;
                                continue;
                            }
                        }
                        // An IN_PROGRESS item is checked against its call's state: an Idle or
                        // Ended call, or a call still Trying more than 90 s after CallStartTime,
                        // is resolved here. A call in any other state, such as Answered, is left
                        // alone and only counted.
                        if (item.QueueItemState == QueueItemStates.IN_PROGRESS)
                        {
                            if (!string.IsNullOrEmpty(item.QueueItemCall.AccountName) && item.QueueItemCall.CallState == CallStates.Idle)
                            {
                                if (AppData.RegistrationData.LogLevel > 4 || AppData.RegistrationData.LogCategories.Contains(LogCategory.SERVICELOG))
                                {
                                    TcpConsole.TcpConsole.WriteLine(
                                        "Weird item in progress: "
                                        + "Account: " + item.QueueItemCall.AccountName
                                        + "\r\nCall State: " + item.QueueItemCall.CallState.ToString()
                                        + "\r\nItem Repeat Timer Set: " + item.IsRepeatTimeSet.ToString());
                                }
                                // A non-empty account name with an Idle call goes straight to a
                                // pause when tries remain or the sentinel is set, without
                                // consuming a try or changing phone; without tries the item ends
                                // as AFTER_CALL.
                                if (item.QueueItemOptions.Tries > 0 || item.QueueItemOptions.Tries == DialMode_BusyForPauseonly)
                                {
                                    item.QueueItemState = QueueItemStates.IS_IN_TIME;
                                }
                                else
                                {
                                    item.QueueItemState = QueueItemStates.AFTER_CALL;
                                }

                            }
                            else if (string.IsNullOrEmpty(item.QueueItemCall.AccountName) && item.QueueItemCall.CallState == CallStates.Idle)
                            {
                                // DequeeAndResolve, StopInProgressItemCall and user stops clear
                                // AccountName, so an Idle call with an empty name is settled
                                // through CheckCurrentPhoneAndTries, which may advance the phone
                                // and consume a try.
                                if (item.QueueItemOptions.Tries > 0 || item.QueueItemOptions.Tries == DialMode_BusyForPauseonly)
                                {
                                    item.QueueItemState = CheckCurrentPhoneAndTries(item);
                                }
                                else
                                {
                                    item.QueueItemState = QueueItemStates.AFTER_CALL;
                                }
                            }
                            else if (!string.IsNullOrEmpty(item.QueueItemCall.AccountName) && item.QueueItemCall.CallState == CallStates.Ended)
                            {
                                if (item.QueueItemOptions.Tries > 0 || item.QueueItemOptions.Tries == DialMode_BusyForPauseonly)
                                {
                                    item.QueueItemState = CheckCurrentPhoneAndTries(item);

                                }
                                else
                                {
                                    item.QueueItemState = QueueItemStates.AFTER_CALL;
                                }
                            }
                            else if (!string.IsNullOrEmpty(item.QueueItemCall.AccountName) && item.QueueItemCall.CallState == CallStates.Trying && (DateTime.Now - item.QueueItemCall.CallStartTime) > TimeSpan.FromSeconds(90.0))
                            {
                                // Example: a call Trying for 91 s since CallStartTime is resolved
                                // here like an ended call, while one at 89 s is left for the next
                                // tick.
                                if (item.QueueItemOptions.Tries > 0 || item.QueueItemOptions.Tries == DialMode_BusyForPauseonly)
                                {
                                    item.QueueItemState = CheckCurrentPhoneAndTries(item);

                                }
                                else
                                {
                                    item.QueueItemState = QueueItemStates.AFTER_CALL;
                                }
                            }
                            inProgressCount++;
                            totalProcessed++;
                        }
                        else if (item.QueueItemState == QueueItemStates.IS_IN_TIME)
                        {
                            // A paused item becomes READY_TO_REPEAT once its action is
                            // WITHOUT_PAUSE and its repeat timer is no longer set; until then it
                            // counts as paused and keeps the queue alive.
                            if (item.QueueItemAction == QueueItemActions.WITHOUT_PAUSE && !item.IsRepeatTimeSet)
                            {
                                item.QueueItemState = QueueItemStates.READY_TO_REPEAT;
                            }
                            pauseCount++;
                            totalProcessed++;
                        }
                        else if (item.QueueItemState == QueueItemStates.AFTER_CALL)
                        {
                            // AFTER_CALL items are counted for the log only and add nothing to
                            // totalProcessed, so a queue whose remaining items have all ended this
                            // way finalizes on this tick.
                            notRemovedCount++;
                        }
                        else
                        {
                            // Any other state, such as SUCCESSFUL or a held-back READY_TO_REPEAT,
                            // is skipped without being counted.
                            continue;
                        }
                    }
                }
            }
            // Tick statistics are logged only at LogLevel above 4 or with the SERVICELOG category
            // enabled.
            if (AppData.RegistrationData.LogLevel > 4 || AppData.RegistrationData.LogCategories.Contains(LogCategory.SERVICELOG))
            {
                int fc = 0;
                TcpConsole.TcpConsole.WriteLine(
                "Queue Manager Timer Tick processed in " + (DateTime.Now - st).TotalMilliseconds.ToString() + " ms." +
                "\r\nIdle Started: " + startedIdleCount.ToString() +
                "\r\nIdle Failed to start: " + failedIdleCount.ToString() +
                "\r\nReady To Repeat Started: " + startedReadyCount.ToString() +
                "\r\nReady To Repeat Failed to start: " + failedReadyCount.ToString() +
                "\r\nChanged to [readyToRepeat] : " + changedToReadyCount.ToString() +
                "\r\nIn Progress : " + inProgressCount.ToString() +
                "\r\nPaused Before next Call : " + pauseCount.ToString() +
                "\r\nUnsuccessful Not Removed : " + notRemovedCount.ToString() +
                "\r\nTotal processed: " + totalProcessed.ToString() +
                "\r\nTotal passed: " + totalPassed.ToString() +
                "\r\nQueue State: " + ManagerQueueState.ToString() +
                "\r\nFree CM: " + core.GetFreeCmNr(fc).ToString());
            }
            // The tick hands over its processed count; zero ends the queue, otherwise listeners
            // get one IN_PROGRESS snapshot per tick.
            FinalizeQueue(totalProcessed);
        }
        
        /// <summary>
        /// Detaches itself first, so it runs once for each subscription made by FinalizeQueue or
        /// MakeBralerioErrorMessage, then replaces core.queueData with a new record and reports the
        /// table name with true to mark a database report.
        /// </summary>
        private void DataBaseJob_EventDatabaseReportCompleted(string dataTableReportName)
        {
            DataBaseJob.EventDatabaseReportCompleted -= DataBaseJob_EventDatabaseReportCompleted;
            core.queueData = new Queue.QueueData();
            EventQueueManagerReportCompleted?.Invoke(dataTableReportName, true);
        }

        /// <summary>
        /// Detaches itself, then gives the report an empty "Report" table and a new queue record;
        /// the empty table makes the next QueueNew start in StartTimers build a new XlsxReport. The
        /// report path is passed with false to mark an xlsx report.
        /// </summary>
        private void XlsxReport_EventReportRecordCompleted()
        {
            core.xlsxReport.EventReportRecordCompleted -= XlsxReport_EventReportRecordCompleted;
            if (core.xlsxReport != null)
            {
                core.xlsxReport.QueueDataTable = new DataTable("Report");
                core.queueData = new Queue.QueueData();
            }
            EventQueueManagerReportCompleted?.Invoke(core.xlsxReport.reportFullPath, false);
        }

        // Event handler for item's call
        public void ItemCallEnded(string uniqueID, CallStates callState, CallResults callResult, Guid callManagerID, Call currentCall)
        {
            // Called through each call manager's EventCallEnded. For each item it first matches
            // currentCall.ItemID, then the manager account and SIP call ID; break leaves only the
            // current priority list, so the lists after it are still searched.
            if (AppData.RegistrationData.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(LogCategory.CALLLOG))
            {
                TcpConsole.TcpConsole.WriteLine("\r\nQUEUE MANAGER.\r\nEvent CALL ENDED received from Call Manager: "
                    + callManagerID.ToString()
                    + "\r\nCall UniqueID: "
                    + uniqueID
                    + "\r\nCall State: " + callState.ToString()
                    + "\r\nCall Result: " + callResult.ToString());
            }
            for (int i = 0; i < 10; i++)
            {
                foreach (QueueItem item in PriorityQueues[i])
                {
                    if (currentCall != null && item.ItemID == currentCall.ItemID)
                    {
                        // Attempt labels use SummaryAttempts + 1 because resolution increments
                        // SummaryAttempts afterwards; e.g. after one earlier attempt with response
                        // code 486 this appends "A2:486 ". A ResponseCode of -1, set when a call
                        // is started, adds nothing.
                        item.AttemptsErrorCodes += (currentCall.ResponseCode == -1 ? "" : "A" + (item.QueueItemInfo.SummaryAttempts + 1).ToString() + ":" + currentCall.ResponseCode.ToString() + " ");
                        // Adds one entry per ended attempt; GetEnteredButtonsForAllAttempts later
                        // joins them for the report.
                        item.EnteredButtonInAttempts.Add("[A" + (item.QueueItemInfo.SummaryAttempts + 1).ToString() + ":" + (currentCall.EnteredButtons == "None" ? "" : (currentCall.EnteredButtons + "]")));
                        DequeeAndResolve(callState, callResult, item);
                        break;
                    }
                    if (item.QueueItemCall.AccountID == callManagerID && item.QueueItemCall.SipCallId == uniqueID)
                    {
                        DequeeAndResolve(callState, callResult, item);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one line per node that collected keys; e.g. node Menu whose actions 1 and 2
        /// collected "12" and "3" gives "Node: Menu ACT: 1 Keys: 12 ACT: 2 Keys: 3". Nodes with no
        /// keys are skipped, the last line's trailing line break is trimmed, and an empty list
        /// yields an empty string.
        /// </summary>
        private string GetCollectedKeys(List<NodeActionsWithCollectedKeys> nawck)
        {
            string result = string.Empty;
            foreach (NodeActionsWithCollectedKeys node in nawck)
            {
                if (node.NodeActionCollectedKeys.Count > 0)
                {
                    result += "Node: " + node.NodeName;
                    foreach (ActionCollectedKeys action in node.NodeActionCollectedKeys)
                    {
                        result += " ACT: " + action.ActionNumber.ToString() + " Keys: " + action.CollectedKeys;
                    }
                    result += "\r\n";
                }
            }
            return result.TrimEnd('\n').TrimEnd('\r');
        }

        /// <summary>
        /// Joins the per-attempt entries with single spaces and trims the trailing space; no
        /// entries yield an empty string.
        /// </summary>
        private string GetEnteredButtonsForAllAttempts(QueueItem item)
        {
            string result = string.Empty;
            foreach (string st in item.EnteredButtonInAttempts)
            {
                result += st + " ";
            }
            return result.TrimEnd(' ');
        }


        // Operations
        // METHOD: enqueues items
        public void EnqueueItem(QueueItem item)
        {
            // Set up item
            item.EnqueueueTime = DateTime.Now;
            // IsEnqueueed must be true, or the next tick purges the item from its list before
            // processing it.
            item.IsEnqueueed = true;
            // Enqueue
            PriorityQueues[item.QueueItemInfo.Priority].Add(item);
            // The item's position right after Add, i.e. the list's last index unless the same item
            // is already present, when IndexOf returns the earlier position; DequeueItem only logs
            // it.
            item.EnqueueListIndex = PriorityQueues[item.QueueItemInfo.Priority].IndexOf(item);
            // The new item is written as a report row and, with UseDB, sent to the database with
            // false, whereas DequeueItem passes true to close the record.
            if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
            {
                if (core.xlsxReport != null) core.xlsxReport.SetValues(item);
            }
            if (core.settings.UseDB)
            {
                DataBaseJob.ProcessItem(item, false);
            }
        }

        // METHOD: re-enqueues an existing item by searching for it in proper queue
        public void ReenqueueItem(QueueItem item)
        {
            // Search an item
            foreach (QueueItem existingItem in PriorityQueues[item.QueueItemInfo.Priority])
            {
                // Only the list for the passed item's priority is searched, by ItemID. A match is
                // reset to an INITIALIZED item with its original tries, no attempts, no forced
                // stop and IsEnqueueed set, so the next tick starts it again through StartIdleItem
                // or parks it until QueueItemStart.
                if (existingItem.ItemID == item.ItemID)
                {
                    // If item found - re-write parameters
                    existingItem.EnqueueueTime = DateTime.Now;
                    existingItem.IsEnqueueed = true;
                    existingItem.IsForcedStop = false;
                    existingItem.QueueItemAction = QueueItemActions.WITHOUT_PAUSE;
                    existingItem.QueueItemState = QueueItemStates.INITIALIZED;

                    existingItem.QueueItemInfo.State = CallResults.Null;
                    existingItem.QueueItemOptions.Tries = item.QueueItemOptions.OriginalTries;
                    existingItem.QueueItemInfo.SummaryAttempts = 0;
                    item.StartRepeatTimer();
                    break;
                }
            }
            // The report and database steps run even when no matching item was found.
            if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
            {
                if (core.xlsxReport != null) core.xlsxReport.SetValues(item);
            }
            if (core.settings.UseDB)
            {
                DataBaseJob.ProcessItem(item, false);
            }
        }

        // METHOD: handles item after it's call has ended
        private void DequeeAndResolve(CallStates callState, CallResults callResult, QueueItem item)
        {
            // Remove item from queue 
            if (!item.IsForcedStop)
            {
                // A user stop keeps the state DequeueItem already set, AFTER_CALL or SUCCESSFUL,
                // instead of resolving the call outcome.
                item.QueueItemState = ResolveItemResult(item, callState, callResult);
            }
            // Only final states leave the queue, and with the sentinel even these return to a
            // timed pause. Collected keys and the joined button summary are stored before
            // DequeueItem, which writes the item to the report.
            if (item.QueueItemState == QueueItemStates.SUCCESSFUL ||
                item.QueueItemState == QueueItemStates.AFTER_CALL)
            {
                if (!(item.QueueItemOptions.Tries == DialMode_BusyForPauseonly))
                {
                    item.NodeCollectedKeys += GetCollectedKeys(item.QueueItemCall.CallNodeActionsWithCollectedKeys) + " ";
                    item.SummaryEnteredButtons = GetEnteredButtonsForAllAttempts(item);
                    DequeueItem(item, false);
                }
                else
                {
                    item.StartRepeatTimer();
                    item.QueueItemState = QueueItemStates.IS_IN_TIME;
                }
            }

            // The tick's IN_PROGRESS checks branch on whether AccountName is empty, so it is
            // cleared after every handled end, whatever the resulting state.
            item.QueueItemCall.AccountName = string.Empty;

            if (AppData.RegistrationData.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(LogCategory.CALLLOG))
            {
                TcpConsole.TcpConsole.WriteLine("Item Call Is Ended. Info: " +
                item.QueueItemInfo.CalleeName +
                " Phone: " + item.CurrentPhone +
                " Result: " + item.QueueItemState.ToString() +
                "\r\nAttempts Left: " + item.QueueItemOptions.Tries.ToString() + " from " + item.QueueItemOptions.OriginalTries.ToString() + " Summary Attempts: " + item.QueueItemInfo.SummaryAttempts.ToString() +
                "\r\nCollected Keys " + (item.QueueItemCall.CallNodeActionsWithCollectedKeys?.ToString() != null ? GetCollectedKeys(item.QueueItemCall.CallNodeActionsWithCollectedKeys) : "No keys collected."));
            }
        }

        // METHOD: dequeeues:
        // - completed items
        // - item forcedly stopped by a user
        public void DequeueItem(QueueItem item, bool stopByUser = false)
        {
            // The repeat timer is stopped whether or not the item is found; only the list for the
            // item's own priority is then searched, by ItemID.
            item.StopRepeatTimer();
            int i = item.QueueItemInfo.Priority;
            int indexFound = -1;
            for (int j = 0; j < PriorityQueues[i].Count; j++)
            {
                // Search for an item
                if (PriorityQueues[i][j].ItemID == item.ItemID)
                {
                     
                    // If an item found and Stop by user
                    if (stopByUser)
                    {
                        // A user stop turns any unfinished item into AFTER_CALL and clears
                        // IsEnqueueed so the next tick purges it.
                        if (item.QueueItemState != QueueItemStates.SUCCESSFUL)
                        {
                            item.QueueItemState = QueueItemStates.AFTER_CALL;
                            item.QueueItemCall.AccountName = string.Empty;
                        }
                        item.IsForcedStop = true;
                        item.IsEnqueueed = false;
                    }
                    indexFound = j;
                    // The report row is updated only once the xlsx table has rows; the database
                    // record is closed with true.
                    if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
                    {
                        if (core.xlsxReport != null && core.xlsxReport.QueueDataTable.Rows.Count > 0)
                        {
                            core.xlsxReport.UpdateValues(item);
                        }
                    }

                    if (core.settings.UseDB )
                    {
                        // CLOSE ITEM INFO RECORD IN DB
                        DataBaseJob.ProcessItem(item, true);
                    }
                    // A call neither Terminated nor Idle is still live, so it is cancelled or hung
                    // up and the method returns here; the IsEnqueueed reset and
                    // EventItemCallCompletelyCanceled below are not reached on this path.
                    if (item.QueueItemCall.CallState != CallStates.Terminated && item.QueueItemCall.CallState != GlobalTypes.Call.CallStates.Idle )
                    {
                        // item was forcedly cancelled by a user
                        // because of that need to end item call manually
                        StopInProgressItemCall(item);
                        return;
                    }
                    break;
                }
            }

            // Clearing IsEnqueueed on the list entry makes the next tick purge it, and subscribers
            // receive its item ID; nothing happens when the ID was not in the list.
            if (indexFound!=-1)
            {
                TcpConsole.TcpConsole.WriteLine("Items Removed. Priority: "
                + i.ToString()
                + " Enqueue List Index: "
                + item.EnqueueListIndex.ToString() + " State: " + item.QueueItemState.ToString());

                PriorityQueues[i][indexFound].IsEnqueueed = false;
               
                EventItemCallCompletelyCanceled?.Invoke(PriorityQueues[i][indexFound].ItemID);
            }
        }

        // Triggers when queue is empty
        // - Stops timers
        // - Sets queue status
        // - Resets CM free flags
        // - Updates queue state
        public void FinalizeQueue(int enquuedItemsCount)
        {
            // With a nonzero count it only sends an IN_PROGRESS snapshot. With zero it ends the
            // queue in a fixed order: stop timers, stamp and write the queue record, reset the
            // call managers, copy AFTER_CALL states to core.QueueItems, take the FINALIZED
            // snapshot, then clear items, handlers, in-memory collections and lists.
            Jinfo ji;
            if (enquuedItemsCount == 0)
            {
                StopTimers();
                // Set Queue data
                core.queueData.EndTime = System.DateTime.Now;
                core.queueData.State = GlobalTypes.Queue.Queue.QueueStates.FINALIZED;

                // Listeners hear REPORTING before the xlsx write; the write is skipped when the
                // report table has no rows.
                if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
                {
                    ji = SendReportCreatingWarning();
                    EventQueueMesage?.Invoke(ji);
                    // Final write-out
                    if (core.xlsxReport != null && core.xlsxReport.QueueDataTable.Rows.Count > 0)
                    {
                        core.xlsxReport?.SetValues(core.queueData);
                        try
                        {
                            if (core.xlsxReport != null)
                            {
                                // The completion handler is attached before WriteReport so it is
                                // in place whenever the report completes; it detaches itself when
                                // called.
                                core.xlsxReport.EventReportRecordCompleted += XlsxReport_EventReportRecordCompleted;
                                core.xlsxReport.WriteReport(core.queueData.QueueName);
                            }
                        }
                        catch (Exception ex)
                        {
                            TcpConsole.TcpConsole.WriteLine("Erorr with writing xlsx report file.\r\n" + ex.Message + "\r\n" + ex.StackTrace);
                        }
                    }
                }
                if (core.settings.UseDB)
                {
                    // As in MakeBralerioErrorMessage, the handler is attached before
                    // ProcessQueueData and later replaces core.queueData.
                    DataBaseJob.EventDatabaseReportCompleted += DataBaseJob_EventDatabaseReportCompleted;
                    DataBaseJob.ProcessQueueData(core.queueData, false);
                }

                TcpConsole.TcpConsole.WriteLine("\r\n" + new string('*', 60) + "\r\nQUEUE DOESN'T CONTAINS ANY ITEMS. CONSIDER IT'S DONE!!!\r\n");
                core.ResetActiveCallManagers();

                // Set up last state of finalized queue
                foreach (QueueItem item in core.QueueItems)
                {
                    // For each entry in core.QueueItems, every list is scanned for the same
                    // ItemID, and an AFTER_CALL state is copied across with the account name
                    // cleared, so the snapshot below sees final states.
                    for (int i = 0; i < 10; i++)
                    {
                        foreach (QueueItem priorityItem in PriorityQueues[i])
                        {
                            if (priorityItem.ItemID == item.ItemID)
                            {
                                if (priorityItem.QueueItemState == QueueItemStates.AFTER_CALL)
                                {
                                    item.QueueItemState = QueueItemStates.AFTER_CALL;
                                    item.QueueItemCall.AccountName = string.Empty;
                                }
                            }
                        }
                    }
                }
                // The snapshot is built while core.QueueItems and the lists still hold the final
                // items; all clearing comes after it.
                ji = PrepareStatesInfo(true);
                core.QueueItems.Clear();
                // Also stops the high-resolution timer.
                IsRunning = false;
                QueueIsFinalized = true;
                // Detaching ItemCallEnded from every active manager ends call-end handling for
                // this queue; the two start methods attach it again when calls are next placed.
                foreach (CallManager.CallManager cm in core.ActiveCallManagers)
                {
                    cm.EventCallEnded -= ItemCallEnded;
                }
                // if collections are not null - clear them
                if (NodesMemoryStreamsCollection.ByteArrayCollection != null) NodesMemoryStreamsCollection.ByteArrayCollection.Clear();
                if (InMemoryScenarioCollection.ScenarioCollection != null) InMemoryScenarioCollection.ScenarioCollection.Clear();
                // Replaces all ten lists and resets IsFirstCall.
                ClearQueues();
            }
            else
            {
                ji = PrepareStatesInfo(false);
            }
            EventQueueMesage?.Invoke(ji);
        }

        /// <summary>
        /// Places the first five values from Utilities.GetItemsByState under I, P, S, U and C in
        /// array order, plus the queue name under Q (empty without a record), IsRunning under R,
        /// whether ocm is above zero under W and, only for a finalized queue, the seconds since
        /// QueueStartTime under T.
        /// </summary>
        private Jinfo PrepareStatesInfo(bool IsFinalized=false)
        {
            int[] states = Utilities.GetItemsByState(core);

            Jinfo information = new Jinfo()
            {
                INFO = "QUEUE_STATE_ONLINE",
                INFOVALUE = IsFinalized ? "FINALIZED" : "IN_PROGRESS",
                INFODICTIONARY = new Dictionary<string, string>()
            };
            information.INFODICTIONARY.Add("I", states[0].ToString());
            information.INFODICTIONARY.Add("P", states[1].ToString());
            information.INFODICTIONARY.Add("S", states[2].ToString());
            information.INFODICTIONARY.Add("U", states[3].ToString());
            information.INFODICTIONARY.Add("C", states[4].ToString());
            information.INFODICTIONARY.Add("Q", core.queueData != null ? core.queueData.QueueName : "");
            information.INFODICTIONARY.Add("R", IsRunning.ToString());
            information.INFODICTIONARY.Add("W", (core.settings.ocm > 0).ToString());
            if (IsFinalized) information.INFODICTIONARY.Add("T", (DateTime.Now - QueueStartTime).TotalSeconds.ToString());
            return information;

        }
        /// <summary>
        /// Carries the message under E, with INFO set to ERROR and INFOVALUE to INTEGRATION ERROR.
        /// </summary>
        private Jinfo PrepareErrorInfo(string message, bool IsFinalized = false)
        {
            int[] states = Utilities.GetItemsByState(core);
            Jinfo information = new Jinfo()
            {
                INFO = "ERROR",
                INFOVALUE = "INTEGRATION ERROR",
                INFODICTIONARY = new Dictionary<string, string>()
            };
            information.INFODICTIONARY.Add("E", message);
            return information;
        }
        /// <summary>
        /// Fixed REPORTING notice that FinalizeQueue sends before starting the xlsx write.
        /// </summary>
        private Jinfo SendReportCreatingWarning()
        {
            Jinfo information = new Jinfo()
            {
                INFO = "QUEUE_STATE_START_REPORT_CREATING",
                INFOVALUE = "REPORTING",
                INFODICTIONARY = new Dictionary<string, string>()
            };
            information.INFODICTIONARY.Add("S", "Start report creating...");
            return information;
        }
        // Clears and resets all queues
        public void ClearQueues()
        {
            // Each list is replaced by a new empty one rather than emptied, so code still holding
            // an old list reference keeps its contents.
            for (int i = 0; i < 10; i++) PriorityQueues[i] = new BlockingList<QueueItem>();
            IsFirstCall = false;
        }


        // METHOD: starts a new call with specified queue item's parameters
        private bool StartIdleItem(QueueItem item)
        {
            // Returns true only when IvrCall reports that the call started.
            bool IsStarted = false;
            //Set up call for item
            Guid callManagerID = GetFreeCallManagerID();
            // Guid.Empty means no free manager passed the registration and synchronization checks;
            // the item is then left untouched.
            if (callManagerID != Guid.Empty)
            {
                if (item.QueueItemInfo.ItemPhones != null)
                {
                    // Get available call manager
                    CallManager.CallManager cm = GetCallManager(callManagerID);
                    // This check returns before the manager is marked busy, so the manager stays
                    // free for other items.
                    if (cm.IsSyncroRequired && !core.settings.IsBralerioUsed && !CstaStatus.IsCstaConnected)
                    {
                        return false;
                    }
                    // Reserving the manager before dialing makes a later GetFreeCallManagerID in
                    // the same tick skip it.
                    cm.IsFree = false;
                    // Attach item to call manager event handler and make call
                    cm.EventCallEnded -= ItemCallEnded;
                    // In case of forward on no answer overides tries to 3
                    if (item.QueueItemOptions.Tries < 0)
                    {
                        // Any negative tries value other than the sentinel is replaced by 3, e.g.
                        // -1 becomes 3, while -999 is kept.
                        if (!(item.QueueItemOptions.Tries == DialMode_BusyForPauseonly ))
                            item.QueueItemOptions.Tries = 3;
                    }
                    // Initialize item's call
                    item.QueueItemState = QueueItemStates.IN_PROGRESS;
                    item.QueueItemCall.ItemID = item.ItemID;
                    item.QueueItemCall.AccountID = cm.AccountID;
                    item.QueueItemCall.VariableString = item.QueueItemInfo.VariablesString;
                    item.QueueItemCall.IvrScenario = item.QueueItemOptions.ScenarioName;
                    // The first phone flagged IsCurrent becomes the number to dial; if none is
                    // flagged, indexing [0] of the empty result throws.
                    item.CurrentPhone = (from x in item.QueueItemInfo.ItemPhones where x.IsCurrent == true select x).ToArray()[0].Phone;
                    item.QueueItemCall.Phone = item.CurrentPhone;
                    // -1 marks that no response code has arrived yet; ItemCallEnded records
                    // nothing for it.
                    item.QueueItemCall.ResponseCode = -1;
                    // Busy retries restart at 5 on every idle start; ResolveItemResult counts them
                    // down.
                    item.BusyAttempts = 5;
                    // Shows account->[prefix]phone, e.g. "acc1->[9]123", or account->phone without
                    // a prefix; the tick's IN_PROGRESS checks treat a non-empty name as a placed
                    // call.
                    item.QueueItemCall.AccountName = cm.accountName + "->" + (!string.IsNullOrEmpty(item.QueueItemInfo.Prefix) ? "[" + item.QueueItemInfo.Prefix + "]" : "") + item.CurrentPhone;

                    // Call item and free cm
                    IsStarted = cm.IvrCall(item.QueueItemCall, item.Queue);
                    if (!IsStarted)
                    {
                        TcpConsole.TcpConsole.WriteLine("Couldn't start idle item call! " + item.CurrentPhone);
                        Console.Beep(800, 200);
                    }

                    // The 2 s pause blocks the thread running this tick and happens once per
                    // QueueNew start.
                    if (IsFirstCall)
                    {
                        Thread.Sleep(2000);
                        IsFirstCall = false;
                    }

                    // ItemCallEnded is removed before the call and added after it, so repeated
                    // reuse of a manager leaves a single subscription from this queue manager.
                    cm.EventCallEnded += ItemCallEnded;
                    // Refreshes the count of managers with an answered call after each call start.
                    UpdateCallManagerInUse();
                }
            }
            return IsStarted;
        }

        // METHOD: starts a new call with specified queue item's parameters
        private bool StartReadyToRepeatItem(QueueItem item)
        {
            // Works like StartIdleItem, but dials item.CurrentPhone as already chosen by
            // SetNextPhone, does not read ItemPhones, and neither resets BusyAttempts nor applies
            // the first-call pause.
            bool IsStarted = false;
            Guid callManagerID = GetFreeCallManagerID();
            if (callManagerID != Guid.Empty)
            {
                CallManager.CallManager cm = GetCallManager(callManagerID);
                if (cm.IsSyncroRequired && !core.settings.IsBralerioUsed && !CstaStatus.IsCstaConnected)
                {
                    // As in StartIdleItem, the manager is still free when this check fails.
                    return false;
                }
                cm.EventCallEnded -= ItemCallEnded;
                cm.IsFree = false;
                // Initialize item's call
                item.QueueItemState = QueueItemStates.IN_PROGRESS;
                item.QueueItemCall.ItemID = item.ItemID;
                item.QueueItemCall.AccountID = cm.AccountID;
                item.QueueItemCall.VariableString = item.QueueItemInfo.VariablesString;
                item.QueueItemCall.AccountName = cm.accountName + "->" + (!string.IsNullOrEmpty(item.QueueItemInfo.Prefix) ? "[" + item.QueueItemInfo.Prefix + "]" : "") + item.CurrentPhone;
                item.QueueItemCall.Phone = item.CurrentPhone;
                item.QueueItemCall.ResponseCode = -1;
                item.QueueItemCall.IvrScenario = item.QueueItemOptions.ScenarioName;

                // Call item and free cm
                IsStarted = cm.IvrCall(item.QueueItemCall, item.Queue);
                if (!IsStarted)
                {
                    TcpConsole.TcpConsole.WriteLine("Couldn't start ready to repeat item call! " + item.CurrentPhone);
                    Console.Beep(800, 200);
                }
                // Re-attached after IvrCall, as in StartIdleItem.
                cm.EventCallEnded += ItemCallEnded;

                UpdateCallManagerInUse();
            }
            return IsStarted;
        }

        // METHOD: ends call in progress for item which haven't got address for response
        private void StopInProgressItemCall(QueueItem item)
        {
            // Does nothing when no manager was ever assigned. Otherwise the pending call action
            // picks the step: MakeCall is cancelled, HangUp is ended with Bye, and None only
            // clears the account name; any other action changes nothing.
            if (item.QueueItemCall.AccountID == Guid.Empty) return;
            if (item.QueueItemCall.CallAction == CallControlAction.MakeCall)
            {
                item.QueueItemCall.AccountName = string.Empty;
                GetCallManager(item.QueueItemCall.AccountID).CancelCall(item.QueueItemCall.AccountID);
            }
            else if (item.QueueItemCall.CallAction == CallControlAction.HangUp)
            {
                item.QueueItemCall.AccountName = string.Empty;
                GetCallManager(item.QueueItemCall.AccountID).Bye(item.QueueItemCall.AccountID);
            }
            else if (item.QueueItemCall.CallAction == CallControlAction.None)
            {
                item.QueueItemCall.AccountName = string.Empty;
            }
        }

        private void UpdateCallManagerInUse()
        {

            // Counts active managers whose current call is Answered and publishes the number in
            // RegistrationData.
            int cmInUse = core.ActiveCallManagers.Where(cm => cm.CurrentCall != null && cm.CurrentCall.CallState == CallStates.Answered).Count();
            AppData.RegistrationData.CallManagersInAnsweredState = cmInUse;
            if (core.settings.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(LogCategory.CALLMANAGERLOG))
                TcpConsole.TcpConsole.WriteLine("Call managers with answered call: " + cmInUse);
        }

        // METHOD: provides an ID of a free call manager
        public Guid GetFreeCallManagerID()
        {
            // Only the first min(manager count, ocm) managers are eligible; with none the result
            // is Guid.Empty.
            int i = GetAvailableNumberOfAccounts();
            if (i == 0) return Guid.Empty;

            // The cursor advances on every call, found or not. Example with 3 eligible managers: a
            // cursor of 0 becomes 1 and the scan order is 1, 2, 0; the next lookup scans 2, 0, 1;
            // then the cursor wraps to 0 and the scan is 0, 1, 2.
            lastCheckedManagerIdx++;
            if (lastCheckedManagerIdx >= i) lastCheckedManagerIdx = 0;
            if (lastCheckedManagerIdx == 0) 
                for (int n = 0; n < i; n++)
                {
                    // A manager qualifies only if it is free and passes the registration and
                    // synchronization checks; the first one in scan order wins.
                    if (core.ActiveCallManagers[n].IsFree)
                    {
                        Guid tmp = CheckFreeAccountIsRegistered(n);
                        if (tmp != Guid.Empty) return tmp;
                    }
                }
            else
            {
                for (int n = lastCheckedManagerIdx; n < i; n++)
                {
                    if (core.ActiveCallManagers[n].IsFree == true)
                    {
                        Guid tmp = CheckFreeAccountIsRegistered(n);
                        if (tmp != Guid.Empty) return tmp;
                    }
                }
                for (int n = 0; n < lastCheckedManagerIdx; n++)
                {
                    if (core.ActiveCallManagers[n].IsFree == true)
                    {
                        Guid tmp = CheckFreeAccountIsRegistered(n);
                        if (tmp != Guid.Empty) return tmp;
                    }
                }
            }

            return Guid.Empty;
        }
        /// <summary>
        /// Example: 8 active managers and ocm 5 give 5; 3 managers and ocm 5 give 3; ocm 0 gives 0,
        /// so no call can start.
        /// </summary>
        private int GetAvailableNumberOfAccounts()
        {
            int n = 0;
            if (core.ActiveCallManagers.Count < core.settings.ocm)
                n = core.ActiveCallManagers.Count;
            else
                n = core.settings.ocm;
            return n;
        }
        // METHOD: checks if there's a free account is registered
        public Guid CheckFreeAccountIsRegistered(int i)
        {
            // Check if there's a free registered account
            if (core.ActiveCallManagers[i].sipAccount.RegistrationRequired)
            {
                // An account that needs registration must be Registered; one that does not goes
                // straight to the synchronization check.
                if (core.ActiveCallManagers[i].sipAccount.RegisterState == RegisterStates.Registered)
                {
                    return CheckSynchroRequired(i);
                }
                else return Guid.Empty;
            }
            return CheckSynchroRequired(i);
        }
        /// <summary>
        /// Managers needing synchronization are usable only while their link is up, the controller
        /// connection with IsBralerioUsed and the PBX handler otherwise; all others return their
        /// AccountID directly.
        /// </summary>
        private Guid CheckSynchroRequired(int i)
        {
            if (core.ActiveCallManagers[i].IsSyncroRequired)
            {
                if (core.settings.IsBralerioUsed)
                {
                    if (core.cControllerState == ConnectionStates.Connected)
                    {
                        return core.ActiveCallManagers[i].AccountID;
                    }
                    else return Guid.Empty;
                }
                else
                {
                    // This reads PbxWorker without checking for null. CheckForBralerioErrors checks
                    // it before a start.
                    if (core.PbxWorker.pbxHandler.IsConnected)
                    {
                        return core.ActiveCallManagers[i].AccountID;
                    }
                    else return Guid.Empty;
                }
            }
            return core.ActiveCallManagers[i].AccountID;
        }
        // METHOD: sets a next phone to call from current item 
        private string SetCurrentPhone(QueueItem item)
        {
            foreach (QueueItemPhone qip in item.QueueItemInfo.ItemPhones) if (qip.Phone != item.CurrentPhone) return qip.Phone;
            return string.Empty;
        }
        // METHOD: resolves result of item call
        private QueueItemStates ResolveItemResult(QueueItem item, CallStates callState, CallResults callResult)
        {
            // call was answered is done
            if (callResult == CallResults.OK)
            {
                // An answered call is a success: one try is consumed when at least one is left, so
                // a value of 0 or the sentinel is unchanged, and SummaryAttempts grows by one.
                item.QueueItemState = QueueItemStates.SUCCESSFUL;
                if (item.QueueItemOptions.Tries >= 1 )
                {
                    item.QueueItemOptions.Tries--;
                }
                // Same value as DialMode_BusyForPauseonly; for such items SetNextPhone also moves
                // to the next phone and adds its own attempt count.
                const int pauseInForwardNoAnswerDial = -999;
                if (item.QueueItemOptions.Tries == pauseInForwardNoAnswerDial)
                {
                    SetNextPhone(item);
                }
                item.QueueItemInfo.SummaryAttempts++;
                return QueueItemStates.SUCCESSFUL;
            }

            // call wasn't connected
            if (callResult == CallResults.NotOk)
            {
                // case when server's address is Not Found (404) or temporarily unavailable (480) 
                // most probably scenario is broken and we need to stop item
                // this situation appears when dial with sip URI
                if (item.QueueItemCall.ResponseCode >= 400 && item.QueueItemCall.ResponseCode <= 606 &&
                    (callState == CallStates.Cancelled || callState == CallStates.Terminated))
                {
                    // Codes in BusyResponseCodes get extra retries without spending a try:
                    // BusyAttempts starts at 5, so busy answers 1 to 4 leave 4, 3, 2, 1 and return
                    // START_READY_TO_REPEAT, while the 5th reaches 0 and falls through to
                    // CheckCurrentPhoneAndTries, which resets it to 5 when it ends a round on a
                    // non-sentinel item.
                    if (AppData.RegistrationData.BusyResponseCodes.Contains(item.QueueItemCall.ResponseCode))
                    {
                        item.BusyAttempts--;
                        if (!(item.BusyAttempts > 0))
                        {
                            if (core.settings.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(LogCategory.QUEUELOG))
                            {
                                TcpConsole.TcpConsole.WriteLine("\r\n" + new string('*', 50) +
                                "\r\nDestination is BUSY: " + item.QueueItemCall.Phone
                                + " Account: " + item.QueueItemCall.AccountName
                                + " Busy attempts: " + item.BusyAttempts
                                + " Decreasing Item Tries.(" + item.QueueItemInfo.SummaryAttempts + ")"
                                + "\r\n" + new string('*', 50));
                            }
                        }
                        else
                        {
                            if (core.settings.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(LogCategory.QUEUELOG))
                            {
                                TcpConsole.TcpConsole.WriteLine("\r\n" + new string('*', 50) +
                                "\r\nDestination is BUSY: " + item.QueueItemCall.Phone
                                + " Account: " + item.QueueItemCall.AccountName
                                + " Busy attempts: " + item.BusyAttempts
                                + " Continue without decreasing Item Tries(" + item.QueueItemInfo.SummaryAttempts + ")"
                                + "\r\n" + new string('*', 50));
                            }
                            return QueueItemStates.START_READY_TO_REPEAT;
                        }
                    }
                    else
                    {
                        // Other 4xx to 6xx codes are only logged and then handled like any
                        // failure.
                        if (AppData.RegistrationData.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(LogCategory.QUEUELOG))
                        {
                            TcpConsole.TcpConsole.WriteLine("\r\n" + new string('*', 50) +
                                                    "\r\nCannot make call due to server error for phone: " + item.QueueItemCall.Phone +
                                                    " by account: " + item.QueueItemCall.AccountName + "\r\nResponse Code: " + item.QueueItemCall.ResponseCode +
                                                     "\r\n" + new string('*', 50));
                        }
                    }
                }

                // Every NotOk outcome not retried as busy goes through the normal phone and tries
                // rules.
                return CheckCurrentPhoneAndTries(item);
            }


            // Ringback timeout or invalid number 
            if (callResult == CallResults.Null && callState == CallStates.Idle)
            {
                // A Null result on an Idle call is treated as a failure only when the call was
                // initialized; otherwise it reaches the unresolved branch below.
                if (item.QueueItemCall.IsInitialized)
                {
                    return CheckCurrentPhoneAndTries(item);
                }
            }
            TcpConsole.TcpConsole.WriteLine("Unresolved Item State. Set to [unsuccessful]" +
                "\r\nItem State: " + item.QueueItemState +
                "\r\nCall Item ID: " + item.QueueItemCall.ItemID +
                "\r\nCall State: " + callState +
                "\r\nCall Result: " + callResult +
                "\r\nItem Call Phone: " + item.QueueItemCall.Phone +
                "\r\nItem Call CM Account ID: " + item.QueueItemCall.AccountID +
                "\r\nItem Call CM Account Name: " + item.QueueItemCall.AccountName +
                "\r\nItem Call Call Action: " + item.QueueItemCall.CallAction +
                "\r\nItem Call Response Code: " + item.QueueItemCall.ResponseCode +
                "\r\nItem Call Sip Call ID: " + item.QueueItemCall.SipCallId +
                "\r\nItem Call Sip Call Start Time: " + item.QueueItemCall.CallStartTime +
                "\r\nItem Call Sip Call Answer Time: " + item.QueueItemCall.CallAnswerTime +
                "\r\nItem Call Sip Call End Time: " + item.QueueItemCall.CallEndTime +
                "\r\nItem Call Sip Call Scenario: " + item.QueueItemCall.IvrScenario +
                "\r\nItem Call Sip Call Ring Timer: " + (item.QueueItemCall.IsRingEventSet ? "Run" : "Stopped")
                );
            // Any combination not matched above ends the item as AFTER_CALL with ErrorCode 1 after
            // logging the whole call record.
            item.ErrorCode = 1;
            return QueueItemStates.AFTER_CALL;
        }

        // METHOD: checks if there're any phones in ItemInfo that are not yet be tried and set current tries for item
        private QueueItemStates CheckCurrentPhoneAndTries(QueueItem item)
        {
            // Tries counts rounds through the phone list, not calls. Example with Tries 2 and
            // phones A, B, current A: A fails, SetNextPhone moves to B and returns false, so
            // READY_TO_REPEAT with Tries still 2; B fails, it wraps to A and returns true, so
            // Tries becomes 1, BusyAttempts 5 and the item pauses in IS_IN_TIME; after A and B
            // fail again Tries reaches 0 and the item ends as AFTER_CALL.
            if (item.QueueItemOptions.Tries >= 1 || item.QueueItemOptions.Tries == DialMode_BusyForPauseonly)
            {
                if (SetNextPhone(item))
                {
                    if (!(item.QueueItemOptions.Tries == DialMode_BusyForPauseonly))
                    { 
                        item.QueueItemOptions.Tries--;
                    }
                    else
                    {
                        // For the sentinel a completed round only starts the pause, without
                        // consuming a try.
                        item.StartRepeatTimer();
                        return QueueItemStates.IS_IN_TIME;
                    }
                    item.BusyAttempts = 5;
                    if (item.QueueItemOptions.Tries < 1)
                    {
                        item.QueueItemOptions.Tries = 0;
                        return QueueItemStates.AFTER_CALL;
                    }
                    else
                    {
                        item.StartRepeatTimer();
                        return QueueItemStates.IS_IN_TIME;
                    }
                }
                else
                {
                    // Moving on to the next phone within a round is immediate: no pause and no try
                    // spent.
                    return QueueItemStates.READY_TO_REPEAT;
                }
            }
            else
            {
                // Tries of 0, or any negative value other than the sentinel, end the item, with
                // the value clamped to 0.
                item.QueueItemOptions.Tries = 0;
                return QueueItemStates.AFTER_CALL;
            }
        }
        // METHOD: checks if there's any item with less attempts than passed in
        private bool CheckForMaximumAttempts(QueueItem item, BlockingList<QueueItem> queue)
        {
            // Returns false when another item in the same list that is still waiting to be called
            // (READY_TO_REPEAT or INITIALIZED) has fewer SummaryAttempts, so less-tried items go
            // first. Example: X with 3 attempts waits while Y, INITIALIZED with 0, is present;
            // with equal counts both may start. An item never blocks itself.
            foreach (QueueItem existentItem in queue)
            {
                if ((existentItem.QueueItemState == QueueItemStates.READY_TO_REPEAT || existentItem.QueueItemState == QueueItemStates.INITIALIZED) && existentItem.ItemID != item.ItemID)
                {
                    if (existentItem.QueueItemInfo.SummaryAttempts < item.QueueItemInfo.SummaryAttempts)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        // METHOD: sets a next phone to call
        private bool SetNextPhone(QueueItem item)
        {
            // Counts the finished attempt on the item and on the current phone, then moves
            // CurrentPhone on and flags the new phone IsCurrent. It returns true when the list
            // wraps to the first phone, i.e. a round is complete, or when the current phone is not
            // in the list: with A, B, C, moving from A to B returns false and from C to A returns
            // true, and a single-phone list completes a round on every call.
            int phoneIndex = GetCurrentPhoneIndex(item);
            int maxPhoneIndex = item.QueueItemInfo.ItemPhones.Count - 1;
            item.QueueItemInfo.SummaryAttempts++;
            if (phoneIndex != -1)
            {
                item.QueueItemInfo.ItemPhones[phoneIndex].Attempts++;

                if (phoneIndex < maxPhoneIndex)
                {
                    item.CurrentPhone = item.QueueItemInfo.ItemPhones[phoneIndex + 1].Phone;
                    item.QueueItemInfo.ItemPhones[phoneIndex + 1].IsCurrent = true;
                    return false;
                }
                else
                {
                    item.CurrentPhone = item.QueueItemInfo.ItemPhones[0].Phone;
                    item.QueueItemInfo.ItemPhones[0].IsCurrent = true;
                    return true;
                }

            }
            else return true;

        }

        // METHOD: returns index of a current phone used by item
        private int GetCurrentPhoneIndex(QueueItem item)
        {
            // Matches by phone string, so with duplicate numbers the first occurrence is returned;
            // -1 when CurrentPhone is not in the list.
            foreach (QueueItemPhone qip in item.QueueItemInfo.ItemPhones){ if (qip.Phone == item.CurrentPhone) return item.QueueItemInfo.ItemPhones.IndexOf(qip);}
            return -1;
        }

        // METHOD: returns call manager by its account ID
        public CallManager.CallManager GetCallManager(Guid accountID)
        {
            // Linear search of the active managers by AccountID; null when none matches.
            foreach (CallManager.CallManager cm in core.ActiveCallManagers)
                if (cm.AccountID == accountID) return cm;
            return null;
        }

        // Close queue
        public void Close()
        {
            // Disposes the queue tick timer and the lists, then sets PriorityQueues to null, so no
            // method that indexes PriorityQueues may run afterwards.
            if (Q_Timer != null) Q_Timer.Dispose();
            if (PriorityQueues != null)
            {
                for (int i = 0; i < 10; i++)
                    PriorityQueues[i]?.Dispose();
                PriorityQueues = null;
            }
        }

        // Events
        public event QueueManagerMessageHandler EventQueueMesage;
        /// <summary>
        /// Raised with the report name or path, with true for a database report and false for an
        /// xlsx report.
        /// </summary>
        public event QueueManagerReportCompletedHandler EventQueueManagerReportCompleted;
        /// <summary>
        /// Raised by DequeueItem with the ID of the item being removed.
        /// </summary>
        public event ItemCallCompletelyCanceledHandler EventItemCallCompletelyCanceled;
    }
}
