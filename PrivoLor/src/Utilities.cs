using System;
using System.Windows;
using System.Windows.Threading;

namespace PrivoLor
{
    public static class Utilities
    {
        /// <summary>
        /// The localized text of the key (the key itself when no resource has that name), led by the
        /// time for a log line; withoutTime gives the bare text to put inside a sentence.
        /// </summary>
        public static string GetLogMessage(string key, bool withoutTime = false)
        {
            string text = Application.Current?.TryFindResource(key ?? string.Empty)?.ToString() ?? key;
            return withoutTime ? text : DateTime.Now.ToString("HH:mm:ss") + "  " + text;
        }

        /// <summary>
        /// Runs the action on the thread that owns the object, at once when the caller is that thread.
        /// </summary>
        public static void DoOnUIThread(this DispatcherObject dispatcherObject, Action action)
        {
            if (dispatcherObject.Dispatcher.CheckAccess())
                action();
            else
                dispatcherObject.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Asks whether the options just edited go to the selected items too.
        /// </summary>
        public static bool ApplyToSelected(MonitorUI monitorUI)
        {
            return MessageBox.Show(monitorUI, GetLogMessage("applyToSelected", true), GetLogMessage("Edit", true),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Offers to save the changed list to the queue file it came from (or to a new one).
        /// </summary>
        public static void ConfirmSaveFile(MonitorUI monitorUI)
        {
            if (MessageBox.Show(monitorUI, GetLogMessage("saveChanges", true), GetLogMessage("Save", true),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                monitorUI.miHandlers.miSave_Click(null, null);
            }
        }
    }
}
