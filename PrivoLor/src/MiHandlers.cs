/*
 * Handles the monitor window's menus and buttons: connecting, opening and saving local queue
 * files, sending queues and queue commands to the server over the web socket, server options, list
 * search and paging, and help. Actions bound for the server first check IsOnline and send Jheader,
 * Jqueue, Jrequest or JfileIntent messages stamped with MonitorUI.RuntimeClientID. Loading a queue
 * to the server is a chain of events. LoadQueue asks the file exchanger for scenario delivery, the
 * scenarios handler asks for sounds, and the sounds handler sends the items or offers the file;
 * loadInstruction carries append or replace along that chain. queueFileName ties Open, Save and
 * Save As to one local file, and log lines reach the window through DoOnUIThread.
 */
using GlobalTypes.Configurations;
using GlobalTypes.Interaction;
using GlobalTypes.Queue.Item;
using LaNet.ExtendedTypes;
using LaNet.Utilits;
using Microsoft.Win32;
using PrivoLor.Data;
using PrivoLor.Helpers;
using PrivoLor.WebSockets.MessageProcessor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ObjectToXmlSerialization = GlobalTypes.Configurations.XmlObjectSerialization;

namespace PrivoLor
{
    /// <summary>
    /// The menu and button handlers of the monitor window: connection, local queue files, queue loading and
    /// commands to the server, options, columns, search, paging and help.
    /// </summary>
    public class MiHandlers
    {
        MonitorUI monitorUI;

        /// <summary>
        /// The local queue file shown in the list (empty when the list came from the server or was cleared).
        /// </summary>
        string queueFileName = string.Empty;

        /// <summary>
        /// The stored login is used without the dialog only once, at start.
        /// </summary>
        bool autoLoginDone;

        public MiHandlers(MonitorUI monitorUI)
        {
            this.monitorUI = monitorUI;
        }

        bool IsOnline
        {
            // Each part is checked in order, so a missing client or socket yields false without a
            // null dereference; any socket state other than Open counts as offline.
            get { return monitorUI.wsClient != null && monitorUI.wsClient.ws != null && monitorUI.wsClient.ws.ReadyState == WebSocketSharp.WebSocketState.Open; }
        }

        #region Connection
        public void miConnect_Click(object sender, RoutedEventArgs e)
        {
            // Traced: at start-up the caller passes a null sender, so with useLastLogin set the
            // dialog is hidden once; the flag is then set for good, so later calls, menu clicks
            // included, always show it.
            bool hidden = sender == null && monitorUI.settings.useLastLogin && !autoLoginDone;
            autoLoginDone = true;
            ConnectionWindow connectionWindow = new ConnectionWindow(hidden, monitorUI.settings, monitorUI,
                monitorUI.ActualWidth, monitorUI.ActualHeight, monitorUI.Left, monitorUI.Top);
            connectionWindow.Owner = monitorUI;
            connectionWindow.ShowDialog();
        }

