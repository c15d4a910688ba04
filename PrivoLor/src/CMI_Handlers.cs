/*
 * Handles the context-menu and button actions for the queue list shown in MonitorUI: deleting,
 * editing, adding, cloning, starting, stopping and resetting queue items. Every handler works on
 * the shared MonitorUI instance passed to the constructor, reading lvCalls and queueItems and
 * sending Jqueue or Jrequest messages as JSON over its websocket client. Adding or cloning an item
 * first asks the server for the queue state, then blocks for up to three seconds on waitQueueState
 * until the acknowledge handler records the answer in IsQueueRunning. StartAdded then reads
 * IsQueueRunning to decide whether to offer starting the new item.
 */
using GlobalTypes;
using GlobalTypes.Interaction;
using GlobalTypes.Queue.Item;
using GlobalTypes.Queue.Queue;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;


namespace PrivoLor
{
    public class CMI_Handlers
    {
        /// <summary>
        /// The window whose list, item collection, labels and websocket client all handlers read
        /// and change.
        /// </summary>
        MonitorUI monitorUI;

        /// <summary>
        /// Signalled by the acknowledge handler once a QUEUE_STATE reply arrives. A new instance is
        /// created for each add or clone.
        /// </summary>
        AutoResetEvent waitQueueState;

        /// <summary>
        /// Last queue state reported by the server. It stays false until an acknowledge with
        /// arguments arrives, and it keeps its old value if a later wait times out.
        /// </summary>
        bool IsQueueRunning = false;

        public CMI_Handlers (MonitorUI monitorUI)
        {
            this.monitorUI = monitorUI;
        }

