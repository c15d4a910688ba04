/*
 * Runs an outbound call queue over the items and call managers held by the shared core. A periodic
 * scan walks the items by priority and order, starts idle and repeat items on free call managers
 * chosen round-robin, and moves each item through its wait, wrap-up, repeat and stalled-call
 * states. Call-end events from the call managers come back into ItemCallEnding, which records the
 * attempt and resolves the item from the call result, its busy count, its phones and its remaining
 * tries. It also dequeues an item once its result is settled. When a scan counts no live item,
 * FinalizeQueue stops the timers and writes the xlsx and/or database report. The call-manager
 * deactivation handler and the two report-completed handlers then raise
 * EventQueueManagerReportCompleted, whichever of them runs last. StartTimers must run first: in
 * new-queue mode it resets the per-run values and subscribes the deactivation handler that ends
 * the run.
 */
using CallManager;
using CallManager.Signaling;
using GlobalTypes;
using GlobalTypes.Call;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.DB;
using GlobalTypes.Extensions;
using GlobalTypes.Interaction;
using GlobalTypes.Queue;
using GlobalTypes.Queue.Item;
using GlobalTypes.IVR;
using GlobalTypes.Log;
using GlobalTypes.XLSX_Reports;
using LaNet.ExtendedTypes;
using LaNet.TCP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using SyroNix.HR_Timer;
using WebSockets.Server;

using TcpConsole = LaNet.TCP.TcpConsole.TcpConsole;
using Queue = GlobalTypes.Queue.Queue;
using AppData = GlobalTypes.AppData;

namespace SyroNix
{
    public class QueueManager
    {
        const bool UPDATE = true;
        /// <summary>
        /// Shared host object whose QueueItems, queueData, xlsxReport, settings and
        /// ActiveCallManagers every method here reads or rewrites.
        /// </summary>
        private Core core;

        private bool isRunning;

        /// <summary>
        /// Drives Q_Timer_Elapsed, the scan over all items. It is created at 5000 ms, and
        /// StartTimers lowers the interval to 1000 or 2000 ms for smaller workloads.
        /// </summary>
        private Timer Q_Timer { get; set; }
        /// <summary>
        /// RepeatTimer (1 s) and KeyWaitTimer (100 ms) only forward their ticks to GlobalEvents
        /// handlers. StartTimers and StopTimers start and stop them together with Q_Timer, but
        /// PauseQ_Timer leaves them running.
        /// </summary>
        private Timer RepeatTimer { get; set; }
        private Timer KeyWaitTimer { get; set; }
        /// <summary>
        /// Packet timer with an interval of 20 that feeds GlobalEvents.On_EventPacketTimerTick; it
        /// runs only while IsRunning is true.
        /// </summary>
        public HighResolutionTimer highResolutionTimer;

        /// <summary>
        /// Setting the flag also starts or stops the high-resolution packet timer, so its ticks
        /// follow the run state.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return isRunning;
            }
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


        public bool IsFirstCall { get; set; }
        public bool QueueIsFinalized { get; set; }
        public bool IsLastItemReached { get; set; }
        public Queue.QueueStates ManagerQueueState { get; set; }
        /// <summary>
        /// In effect write-only: reads give null, and a write is handed to the xlsx report when one
        /// exists and dropped otherwise.
        /// </summary>
        public UserAction UserAction
        {
            get
            {
                return null;
            }
            set
            {
                if (core.xlsxReport != null)
                {
                    core.xlsxReport.SetValues(value);
                }
            }
        }

        private string userActionString { get; set; }
        /// <summary>
        /// The text is kept only in the backing field. With UseDB set, every write, even of the
        /// same value, also pushes the whole core.queueData to the database.
        /// </summary>
        public string UserActionString
        {
            get
            {
                return userActionString;
            }
            set
            {
                userActionString = value;

                if (core.settings.UseDB)
                {
                    DataBaseJob.ProcessQueueData(core.queueData, false);
                }
            }
        }

        public BlockingList<QueueItem>[] PriorityQueues { get; set; }
        public DateTime QueueStartTime { get; set; }
        /// <summary>
        /// While true, Q_Timer_Elapsed spins inside its loops and keeps holding the tick guard, so
        /// every later tick is skipped until the flag is cleared.
        /// </summary>
        public bool IsLoopPaused { get; set; }
        public string ReportFileFullPath { get; set; }
        public string ReportDataTableName { get; set; }

        /// <summary>
        /// Round-robin cursor for GetFreeCallManagerID. It advances on every call, even when no
        /// manager is free, so successive starts try a different manager first.
        /// </summary>
        private int lastCheckedManagerIdx = 0;
        /// <summary>
        /// Tick guard: 1 while a scan runs, 0 otherwise. It is set and cleared with Interlocked
        /// because System.Timers.Timer can raise Elapsed on several pool threads at once.
        /// </summary>
        private int qTimerTickRunning = 0;

        /// <summary>
        /// All timers are created stopped (a System.Timers.Timer does nothing until Start, and the
        /// packet timer is stopped explicitly), so no scan or packet tick happens before
        /// StartTimers and IsRunning = true.
        /// </summary>
        public QueueManager(Core core)
        {
            this.core = core;
            userActionString = string.Empty;
            IsLoopPaused = false;
            IsLastItemReached = false;
            Q_Timer = new Timer(5000);
            Q_Timer.AutoReset = true;
            Q_Timer.Elapsed += Q_Timer_Elapsed;

            RepeatTimer = new Timer(1000);
            RepeatTimer.AutoReset = true;
            RepeatTimer.Elapsed += GlobalEvents.On_EventRepeatTimerTick;

            KeyWaitTimer = new Timer(100);
            KeyWaitTimer.AutoReset = true;
            KeyWaitTimer.Elapsed += GlobalEvents.On_EventKeyWaitTimerTick;

            highResolutionTimer = new HighResolutionTimer();
            highResolutionTimer.Interval = 20f;
            highResolutionTimer.Elapsed += GlobalEvents.On_EventPacketTimerTick;
            highResolutionTimer.Stop(true);

            ManagerQueueState = Queue.QueueStates.Idle;
        }

