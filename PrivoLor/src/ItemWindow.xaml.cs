/*
 * Edits one queue item in a dialog. The constructor copies the item's info and options into text
 * boxes and fills the scenario box from the local scenarios. Apply parses every numeric field
 * before writing anything back, so a bad value leaves the item untouched. Applied tells the caller
 * whether the edit took effect.
 */
using GlobalTypes.Queue.Item;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace PrivoLor
{
    /// <summary>
    /// Adds, clones or edits one queue item. The item is changed only by Apply; Cancel leaves it as it was.
    /// </summary>
    public partial class ItemWindow : Window
    {
        private QueueItem item;

        public bool Applied { get; private set; }

        public ItemWindow(QueueItem item, MonitorUI owner, bool isEdit)
        {
            InitializeComponent();
            this.item = item;
            Owner = owner;
            Title = Utilities.GetLogMessage(isEdit ? "Edit" : "Add", true);

            tbxCallee.Text = item.QueueItemInfo.CalleeName;
            tbxPhones.Text = item.QueueItemInfo.ItemPhonesString;
            tbxGroup.Text = item.QueueItemInfo.Group;
            tbxPriority.Text = item.QueueItemInfo.Priority.ToString();
            tbxPrefix.Text = item.QueueItemInfo.Prefix;
            tbxRingTime.Text = item.QueueItemOptions.RingTime.ToString();
            tbxRepeatTime.Text = item.QueueItemOptions.RepeatPauseTime.ToString();
            tbxTries.Text = item.QueueItemOptions.Tries.ToString();
            tbxOriginalTries.Text = item.QueueItemOptions.OriginalTries.ToString();
            // The percent is shown with the invariant culture, so it uses a dot. Apply also
            // accepts a comma by replacing it before parsing, so "12,5" becomes 12.5.
            tbxMinListened.Text = item.QueueItemOptions.MinListenedPercent.ToString(CultureInfo.InvariantCulture);
            foreach (string scenario in FileExchanger.GetLocalScenarios())
                cmbxScenario.Items.Add(scenario);
            cmbxScenario.Text = item.QueueItemOptions.ScenarioName;
            tbxVariables.Text = item.QueueItemInfo.VariablesString;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            int priority, ringTime, repeatTime, tries, originalTries;
            double minListened;
            // All six numbers must parse. The first failure shows a message and returns with
            // nothing written to the item.
            if (!TryInt(tbxPriority, out priority) || !TryInt(tbxRingTime, out ringTime) || !TryInt(tbxRepeatTime, out repeatTime)
                || !TryInt(tbxTries, out tries) || !TryInt(tbxOriginalTries, out originalTries)
                || !double.TryParse(tbxMinListened.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out minListened))
            {
                MessageBox.Show(this, Utilities.GetLogMessage("IncorrectParams", true), Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            item.QueueItemInfo.CalleeName = tbxCallee.Text;
            item.QueueItemInfo.ItemPhonesString = tbxPhones.Text;
            item.QueueItemInfo.Group = tbxGroup.Text;
            item.QueueItemInfo.Priority = priority;
            item.QueueItemInfo.Prefix = tbxPrefix.Text;
            // When the item has call data, its prefix gets the same value as the item info.
            if (item.QueueItemCall != null) item.QueueItemCall.Prefix = tbxPrefix.Text;
            item.QueueItemOptions.RingTime = ringTime;
            item.QueueItemOptions.RepeatPauseTime = repeatTime;
            item.QueueItemOptions.OriginalTries = originalTries;
            item.QueueItemOptions.Tries = tries;
            item.QueueItemOptions.MinListenedPercent = minListened;
            item.QueueItemOptions.ScenarioName = cmbxScenario.Text;
            item.QueueItemInfo.VariablesString = tbxVariables.Text;

            // Applied is set only here, so a window closed any other way leaves it false.
            Applied = true;
            Close();
        }

        private static bool TryInt(TextBox textBox, out int value)
        {
            // Surrounding spaces are trimmed before parsing. On failure, int.TryParse sets value
            // to 0 and returns false.
            return int.TryParse(textBox.Text.Trim(), out value);
        }
    }
}