        /// <summary>
        /// Turns the list's current selection into the only item marked IsSelected, then reuses the
        /// menu's delete-selected handler. That handler then acts on exactly this one item rather
        /// than on any earlier multi-selection.
        /// </summary>
        public void cmiDeleteItem_Click (object sender, RoutedEventArgs e)
        {
            if (monitorUI.lvCalls.SelectedItem == null)
                return;

            var itemID = ((QueueItem)monitorUI.lvCalls.SelectedItem).ItemID;

            foreach(var i in monitorUI.queueItems)
                i.IsSelected = false;

            // The item is found by ItemID, so the flag is set on the instance held in queueItems
            // even if the list's selected object is a different instance.
            monitorUI.queueItems.FirstOrDefault(itm => itm.ItemID == itemID).IsSelected = true;

            monitorUI.miHandlers.miDeleteSelected_Click(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Edits a copy of one item in a modal ItemWindow and writes it back only if the user
        /// applies.
        /// </summary>
        public void cmiEditItem_Click (object sender, RoutedEventArgs e)
        {
            QueueItem itemCopy = new QueueItem();
            QueueItem itemToEdit = null;
            // A Button edits the first item flagged IsSelected. A MenuItem prefers the list's
            // selection and falls back to the first flagged item. Any other sender leaves
            // itemToEdit null, and the method returns.
            if (sender is Button)
            {
                itemToEdit = monitorUI.queueItems.Where(i => i.IsSelected).FirstOrDefault();
            }
            if(sender is MenuItem)
            {
                if (monitorUI.lvCalls.SelectedItem != null)
                    itemToEdit = (QueueItem)monitorUI.lvCalls.SelectedItem;
                else
                    itemToEdit = monitorUI.queueItems.Where(i => i.IsSelected).FirstOrDefault();
            }
            if (itemToEdit != null)
            {
                itemCopy = new QueueItem();
                itemToEdit.CopyToInstance(itemCopy, false);
            }
            else
                return;

            // When the item's queue is not running or there is no queue, the dialog shows the
            // configured try count, not the remaining one. For example, an item with 1 try left of
            // an original 3 opens with 3.
            if (itemToEdit.Queue?.State != QueueStates.RUNNING)
                itemCopy.QueueItemOptions.Tries = itemToEdit.QueueItemOptions.OriginalTries;

            ItemWindow winItm = new ItemWindow(itemCopy, monitorUI, true);

            winItm.ShowDialog();
            // Applied is read after ShowDialog returns. The dialog blocks, so the copy holds the
            // user's final values here.
            if (winItm.Applied)
            {
                Jqueue jmData = new Jqueue { Header = Jheaders.JQUEUE_ITEMS_EDITED, CLIENTID = MonitorUI.RuntimeClientID };

                // Writes the copy back into the live item with the same ItemID and stores that
                // live item in the sender's Tag. The outgoing message list is created here only
                // when a websocket client exists.
                for (int ix = 0; ix < monitorUI.queueItems.Count; ix++)
                {
                    if (monitorUI.queueItems[ix].ItemID == itemCopy.ItemID)
                    {
                        itemCopy.CopyToInstance(monitorUI.queueItems[ix], false);

                        if (sender is MenuItem)
                            ((MenuItem)sender).Tag = monitorUI.queueItems[ix];
                        if (sender is Button)
                            ((Button)sender).Tag = monitorUI.queueItems[ix];

                        if (monitorUI.wsClient != null)
                        {
                            jmData.ITEMS = new List<QueueItem>();
                            jmData.ITEMS.Add(itemCopy);
                        }
                        break;
                    }
                }

                var selectedProps = false;

                // ApplyToSelected runs at most once, and only if some item is flagged. Its result
                // decides whether the edited settings are copied onto every selected item in the
                // next loop.
                for (int ix = 0; ix < monitorUI.queueItems.Count; ix++)
                {
                    if (monitorUI.queueItems[ix].IsSelected)
                    {
                        if (Utilities.ApplyToSelected(monitorUI))
                            selectedProps = true;
                        break;
                    }
                }

                // Every item sharing the edited item's scenario takes its MinListenedPercent. With
                // a client present, each changed item is added to the message, and a selected item
                // can be added a second time by the next branch.
                for (int ix = 0; ix < monitorUI.queueItems.Count; ix++)
                {
                    if (monitorUI.queueItems[ix].QueueItemOptions.ScenarioName == itemCopy.QueueItemOptions.ScenarioName)
                    {
                        if (monitorUI.queueItems[ix].QueueItemOptions.MinListenedPercent != itemCopy.QueueItemOptions.MinListenedPercent)
                        {
                            monitorUI.queueItems[ix].QueueItemOptions.MinListenedPercent = itemCopy.QueueItemOptions.MinListenedPercent;
                            if (monitorUI.wsClient != null)
                                jmData.ITEMS.Add(monitorUI.queueItems[ix]);
                        }
                    }

                    // Copies the editable settings, including tries, ring time, prefixes, scenario
                    // and priority, onto all selected items when ApplyToSelected agreed.
                    if (selectedProps && monitorUI.queueItems[ix].IsSelected)
                    {
                        monitorUI.queueItems[ix].QueueItemOptions.MinListenedPercent = itemCopy.QueueItemOptions.MinListenedPercent;
                        monitorUI.queueItems[ix].QueueItemOptions.OriginalTries = itemCopy.QueueItemOptions.OriginalTries;
                        monitorUI.queueItems[ix].QueueItemOptions.Tries = itemCopy.QueueItemOptions.Tries;
                        monitorUI.queueItems[ix].QueueItemOptions.RingTime = itemCopy.QueueItemOptions.RingTime;
                        monitorUI.queueItems[ix].QueueItemOptions.RepeatPauseTime = itemCopy.QueueItemOptions.RepeatPauseTime;
                        monitorUI.queueItems[ix].QueueItemInfo.Group = itemCopy.QueueItemInfo.Group;
                        monitorUI.queueItems[ix].QueueItemInfo.Prefix = itemCopy.QueueItemInfo.Prefix;
                        monitorUI.queueItems[ix].QueueItemCall.Prefix = itemCopy.QueueItemCall.Prefix;
                        monitorUI.queueItems[ix].QueueItemOptions.ScenarioName = itemCopy.QueueItemOptions.ScenarioName;
                        monitorUI.queueItems[ix].QueueItemInfo.Priority = itemCopy.QueueItemInfo.Priority;

                        if (monitorUI.wsClient != null)
                            jmData.ITEMS.Add(monitorUI.queueItems[ix]);
                    }
                }

                // The edit message is sent only while MonitorUI reports a connection, and the save
                // prompt follows either way.
                if (monitorUI.IsConnected)
                    monitorUI.wsClient.ws?.Send(jmData.SerializeObjectNoCache());

                Utilities.ConfirmSaveFile(monitorUI);
            }
            else
            {
                // On cancel the Tag is cleared, so the sender no longer references an item.
                if (sender is MenuItem)
                    ((MenuItem)sender).Tag = null;
                if (sender is Button)
                    ((Button)sender).Tag = null;
            }
            // Refreshes the default view of queueItems so the list redraws values that were
            // changed in place.
            ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(monitorUI.queueItems);
            view.Refresh();
        }

        /// <summary>
        /// Creates an item with default settings, lets the user fill it in, and appends it to the
        /// queue. It is added only if the dialog was applied and at least one phone string was
        /// entered.
        /// </summary>
        public void cmiAddItem_Click (object sender, RoutedEventArgs e)
        {
            QueueItem itemNew = new QueueItem
            {
                QueueItemStart = DateTime.Now,
                QueueItemState = QueueItemStates.IDLE,
                QueueItemAction = QueueItemActions.ITEM_UNDEF,
                ItemID = Guid.NewGuid()
            };
            
            // Defaults are priority 5, group "GROUP 0", prefix "9", 30 ring time, 600 repeat
            // pause, 3 tries and 70 percent minimum listened.
            itemNew.QueueItemInfo = new QueueItemInfo(itemNew) { Priority = 5, Group = "GROUP 0", CalleeName = string.Empty, Prefix = "9", ItemPhonesString = string.Empty, VariablesString = string.Empty };
            itemNew.QueueItemOptions = new QueueItemOptions(itemNew) { RingTime = 30, RepeatPauseTime = 600, Tries = 3, MinListenedPercent = 70d };
            
            ItemWindow itemw = new ItemWindow(itemNew, monitorUI, false);

            itemw.ShowDialog();
            if (!itemw.Applied)
                return;
            if (!string.IsNullOrEmpty(itemNew.QueueItemInfo.ItemPhonesString))
            {

                // New items go to the end. With 4 items the new one gets OrderNumber 5.
                itemNew.OrderNumber = monitorUI.queueItems.Count + 1;
                monitorUI.queueItems.Add(itemNew);
                Utilities.ConfirmSaveFile(monitorUI);

                // When the socket is alive, subscribes the one-shot acknowledge handler before
                // sending the QUEUE_STATE request so the reply can be caught.
                if (monitorUI.wsClient != null && monitorUI.wsClient.ws != null && monitorUI.wsClient.ws.IsAlive)
                {
                    var jAck = new Jrequest { Header = Jheaders.JREQUEST, REQUEST = "QUEUE_STATE", REQUESTOBJECT = "START_QUEUE", CLIENTID = MonitorUI.RuntimeClientID };
                    PrivoLor.WebSockets.MessageProcessor.MessageHandler.EventRequestAcknowledgeReceived += MessageHandler_EventRequestAcknowledgeReceived;

                    monitorUI.wsClient.ws.Send(JsonConvert.SerializeObject(jAck));

                    // Blocks the calling thread for up to 3000 ms until the acknowledge handler
                    // signals. On timeout, StartAdded uses whatever IsQueueRunning held before.
                    waitQueueState = new AutoResetEvent(false);
                    waitQueueState.WaitOne(3000);

                    StartAdded(itemNew);
                }

                // If the list is not yet bound, removes any filter and binds it to queueItems so
                // the new item appears.
                if (monitorUI.lvCalls.ItemsSource == null)
                {
                    monitorUI.lvCalls.Items.Filter = null;
                    monitorUI.lvCalls.ItemsSource = monitorUI.queueItems;
                }
                if (monitorUI.lvCalls.Items.Count > 0)
                {
                    // Sorts by OrderNumber ascending and scrolls to the last row, which shows the
                    // item just appended.
                    CollectionView view = (CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(monitorUI.lvCalls.ItemsSource);
                    view.SortDescriptions.Add(new SortDescription("OrderNumber", ListSortDirection.Ascending));
                    monitorUI.lvCalls.ScrollIntoView(monitorUI.lvCalls.Items[monitorUI.lvCalls.Items.Count - 1]);
                }
            }
        }

        /// <summary>
        /// Adds a copy of sourceItem as a fresh item. The item gets a new ItemID, its tries reset
        /// to the original count and its summary attempts set to 0.
        /// </summary>
        public void cmiAddClonedItem_Click (object sender, RoutedEventArgs e, QueueItem sourceItem)
        {
            QueueItem itemNew = new QueueItem();
            sourceItem.CopyToInstance(itemNew, false);

            itemNew.QueueItemOptions.Tries = sourceItem.QueueItemOptions.OriginalTries;
            itemNew.QueueItemInfo.SummaryAttempts = 0;
            itemNew.ItemID = Guid.NewGuid();

            // Phones and callee name are blanked, so the clone is added only if the user enters
            // new numbers. The dialog's Applied flag is not checked here.
            itemNew.QueueItemInfo.ItemPhonesString = string.Empty;
            itemNew.QueueItemInfo.CalleeName = string.Empty;

            ItemWindow itemw = new ItemWindow(itemNew, monitorUI, false);
            itemw.ShowDialog();

            if (!string.IsNullOrEmpty(itemNew.QueueItemInfo.ItemPhonesString))
            {

                itemNew.OrderNumber = monitorUI.queueItems.Count + 1;
                monitorUI.queueItems.Add(itemNew);
                Utilities.ConfirmSaveFile(monitorUI);

                // Same queue-state handshake, binding and scrolling as in cmiAddItem_Click.
                if (monitorUI.wsClient != null && monitorUI.wsClient.ws != null && monitorUI.wsClient.ws.IsAlive)
                {
                    var jAck = new Jrequest { Header = Jheaders.JREQUEST, REQUEST = "QUEUE_STATE", REQUESTOBJECT = "START_QUEUE", CLIENTID = MonitorUI.RuntimeClientID };
                    PrivoLor.WebSockets.MessageProcessor.MessageHandler.EventRequestAcknowledgeReceived += MessageHandler_EventRequestAcknowledgeReceived;

                    monitorUI.wsClient.ws.Send(JsonConvert.SerializeObject(jAck));

                    waitQueueState = new AutoResetEvent(false);
                    waitQueueState.WaitOne(3000);

                    StartAdded(itemNew);
                }

                if (monitorUI.lvCalls.ItemsSource == null)
                {
                    monitorUI.lvCalls.Items.Filter = null;
                    monitorUI.lvCalls.ItemsSource = monitorUI.queueItems;
                }
                if (monitorUI.lvCalls.Items.Count > 0)
                {
                    CollectionView view = (CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(monitorUI.lvCalls.ItemsSource);
                    view.SortDescriptions.Add(new SortDescription("OrderNumber", ListSortDirection.Ascending));
                    monitorUI.lvCalls.ScrollIntoView(monitorUI.lvCalls.Items[monitorUI.lvCalls.Items.Count - 1]);
                }
            }
        }

        /// <summary>
        /// Offers to start a newly added item, but only when the last acknowledge said the queue is
        /// running. On Yes it sends a JQUEUE_START message holding just that item.
        /// </summary>
        void StartAdded (QueueItem item)
        {
            if (IsQueueRunning)
            {
                // The dialog defaults to No, so dismissing it does not start the item.
                if (System.Windows.MessageBox.Show(Application.Current.FindResource("askStartItem").ToString(), Application.Current.FindResource("START").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                {
                    Jqueue jData = new Jqueue { Header = Jheaders.JQUEUE_START, CLIENTID = MonitorUI.RuntimeClientID };
                    jData.ITEMS = new List<QueueItem>();
                    jData.ITEMS.Add(item);
                    monitorUI.wsClient.ws?.Send(JsonConvert.SerializeObject(jData));
                }
            }
        }

        /// <summary>
        /// Sends a copy of the given items as a JQUEUE_ITEMS_REMOVED message, but only while
        /// IsQueueRunning is true.
        /// </summary>
        void RemoveItemsFromQueue (ObservableCollection<QueueItem> items)
        {
            if (IsQueueRunning)
            {
                Jqueue jData = new Jqueue { Header = Jheaders.JQUEUE_ITEMS_REMOVED, CLIENTID = MonitorUI.RuntimeClientID };
                jData.ITEMS = new List<QueueItem>(items);
                monitorUI.wsClient.ws?.Send(JsonConvert.SerializeObject(jData));
            }
        }

        /// <summary>
        /// Asks the server to stop the list's selected item. If the free-call-managers label starts
        /// with "FINALIZED", it only shows the queue-empty message.
        /// </summary>
        public void cmiStopItem_Click (object sender, RoutedEventArgs e)
        {
            QueueItem item = (QueueItem)monitorUI.lvCalls.SelectedItem;
            if (item != null)
            {
                if (monitorUI.lblFreeCallManagers.Content.ToString().StartsWith("FINALIZED"))
                {
                    System.Windows.MessageBox.Show(Application.Current.FindResource("queueIsEmpty").ToString(), Application.Current.FindResource("StopItem").ToString().ToUpper(), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                else
                {
                    Jqueue jData = new Jqueue { Header = Jheaders.JQUEUE_ITEM_STOP, CLIENTID = MonitorUI.RuntimeClientID };
                    jData.ITEMS = new List<QueueItem>();
                    // The item is flagged IsSelected before being serialized, so the flag goes out
                    // with the message.
                    item.IsSelected = true;
                    jData.ITEMS.Add(item);
                    monitorUI.wsClient.ws?.Send(JsonConvert.SerializeObject(jData));
                }
            }
        }

        /// <summary>
        /// Like cmiStopItem_Click but sends JQUEUE_ITEM_STOPSUCCESSFUL, asking the server to stop
        /// the item as successful.
        /// </summary>
        public void CmiStopItemAsSuccessful_Click (object sender, RoutedEventArgs e)
        {
            QueueItem item = (QueueItem)monitorUI.lvCalls.SelectedItem;
            if (item != null)
            {
                if (monitorUI.lblFreeCallManagers.Content.ToString().StartsWith("FINALIZED"))
                {
                    System.Windows.MessageBox.Show(Application.Current.FindResource("queueIsEmpty").ToString(), Application.Current.FindResource("StopItem").ToString().ToUpper(), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                else
                {
                    Jqueue jData = new Jqueue { Header = Jheaders.JQUEUE_ITEM_STOPSUCCESSFUL, CLIENTID = MonitorUI.RuntimeClientID };
                    jData.ITEMS = new List<QueueItem>();
                    item.IsSelected = true;
                    jData.ITEMS.Add(item);
                    monitorUI.wsClient.ws?.Send(JsonConvert.SerializeObject(jData));
                }
            }
        }

        /// <summary>
        /// Asks the server to start the selected item, with the same "FINALIZED" guard as the stop
        /// handlers.
        /// </summary>
        public void cmiStartItem_Click (object sender, RoutedEventArgs e)
        {
            QueueItem item = (QueueItem)monitorUI.lvCalls.SelectedItem;
            if (item != null)
            {
                if (monitorUI.lblFreeCallManagers.Content.ToString().StartsWith("FINALIZED"))
                {
                    System.Windows.MessageBox.Show(Application.Current.FindResource("queueIsEmpty").ToString(), Application.Current.FindResource("StartItem").ToString().ToUpper(), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                else
                {
                    Jqueue jData = new Jqueue { Header = Jheaders.JQUEUE_ITEM_START, CLIENTID = MonitorUI.RuntimeClientID };
                    jData.ITEMS = new List<QueueItem>();
                    item.IsSelected = true;
                    jData.ITEMS.Add(item);
                     monitorUI.wsClient.ws?.Send(JsonConvert.SerializeObject(jData));
                }
            }
        }

        /// <summary>
        /// Sends a reset for the selected item. Unlike start and stop, there is no "FINALIZED"
        /// check.
        /// </summary>
        public void cmiRestartItem_Click (object sender, RoutedEventArgs e)
        {
            QueueItem item = (QueueItem)monitorUI.lvCalls.SelectedItem;
            if (item != null)
            {
                Jqueue jData = new Jqueue { Header = Jheaders.JQUEUE_ITEM_RESET, CLIENTID = MonitorUI.RuntimeClientID };
                jData.ITEMS = new List<QueueItem>();
                item.IsSelected = true;
                jData.ITEMS.Add(item);

                // The last entry is the item just added, so this zeroes SummaryAttempts on the
                // live item as well as in the message.
                jData.ITEMS.LastOrDefault().QueueItemInfo.SummaryAttempts = 0;
                monitorUI.wsClient.ws?.Send(JsonConvert.SerializeObject(jData));
            }
        }

        /// <summary>
        /// Reply to the QUEUE_STATE request sent by add or clone. It unsubscribes first so each
        /// subscription handles a single reply.
        /// </summary>
        private void MessageHandler_EventRequestAcknowledgeReceived (Jrequest jrequestAck)
        {
            PrivoLor.WebSockets.MessageProcessor.MessageHandler.EventRequestAcknowledgeReceived -= MessageHandler_EventRequestAcknowledgeReceived;

            if (jrequestAck.REQUESTARGS != null && jrequestAck.REQUESTARGS.Count > 0)
            {
                // Only the first argument counts, compared without case, so "True" or "TRUE" mean
                // running. An acknowledge with no arguments never signals, and the waiter times
                // out after 3000 ms.
                IsQueueRunning = jrequestAck.REQUESTARGS[0].ToLower() == "true";
                waitQueueState.Set();
            }
        }
    }
}