        /// <summary>
        /// Starts or resumes a run in a fixed order: integration check, per-run resets, interval
        /// tuning, timer start, queue naming and state, then report and database records. Any mode
        /// other than QueueNew keeps QueueStartTime, the report names and the existing deactivation
        /// subscription, and it creates no new xlsx report.
        /// </summary>
        public void StartTimers(StartStopModes mode = StartStopModes.QueueNew)
        {
            // On an integration error MakeBralerioErrorMessage has already marked the queue
            // Stopped and told the clients, so no timer is started.
            if (CheckForBralerioErrors())
            {
                return;
            }

            if (mode == StartStopModes.QueueNew)
            {
                QueueStartTime = DateTime.Now;
                IsFirstCall = true;
                ReportFileFullPath = string.Empty;
                ReportDataTableName = string.Empty;
                // CallMangersDeactivatedHandler removes itself when it runs, so subscribing once
                // per new run keeps a single subscription.
                core.EventCallManagersDeactivated += CallMangersDeactivatedHandler;
            }

            // With ocm at 0, GetAvailableNumberOfAccounts yields 0, so the scans find no free call
            // manager and dial nothing.
            if(core.settings.ocm == 0)
            {
                TcpConsole.WriteLine("\r\n" + DateTime.Now + "\r\nLicense Not Found. Queue cannot start.");
            }

            if(core.SynchroRequired && !core.settings.IsBralerioUsed && core.settings.ocmcsta == 0)
            {
                TcpConsole.WriteLine("\r\n" + DateTime.Now + "\r\nCSTA integration not licensed. Queue cannot start.");
            }

            core.queueData.ItemsQty = 0;
            core.queueData.ItemsQty = core.QueueItems.Where(itm => itm.IsEnqueueed).Count();
            // The workload is the enqueued items times the active call managers. Example: 500
            // items on 4 managers give 2000, so the scan runs every 1000 ms; 30 000 items on 4
            // managers give 120 000, which exceeds both limits and leaves the interval as it is
            // (5000 ms on a new manager).
            int qty = core.queueData.ItemsQty * core.ActiveCallManagers.Count;
            if (qty <= 10000)
            {
                Q_Timer.Interval = 1000;
            }
            else if (qty <= 100000)
            {
                Q_Timer.Interval = 2000;
            }

            Q_Timer?.Start();
            RepeatTimer?.Start();
            KeyWaitTimer?.Start();
            // A queue with no file behind it (its items sent by a client, or run again after its
            // report) is named as rows without a queue name are, so its report is named too.
            if (string.IsNullOrEmpty(core.queueData.QueueName)) core.queueData.QueueName = "QUEUE_" + DateTime.Now.ToString("dd-MM-yyyy HH_mm_ss");
            core.queueData.RunningQueueName = core.queueData.QueueName;
            // Starting the run also starts the high-resolution packet timer through the IsRunning
            // setter.
            IsRunning = true;
            QueueIsFinalized = false;
            int NotAvailableItemsQty = core.QueueItems.Where(itm=>itm.UncompatibleScenario).Count();
            core.queueData.StartTime = DateTime.Now;
            core.queueData.State = Queue.QueueStates.Running;

            // A stored action text without "started" is cleared; with UseDB, each such write also
            // pushes queueData to the database.
            if (!UserActionString.Contains("started"))
            {
                UserActionString = string.Empty;
            }
            if (core.queueData.ItemsQty == NotAvailableItemsQty)
            {
                core.queueData.State = Queue.QueueStates.ScenarioOrCSVFilesNotExists;
                UserActionString = string.Empty;
            }

            core.queueData.StartTime = DateTime.Now;
            core.queueData.State = Queue.QueueStates.Prepared;

            // The xlsx report is used when the database is off or AlwaysCreateExcelReport is set,
            // and the database when UseDB is on, so both can run together. The same pair of
            // conditions gates every report write in this class.
            if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
            {
                TcpConsole.WriteLine("Creating xlsx file... (always create option is " + core.settings.AlwaysCreateExcelReport + ")");
                try
                {
                    // A report that already holds item rows is updated in place. A new one is
                    // created only for a new run, so a resumed run whose report has no rows writes
                    // no xlsx values here.
                    if (core.xlsxReport != null && core.xlsxReport.QueueItemsTable.Rows.Count > 0)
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
                catch (Exception eu)
                {
                    // Report errors are only logged, so the timers already started keep running.
                    TcpConsole.WriteLine("Creating xlsx file - error!\n" + eu.Message + "\n" + eu.StackTrace);
                }
            }

            if (core.settings.UseDB)
            {
                DataBaseJob.ProcessQueueData(core.queueData, false);
            }

            CheckForBralerioErrors();

            TcpConsole.WriteLine("\r\n" + DateTime.Now + "\r\nQueue timers started.");
        }

        /// <summary>
        /// Stops the three queue timers; the high-resolution timer follows IsRunning instead.
        /// </summary>
        public void StopTimers()
        {
            Q_Timer?.Stop();
            RepeatTimer?.Stop();
            KeyWaitTimer?.Stop();
        }

        /// <summary>
        /// Pauses only the item scan; RepeatTimer and KeyWaitTimer keep ticking and ResumeQ_Timer
        /// restarts the scan.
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
        /// Returns true when synchronization is required and its link is down: the Bralerio
        /// controller connection when IsBralerioUsed, otherwise the PBX worker's handler, which
        /// also counts as down when PbxWorker is null. Before returning true it stops the queue and
        /// notifies the clients through MakeBralerioErrorMessage. Without SynchroRequired the
        /// result is always false.
        /// </summary>
        private bool CheckForBralerioErrors()
        {
            if (core.SynchroRequired)
            {
                if (core.settings.IsBralerioUsed)
                {
                    if (core.cControllerState != ConnectionStates.connected)
                    {
                        MakeBralerioErrorMessage("Bralerio is Disconnected!");
                        return true;
                    }
                }
                else
                {
                    if (core.PbxWorker == null || !core.PbxWorker.pbxHandler.IsConnected)
                    {
                        MakeBralerioErrorMessage("CSTA integration error!" + (core.settings.ocmcsta <= 0 ? " This option not lisensed." : string.Empty));
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Marks the queue Stopped, writes that state to the xlsx report (only if it has rows) and
        /// to the database, logs the message and raises EventQueueMessage with an ERROR info. The
        /// database completion subscription lets the report-completed path run after such a stop as
        /// well.
        /// </summary>
        private void MakeBralerioErrorMessage(string message)
        {
            core.queueData.State = Queue.QueueStates.Stopped;

            if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
            {
                if (core.xlsxReport != null && core.xlsxReport.QueueItemsTable.Rows.Count > 0)
                {
                    core.xlsxReport.SetValues(core.queueData);
                }
            }

            if (core.settings.UseDB)
            {
                DataBaseJob.EventDatabaseReportCompleted += DataBaseJob_EventDatabaseReportCompleted;
                DataBaseJob.ProcessQueueData(core.queueData, false);
            }

            TcpConsole.WriteLine(message);

            Jinfo error = PrepareErrorInfo(message, true);
            EventQueueMessage?.Invoke(error);
        }

        /// <summary>
        /// One scan pass advances each item's state machine. total counts the items still alive in
        /// this tick and goes to FinalizeQueue, which finishes the queue when it is 0. Successful,
        /// Unsuccessful, IncompleteIvrStructure and the other settled states add nothing to total,
        /// while the per-outcome counters only feed the log.
        /// </summary>
        private void Q_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Only one tick runs at a time. A tick raised while another is still running is skipped.
            if (System.Threading.Interlocked.CompareExchange(ref qTimerTickRunning, 1, 0) != 0)
            {
                return;
            }
            try
            {
            DateTime dtStartOfProcessing = DateTime.Now;
            int total = 0;

            int idleStarted = 0;
            int idleStartedFailed = 0;

            int rtrStarted = 0;
            int rtrStartedFailed = 0;

            int rtrSet = 0;

            int passed = 0;

            int inProgress = 0;
            int pausedB4NextCall = 0;
            int unsuccessfulNotRemoved = 0;

            int loopcount = 0;

            // Only priorities 0 through 9 are visited; an item with any other priority is neither
            // dialled nor counted.
            for (int i = 0; i < 10; i++)
            {
                while (IsLoopPaused)
                {
                    // do loop waiting.

                }
                // ToList takes a snapshot, so call events that change states during the pass do
                // not change which items are visited. The same list is the priority group that
                // CheckForMaximumAttempts compares against.
                List<QueueItem> listOfItemsByPriority = core.QueueItems.Where(item => item.QueueItemInfo.Priority == i).OrderBy(it => it.OrderNumber).ToList();

                foreach (QueueItem item in listOfItemsByPriority)
                {
                    while (IsLoopPaused)
                    {
                        // do loop waiting.

                    }
                    loopcount++;
                    // An item whose scenario does not fit is parked in IncompleteIvrStructure and
                    // never counted, so it cannot keep the queue alive.
                    if (item.UncompatibleScenario)
                    {
                        item.QueueItemState = QueueItemStates.IncompleteIvrStructure;
                        continue;
                    }
                    // Strategy 1 redials at once. Strategies 0 and 2 redial only when no other
                    // waiting item of this priority (ReadyToSetRepeatTimer or ReadyToStart) has
                    // fewer SummaryAttempts. Example: item A with 2 attempts waits while item B is
                    // ReadyToStart with 0.
                    if (item.QueueItemState == QueueItemStates.ReadyToSetRepeatTimer)
                    {
                        if (core.settings.Strategy == 1)
                        {
                            // REPEATED ATTEMPTS STRATEGY

                            if (StartReadyToRepeatItem(item))
                            {
                                rtrStarted++;
                            }
                            else
                            {
                                rtrStartedFailed++;
                            }
                            total++;
                            continue;
                        }
                        else if (core.settings.Strategy == 0)
                        {
                            // FULL LOOP STRATEGY

                            if (CheckForMaximumAttempts(item, listOfItemsByPriority))
                            {
                                if (StartReadyToRepeatItem(item))
                                {
                                    rtrStarted++;
                                }
                                else
                                {
                                    rtrStartedFailed++;
                                }
                                total++;
                                continue;
                            }
                        }
                        else if (core.settings.Strategy == 2)
                        {
                            // REDIALING LOOP

                            if (CheckForMaximumAttempts(item, listOfItemsByPriority))
                            {
                                if (StartReadyToRepeatItem(item))
                                {
                                    rtrStarted++;
                                }
                                else
                                {
                                    rtrStartedFailed++;
                                }
                                total++;
                                continue;
                            }
                        }
                    }

                    // An item still in ReadyToSetRepeatTimer, because it was held back above or
                    // the Strategy value is none of 0, 1 or 2, matches none of the branches below
                    // and is not counted in this tick. PlusWrapUp holds a busy item for four
                    // ticks: WrapUpCount goes from 3 to 2, 1, 0 and -1, and at -1 it is reset to 3
                    // and the item becomes ReadyToSetRepeatTimer, to be redialled on the next
                    // tick.
                    if (item.QueueItemState == QueueItemStates.PlusWrapUp)
                    {
                        total++;
                        item.WrapUpCount--;
                        if (item.WrapUpCount < 0)
                        {
                            item.WrapUpCount = 3;
                            item.QueueItemState = QueueItemStates.ReadyToSetRepeatTimer;
                            rtrSet++;
                        }
                    }

                    else if (item.QueueItemState == QueueItemStates.ReadyToStart)
                    {
                        // A start time still in the future parks the item in WaitForStart with a
                        // placeholder account name. When the item starts, QueueItemStart is
                        // overwritten with the actual start time.
                        if (DateTime.Now < item.QueueItemStart)
                        {
                            item.QueueItemCall.AccountName = "Wait for start";
                            item.QueueItemState = QueueItemStates.WaitForStart;
                            total++;
                        }
                        else
                        {
                            if (StartIdleItem(item))
                            {
                                item.QueueItemStart = DateTime.Now;
                                idleStarted++;
                            }
                            else
                            {
                                idleStartedFailed++;
                            }
                            total++;
                        }
                    }

                    else
                    {
                        // A waiting item starts once its start time has passed; until then it
                        // counts as passed and still keeps the queue alive through total.
                        if (item.QueueItemState == QueueItemStates.WaitForStart)
                        {
                            if (DateTime.Now > item.QueueItemStart)
                            {
                                if (StartIdleItem(item))
                                {
                                    item.QueueItemStart = DateTime.Now;
                                    idleStarted++;
                                }
                                else
                                {
                                    idleStartedFailed++;
                                }
                                total++;
                                continue;
                            }
                            else
                            {
                                passed++;
                                total++;
                            }
                        }
                        // Finds calls that no longer progress: an idle call with or without an
                        // account name, an ending call, Ringing, Dialing or Error for more than 90
                        // s from CallStartTime, or Talking for more than 240 s from
                        // CallAnswerTime. Only the item state changes here; the call itself is not
                        // torn down. With no tries left the item becomes Unsuccessful.
                        if (item.QueueItemState == QueueItemStates.Performing)
                        {
                            // ResolveAndDequeue clears AccountName once a call end is handled. An
                            // idle call that still has the name set at its start goes straight to
                            // ReadyToRepeat without moving on to another phone or spending a try.
                            if (!string.IsNullOrEmpty(item.QueueItemCall.AccountName) && item.QueueItemCall.CallState == CallStates.Idle)
                            {
                                if (AppData.RegistrationData.LogLevel > 4 || AppData.RegistrationData.LogCategories.Contains(LogCategory.QUEUEMANAGER))
                                {
                                    TcpConsole.WriteLine("Weird item in progress: Account: " + item.QueueItemCall.AccountName + "\r\nCall State: " + item.QueueItemCall.CallState.PlainName() + "\r\nItem Repeat Timer Set: " + item.IsRepeatTimeSet);
                                }
                                if (item.QueueItemOptions.Tries > 0)
                                {
                                    item.QueueItemState = QueueItemStates.ReadyToRepeat;
                                }
                                else
                                {
                                    item.QueueItemState = QueueItemStates.Unsuccessful;
                                }
                            }
                            else if (string.IsNullOrEmpty(item.QueueItemCall.AccountName) && item.QueueItemCall.CallState == CallStates.Idle)
                            {
                                if (item.QueueItemOptions.Tries > 0)
                                {
                                    item.QueueItemState = CheckCurrentPhoneAndTries(item);
                                }
                                else
                                {
                                    item.QueueItemState = QueueItemStates.Unsuccessful;
                                }
                            }
                            else if (!string.IsNullOrEmpty(item.QueueItemCall.AccountName) && item.QueueItemCall.CallState == CallStates.CallEnding)
                            {
                                if (item.QueueItemOptions.Tries > 0)
                                {
                                    item.QueueItemState = CheckCurrentPhoneAndTries(item);
                                }
                                else
                                {
                                    item.QueueItemState = QueueItemStates.Unsuccessful;
                                }
                            }
                            else if ((item.QueueItemCall.CallState == CallStates.Ringing) && ((DateTime.Now - item.QueueItemCall.CallStartTime) > TimeSpan.FromSeconds(90)))
                            {
                                if (core.settings.IsDebugOn)
                                {
                                    DebugUtility du = new DebugUtility(item);
                                }
                                if (item.QueueItemOptions.Tries > 0)
                                {
                                    item.QueueItemState = CheckCurrentPhoneAndTries(item);
                                }
                                else
                                {
                                    item.QueueItemState = QueueItemStates.Unsuccessful;
                                }
                            }
                            else if ((item.QueueItemCall.CallState == CallStates.Dialing) && ((DateTime.Now - item.QueueItemCall.CallStartTime) > TimeSpan.FromSeconds(90)))
                            {
                                if (core.settings.IsDebugOn)
                                {
                                    DebugUtility du = new DebugUtility(item);
                                }
                                if (item.QueueItemOptions.Tries > 0)
                                {
                                    item.QueueItemState = CheckCurrentPhoneAndTries(item);
                                }
                                else
                                {
                                    item.QueueItemState = QueueItemStates.Unsuccessful;
                                }
                            }
                            else if ((item.QueueItemCall.CallState == CallStates.Error) && ((DateTime.Now - item.QueueItemCall.CallStartTime) > TimeSpan.FromSeconds(90)))
                            {
                                if (core.settings.IsDebugOn)
                                {
                                    DebugUtility du = new DebugUtility(item);
                                }
                                if (item.QueueItemOptions.Tries > 0)
                                {
                                    item.QueueItemState = CheckCurrentPhoneAndTries(item);
                                }
                                else
                                {
                                    item.QueueItemState = QueueItemStates.Unsuccessful;
                                }
                            }
                            else if ((item.QueueItemCall.CallState == CallStates.Talking) && ((DateTime.Now - item.QueueItemCall.CallAnswerTime) > TimeSpan.FromSeconds(240)))
                            {
                                if (core.settings.IsDebugOn)
                                {
                                    DebugUtility du = new DebugUtility(item);
                                }
                                if (item.QueueItemOptions.Tries > 0)
                                {
                                    item.QueueItemState = CheckCurrentPhoneAndTries(item);
                                }
                                else
                                {
                                    item.QueueItemState = QueueItemStates.Unsuccessful;
                                }
                            }

                            // Counted even when a branch above has just moved the item out of
                            // Performing in this tick.
                            inProgress++;
                            total++;
                        }

                        else if (item.QueueItemState == QueueItemStates.ReadyToRepeat)
                        {
                            // Strategy 2 holds every repeat until IsLastItemReached, which
                            // PrepareStatesInfo sets once the first state count reaches 0. Other
                            // strategies release an item once it has no post-call action and its
                            // repeat timer is no longer set.
                            if (core.settings.Strategy == 2)
                            {
                                // IS REDIALING LOOP
                                if (IsLastItemReached)
                                {
                                    item.QueueItemState = QueueItemStates.ReadyToSetRepeatTimer;
                                }

                                pausedB4NextCall++;
                                total++;
                            }
                            else
                            {
                                // NO CONDITION SET POST CALL ACTION
                                if (item.QueueItemAction == QueueItemActions.Nothing && !item.IsRepeatTimeSet)
                                {
                                    item.QueueItemState = QueueItemStates.ReadyToSetRepeatTimer;
                                }

                                pausedB4NextCall++;
                                total++;
                            }
                        }
                        else if (item.QueueItemState == QueueItemStates.Unsuccessful)
                        {
                            // Counted only for the log, so an Unsuccessful item never keeps the
                            // queue alive.
                            unsuccessfulNotRemoved++;
                        }
                        else
                        {
                            //DO NOTHING
                        }
                    }
                }
            }

            if (AppData.RegistrationData.LogCategories.Contains(LogCategory.QUEUEMANAGER))
            {
                int freeCM = 0;
                TcpConsole.WriteLine("\r\nQueue Manager Timer Tick processed in " + (DateTime.Now - dtStartOfProcessing).TotalMilliseconds.ToString() + " ms." + "\r\nIdle Started: " + idleStarted.ToString() + "\r\nIdle Failed to start: " + idleStartedFailed.ToString() + "\r\nReady To Repeat Started: " + rtrStarted.ToString() + "\r\nReady To Repeat Failed to start: " + rtrStartedFailed.ToString() + "\r\nChanged to [readyToRepeat] : " + rtrSet.ToString() + "\r\nIn Progress : " + inProgress.ToString() + "\r\nPaused Before next Call : " + pausedB4NextCall.ToString() + "\r\nUnsuccessful Not Removed : " + unsuccessfulNotRemoved.ToString() + "\r\nTotal processed: " + total.ToString() + "\r\nTotal passed: " + loopcount.ToString() + "\r\nQueue State: " + ManagerQueueState.PlainName()
                    + "\r\nFree CM: " + (freeCM = core.GetFreeCmNr(freeCM)).ToString());
            }

            // Runs on every tick: a nonzero total only sends a progress message, and zero finishes
            // the queue.
            FinalizeQueue(total, false);
            }
            finally
            {
                System.Threading.Interlocked.Exchange(ref qTimerTickRunning, 0);
            }
        }

        /// <summary>
        /// Handler for each call manager's EventCallManagerCallEnd, attached in StartIdleItem and
        /// StartReadyToRepeatItem. It appends this attempt to the per-attempt records, resolves the
        /// item's state (dequeuing it when settled), and then adds the call to the xlsx report. The
        /// attempt number is SummaryAttempts + 1 because resolution increments the count only
        /// afterwards.
        /// </summary>
        public void ItemCallEnding(QueueItem item)
        {
            if (AppData.RegistrationData.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(LogCategory.EVENT))
            {
                TcpConsole.WriteLine("\r\nQUEUE MANAGER.\r\nEvent CALL ENDED received from Call Manager: " + item.QueueItemCall.AccountID.ToString() + "\r\nCall UniqueID: " + item.QueueItemCall.SipCallId + "\r\nCall State: " + item.QueueItemCall.CallState.PlainName() + "\r\nCall Result: " + item.QueueItemCall.CallResult.PlainName());
            }

            // BusyAttempts is 3 at a fresh start and drops by one per busy answer only later, in
            // ResolveItemResult. Example: after one busy answer SummaryAttempts is still 0 and
            // BusyAttempts is 2, so the next end is recorded as "A1.U1:" followed by the cause
            // text.
            string retryString = item.BusyAttempts != 3 ? ".U" + (3 - item.BusyAttempts).ToString() + ":" : ":";
            item.CallStateByAttempts.Add("A" + (item.QueueItemInfo.SummaryAttempts + 1).ToString() + retryString + ResolveResponseCodeOrCause(item.QueueItemCall));
            // -1 is the ResponseCode set when a call starts, so an attempt with no response code
            // adds nothing; otherwise it adds an entry such as "A2:486 " with its trailing space.
            item.AttemptsErrorCodes += item.QueueItemCall.ResponseCode == -1 ? "" : "A" + (item.QueueItemInfo.SummaryAttempts + 1).ToString() + ":" + item.QueueItemCall.ResponseCode.ToString() + " ";
            // EnteredButtons of "None" becomes an empty entry, for example "[A1:]".
            item.EnteredButtonInAttempts.Add("[A" + (item.QueueItemInfo.SummaryAttempts + 1).ToString() + ":" + (item.QueueItemCall.EnteredButtons == "None" ? "" : item.QueueItemCall.EnteredButtons) + "]");
            ResolveAndDequeue(item.QueueItemCall.CallState, item.QueueItemCall.CallResult, item);
            RecordCall(item);
        }

        /// <summary>
        /// Builds one line per node that collected keys, as "Node: N ACT: 1 Keys: 12 ACT: 2 Keys:
        /// 5", and joins the lines with CRLF. Nodes without keys are skipped, and an empty list
        /// gives an empty string.
        /// </summary>
        private string GetCollectedKeys(List<NodeActionsWithCollectedKeys> nawck)
        {
            string Keys = string.Empty;

            foreach (NodeActionsWithCollectedKeys nak in nawck)
            {
                if (nak.NodeActionCollectedKeys.Count > 0)
                {
                    Keys += "Node: " + nak.NodeName;

                    foreach (ActionCollectedKeys ack in nak.NodeActionCollectedKeys)
                    {
                        Keys += " ACT: " + ack.ActionNumber.ToString() + " Keys: " + ack.CollectedKeys;
                    }
                    Keys += "\r\n";
                }
            }

            // Only the final line break is removed: first any trailing '\n', then any trailing
            // '\r'.
            return Keys.TrimEnd(new char[] { '\n' }).TrimEnd(new char[] { '\r' });
        }

        /// <summary>
        /// Joins the per-attempt entries with single spaces, for example "[A1:12]" and "[A2:]"
        /// become "[A1:12] [A2:]"; an empty list gives "".
        /// </summary>
        private string GetEnteredButtonsForAllAttempts(QueueItem item)
        {
            string buttons = string.Empty;

            foreach (string str in item.EnteredButtonInAttempts)
            {
                buttons += str + " ";
            }

            return buttons.TrimEnd(new char[] { ' ' });
        }
        /// <summary>
        /// Marks an item as enqueued and stores its current index in QueueItems. The index is -1
        /// when the item is not in that list. As in ReenqueueItem, a user stop is cleared and no
        /// post-call action is set, so the results of its calls apply and a failed attempt is
        /// redialled after its pause.
        /// </summary>
        public void EnqueueItem(QueueItem item)
        {
            item.EnqueueueTime = DateTime.Now;
            item.IsEnqueueed = true;
            item.IsForcedStop = false;
            item.QueueItemAction = QueueItemActions.Nothing;
            item.EnqueueListIndex = core.QueueItems.IndexOf(item);

            if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
            {
                core.xlsxReport?.SetValues(item);
            }

            if (core.settings.UseDB)
            {
                DataBaseJob.ProcessItem(item, false);
            }
        }

        /// <summary>
        /// Matches by ItemID and resets the stored item to a fresh state with its original tries,
        /// to be dialled at once (no repeat pause, which would turn it to a redial in its call).
        /// The report is written from the passed instance, which may differ from the one in the
        /// list.
        /// </summary>
        public void ReenqueueItem(QueueItem item)
        {
            foreach (QueueItem qitem in core.QueueItems)
            {
                if (qitem.ItemID == item.ItemID)
                {
                    qitem.EnqueueueTime = DateTime.Now;
                    qitem.IsEnqueueed = true;
                    qitem.IsForcedStop = false;
                    qitem.QueueItemAction = QueueItemActions.Nothing;
                    qitem.QueueItemState = QueueItemStates.ReadyToStart;
                    qitem.QueueItemInfo.State = CallResults.Idle;
                    // Tries are restored from the passed item's OriginalTries. If no stored item
                    // has that ItemID, nothing is reset, but the report and the database still
                    // receive the passed item.
                    qitem.QueueItemOptions.Tries = item.QueueItemOptions.OriginalTries;
                    qitem.QueueItemInfo.SummaryAttempts = 0;
                    break;
                }
            }
            if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
            {
                core.xlsxReport?.SetValues(item);
            }

            if (core.settings.UseDB)
            {
                DataBaseJob.ProcessItem(item, false);
            }
        }

        /// <summary>
        /// Applies the call outcome unless the item was stopped by the user. That user stop already
        /// set the final state and must not be overwritten; a stopped item is dequeued.
        /// </summary>
        private void ResolveAndDequeue(CallStates callState, CallResults callResult, QueueItem item)
        {
            if (!item.IsForcedStop)
            {
                item.QueueItemState = ResolveItemResult(item, callState, callResult);
            }
            if (item.IsForcedStop || item.QueueItemState == QueueItemStates.Successful || item.QueueItemState == QueueItemStates.Unsuccessful)
            {
                // A settled or stopped item is dequeued with its collected keys and buttons summed
                // up, except when Tries is -999. Such an item is never dequeued here; its repeat
                // timer restarts and it returns to ReadyToRepeat.
                if (item.QueueItemOptions.Tries != -999)
                {
                    item.NodeCollectedKeys += GetCollectedKeys(item.QueueItemCall.CallNodeActionsWithCollectedKeys) + " ";
                    item.SummaryEnteredButtons = GetEnteredButtonsForAllAttempts(item);
                    DequeueItem(item, false);
                }
                else
                {
                    item.StartRepeatTimer();
                    item.QueueItemState = QueueItemStates.ReadyToRepeat;
                }
            }
            // Clearing the name marks the call end as handled for the Performing checks in
            // Q_Timer_Elapsed.
            item.QueueItemCall.AccountName = string.Empty;

            if (AppData.RegistrationData.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(LogCategory.EVENT))
            {
                TcpConsole.WriteLine("Item Call Is Ended. Info: " + item.QueueItemInfo.CalleeName + " Phone: " + item.CurrentPhone + " Result: " + item.QueueItemState.PlainName() + "\r\nAttempts Left: " + item.QueueItemOptions.Tries.ToString() + " from " + item.QueueItemOptions.OriginalTries.ToString() + " Summary Attempts: " + item.QueueItemInfo.SummaryAttempts.ToString() + "\r\nCollected Keys " + (item.QueueItemCall.CallNodeActionsWithCollectedKeys != null ? GetCollectedKeys(item.QueueItemCall.CallNodeActionsWithCollectedKeys) : "No keys collected."));
            }
        }

        /// <summary>
        /// Stops the repeat timer first so a pending repeat cannot revive the item, writes the item
        /// to the reports, then tears down its call or announces that nothing is left to cancel. A
        /// user stop turns any non-successful state into Unsuccessful, sets IsForcedStop so
        /// ResolveAndDequeue ignores the later call result, and clears IsEnqueueed. A normal
        /// dequeue leaves IsEnqueueed as it is.
        /// </summary>
        public void DequeueItem(QueueItem item, bool stopByUser = false)
        {
            item.StopRepeatTimer();

            if (stopByUser)
            {
                if (item.QueueItemState != QueueItemStates.Successful)
                {
                    item.QueueItemState = QueueItemStates.Unsuccessful;
                    item.QueueItemCall.AccountName = string.Empty;
                }
                item.IsForcedStop = true;
                item.IsEnqueueed = false;
            }
            
            if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
            {
                if(core.xlsxReport != null && core.xlsxReport.QueueItemsTable.Rows.Count > 0)
                {
                    core.xlsxReport.UpdateValues(item);
                }
                
            }

            if (core.settings.UseDB)
            {
                DataBaseJob.ProcessItem(item, true);
            }

            // A call still active is torn down through its call manager. Only an already idle,
            // failed or ended call raises the "completely canceled" event here.
            if (IsCallUp(item))
            {
                StopInProgressItemCall(item);
            }
            else
            {
                if (core.settings.LogLevel >= 1)
                {
                    TcpConsole.WriteLine("Dequeueing Item... Priority: " + item.QueueItemInfo.Priority.ToString() + " Enqueue List Index: " + item.EnqueueListIndex.ToString() + " Nr: " + item.OrderNumber.ToString() + " State: " + item.QueueItemState.PlainName());
                }
                EventItemCallCompletelyCanceled?.Invoke(item.ItemID);
            }
        }

        /// <summary>
        /// Whether the item's call is still up: neither idle, failed nor ended.
        /// </summary>
        public static bool IsCallUp(QueueItem item)
        {
            CallStates callState = item.QueueItemCall.CallState;
            return callState != CallStates.Error && callState != CallStates.Idle && callState != CallStates.Ended;
        }

        /// <summary>
        /// Takes the tick's live-item total. At 0 it stops the timers, fills in the final counts
        /// and state, starts the xlsx and/or database report writes, resets the call managers and
        /// clears the in-memory node and scenario collections. Otherwise it only sends the current
        /// state counts to the clients.
        /// </summary>
        public void FinalizeQueue(int enqueuedItemsCount, bool byUser = false)
        {
            // Prepares Queue states to show on Client and gives a info data that the Queue Finished
            Jinfo infoQueue;

            if (enqueuedItemsCount == 0)
            {
                StopTimers();
                core.queueData.EndTime = DateTime.Now;
                core.queueData.Successful = core.QueueItems.Where(itm => itm.QueueItemState == QueueItemStates.Successful).Count();
                core.queueData.Unsuccessful = core.QueueItems.Where(itm => itm.QueueItemState == QueueItemStates.Unsuccessful).Count();
                core.queueData.NotStarted = core.QueueItems.Where(itm => itm.QueueItemState == QueueItemStates.ReadyToStart).Count();
                core.queueData.NrOfUsedCallManagers = core.ActiveCallManagers.Count;
                core.queueData.State = Queue.QueueStates.Finished;

                if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
                {
                    infoQueue = GetReportCreatingWarning();
                    EventQueueMessage?.Invoke(infoQueue);
                    if (core.xlsxReport != null && core.xlsxReport.QueueItemsTable.Rows.Count > 0)
                    {
                        core.xlsxReport?.SetValues(core.queueData);

                        try
                        {
                            if (core.xlsxReport != null)
                            {
                                // Subscribed before WriteReport so the completion callback, which
                                // stores the report path, cannot be missed.
                                core.xlsxReport.EventReportRecordCompleted += new ReportRecordCompletedHandler(XlsxReport_EventReportRecordCompleted);
                                core.xlsxReport.WriteReport(core.queueData.RunningQueueName);
                            }
                        }
                        catch (Exception exc)
                        {
                            TcpConsole.WriteLine("Erorr with writing xlsx report file.\r\n" + exc.Message + "\r\n" + exc.StackTrace);
                        }
                    }
                }

                if (core.settings.UseDB)
                {
                    // Subscribed before processing so the completion callback stores the table
                    // name.
                    DataBaseJob.EventDatabaseReportCompleted += DataBaseJob_EventDatabaseReportCompleted;
                    DataBaseJob.ProcessQueueData(core.queueData, false);
                }
                TcpConsole.WriteLine("\r\n" + new string('*', 60) + "\r\nQUEUE DOESN'T CONTAINS ANY ITEMS. CONSIDER IT'S DONE!!!\r\n");
                core.ResetActiveCallManagers(byUser);

                if (NodesMemoryStreamsCollection.ByteArrayCollection != null)
                {
                    NodesMemoryStreamsCollection.ByteArrayCollection.Clear();
                }

                if (InMemoryScenarioCollection.ScenarioCollection != null)
                {
                    InMemoryScenarioCollection.ScenarioCollection.Clear();
                }
            }
            else
            {
                infoQueue = PrepareStatesInfo(false);
                EventQueueMessage?.Invoke(infoQueue);
            }
        }
        /// <summary>
        /// Ends the run: removes itself, keeps a snapshot of all items with their account names
        /// cleared, builds the final state info, resets the run flags and clears the in-memory
        /// collections. It then detaches or disposes the items and sends the final message.
        /// </summary>
        public void CallMangersDeactivatedHandler(bool byUser = false)
        {
            core.EventCallManagersDeactivated -= CallMangersDeactivatedHandler;

            core.FinalQueueItemsSnapshot = new BlockingList<QueueItem>();

            foreach (QueueItem item in core.QueueItems)
            {
                if(item.QueueItemCall != null)
                {
                    item.QueueItemCall.AccountName = string.Empty;
                }
                core.FinalQueueItemsSnapshot.Add(item);
            }

            // The info is built while IsRunning still holds its running value and before
            // RemoveItemChangeHandler may dispose the items.
            Jinfo infoQueue = PrepareStatesInfo(true);

            IsRunning = false;
            IsLastItemReached = false;
            QueueIsFinalized = true;

            if (NodesMemoryStreamsCollection.ByteArrayCollection != null)
            {
                NodesMemoryStreamsCollection.ByteArrayCollection.Clear();
            }

            if (InMemoryScenarioCollection.ScenarioCollection != null)
            {
                InMemoryScenarioCollection.ScenarioCollection.Clear();
            }

            RemoveItemChangeHandler(byUser);

            EventQueueMessage?.Invoke(infoQueue);

            // A report that has already completed is announced here. One that completes later is
            // announced by its own handler, which sees QueueIsFinalized as true, so each report is
            // announced once.
            if (!string.IsNullOrEmpty(ReportDataTableName))
            {
                EventQueueManagerReportCompleted?.Invoke(ReportDataTableName, true);
            }
            if (!string.IsNullOrEmpty(ReportFileFullPath))
            {
                EventQueueManagerReportCompleted?.Invoke(ReportFileFullPath, false);
            }
        }
        /// <summary>
        /// One-shot handler: unsubscribes itself, stores the table name and replaces queueData with
        /// an empty one, so later reads start from default values.
        /// </summary>
        private void DataBaseJob_EventDatabaseReportCompleted(string dataTableReportName)
        {
            DataBaseJob.EventDatabaseReportCompleted -= DataBaseJob_EventDatabaseReportCompleted;

            ReportDataTableName = dataTableReportName;
            core.queueData = new Queue.QueueData();
            if (QueueIsFinalized)
            {
                EventQueueManagerReportCompleted?.Invoke(ReportDataTableName, true);
            }
        }
        /// <summary>
        /// One-shot handler: stores the report path, closes the report and replaces queueData with
        /// an empty one. It announces the path only if the run is already finalized; otherwise
        /// CallMangersDeactivatedHandler does.
        /// </summary>
        private void XlsxReport_EventReportRecordCompleted()
        {
            core.xlsxReport.EventReportRecordCompleted -= XlsxReport_EventReportRecordCompleted;
            ReportFileFullPath = core.xlsxReport.reportFullPath;
            if (core.xlsxReport != null)
            {
                core.xlsxReport.Close();
                core.queueData = new Queue.QueueData();
            }
            if (QueueIsFinalized)
            {
                EventQueueManagerReportCompleted?.Invoke(ReportFileFullPath, false);
            }
        }

        /// <summary>
        /// Builds the QUEUE_STATE_ONLINE message. I, P, S, U and C carry the first five counts from
        /// Utilities.GetItemsByState; Q holds the queue name, R the run flag and W whether ocm is
        /// above 0. T, added only when finalized, holds the seconds since QueueStartTime.
        /// </summary>
        private Jinfo PrepareStatesInfo(bool IsFinalized = false)
        {
            int[] states = Utilities.GetItemsByState(core);
            // Side effect: once the first count reaches 0, IsLastItemReached is set, which
            // releases the Strategy 2 repeats in Q_Timer_Elapsed.
            if (states[0] == 0 && !IsLastItemReached)
            {
                IsLastItemReached = true;
            }

            Jinfo infoData = new Jinfo()
            {
                INFO = "QUEUE_STATE_ONLINE",
                INFOVALUE = IsFinalized ? "FINALIZED" : "IN_PROGRESS",
                INFODICTIONARY = new Dictionary<string, string>()
            };
            infoData.INFODICTIONARY.Add("I", states[0].ToString());
            infoData.INFODICTIONARY.Add("P", states[1].ToString());
            infoData.INFODICTIONARY.Add("S", states[2].ToString());
            infoData.INFODICTIONARY.Add("U", states[3].ToString());
            infoData.INFODICTIONARY.Add("C", states[4].ToString());
            infoData.INFODICTIONARY.Add("Q", core.queueData != null ? core.queueData.QueueName : "");
            infoData.INFODICTIONARY.Add("R", IsRunning.ToString());
            infoData.INFODICTIONARY.Add("W", (core.settings.ocm > 0).ToString());

            if (IsFinalized)
            {
                infoData.INFODICTIONARY.Add("T", (DateTime.Now - QueueStartTime).TotalSeconds.ToString());
            }

            return infoData;
        }

        /// <summary>
        /// Builds the ERROR message with the text under key E.
        /// </summary>
        private Jinfo PrepareErrorInfo(string message, bool IsFinalized = false)
        {
            int[] states = Utilities.GetItemsByState(core);
            Jinfo infoData = new Jinfo()
            {
                INFO = "ERROR",
                INFOVALUE = "INTEGRATION ERROR",
                INFODICTIONARY = new Dictionary<string, string>()
            };
            infoData.INFODICTIONARY.Add("E", message);

            return infoData;
        }

        /// <summary>
        /// Sent just before the xlsx report is written, so clients know reporting has started.
        /// </summary>
        private Jinfo GetReportCreatingWarning()
        {
            Jinfo infoData = new Jinfo()
            {
                INFO = "QUEUE_STATE_START_REPORT_CREATING",
                INFOVALUE = "REPORTING",
                INFODICTIONARY = new Dictionary<string, string>()
            };
            infoData.INFODICTIONARY.Add("S", "Start report creating...");

            return infoData;
        }

        /// <summary>
        /// Detaches and disposes every item only when the run did not end by the user; after a user
        /// stop the items stay attached for further use.
        /// </summary>
        public void RemoveItemChangeHandler(bool byUser = false)
        {
            IsFirstCall = false;
            if (!byUser)
            {
                foreach (QueueItem item in core.QueueItems)
                {
                    item.EventItemStateChanged -= core.ItemChangedItsStateHandler;
                    item.Dispose();
                }
            }
        }

        /// <summary>
        /// Starts an item's first call on a free call manager. It returns false when no manager is
        /// free, the item has no phones, the synchronization link is down, or IvrCall fails. Apart
        /// from the failed IvrCall, these cases leave the item untouched.
        /// </summary>
        private bool StartIdleItem(QueueItem item)
        {
            bool success = false;

            Guid FreeID = GetFreeCallManagerID();
            if (FreeID != Guid.Empty)
            {
                if (item.QueueItemInfo.ItemPhones != null)
                {
                    CallManager.CallManager callManager = GetCallManager(FreeID);
                    // Returning here, before IsFree is cleared, leaves the manager free for the
                    // next item.
                    if (callManager.IsSyncroRequired && !core.settings.IsBralerioUsed && !CstaStatus.IsCstaConnected)
                    {
                        return false;
                    }
                    callManager.IsFree = false;
                    // Removing before adding keeps exactly one subscription of these handlers per
                    // manager, however often the manager is reused; removing an absent handler
                    // does nothing.
                    callManager.EventCallManagerCallEnd -= ItemCallEnding;
                    callManager.EventCallStateChanged -= ItemCallStateChanged;
                    // Any negative Tries other than -999 becomes 3.
                    if (item.QueueItemOptions.Tries < 0)
                    {
                        if (item.QueueItemOptions.Tries != -999)
                        {
                            item.QueueItemOptions.Tries = 3;
                        }
                    }
                    item.QueueItemState = QueueItemStates.Performing;
                    item.QueueItemCall.ItemID = item.ItemID;
                    item.QueueItemCall.AccountID = callManager.AccountID;
                    item.QueueItemCall.VariableString = item.QueueItemInfo.VariablesString;
                    item.QueueItemCall.IvrScenario = item.QueueItemOptions.ScenarioName;
                    // At least one phone must be marked IsCurrent; the first one marked is
                    // dialled, and with none marked, indexing the empty array throws.
                    item.CurrentPhone = item.QueueItemInfo.ItemPhones.Where(x => x.IsCurrent).ToArray()[0].Phone;
                    item.QueueItemCall.Phone = item.CurrentPhone;
                    item.QueueItemCall.ResponseCode = -1;
                    // A fresh start resets both counters to 3, as ItemCallEnding and
                    // ResolveItemResult expect.
                    item.BusyAttempts = 3;
                    item.WrapUpCount = 3;
                    item.QueueItemCall.AccountName = callManager.accountName + "->" + (!string.IsNullOrEmpty(item.QueueItemInfo.Prefix) ? "["+item.QueueItemInfo.Prefix+"]" : "") + item.CurrentPhone;
                    // The item stays Performing and the manager stays busy even when IvrCall
                    // fails; the Performing checks in later ticks move it on.
                    success = callManager.IvrCall(item, item.Queue);
                    if (!success)
                    {
                        TcpConsole.WriteLine("Couldn't start idle item call! " + item.CurrentPhone);
                    }

                    if (IsFirstCall)
                    {
                        IsFirstCall = false;
                    }

                    callManager.EventCallManagerCallEnd += ItemCallEnding;
                    callManager.EventCallStateChanged += ItemCallStateChanged;
                }
            }

            return success;
        }

        /// <summary>
        /// Redials an item on its CurrentPhone, which SetNextPhone may already have moved. Unlike
        /// StartIdleItem, it does not check ItemPhones, and it keeps BusyAttempts and WrapUpCount,
        /// so busy answers keep counting down across redials.
        /// </summary>
        private bool StartReadyToRepeatItem(QueueItem item)
        {
            bool success = false;

            Guid FreeID = GetFreeCallManagerID();
            if (FreeID != Guid.Empty)
            {
                CallManager.CallManager callManager = GetCallManager(FreeID);
                if (callManager.IsSyncroRequired && !core.settings.IsBralerioUsed && !CstaStatus.IsCstaConnected)
                {
                    return false;
                }
                callManager.EventCallManagerCallEnd -= ItemCallEnding;
                callManager.EventCallStateChanged -= ItemCallStateChanged;
                callManager.IsFree = false;
                item.QueueItemState = QueueItemStates.Performing;
                item.QueueItemCall.ItemID = item.ItemID;
                item.QueueItemCall.AccountID = callManager.AccountID;
                item.QueueItemCall.VariableString = item.QueueItemInfo.VariablesString;
                item.QueueItemCall.AccountName = callManager.accountName + "->" + (!string.IsNullOrEmpty(item.QueueItemInfo.Prefix) ? "[" + item.QueueItemInfo.Prefix + "]" : "") + item.CurrentPhone;
                item.QueueItemCall.Phone = item.CurrentPhone;
                item.QueueItemCall.ResponseCode = -1;
                // Clears the per-call fields of the previous attempt so the new call starts from a
                // blank record.
                item.QueueItemCall.SipCallId = "";
                item.QueueItemCall.EnteredButtons = string.Empty;
                item.QueueItemCall.IsInitialized = false;
                item.CallAnswerTime = null;
                item.CallEndTime = null;
                item.CallStartTime = null;
                item.QueueItemCall.IvrScenario = item.QueueItemOptions.ScenarioName;
                success = callManager.IvrCall(item, item.Queue);
                if (!success)
                {
                    TcpConsole.WriteLine("Couldn't start ready to repeat item call! " + item.CurrentPhone);
                }
                callManager.EventCallManagerCallEnd += ItemCallEnding;
                callManager.EventCallStateChanged += ItemCallStateChanged;
            }
            return success;
        }

        /// <summary>
        /// The call manager's state changes reach the item's call, so its action follows the call
        /// (Cancel while it is trying or ringing, Bye once answered).
        /// </summary>
        private void ItemCallStateChanged(CallStates callState, Guid accountID, Guid itemID, int sipResponseCode)
        {
            // Matching both account and item IDs drops events that belong to another item using
            // the same manager; an event matching no item does nothing.
            core.QueueItems.FirstOrDefault(i => i.QueueItemCall.AccountID == accountID && i.ItemID == itemID)?.QueueItemCall.SetCallState(callState, itemID, sipResponseCode);
        }

        /// <summary>
        /// An item never placed on a manager has an empty AccountID and nothing to stop. Otherwise
        /// the call's current action decides the teardown: cancel for Reject, Bye for Bye, and only
        /// a cleared name for Nothing.
        /// </summary>
        private void StopInProgressItemCall(QueueItem item)
        {
            if(item.QueueItemCall.AccountID == Guid.Empty)
            {
                return;
            }
            if (item.QueueItemCall.CallAction == CallControlAction.Reject)
            {
                item.QueueItemCall.AccountName = string.Empty;
                GetCallManager(item.QueueItemCall.AccountID)?.CancelCall(item.QueueItemCall.AccountID);
            }
            else if (item.QueueItemCall.CallAction == CallControlAction.Bye)
            {
                item.QueueItemCall.AccountName = string.Empty;
                GetCallManager(item.QueueItemCall.AccountID)?.Bye(item.QueueItemCall.AccountID);
            }
            else if (item.QueueItemCall.CallAction == CallControlAction.Nothing)
            {
                item.QueueItemCall.AccountName = string.Empty;
            }
        }

        /// <summary>
        /// Round-robin search over the first N active managers, with N being the smaller of their
        /// count and settings.ocm. The cursor advances and wraps, and the scan runs from the cursor
        /// to the end and then from 0. Example with N = 3 and cursor 1: it becomes 2, so managers
        /// 2, 0 and 1 are tried. The first free manager that passes the registration and
        /// synchronization checks wins, and Guid.Empty means none did.
        /// </summary>
        public Guid GetFreeCallManagerID()
        {
            int availableAccounts = GetAvailableNumberOfAccounts();
            if (availableAccounts == 0)
            {
                return Guid.Empty;
            }
            else
            {
                lastCheckedManagerIdx++;
                if (lastCheckedManagerIdx >= availableAccounts)
                {
                    lastCheckedManagerIdx = 0;
                }

                if (lastCheckedManagerIdx == 0)
                {
                    for (int i = 0; i < availableAccounts; i++)
                    {
                        if (core.ActiveCallManagers[i].IsFree)
                        {
                            Guid retVal = CheckFreeAccountIsRegistered(i);
                            if (retVal != Guid.Empty)
                            {
                                return retVal;
                            }
                        }
                    }
                    return Guid.Empty;
                }
                else
                {
                    for (int i = lastCheckedManagerIdx; i < availableAccounts; i++)
                    {
                        if (core.ActiveCallManagers[i].IsFree)
                        {
                            Guid retVal = CheckFreeAccountIsRegistered(i);
                            if (retVal != Guid.Empty)
                            {
                                return retVal;
                            }
                        }
                    }
                    for (int i = 0; i < lastCheckedManagerIdx; i++)
                    {
                        if (core.ActiveCallManagers[i].IsFree)
                        {
                            Guid retVal = CheckFreeAccountIsRegistered(i);
                            if (retVal != Guid.Empty)
                            {
                                return retVal;
                            }
                        }
                    }
                    return Guid.Empty;
                }
            }
        }

        /// <summary>
        /// The number of usable managers is the smaller of the active count and settings.ocm; for
        /// example 8 active managers with ocm 5 give 5.
        /// </summary>
        private int GetAvailableNumberOfAccounts()
        {
            int availableAccounts = 0;

            if (core.ActiveCallManagers.Count >= core.settings.ocm)
            {
                availableAccounts = core.settings.ocm;
            }
            else
            {
                availableAccounts = core.ActiveCallManagers.Count;
            }

            return availableAccounts;
        }
        
        /// <summary>
        /// A manager that must register counts only while it is Registered; the synchronization
        /// check then decides.
        /// </summary>
        public Guid CheckFreeAccountIsRegistered(int i)
        {
            if (core.ActiveCallManagers[i].sipAccount.RegistrationRequired)
            {
                if (core.ActiveCallManagers[i].sipAccount.RegisterState == RegisterStates.Registered)
                {
                    return CheckSynchroRequired(i);
                }
                else
                {
                    return Guid.Empty;
                }
            }
            else
            {
                return CheckSynchroRequired(i);
            }
        }

        /// <summary>
        /// A manager that needs synchronization counts only while its link is up (the Bralerio
        /// controller or the PBX handler); any other manager counts at once.
        /// </summary>
        private Guid CheckSynchroRequired(int i)
        {
            if (core.ActiveCallManagers[i].IsSyncroRequired)
            {
                if (core.settings.IsBralerioUsed)
                {
                    if (core.cControllerState == ConnectionStates.connected)
                    {
                        return core.ActiveCallManagers[i].AccountID;
                    }
                    else return Guid.Empty;
                }
                else
                {
                    if (core.PbxWorker.pbxHandler.IsConnected)
                    {
                        return core.ActiveCallManagers[i].AccountID;
                    }
                    else return Guid.Empty;
                }
            }
            else
            {
                return core.ActiveCallManagers[i].AccountID;
            }
        }

        /// <summary>
        /// Chooses the cause text for the attempt record: the SIP response code if one was received
        /// (not -1), else the Q.850 cause if nonzero, else the text for 200 when answered or for
        /// 408 when not. ". HH:mm:ss" of CallStartTime is appended, so CallStartTime must have a
        /// value.
        /// </summary>
        private string ResolveResponseCodeOrCause(Call call)
        {
            if (call.ResponseCode != -1)
            {
                return Helpers.GetSipStateText(call.ResponseCode, core.settings.locale) + ". " + call.CallStartTime.Value.ToString("HH:mm:ss");
            }
            else
            {
                if (call.Q850cause != 0)
                {
                    return Helpers.GetCauseText(call.Q850cause, core.settings.locale) + ". " + call.CallStartTime.Value.ToString("HH:mm:ss");
                }
                else
                {
                    if (call.CallAnswerTime.HasValue)
                    {
                        return Helpers.GetSipStateText(200, core.settings.locale) + ". " + call.CallStartTime.Value.ToString("HH:mm:ss");
                    }
                    else
                    {
                        return Helpers.GetSipStateText(408, core.settings.locale) + ". " + call.CallStartTime.Value.ToString("HH:mm:ss");
                    }
                }
            }
        }

        /// <summary>
        /// Maps a finished call to the item's next state. Success spends a try when one is left and
        /// counts the attempt. A failure with a busy response code returns PlusWrapUp without
        /// spending a try, until BusyAttempts runs out. Any other failure, and an idle end of an
        /// initialized call, goes through CheckCurrentPhoneAndTries. Every other combination is
        /// logged and made Unsuccessful with ErrorCode 1.
        /// </summary>
        private QueueItemStates ResolveItemResult(QueueItem item, CallStates callState, CallResults callResult)
        {
            if (callResult == CallResults.Successful)  //success
            {
                item.QueueItemState = QueueItemStates.Successful;
                if (item.QueueItemOptions.Tries >= 1) item.QueueItemOptions.Tries--;
                if (item.QueueItemOptions.Tries == -999)
                {
                    SetNextPhone(item);
                }
                item.QueueItemInfo.SummaryAttempts++;
                return QueueItemStates.Successful;
            }
            else if (callResult == CallResults.Unsuccessful)  //fail
            {
                // Only SIP error codes 400 to 606 that end in AfterCall or Error get the busy
                // check; every other failure goes straight to the phone-and-tries step.
                if (item.QueueItemCall.ResponseCode >= 400 && item.QueueItemCall.ResponseCode <= 606 && (callState == CallStates.AfterCall || callState == CallStates.Error))
                {
                    if (AppData.RegistrationData.BusyResponseCodes.Contains(item.QueueItemCall.ResponseCode))
                    {
                        // Example with BusyAttempts at 3: the first busy answer leaves 2 and the
                        // second leaves 1, both giving PlusWrapUp. The third leaves 0 and falls
                        // through to CheckCurrentPhoneAndTries. An item already in PlusWrapUp does
                        // not spend a busy attempt.
                        if (item.QueueItemState != QueueItemStates.PlusWrapUp)
                        {
                            item.BusyAttempts--;
                        }
                        if (item.BusyAttempts <= 0)
                        {
                            if (core.settings.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(LogCategory.CALL))
                            {
                                TcpConsole.WriteLine("\r\n" + new string('*', 50) + "\r\nDestination is BUSY: " + item.QueueItemCall.Phone + "\nAccount: " + item.QueueItemCall.PureAccountName + "\nBusy attempts: " + item.BusyAttempts + "\nDecreasing Item Tries.(" + item.QueueItemInfo.SummaryAttempts + ")\nResponse Code: " + item.QueueItemCall.ResponseCode + "\r\n" + new string('*', 50));
                            }
                        }
                        else
                        {
                            if (core.settings.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(LogCategory.CALL))
                            {
                                TcpConsole.WriteLine("\r\n" + new string('*', 50) + "\r\nDestination is BUSY: " + item.QueueItemCall.Phone + "\nAccount: " + item.QueueItemCall.PureAccountName + "\nBusy attempts: " + item.BusyAttempts + "\nContinue without decreasing Item Tries(" + item.QueueItemInfo.SummaryAttempts + ")\nResponse Code: " + item.QueueItemCall.ResponseCode + "\r\n" + new string('*', 50));
                            }
                            //DO NOT DECREASE ITEM TRIES!!!
                            return QueueItemStates.PlusWrapUp;
                        }
                    }
                    else
                    {
                        if (AppData.RegistrationData.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(LogCategory.CALL))
                        {
                            TcpConsole.WriteLine("\r\n" + new string('*', 50) + "\r\nCannot make call due to server error for phone: " + item.QueueItemCall.Phone + " by account: " + item.QueueItemCall.AccountName + "\r\nResponse Code: " + item.QueueItemCall.ResponseCode + "\r\n" + new string('*', 50));
                        }
                    }
                }
                return CheckCurrentPhoneAndTries(item);
            }
            else if (callResult == CallResults.Idle && callState == CallStates.Idle)
            {
                // An idle result counts as an attempt only if the call was initialized; otherwise
                // it reaches the unresolved branch below.
                if (item.QueueItemCall.IsInitialized)
                {
                    return CheckCurrentPhoneAndTries(item);
                }
            }
            TcpConsole.WriteLine("Unresolved Item State. Set to [unsuccessful]" + "\r\nItem State: " + item.QueueItemState.PlainName() +
                "\r\nCall Item ID: " + item.QueueItemCall.ItemID.ToString() + "\r\nCall State: " + callState.PlainName() + "\r\nCall Result: " + callResult.PlainName() +
                "\r\nItem Call Phone: " + item.QueueItemCall.Phone + "\r\nItem Call CM Account ID: " + item.QueueItemCall.AccountID.ToString() +
                "\r\nItem Call CM Account Name: " + item.QueueItemCall.AccountName +
                "\r\nItem Call Call Action: " + item.QueueItemCall.CallAction.PlainName() +
                "\r\nItem Call Response Code: " + item.QueueItemCall.ResponseCode.ToString() +
                "\r\nItem Call Sip Call ID: " + item.QueueItemCall.SipCallId + "\r\nItem Call Sip Call Start Time: " + item.QueueItemCall.CallStartTime.ToString() +
                "\r\nItem Call Sip Call Answer Time: " + item.QueueItemCall.CallAnswerTime.ToString() +
                "\r\nItem Call Sip Call End Time: " + item.QueueItemCall.CallEndTime.ToString() +
                "\r\nItem Call Sip Call Scenario: " + item.QueueItemCall.IvrScenario +
                "\r\nItem Call Sip Call Ring Timer: " + (item.QueueItemCall.IsRingEventSet ? "Run" : "Stopped")
                );
            item.ErrorCode = 1;
            return QueueItemStates.Unsuccessful;
        }

        /// <summary>
        /// Spends tries per full round of phones, not per call. Example with phones [A, B], Tries 2
        /// and A current: A fails and moves to B, giving ReadyToSetRepeatTimer with Tries still 2.
        /// B fails, wraps to A and leaves Tries 1, giving ReadyToRepeat with the repeat timer
        /// started. A then B fail again, and on the wrap Tries drops to 0, giving Unsuccessful.
        /// -999 never spends a try; each wrap restarts the repeat timer.
        /// </summary>
        private QueueItemStates CheckCurrentPhoneAndTries(QueueItem item)
        {
            if (item.QueueItemOptions.Tries >= 1 || item.QueueItemOptions.Tries == -999)
            {
                if (SetNextPhone(item))
                {
                    if (item.QueueItemOptions.Tries != -999)
                    {
                        item.QueueItemOptions.Tries--;
                    }
                    else
                    {
                        item.StartRepeatTimer();
                        return QueueItemStates.ReadyToRepeat;
                    }
                    item.BusyAttempts = 3;
                    item.WrapUpCount = 3;
                    if (item.QueueItemOptions.Tries < 1)
                    {
                        item.QueueItemOptions.Tries = 0;
                        return QueueItemStates.Unsuccessful;
                    }
                    else
                    {
                        item.StartRepeatTimer();
                        return QueueItemStates.ReadyToRepeat;
                    }
                }
                else
                {
                    return QueueItemStates.ReadyToSetRepeatTimer;
                }
            }
            else
            {
                item.QueueItemOptions.Tries = 0;
                return QueueItemStates.Unsuccessful;
            }
        }

        /// <summary>
        /// True when no other item of the group waiting in ReadyToSetRepeatTimer or ReadyToStart
        /// has fewer SummaryAttempts. This keeps attempt counts level across a priority before an
        /// item is redialled.
        /// </summary>
        private bool CheckForMaximumAttempts(QueueItem item, List<QueueItem> queue)
        {
            foreach (QueueItem mitem in queue)
            {
                if ((mitem.QueueItemState == QueueItemStates.ReadyToSetRepeatTimer ||
                    mitem.QueueItemState == QueueItemStates.ReadyToStart) && 
                    mitem.ItemID != item.ItemID
                  )
                {
                    if (mitem.QueueItemInfo.SummaryAttempts < item.QueueItemInfo.SummaryAttempts)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Always counts an attempt, and counts one on the current phone when it is found. It
        /// returns false after moving to the next phone in the list, and true after wrapping back
        /// to the first phone, which completes a round. It also returns true when the current phone
        /// is not in the list, leaving CurrentPhone unchanged. With a single phone every call
        /// wraps, so each returns true.
        /// </summary>
        private bool SetNextPhone(QueueItem item)
        {
            int currentIndex = GetCurrentPhoneIndex(item);
            int count = item.QueueItemInfo.ItemPhones.Count - 1;
            item.QueueItemInfo.SummaryAttempts++;

            if (currentIndex != -1)
            {
                item.QueueItemInfo.ItemPhones[currentIndex].Attempts++;
                if (currentIndex < count)
                {
                    item.CurrentPhone = item.QueueItemInfo.ItemPhones[currentIndex + 1].Phone;
                    item.QueueItemInfo.ItemPhones[currentIndex + 1].IsCurrent = true;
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

        /// <summary>
        /// Index of the first phone whose number equals CurrentPhone, so with duplicate numbers the
        /// first wins; -1 when none matches.
        /// </summary>
        private int GetCurrentPhoneIndex(QueueItem item)
        {
            foreach (QueueItemPhone phone in item.QueueItemInfo.ItemPhones)
            {
                if (phone.Phone == item.CurrentPhone)
                {
                    return item.QueueItemInfo.ItemPhones.IndexOf(phone);
                }
            }
            return -1;
        }

        /// <summary>
        /// Linear search by AccountID over the active managers; null when none matches, which the
        /// callers guard with ?. only in StopInProgressItemCall.
        /// </summary>
        public CallManager.CallManager GetCallManager(Guid accountID)
        {
            foreach (CallManager.CallManager manager in core.ActiveCallManagers)
            {
                if (manager.AccountID == accountID)
                {
                    return manager;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the call to the xlsx report only when the report exists and already has item rows.
        /// </summary>
        private void RecordCall(QueueItem item)
        {
            if (!core.settings.UseDB || core.settings.AlwaysCreateExcelReport)
            {
                if (core.xlsxReport != null && core.xlsxReport.QueueItemsTable.Rows.Count > 0)
                {
                    core.xlsxReport.AddCall(item);
                }
            }
        }

        public void Close()
        {
            Q_Timer?.Dispose();
        }
        /// <summary>
        /// Carries progress, finalization, reporting and integration-error messages as Jinfo.
        /// </summary>
        public event QueueManagerMessageHandler EventQueueMessage;
        /// <summary>
        /// Raised with the table name and true for the database report, and with the file path and
        /// false for the xlsx report.
        /// </summary>
        public event QueueManagerReportCompletedHandler EventQueueManagerReportCompleted;
        /// <summary>
        /// Raised by DequeueItem with the item ID when the item's call is no longer up.
        /// </summary>
        public event ItemCallCompletelyCanceledHandler EventItemCallCompletelyCanceled;
        public event ReadyToSendReport EventReadyToSendReport;
    }
}