        public void NotConnectedMessage()
        {
            MessageBox.Show(monitorUI, Utilities.GetLogMessage("notConnected", true), Utilities.GetLogMessage("Connection", true),
                MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Asks the server for its queue: the changed items when called by the on-demand timer, the whole queue
        /// (or the last finalized snapshot) otherwise.
        /// </summary>
        public void miShowRunning_Click(object sender, RoutedEventArgs e)
        {
            // Offline, the request is dropped without a message, since the timer also calls this
            // method.
            if (!IsOnline) return;
            Jheader request = new Jheader
            {
                Header = sender is System.Timers.Timer ? Jheaders.GET_CHANGES : Jheaders.GET_CHANGES_FORCE,
                CLIENTID = MonitorUI.RuntimeClientID
            };
            monitorUI.wsClient.Send(request.SerializeObjectNoCache());
        }

        public void SendRestartRequest()
        {
            string url = "http://" + monitorUI.settings.svrIP + ":" + monitorUI.settings.svrPort + "/restartservice";
            // The HTTP call runs on a background thread so the window stays responsive;
            // IsBackground lets the process exit without waiting for it.
            Thread requestThread = new Thread(() =>
            {
                string answer;
                try
                {
                    using (WebClient webClient = new WebClient())
                    {
                        // Signed in as on the web socket: the login and the MD5 of the password.
                        ConnectionArgs args = monitorUI.wsClient.connectionArgs;
                        // The header value is Base64 of "login:" followed by the EnrMD5 result of
                        // the stored password, taken from the web socket's connection arguments.
                        webClient.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(args.SelectedLogin + ":" + EnrMD5.Result(args.Password)));
                        answer = webClient.DownloadString(url);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, network or HTTP, is turned into an "ERROR: " line, so the
                    // thread never ends with an exception.
                    answer = "ERROR: " + ex.Message;
                }
                // Runs on the worker thread, which is why AddLogLine hands the text to the UI
                // thread.
                AddLogLine(answer);
            });
            requestThread.IsBackground = true;
            requestThread.Start();
        }
        #endregion

        #region Local queue files
        public void miOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = QueueFileDialog();
            if (ofd.ShowDialog(monitorUI) != true) return;

            // A null result means the import failed; its reason is read from the static
            // CsvWorker.result.
            BlockingList<QueueItem> items = CsvWorker.ImportQueue(ofd.FileName, monitorUI.serverSettings, false);
            if (items == null)
            {
                MessageBox.Show(monitorUI, CsvWorker.result, Utilities.GetLogMessage("Open", true), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The list now shows a local file, so changes of the server's queue are kept out of it.
            monitorUI.IgnoreServerQueue = true;
            monitorUI.queueItems.Clear();
            int order = 1;
            foreach (QueueItem item in items)
            {
                // order counts every item, so only the items without a number get their 1-based
                // position; for numbers 5, 0, 0 the items end as 5, 2, 3.
                if (item.OrderNumber == 0) item.OrderNumber = order;
                order++;
                monitorUI.queueItems.Add(item);
            }
            queueFileName = ofd.FileName;
            // Any search filter is dropped so every loaded item is visible.
            monitorUI.lvCalls.Items.Filter = null;
            monitorUI.lvCalls.ItemsSource = monitorUI.queueItems;
            monitorUI.lblCurrentQueueNameValue.Content = Path.GetFileNameWithoutExtension(queueFileName);
            // Warns at once if the file names scenarios the server could not use.
            CheckIncorrectScenarioItems();
        }

        public void miSave_Click(object sender, RoutedEventArgs e)
        {
            // With no file yet, Save behaves as Save As.
            if (string.IsNullOrEmpty(queueFileName))
            {
                miSaveAs_Click(sender, e);
                return;
            }
            SaveQueue(queueFileName);
        }

        public void miSaveAs_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog
            {
                Filter = "Excel (*.xlsx)|*.xlsx|CSV (*.csv)|*.csv",
                FileName = string.IsNullOrEmpty(queueFileName) ? "queue.xlsx" : Path.GetFileName(queueFileName)
            };
            if (sfd.ShowDialog(monitorUI) != true) return;
            // The name is changed before saving, so it stays even if SaveQueue then reports an
            // error.
            queueFileName = sfd.FileName;
            SaveQueue(queueFileName);
            monitorUI.lblCurrentQueueNameValue.Content = Path.GetFileNameWithoutExtension(queueFileName);
        }

        void SaveQueue(string fileName)
        {
            try
            {
                // Only the constructor is called; its instance is not kept, and the save goes
                // through the static SaveToCSV.
                new CsvWorker(monitorUI.serverSettings);
                CsvWorker.SaveToCSV(CollectionConverter.ConvertToBlockingList(monitorUI.queueItems), fileName);
                AddLogLine(Utilities.GetLogMessage("Saved", true) + ": " + fileName);
            }
            catch (Exception ex)
            {
                // Save errors are shown in a message box, not written to the log.
                MessageBox.Show(monitorUI, ex.Message, Utilities.GetLogMessage("Save", true), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void miClear_Click(object sender, RoutedEventArgs e)
        {
            monitorUI.queueItems.Clear();
            queueFileName = string.Empty;
            monitorUI.lblCurrentQueueNameValue.Content = string.Empty;
        }

        OpenFileDialog QueueFileDialog()
        {
            // One file at a time, either .xlsx or .csv.
            return new OpenFileDialog { Filter = "Queue (*.xlsx;*.csv)|*.xlsx;*.csv", Multiselect = false };
        }
        #endregion

        #region Queue loading to the server
        public void miLoadCsvAppend_Click(object sender, RoutedEventArgs e)
        {
            SelectAndLoadQueue(Jinstructions.append);
        }

        public void miLoadCsvReplace_Click(object sender, RoutedEventArgs e)
        {
            SelectAndLoadQueue(Jinstructions.replace);
        }

        void SelectAndLoadQueue(Jinstructions instruction)
        {
            // Checked before the dialog so no file is chosen while offline.
            if (!IsOnline) { NotConnectedMessage(); return; }
            OpenFileDialog ofd = QueueFileDialog();
            if (ofd.ShowDialog(monitorUI) != true) return;
            LoadQueue(ofd, instruction);
        }

        /// <summary>
        /// Set by LoadQueue and read later in the sounds handler; a second load started before the
        /// first finishes changes it for both.
        /// </summary>
        Jinstructions loadInstruction;

        /// <summary>
        /// Sends the scenarios the server lacks, then the sounds the queue's wav based scenarios name, then the
        /// queue: to replace the server's queue the file goes as the server's queue file (Queue\q.csv or q.xlsx,
        /// which the server loads, and starts when its settings say so); to append, the file's items are added
        /// to the server's queue.
        /// </summary>
        void LoadQueue(OpenFileDialog ofd, Jinstructions instruction)
        {
            loadInstruction = instruction;
            // The sound list is built from the local file and passed to the file exchanger, which
            // hands it back to the event handlers with the dialog.
            List<string> soundFiles = SoundsToSendChecker.GetFilesFromWavBasedScenarios(ofd.FileName, monitorUI);
            AddLogLine(Utilities.GetLogMessage("QueueLoading", true) + ": " + Path.GetFileName(ofd.FileName));
            monitorUI.fileExchanger.EventScenariosSent -= FileExchanger_EventScenariosSent;
            // Removing before adding leaves at most one subscription even if a load is started
            // again before the event fires.
            monitorUI.fileExchanger.EventScenariosSent += FileExchanger_EventScenariosSent;
            monitorUI.fileExchanger.DelayedScenarosDelivery(soundFiles, ofd);
        }

        private void FileExchanger_EventScenariosSent(OpenFileDialog ofd, List<string> soundFiles)
        {
            // Each handler unsubscribes itself, so one delivery moves the chain forward only once.
            monitorUI.fileExchanger.EventScenariosSent -= FileExchanger_EventScenariosSent;
            monitorUI.fileExchanger.EventSoundsSent -= FileExchanger_EventSoundsSent;
            monitorUI.fileExchanger.EventSoundsSent += FileExchanger_EventSoundsSent;
            monitorUI.fileExchanger.DelayedSoundsDelivery(soundFiles, ofd);
        }

        private void FileExchanger_EventSoundsSent(OpenFileDialog ofd, List<string> soundFiles)
        {
            monitorUI.fileExchanger.EventSoundsSent -= FileExchanger_EventSoundsSent;
            // The connection may have dropped while files were delivered; then nothing is sent.
            if (!IsOnline) return;
            FileInfo fileInfo = new FileInfo(ofd.FileName);
            if (loadInstruction == Jinstructions.append)
            {
                BlockingList<QueueItem> items = CsvWorker.ImportQueue(ofd.FileName, monitorUI.serverSettings, false);
                // An import that fails or has no items stops the append, with CsvWorker.result and
                // the file name in the log.
                if (items == null || items.Count == 0)
                {
                    AddLogLine("ERROR: " + CsvWorker.result + " " + fileInfo.Name);
                    return;
                }
                // Append sends the parsed items themselves as edited items, with the source file's
                // name.
                Jqueue jqueue = new Jqueue { Header = Jheaders.JQUEUE_ITEMS_EDITED, CLIENTID = MonitorUI.RuntimeClientID, FILE = fileInfo.Name, ITEMS = items.ToList() };
                monitorUI.wsClient.Send(jqueue.SerializeObjectNoCache());
                AddLogLine(Utilities.GetLogMessage("QueueFileSent", true) + ": " + fileInfo.Name);
                return;
            }
            JfileIntent intent = new JfileIntent
            {
                Header = Jheaders.FILEINTENT,
                CLIENTID = MonitorUI.RuntimeClientID,
                FILENAME = "q" + fileInfo.Extension.ToLower(),
                FILELENGTH = Convert.ToInt32(fileInfo.Length),
                FULLORIGINFILENAME = fileInfo.FullName,
                INSTRUCTION = Jinstructions.QueueCsvFile,
                ARGUMENTS = new List<string>() { fileInfo.Name }
            };
            // The path is listed in OfferedFiles before the intent goes out, so it is already
            // there when the server answers.
            MessageHandler.OfferedFiles.Add(fileInfo.FullName);
            AutoResetEvent cached = new AutoResetEvent(false);
            // Only an acknowledgement whose ID matches this intent releases the wait; other files'
            // acknowledgements are ignored.
            WebSockets.MessageProcessor.FileReceivedAcknowledgeHandler onCached = (jfileIntent) => { if (jfileIntent.ID == intent.ID) cached.Set(); };
            MessageHandler.EventFileReceivedAcknowledge += onCached;
            monitorUI.wsClient.Send(intent.SerializeObjectNoCache());
            // Blocks the thread that raised EventSoundsSent for up to 10 seconds; on timeout the
            // upload is logged as not confirmed rather than failed.
            bool received = cached.WaitOne(10000);
            // The handler is removed on both outcomes, so acknowledgements from later uploads
            // never reach this closed-over event.
            MessageHandler.EventFileReceivedAcknowledge -= onCached;
            AddLogLine(Utilities.GetLogMessage(received ? "QueueFileSent" : "QueueFileNotConfirmed", true) + ": " + fileInfo.Name);
            // A bool sender is not a Timer, so this forces the full queue to come back after the
            // upload.
            miShowRunning_Click(true, null);
        }
        #endregion

        #region Queue commands
        public void miStartSelected_Click(object sender, RoutedEventArgs e)
        {
            SendItems(Jheaders.JQUEUE_START, SelectedItems());
        }

        public void miStartAll_Click(object sender, RoutedEventArgs e)
        {
            // all = true sends StartAll even when the list is empty.
            SendItems(Jheaders.StartAll, monitorUI.queueItems.ToList(), true);
        }

        public void miRestartSelected_Click(object sender, RoutedEventArgs e)
        {
            List<QueueItem> items = SelectedItems();
            // Attempts are cleared on the local copies, so the reset items go to the server with
            // zero attempts.
            foreach (QueueItem item in items) item.QueueItemInfo.SummaryAttempts = 0;
            SendItems(Jheaders.JQUEUE_ITEM_RESET, items);
        }

        public void miStopSelected_Click(object sender, RoutedEventArgs e)
        {
            SendItems(Jheaders.JQUEUE_ITEM_STOP, SelectedItems());
        }

        public void miStopAll_Click(object sender, RoutedEventArgs e)
        {
            SendItems(Jheaders.StopAll, monitorUI.queueItems.ToList(), true);
        }

        /// <summary>
        /// As the item menu does: pausing an item stops it, resuming starts it again.
        /// </summary>
        public void miPauseSelected_Click(object sender, RoutedEventArgs e)
        {
            SendItems(Jheaders.JQUEUE_ITEM_STOP, SelectedItems());
        }

        public void miResumeSelected_Click(object sender, RoutedEventArgs e)
        {
            SendItems(Jheaders.JQUEUE_ITEM_START, SelectedItems());
        }

        public void miDeleteSelected_Click(object sender, RoutedEventArgs e)
        {
            List<QueueItem> items = SelectedItems();
            if (items.Count == 0) return;
            // The prompt ends with the count, e.g. three items add " 3"; No is the default, and
            // any answer other than Yes cancels.
            if (MessageBox.Show(monitorUI, Utilities.GetLogMessage("ConfirmDelete", true) + " " + items.Count, Utilities.GetLogMessage("Delete", true),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;
            // Items leave the local list even offline; the server is told only when online and the
            // user may change items.
            foreach (QueueItem item in items) monitorUI.queueItems.Remove(item);
            if (IsOnline && monitorUI.IsItemChangeAvailable)
            {
                Jqueue jqueue = new Jqueue { Header = Jheaders.JQUEUE_ITEMS_REMOVED, CLIENTID = MonitorUI.RuntimeClientID, ITEMS = items };
                monitorUI.wsClient.Send(jqueue.SerializeObjectNoCache());
            }
            Utilities.ConfirmSaveFile(monitorUI);
        }

        List<QueueItem> SelectedItems()
        {
            // Selection is the items' own IsSelected flag, not the list view's selection.
            return monitorUI.queueItems.Where(i => i.IsSelected).ToList();
        }

        /// <summary>
        /// Sends a queue command with its items; all = the command is for the whole queue, so an empty list is sent too.
        /// </summary>
        void SendItems(Jheaders header, List<QueueItem> items, bool all = false)
        {
            if (!IsOnline) { NotConnectedMessage(); return; }
            // Commands for selected items need at least one; whole-queue commands do not.
            if (items.Count == 0 && !all)
            {
                MessageBox.Show(monitorUI, Utilities.GetLogMessage("noSelectedItems", true), string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Jqueue jqueue = new Jqueue { Header = header, CLIENTID = MonitorUI.RuntimeClientID, ITEMS = items };
            monitorUI.wsClient.Send(jqueue.SerializeObjectNoCache());
        }

        /// <summary>
        /// A hot key loads its queue file in place of the server's queue.
        /// </summary>
        public void miStartHot(int hotIndex)
        {
            // Hot keys 1 to 3 map to Hot1 to Hot3; any other index gives an empty name and the
            // message.
            string file = HotFile(hotIndex);
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                MessageBox.Show(monitorUI, Utilities.GetLogMessage("hotNotSet", true) + " " + hotIndex, string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // The file is checked before the connection, so a missing file is reported even
            // offline.
            if (!IsOnline) { NotConnectedMessage(); return; }
            // The dialog is never shown; it only carries the file name through the loading chain
            // as LoadQueue expects.
            LoadQueue(new OpenFileDialog { FileName = file }, Jinstructions.replace);
        }

        public void miSetHotQueue(object sender, RoutedEventArgs e, int hotIndex)
        {
            OpenFileDialog ofd = QueueFileDialog();
            if (ofd.ShowDialog(monitorUI) != true) return;
            // An index outside 1 to 3 stores nothing, yet the tooltip and settings.xml are still
            // written below.
            switch (hotIndex)
            {
                case 1: monitorUI.settings.Hot1 = ofd.FileName; break;
                case 2: monitorUI.settings.Hot2 = ofd.FileName; break;
                case 3: monitorUI.settings.Hot3 = ofd.FileName; break;
            }
            if (sender is Button) ((Button)sender).ToolTip = ofd.FileName;
            // Written to settings.xml at the current directory.
            ObjectToXmlSerialization.SerializeObjSettings("settings.xml", monitorUI.settings);
        }

        string HotFile(int hotIndex)
        {
            switch (hotIndex)
            {
                case 1: return monitorUI.settings.Hot1;
                case 2: return monitorUI.settings.Hot2;
                case 3: return monitorUI.settings.Hot3;
            }
            return string.Empty;
        }

        /// <summary>
        /// Tells how many items name a scenario the server could not use.
        /// </summary>
        public void CheckIncorrectScenarioItems()
        {
            monitorUI.DoOnUIThread(() =>
            {
                // Counts the items whose UncompatibleScenario is true; nothing is logged when
                // there are none.
                int incorrect = monitorUI.queueItems.Count(i => i.UncompatibleScenario);
                if (incorrect > 0)
                {
                    AddLogLine("WARNING: " + Utilities.GetLogMessage("incorrectScenarioItems", true) + ": " + incorrect);
                }
            });
        }
        #endregion

        #region Server options
        public void miRestoreZero_Click(object sender, RoutedEventArgs e)
        {
            monitorUI.settings.RestoreZero = monitorUI.miRestoreZero.IsChecked;
            // The bool goes as its ToString text, "True" or "False".
            SendControl("UPDATE_RESTORE_ZERO", monitorUI.settings.RestoreZero.ToString());
        }

        public void miUseFfmpeg_Click(object sender, RoutedEventArgs e)
        {
            monitorUI.settings.ConvertSoundByFfmpeg = monitorUI.miUseFfmpeg.IsChecked;
            SendControl("UPDATE_USE_FFMPEG", monitorUI.settings.ConvertSoundByFfmpeg.ToString());
        }

        public void miSetStrategy(int strategy)
        {
            monitorUI.settings.Strategy = strategy;
            // The strategy number goes as text, e.g. 2 as "2".
            SendControl("UPDATE_STRATEGY", strategy.ToString());
        }

        /// <summary>
        /// Keeps the option in the monitor's settings and, for a user who may change items, on the server.
        /// </summary>
        void SendControl(string control, string value)
        {
            // Settings are saved every time, offline too; only the server update depends on the
            // connection and the user's right to change items.
            ObjectToXmlSerialization.SerializeObjSettings("settings.xml", monitorUI.settings);
            if (IsOnline && monitorUI.IsItemChangeAvailable)
            {
                // REQUEST names the option, REQUESTOBJECT carries its value as text.
                Jrequest jrequest = new Jrequest() { Header = Jheaders.SETCONTROLS, REQUEST = control, REQUESTOBJECT = value, CLIENTID = MonitorUI.RuntimeClientID };
                monitorUI.wsClient.Send(jrequest.SerializeObjectNoCache<Jrequest>());
            }
        }
        #endregion

        #region View
        public void miColumnsVisibility_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = monitorUI.btnColumns.ContextMenu;
            // With no menu on the button the click does nothing.
            if (menu == null) return;
            menu.PlacementTarget = monitorUI.btnColumns;
            // Opened below the button on a normal click, not only on a right click.
            menu.Placement = PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Shows only the items whose field chosen in the search box holds the typed text; an empty text shows all.
        /// </summary>
        public void BtnSearchItem_Click(object sender, RoutedEventArgs e)
        {
            string text = monitorUI.txblSearch.Text?.Trim() ?? string.Empty;
            // The field comes from the chosen item's Tag, so a ComboBoxItem without a Tag shows
            // everything.
            string field = (monitorUI.cmbxSearch.SelectedItem as ComboBoxItem)?.Tag?.ToString();
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(field))
            {
                monitorUI.lvCalls.Items.Filter = null;
                return;
            }
            // text and field are captured now, so editing the box changes nothing until the button
            // is clicked again.
            monitorUI.lvCalls.Items.Filter = (o) =>
            {
                string value = SearchValue(o as QueueItem, field);
                // Case-insensitive substring: "ann" matches a callee named "Joanna"; items whose
                // field is null are hidden.
                return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            };
        }

        static string SearchValue(QueueItem item, string field)
        {
            if (item == null) return null;
            switch (field)
            {
                case "Callee": return item.QueueItemInfo?.CalleeName;
                case "Phone": return item.QueueItemInfo?.ItemPhonesString;
                case "Group": return item.QueueItemInfo?.Group;
                case "Scenario": return item.QueueItemOptions?.ScenarioName;
            }
            return null;
        }

        public void BtnPageUp_Click(object sender, RoutedEventArgs e)
        {
            // When no ScrollViewer is found the page buttons do nothing.
            ListScrollViewer()?.PageUp();
        }

        public void BtnPageDown_Click(object sender, RoutedEventArgs e)
        {
            ListScrollViewer()?.PageDown();
        }

        ScrollViewer ListScrollViewer()
        {
            // Breadth-first walk of the visual tree below the list, so the ScrollViewer nearest
            // the list is returned; before the list has its visual tree, there are no children and
            // the result is null.
            DependencyObject current = monitorUI.lvCalls;
            Queue<DependencyObject> pending = new Queue<DependencyObject>();
            pending.Enqueue(current);
            while (pending.Count > 0)
            {
                current = pending.Dequeue();
                if (current is ScrollViewer) return (ScrollViewer)current;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                    pending.Enqueue(VisualTreeHelper.GetChild(current, i));
            }
            return null;
        }

        void AddLogLine(string text)
        {
            monitorUI.DoOnUIThread(() =>
            {
                // Each text becomes its own paragraph at the end of the log document.
                monitorUI.lblErrors.Document.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(text)));
            });
        }
        #endregion

        #region Help
        /// <summary>
        /// Opens the help document beside the program, if there is one.
        /// </summary>
        public void MiHelpContens_Click(object sender, RoutedEventArgs e)
        {
            // Uses whichever file Directory.GetFiles lists first in a Help folder under the
            // current directory.
            string help = Directory.Exists("Help") ? Directory.GetFiles("Help").FirstOrDefault() : null;
            if (help == null)
            {
                MessageBox.Show(monitorUI, Utilities.GetLogMessage("helpNotFound", true), Utilities.GetLogMessage("Help", true), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // UseShellExecute lets the system open the file with its associated program.
            Process.Start(new ProcessStartInfo(Path.GetFullPath(help)) { UseShellExecute = true });
        }

        /// <summary>
        /// Opens the server's own web pages.
        /// </summary>
        public void MiHelpVisit_Click(object sender, RoutedEventArgs e)
        {
            // Without a server address nothing is opened.
            if (string.IsNullOrEmpty(monitorUI.settings.svrIP)) return;
            // The address is built from the saved host and port, with a trailing slash.
            Process.Start(new ProcessStartInfo("http://" + monitorUI.settings.svrIP + ":" + monitorUI.settings.svrPort + "/") { UseShellExecute = true });
        }

        public void MiHelpAbout_Click(object sender, RoutedEventArgs e)
        {
            // The About window is given the executing assembly's location.
            About about = new About(monitorUI, Assembly.GetExecutingAssembly().Location);
            about.Owner = monitorUI;
            about.ShowDialog();
        }
        #endregion
    }
}
