#region Using Directives
using GlobalTypes;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.Configurations.Users;
using GlobalTypes.Interaction;
using GlobalTypes.Queue.Item;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GlobalTypes.TTS;
using GlobalTypes.Queue;
using Queue = GlobalTypes.Queue.Queue;
using static System.Environment;
using LaNet.TCP.TcpConsole;
using System.Collections.Concurrent;
using GlobalTypes.Configurations.AppSettings;
using System.Xml.Serialization;
using SyroNix.CLI;


#endregion

namespace SyroNix
{
    /// <summary>
    /// Klasa koja se koristi za procesiranje ulaska/izlaska itema u/iz Queue Managera
    /// </summary>
    public class StartStopOperations
    {
        private Core core;

        #region Public

        /// <summary>
        /// Konstruktor klase
        /// </summary>
        /// <param name="core"></param>
        public StartStopOperations(Core core)
        {
            this.core = core;
        }
        /// <summary>
        /// Funkconata vrši start svih itema koji su označeni. Zavisno od argumenta se čita jedna lista ili druga sa svim itemima
        /// </summary>
        /// <returns>Broj startovanih itema</returns>
        public int StartSelectedItems(bool startAll = false, List<QueueItem> receivedItems = null)
        {
            // When AWS speech synthesis is enabled, a short probe request is made before anything
            // is enqueued, so a failing Polly call surfaces here and no items are started.
            if (core.settings.UseAwsTTS) PushAmazon();
            int n = 0;
            if (startAll)
            {
                // Marks the next dial as the first of a fresh full run; set before any item is
                // enqueued so the queue manager sees it on the first item.
                core.queueManager.IsFirstCall = true;

                // Property-change propagation stays off for the whole bulk loop and is turned back
                // on after it, so one notification per item is avoided; an exception inside the
                // loop would leave it off.
                GlobalTypes.AppData.RegistrationData.BlockPropertChangedPropagation = true;
                foreach (var item in core.QueueItems)
                {
                    item.QueueItemState = QueueItemStates.Ready;
                    item.IsSelected = true;

                    core.queueManager.EnqueueItem(item);
                    // The reported position is one-based (n + 1), while the console line below
                    // prints the zero-based n.
                    core.SendInfoElement("QUEUE_STATE", "ITEM_ENQUEUEING", $"{n + 1}");
                    TcpConsole.WriteLine("Item Enqueued. Nr " + n.ToString() +
                                                " Info: " + item.QueueItemInfo.CalleeName +
                                                " Phones: " + item.QueueItemInfo.ItemPhonesString +
                                                " Scenario: " + item.QueueItemOptions.ScenarioName);
                    n++;
                }
                GlobalTypes.AppData.RegistrationData.BlockPropertChangedPropagation = false;
            }
            else if (receivedItems != null)
            {
                if (core.QueueItems.Count > 0)
                {
                    foreach (var recItem in receivedItems)
                    {
                        foreach (var item in core.QueueItems)
                        {
                            // The received item itself, when it is Idle, Successfull, Aborted or
                            // Ready, is enqueued.
                            if (recItem.ItemID == item.ItemID &&
                                (item.QueueItemState == QueueItemStates.Idle ||
                                item.QueueItemState == QueueItemStates.Successfull ||
                                item.QueueItemState == QueueItemStates.Aborted ||
                                item.QueueItemState == QueueItemStates.Ready))
                            {
                                item.QueueItemState = QueueItemStates.Ready;
                                item.IsSelected = true;

                                core.queueManager.EnqueueItem(item);
                                TcpConsole.WriteLine("Selected Item Enqueued. Nr " + n.ToString() +
                                            " Info: " + item.QueueItemInfo.CalleeName +
                                            " Phones: " + item.QueueItemInfo.ItemPhonesString +
                                            " Scenario: " + item.QueueItemOptions.ScenarioName);
                                n++;
                                // One enqueue per received item; the inner search stops at the
                                // first match.
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // With no local items, received items are enqueued directly, each of them.
                    foreach (var recItem in receivedItems)
                    {
                        recItem.QueueItemState = QueueItemStates.Ready;
                        recItem.IsSelected = true;

                        core.queueManager.EnqueueItem(recItem);
                        TcpConsole.WriteLine("Selected Item Enqueued. Nr " + n.ToString() +
                                            " Info: " + recItem.QueueItemInfo.CalleeName +
                                            " Phones: " + recItem.QueueItemInfo.ItemPhonesString +
                                            " Scenario: " + recItem.QueueItemOptions.ScenarioName);
                        n++;
                    }
                }
            }
            // The full list is sent and timers started only when something was enqueued; a zero
            // count leaves the queue state unchanged.
            if (n > 0)
            {
                SendFulfilledQueue(n);
                // Timers start only if the manager is idle, so a running queue just picks up the
                // new items.
                if (!core.queueManager.IsRunning)
                {
                    core.queueManager.StartTimers(StartStopModes.QueueNew);
                    core.queueManager.ManagerQueueState = Queue.QueueStates.Processing;
                }
            }
            return n;
        }
        /// <summary>
        /// Funkcija vrši start jednog itema
        /// </summary>
        /// <param name="item"></param>
        /// <returns>Broj startovanih itema</returns>
        public int StartItem(QueueItem item)
        {
            int n = 0;
            foreach (var tempItem in core.QueueItems)
            {
                if (item.ItemID == tempItem.ItemID)
                {
                    // Relies on the enum order: states up to Aborted can be restarted and are
                    // reset to Ready on the list item, which is the one enqueued; an item whose
                    // call is still up (even one being stopped) is left to it.
                    if (tempItem.QueueItemState <= QueueItemStates.Aborted && !QueueManager.IsCallUp(tempItem))
                    {
                        tempItem.QueueItemState = QueueItemStates.Ready;
                        tempItem.IsSelected = true;
                        core.queueManager.EnqueueItem(tempItem);
                        TcpConsole.WriteLine("Items Enqueued. Nr " + n.ToString() +
                                         " Info: " + item.QueueItemInfo.CalleeName +
                                         " Phones: " + item.QueueItemInfo.ItemPhonesString +
                                         " Scenario: " + item.QueueItemOptions.ScenarioName);
                        n++;
                    }
                }
            }
            if (n > 0)
            {
                if (!core.queueManager.IsRunning)
                {
                    core.queueManager.StartTimers(StartStopModes.QueueNew);
                }
            }
            return n;
        }
        /// <summary>
        /// Funkcija vrši dequeue jednog itema
        /// </summary>
        /// <param name="item"></param>
        /// <returns>Broj itema koji su dequeue-ovani</returns>
        public int StopItem(QueueItem item)
        {
            int n = 0;
            foreach (var tempItem in core.QueueItems)
            {
                if (item.ItemID == tempItem.ItemID)
                {
                    // Only the first item with a matching ID is dequeued, so the result is 0 or 1.
                    core.queueManager.DequeueItem(tempItem, true);
                    tempItem.IsSelected = false;
                    n++;
                    if (core.settings.LogLevel >= 1)
                        TcpConsole.WriteLine("Item Dequeued. Nr " + n.ToString() +
                             " Info: " + item.QueueItemInfo.CalleeName +
                             " Phones: " + item.QueueItemInfo.ItemPhonesString);
                    break;
                }
            }
            return n;
        }
        /// <summary>
        /// Funkcija vrši dequeue jednog itema sa uzrokom uspešnog razgovora, za poziv aktivnom putem
        /// </summary>
        /// <param name="item"></param>
        /// <returns>Broj itema koji su dequeue-ovani</returns>
        public int StopItemSuccessful(QueueItem item)
        {
            int n = 0;
            foreach (var tempItem in core.QueueItems)
            {
                if (item.ItemID == tempItem.ItemID)
                {
                    // State is set to Successfull before the dequeue so the dequeue sees the item
                    // as finished; stopped by the user, the call's end leaves it so.
                    tempItem.QueueItemState = QueueItemStates.Successfull;
                    core.queueManager.DequeueItem(tempItem, true);
                    tempItem.IsSelected = false;
                    n++;
                    break;
                }
            }
            return n;
        }
        /// <summary>
        /// Funkcija vrši restart jednog itema
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int RestartItem(QueueItem item)
        {
            int n = 0;
            foreach (var tempItem in core.QueueItems)
            {
                if (item.ItemID == tempItem.ItemID)
                {
                    // Subscribes before dequeuing so the completion event for this dequeue cannot
                    // be missed; the handler takes only this item's event and then unsubscribes,
                    // so each restart adds one subscription. Stopped, an item whose call is up
                    // stays in progress (the queue goes on) until its call ends, and the event
                    // follows.
                    ItemCallCompletelyCanceledHandler restarted = null;
                    restarted = itemID =>
                    {
                        if (itemID != tempItem.ItemID) return;
                        core.queueManager.EventItemCallCompletelyCanceled -= restarted;
                        ReenqueuedItemEventItemCallCompletelyCanceled(itemID);
                    };
                    core.queueManager.EventItemCallCompletelyCanceled += restarted;
                    tempItem.IsForcedStop = true;
                    core.queueManager.DequeueItem(tempItem);

                    n++;
                    break;
                }
            }
            if (n > 0)
            {
                if (!core.queueManager.IsRunning)
                {
                    core.queueManager.StartTimers(StartStopModes.QueueNew);
                }
            }
            return n;
        }
        /// <summary>
        /// Funkcija se izvršava u kad je closele završen "dequeueing" itema u ciju svrhu je subscribe-ovana
        /// i u funkcije vrši se ponovni enqueueing-item koji je trebao biti restartovan
        /// </summary>
        /// <param name="itemID"></param>

        private void ReenqueuedItemEventItemCallCompletelyCanceled(Guid itemID)
        {
            foreach (var item in core.QueueItems)
            {
                if (item.ItemID == itemID)
                {
                    item.QueueItemAction = QueueItemActions.None;
                    item.QueueItemInfo.State = GlobalTypes.Call.CallResults.Idle;
                    // Retries, attempt count and call data are reset so the item restarts as new,
                    // not as a continuation. The re-enqueue makes it ready last, so the queue
                    // dials it only once all is reset.
                    item.QueueItemOptions.Tries = item.QueueItemOptions.OriginalTries;
                    item.QueueItemInfo.SummaryAttempts = 0;
                    item.QueueItemCall.ResetCall();
                    core.queueManager.ReenqueueItem(item);
                    break;
                }
            }
        }
        /// <summary>
        /// Funkcija vrši restart svih itema koji su označeni. Zavisno od argumenta se čita jedna lista ili druga sa svim itemima
        /// </summary>
        /// <returns>Broj restartovanih itema</returns>
        public int RestartSelectedItems(bool startAll = false, List<QueueItem> receivedItems = null)
        {
            int n = 0;
            if (receivedItems != null)
            {
                foreach (var item in core.QueueItems)
                {
                    foreach (var recItem in receivedItems)
                    {
                        if (recItem.ItemID == item.ItemID)
                        {
                            // The false argument is passed to this dequeue, unlike the single-item
                            // dequeues; the item is then reset and enqueued straight away in the
                            // same pass.
                            core.queueManager.DequeueItem(item, false);

                            item.QueueItemAction = QueueItemActions.None;
                            item.QueueItemState = QueueItemStates.Ready;
                            item.QueueItemInfo.State = GlobalTypes.Call.CallResults.Idle;
                            item.QueueItemOptions.Tries = item.QueueItemOptions.OriginalTries;
                            item.QueueItemInfo.SummaryAttempts = 0;
                            core.queueManager.EnqueueItem(item);
                            n++;
                            break;
                        }
                    }

                }
            }
            // Timers are started when idle even if no item was restarted (n == 0).
            if (!core.queueManager.IsRunning)
            {
                core.queueManager.StartTimers(StartStopModes.QueueNew);
            }
            return n;
        }
        /// <summary>
        /// Funkcija vrši dequeue itema. Zavisno od argumenta citaju se svi itemi iz queue-a ili samo selektovani.
        /// </summary>
        /// <param name="stopAll"></param>
        /// <returns>Broj dequeue-ovanih itema</returns>
        public int StopSelectedItems(bool stopAll = false, List<QueueItem> receivedItems = null)
        {
            int n = 0;
            // Uzimaju se svi itemi bez obzira da li selektovani ili ne
            if (stopAll)
            {
                // Timers stop before the loop so no new call is dialled while items are being
                // dequeued.
                GlobalTypes.AppData.RegistrationData.BlockPropertChangedPropagation = true;
                core.queueManager.StopTimers();
                foreach (var item in core.QueueItems)
                {
                    // The state-change handler is detached before each dequeue so the dequeue does
                    // not report back to core.
                    item.EventItemStateChanged -= core.ItemChangedItsStateHandler;
                    core.queueManager.DequeueItem(item, true);
                    // Progress is one-based by list position, e.g. the third item is reported as
                    // 3.
                    core.SendInfoElement("QUEUE_STATE", "DEQUEUEING_ITEM", $"{core.QueueItems.IndexOf(item) + 1}");
                    item.IsSelected = false;
                    if (core.settings.LogLevel >= 1)
                        TcpConsole.WriteLine("Items Dequeued. Nr " + n.ToString() +
                                         " Info: " + item.QueueItemInfo.CalleeName +
                                         " Phones: " + item.QueueItemInfo.ItemPhonesString);
                    n++;
                }
                GlobalTypes.AppData.RegistrationData.BlockPropertChangedPropagation = false;
            } // Čitaju se samo selektovani itemi
            else if (receivedItems != null)
            {
                foreach (var recItem in receivedItems)
                {
                    foreach (var item in core.QueueItems)
                    {
                        if (recItem.ItemID == item.ItemID)
                        {
                            item.IsSelected = false;
                            core.queueManager.DequeueItem(item, true);
                            item.IsSelected = false;
                            if (core.settings.LogLevel >= 1)
                                TcpConsole.WriteLine("Items Dequeued. Nr " + n.ToString() +
                                     " Info: " + item.QueueItemInfo.CalleeName +
                                     " Phones: " + item.QueueItemInfo.ItemPhonesString);
                            n++;
                            break;
                        }
                    }
                }
            }

            // After stopping, the queue is restarted if any item is still enqueued, else a queue
            // still running is marked not running, finalized and set to Finalized (once).
            if (IsAnyItemEnqueued())
            {
                core.queueManager.StartTimers(stopAll ? StartStopModes.QueueAll : StartStopModes.QueueNew);
                // IsRunning is set by hand after StartTimers, in both branches.
                core.queueManager.IsRunning = true;
                return n;
            }
            else if (core.queueManager.IsRunning && !core.queueManager.QueueIsFinalized)
            {
                core.queueManager.IsRunning = false;
                TcpConsole.WriteLine("\r\nThere are not any items in queue! Queue has to be finalized.");
                core.queueManager.FinalizeQueue(0, true);
                core.queueManager.ManagerQueueState = Queue.QueueStates.Finalized;
                return n;
            }
            return n;
        }
        /// <summary>
        /// Funkcija pauzira rad Queue manager-a
        /// </summary>
        /// <param name="stopAll"></param>
        public void PauseAllItems(bool stopAll = false)
        {
            // Pause and resume only stop and restart the timers; enqueued items are kept.
            core.queueManager.StopTimers();
            core.queueManager.ManagerQueueState = Queue.QueueStates.Pausing;
        }
        /// <summary>
        /// Funkcija nastavlja rad Queue manager-a
        /// </summary>
        /// <param name="stopAll"></param>
        public void ResumeAllItems(bool stopAll = false)
        {
            core.queueManager.StartTimers(StartStopModes.QueueNew);
            core.queueManager.ManagerQueueState = Queue.QueueStates.Resuming;
        }
        /// <summary>
        /// Funkcija vraća true ako ima itema u kolekciji
        /// </summary>
        /// <returns></returns>
        private bool IsAnyItemEnqueued()
        {
            return core.QueueItems.Where(itm => itm.IsEnqueueed).Count() > 0;
        }
        #endregion
        #region Private

        /// <summary>
        /// Funkcija se poziva za generisanje pomoćnih itema za testiranje
        /// </summary>
        /// <returns></returns>
        public int GenerateQueueSample()
        {
            int n = 0;
            // Builds 10 sample items; n is 10 on exit and is returned.
            for (n = 0; n < 10; n++)
            {
                int linesNumber = core.ActiveCallManagers.Count;
                // z is 0 for every linesNumber-th item and 1 otherwise; with zero active call
                // managers the modulo throws DivideByZeroException.
                int z = (n % linesNumber) == 0 ? 0 : 1;
                QueueItem item = new QueueItem();
                item.QueueItemAction = QueueItemActions.None;
                item.QueueItemState = QueueItemStates.Ready;
                item.QueueItemStart = DateTime.Now;
                item.ItemID = Guid.NewGuid();
                item.QueueItemOptions = new QueueItemOptions(item);
                item.QueueItemOptions.MinListenedTime = 10;
                item.QueueItemOptions.RepeatPauseTime = 7;
                item.QueueItemOptions.Tries = 3;
                item.QueueItemOptions.OriginalTries = 3;
                item.QueueItemOptions.RingTime = 20;
                item.QueueItemOptions.Scenarios = IvrScenarios.GetScenariosList(AppDomain.CurrentDomain.BaseDirectory + "Scenarios");
                // Takes the first scenario in the Scenarios folder; an empty folder throws when
                // the list is indexed.
                item.QueueItemOptions.ScenarioName = IvrScenarios.GetScenariosList(AppDomain.CurrentDomain.BaseDirectory + "Scenarios")[0];
                item.QueueItemInfo = new QueueItemInfo(item);
                item.QueueItemInfo.CalleeName = "TEST CALLEE " + $"{(n + 1)}";
                item.QueueItemInfo.ItemPhones
                    = new List<QueueItemPhone>()
                    { new QueueItemPhone() { Phone = n == 3 ? "011555113" : "01155510" + n + "", IsCurrent = true },
                      new QueueItemPhone() { Phone = "060555250"} };
                item.QueueItemInfo.Group = "GROUP " + z;
                item.QueueItemInfo.State = GlobalTypes.Call.CallResults.Idle;
                // Priority is 9 - n except n == 3, which gets 8 like n == 1 (e.g. n = 0 gives 9, n
                // = 9 gives 0).
                item.QueueItemInfo.Priority = n == 3 ? 8 : 9 - n;
                item.QueueItemInfo.Variables = new List<int>() { n, z };
                item.QueueItemCall = new GlobalTypes.Call.Call(new QueueItem());
                item.QueueItemCall.CallAction = GlobalTypes.Call.CallControlAction.Idle;
                item.QueueItemCall.CallState = GlobalTypes.Call.CallStates.Idle;
                item.QueueItemCall.Phone = item.QueueItemInfo.ItemPhones[0].Phone;
                item.QueueItemCall.CallResult = GlobalTypes.Call.CallResults.Idle;
                item.QueueItemCall.IvrScenario = item.QueueItemOptions.ScenarioName;
                item.QueueItemCall.RingDuration = 20;
                core.QueueItems.Add(item);
            }
            return n;
        }


        public void PushAmazon()
        {
            // The probe runs only when Skey holds non-whitespace text.
            if (!string.IsNullOrEmpty(core.settings.Skey) &&
                !string.IsNullOrWhiteSpace(core.settings.Skey))
            {
                // request wav data (synthesized text)

                long wavLength = 0;

                AwsPolly speech = new AwsPolly(core.settings);

                // The probe speech is disposed right away; only its length is logged.
                using (MemoryStream wavStream = speech.GetSpeechStream("short text", 33))
                {
                    wavLength = wavStream.Length;
                }

                TcpConsole.WriteLine("Probe file length: " + wavLength);
            }
        }

        /// <summary>
        /// Funkcija se koristi za slanje spiska startovanih itema klijentu
        /// </summary>
        /// <param name="selected"></param>
        private void SendFulfilledQueue(int selected)
        {
            Jqueue packetQueue = new Jqueue();
            packetQueue.ITEMS = new List<QueueItem>();
            foreach (var item in core.QueueItems)
            {
                packetQueue.ITEMS.Add(item);
                // Each item is flagged unchanged once it goes into the full list.
                item.IsItemChanged = false;
            }
            packetQueue.Header = Jheaders.CMD_FULFILLED_QUEUE_LIST;

            try
            {
                Core.On_EventDataTick(JsonConvert.SerializeObject(packetQueue), false, false, false);
                // Waits up to 2000 ms for an acknowledgement on a new event; on timeout the method
                // carries on anyway, and any exception in sending or waiting is swallowed.
                waitAcknowledge = new AutoResetEvent(false);
                waitAcknowledge.WaitOne(2000);
                GlobalTypes.AppData.RegistrationData.IsServerSide = false;
            }
            catch (Exception)
            {
            }
        }
        public AutoResetEvent waitAcknowledge;
        #endregion
    }
}
