using GlobalTypes;
using GlobalTypes.Configurations.Users;
using GlobalTypes.Interaction;
using GlobalTypes.Queue;
using GlobalTypes.Queue.Item;
using GlobalTypes.Queue.Queue;
using LaNet.TCP.TcpConsole;
using SyroNix;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data.OleDb;
using System.Linq;
using System.ServiceProcess;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using CallManager;
using Call = GlobalTypes.Call;

namespace SyroNix
{
    /// <summary>
    /// Applies client requests to add, remove and update queue items, and records each action as
    /// the queue manager's last user action.
    /// </summary>
    public class ItemsCRUD
    {
        private Core core;

       public ItemsCRUD(Core core)
        {
            this.core = core;
        }

        public void AddItem(List<QueueItem> receivedItems, string userName = "", string clientIP = "")
        {
            // Items are added only while the queue already holds items. A request against an empty
            // queue is dropped without any notice.
            if (core.QueueItems.Count > 0) //Start queue from main interface
            {
                foreach (QueueItem receivedItem in receivedItems)
                {
                    QueueItem item2add = new QueueItem();
                    // IsSelected is set on the received item before copying, so the copy arrives
                    // selected.
                    receivedItem.IsSelected = true;
                    receivedItem.CopyToInstance(item2add);
                    // Order numbers continue from the current count. For example, 3 items present
                    // gives 4, then 5 for the next.
                    item2add.OrderNumber = core.QueueItems.Count + 1;
                    item2add.QueueItemCall.CallState = Call.CallStates.Idle;
                    item2add.QueueItemCall.AccountName = string.Empty;
                    core.QueueItems.Add(item2add);
                    core.UserAddedItemHandler(item2add, new PropertyChangedEventArgs("USER"));
                    core.queueManager.UserAction = new UserAction()
                    {
                        User = userName,
                        UserIp = clientIP,
                        Action = "added an item",
                        AffectedItems = receivedItem.QueueItemInfo.CalleeName
                    };
                    core.queueManager.UserActionString = $"User({userName}) has added an item: {receivedItem.QueueItemInfo.CalleeName}";
                    item2add.Queue = new QueueData();
                    item2add.Queue.QueueName = core.queueData.QueueName;
                    item2add.Queue.QueueID = core.queueData.QueueID;
                    item2add.EventItemStateChanged += core.ItemChangedItsStateHandler;
                    core.startStopOperations.StartItem(item2add);
                }

                // When items outnumber call managers, adds one manager per received item, not just
                // enough to close the gap.
                if (core.QueueItems.Count > core.ActiveCallManagers.Count)
                {
                    core.AddActiveManagers(receivedItems.Count);
                }
            }

        }


        public void DeleteItem(List<QueueItem> receivedItems, string userName = "", string clientIP = "")
        {
            foreach (QueueItem receivedItem in receivedItems)
            {
                // Searches from the end so that RemoveAt does not shift entries still to be
                // checked. Only the first match is removed per received item.
                for (int i = core.QueueItems.Count - 1; i >= 0; i--)
                {
                    if (core.QueueItems[i].ItemID == receivedItem.ItemID)
                    {
                        core.QueueItems[i].IsDeleted = true;
                        receivedItem.IsDeleted = true;
                        // The report row is updated while the item still carries IsDeleted, and
                        // before the item leaves the list.
                        core.xlsxReport?.UpdateValues(core.QueueItems[i]);
                        core.QueueItems[i].EventItemStateChanged -= core.ItemChangedItsStateHandler;
                        core.startStopOperations.StopItem(core.QueueItems[i]);
                        core.QueueItems.RemoveAt(i);
                        core.UserRemovedItemdHandler(receivedItem, new PropertyChangedEventArgs("USER"));
                        core.queueManager.UserAction = new UserAction()
                        {
                            User = userName,
                            UserIp = clientIP,
                            Action = "removed an item",
                            AffectedItems = receivedItem.QueueItemInfo.CalleeName
                        };
                        core.queueManager.UserActionString = $"User({userName}) has removed an item: {receivedItem.QueueItemInfo.CalleeName}";
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The bulk version pauses the queue timer and loop for the whole removal and raises a
        /// single notice and user action for the batch. Unlike DeleteItem, it leaves the item's
        /// state-change handler attached.
        /// </summary>
        public void DeleteItems(List<QueueItem> receivedItems, string userName = "", string clientIP = "")
        {
            if(core.queueManager.IsRunning) core.queueManager.PauseQ_Timer();
            string affectedItems = string.Empty;
            core.queueManager.IsLoopPaused = true;
            foreach (QueueItem receivedItem in receivedItems)
            {
                for (int i = core.QueueItems.Count - 1; i >= 0; i--)
                {
                    if (core.QueueItems[i].ItemID == receivedItem.ItemID)
                    {
                        core.QueueItems[i].IsDeleted = true;
                        core.xlsxReport?.UpdateValues(core.QueueItems[i]);
                        receivedItem.IsDeleted = true;
                        affectedItems += core.QueueItems[i].QueueItemInfo.CalleeName + "; ";
                        core.startStopOperations.StopItem(core.QueueItems[i]);
                        core.QueueItems.RemoveAt(i);
                        break;
                    }
                }
            }
            core.queueManager.IsLoopPaused = false;
            if(core.queueManager.IsRunning)
                core.queueManager.ResumeQ_Timer();
            core.queueManager.UserAction = new UserAction()
            {
                User = userName,
                UserIp = clientIP,
                Action = $"removed {receivedItems.Count.ToString()} items",
                AffectedItems = affectedItems.TrimEnd(' ').TrimEnd(';')
            };
            core.queueManager.UserActionString = $"User({userName}) has removed {receivedItems.Count.ToString()} items: {affectedItems.TrimEnd(' ').TrimEnd(';')}";
            core.UserRemovedItemdHandler(receivedItems, new PropertyChangedEventArgs("USER"));
        }

        public void UpdateItem(List<QueueItem> receivedItems, string userName = "", string clientIP = "")
        {
            if (core.queueManager.IsRunning) core.queueManager.PauseQ_Timer();
            foreach (QueueItem receivedItem in receivedItems)
            {
                for (int i = 0; i < core.QueueItems.Count; i++)
                {
                    if (receivedItem.ItemID == core.QueueItems[i].ItemID)
                    {
                        // With the priority unchanged, the item is updated in place. With a new
                        // priority, it is dequeued, updated, marked Queued and enqueued again, so
                        // its place follows the new priority.
                        if (receivedItem.QueueItemInfo.Priority == core.QueueItems[i].QueueItemInfo.Priority)
                        {
                            receivedItem.CopyToInstance(core.QueueItems[i], true);
                            core.UserUpdatedItemHandler(core.QueueItems[i], new PropertyChangedEventArgs("USER"));
                        }
                        else // prioritychanged
                        {
                            core.queueManager.DequeueItem(core.QueueItems[i], true);
                            receivedItem.CopyToInstance(core.QueueItems[i], true);
                            core.QueueItems[i].QueueItemState = QueueItemStates.Queued;
                            core.queueManager.EnqueueItem(core.QueueItems[i]);
                        }
                        core.queueManager.UserAction = new UserAction()
                        {
                            User = userName,
                            UserIp = clientIP,
                            Action = "updated an item",
                            AffectedItems = receivedItem.QueueItemInfo.CalleeName
                        };
                        core.queueManager.UserActionString = $"User({userName}) has updated an item: {receivedItem.QueueItemInfo.CalleeName}";
                        break;
                    }
                }
            }
            if (core.queueManager.IsRunning) core.queueManager.ResumeQ_Timer();
        }
    }
}
