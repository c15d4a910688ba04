/*
 * Handles context-menu commands on the queue items of a QueueTest window, holding that window to
 * reach its list view lvCalls and its core's QueueItems collection. Delete asks for confirmation,
 * then removes the selected item from the collection and refreshes its default view. Edit opens a
 * modeless ItemWindow on the current selection. Add builds a new item with default info and
 * options, shows it in a modal ItemWindow, and appends it once the window closes.
 */
using GlobalTypes.Queue;
using GlobalTypes.Queue.Item;

using OCM_Manager.Subforms;

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Collections.Generic;

namespace OCM_Manager
{
    public class CMI_Handlers
    {
        QueueTest queueTestUI;
        public CMI_Handlers(QueueTest monitorUI)
        {
            this.queueTestUI = monitorUI;
        }
        public void cmiDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            // The ID is read before the prompt and is not used afterwards; the handler returns if
            // nothing is selected.
            if (queueTestUI.lvCalls.SelectedItem == null) return;
            Guid delItemGuid = ((QueueItem)queueTestUI.lvCalls.SelectedItem).ItemID;

            // The prompt text and caption come from the application resources that App.language
            // loads, so they follow the current language; FindResource throws if a key is missing.
            if (MessageBox.Show(App.Current.FindResource("ConfirmDelete").ToString(), App.Current.FindResource("Delete").ToString().ToUpper(), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }
            else
            {
                queueTestUI.xCore.QueueItems.Remove((QueueItem)queueTestUI.lvCalls.SelectedItem);
                // The default view is refreshed so the bound list shows the removal.
                ICollectionView view = CollectionViewSource.GetDefaultView(queueTestUI.xCore.QueueItems);
                view.Refresh();
            }
        }

        public void cmiEditItem_Click(object sender, RoutedEventArgs e)
        {
            ItemWindow itemwin = new ItemWindow((QueueItem)queueTestUI.lvCalls.SelectedItem);
            itemwin.Show();
        }
        public void cmiAddItem_Click(object sender, RoutedEventArgs e)
        {
            QueueItem qItem = new QueueItem
            {
                QueueItemState = GlobalTypes.Queue.Item.QueueItemStates.EMPTY,
                QueueItemAction = GlobalTypes.Queue.Item.QueueItemActions.NONE,
                ItemID = Guid.NewGuid()
            };

            // Info and options are created with a reference to their owning item, with priority 0
            // and group "GROUP 0".
            qItem.QueueItemInfo = new QueueItemInfo(qItem) { Priority = 0, Group = "GROUP 0" };
            qItem.QueueItemOptions = new QueueItemOptions(qItem) { RingTime = 30, RepeatPauseTime = 600, Tries = 5, MinListenedPercent = 0.8 };

            ItemWindow itemwin = new ItemWindow(qItem);
            // ShowDialog blocks until the window closes, and the item is added afterwards whatever
            // the dialog result.
            itemwin.ShowDialog();
            queueTestUI.xCore.QueueItems.Add(qItem);
        }
        public void cmiPauseItem_Click(object sender, RoutedEventArgs e)
        {

        }
        public void cmiResumeItem_Click(object sender, RoutedEventArgs e)
        {

        }
        public void cmiRestartItem_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
