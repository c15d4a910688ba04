/*
 * Runs a test window for the call queue. On load it restores the window's size, position and
 * column widths from files in the working directory, creates a Core, and builds a CallManager for
 * each active account in Core.ocm_SIP_Accounts, hooking their events to this window. Queue items
 * come from a generated sample or from an imported spreadsheet or CSV file, and they live in
 * xCore.QueueItems, which lvCalls is bound to. Menu items and row buttons enqueue, dequeue and
 * reset items through xCore.queueManager and start its timers when it is not running. Call-state
 * events are routed on the UI thread to the Call of the matching enqueued item. On closing, the
 * window writes its layout and settings back and disposes the Core.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Path = System.IO.Path;
using MessageBox = System.Windows.MessageBox;
using Clipboard = System.Windows.Clipboard;

using ObjectToXmlSerialization = GlobalTypes.Configurations.XmlObjectSerialization;
using LaNet.TCP;
using LaNet.TCP.TcpConsole;

using CallManager;
using SyroNix;
using GlobalTypes.Call;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.Configurations.Users;
using GlobalTypes.Integration;
using GlobalTypes.IVR;
using GlobalTypes.Queue;
using GlobalTypes.Queue.Item;


namespace OCM_Manager.Subforms
{
    public partial class QueueTest : Window
    {
        /// <summary>
        /// Created in Window_Loaded, not in the constructor, so it is null until the window has
        /// loaded. It holds the settings, QueueItems, ActiveCallManagers and queueManager that most
        /// handlers use.
        /// </summary>
        public Core xCore;
        /// <summary>
        /// miGenerateSample_Click copies the settings values into ocm and ocmcsta before it
        /// overwrites them. Window_Closing writes these fields back into the settings. Both start
        /// at 0.
        /// </summary>
        private int ocm = 0;
        private int ocmcsta = 0;
        /// <summary>
        /// Set by miGeneratePrefix_Click and read only by the next sample generation, which copies
        /// it into every generated item and then resets it to empty.
        /// </summary>
        private string prefix = string.Empty;

        /// <summary>
        /// Its settings object is passed to every CallManager built in Window_Loaded.
        /// </summary>
        private ManagerUI managerUI;
        private List<SipAccount> ocmSipAccounts;

        /// <summary>
        /// Given this window in the constructor. The cmi* click handlers below pass their events
        /// straight to it.
        /// </summary>
        private CMI_Handlers cmi_Handlers;

        /// <summary>
        /// Raised as the last step of Window_Loaded, after the call managers exist and the
        /// free-manager label has been filled.
        /// </summary>
        public event WindowCompletelyLoaded EventWindowCompletelyLoaded;
        public SynchroIndicator SynchroIndicator { get; set; } = new SynchroIndicator();

        public QueueTest(ManagerUI managerUI, List<SipAccount> ocmSipAccounts)
        {
            cmi_Handlers = new CMI_Handlers(this);
            this.ocmSipAccounts = ocmSipAccounts;
            this.managerUI = managerUI;
            this.WindowState = WindowState.Minimized;
            InitializeComponent();

            // The connection-state event is static on Core, so it can be hooked here before any
            // Core instance exists. The handler copies both values into SynchroIndicator.
            Core.EventConnectionStateChanged += delegate (ConnectionStates connectionState, bool isRequired)
            {
                SynchroIndicator.IsRequired = isRequired;
                SynchroIndicator.ConnectionState = connectionState;
            };
        }
        /// <summary>
        /// Opens the context menu attached to the clicked button (see ExpandButtonMenu).
        /// </summary>
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            ExpandButtonMenu(sender);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (File.Exists("mon.cws"))
            {
                double wid = 0;
                double hei = 0;
                double left = 30;
                double top = 30;
                using (StreamReader sr = new StreamReader("mon.cws", Encoding.UTF8))
                {
                    wid = Convert.ToDouble(sr.ReadLine());
                    hei = Convert.ToDouble(sr.ReadLine());
                    left = Convert.ToDouble(sr.ReadLine());
                    top = Convert.ToDouble(sr.ReadLine());
                }
                // A zero width or height means the file held no usable size. In that case the XAML
                // size and position stay, and the left/top defaults of 30 are not used either.
                if (wid != 0 && hei != 0)
                {
                    this.Width = wid;
                    this.Height = hei;
                    this.Left = left;
                    this.Top = top;
                }
            }

            // moncols.cws is the XML list written by SaveListViewColumnsWidthes. Widths are
            // applied by column position, so the list needs at least as many entries as the
            // GridView has columns.
            if (File.Exists("moncols.cws"))
            {
                List<double> widthes = new List<double>();
                widthes = (List<double>)ObjectToXmlSerialization.DeserializeObjSettings("moncols.cws", typeof(List<double>));
                for (int i = 0; i < ((GridView)lvCalls.View).Columns.Count; i++)
                {
                    ((GridView)lvCalls.View).Columns[i].Width = widthes[i];
                }
            }

            Initialization initialization = new Initialization(null, null);
            // The Core is built only now, after the layout has been restored. Its settings are
            // used from here on, not managerUI.settings.
            xCore = new Core(string.Empty, true, false);
            

            // Inactive accounts get no CallManager, so they never count toward the free-manager
            // label or ActiveCallManagers.
            foreach (SipAccount sipAcc in Core.ocm_SIP_Accounts)
            {
                int acc_idx = Core.ocm_SIP_Accounts.IndexOf(sipAcc);
                if (sipAcc.IsActive)
                {
                    TcpConsole.WriteLine("Activated account: " + sipAcc.AccountName);
                    sipAcc.RegisterState = RegisterStates.INPROCCESS;
                    // AccountIndex is the account's position in the static list. IndexOf returns
                    // the first match, so this assumes each account object appears in the list
                    // only once.
                    sipAcc.AccountIndex = Core.ocm_SIP_Accounts.IndexOf(sipAcc);

                    CallManager.CallManager actCallManager = new CallManager.CallManager(managerUI.settings, sipAcc, null);
                    actCallManager.EventCallManagerCallChanged += new CallManagerCallChanged(CallManager_EventCallManagerCallChanged);

                    actCallManager.EventCallStateChanged += new CallManager.CallStatetHandler(CallStateChanged);

                    // Not every CallManager has a synchroDataProvider. Only when one exists are
                    // its call-data requests answered by xCore.
                    if(actCallManager.synchroDataProvider != null)
                    {
                        actCallManager.synchroDataProvider.EventCallDataRequest += new SynchroDataProvider.BralerioCallDataRequestHandler(xCore.SynchroDataProvider_EventCallDataRequest);
                    }

                    xCore.ActiveCallManagers.Add(actCallManager);
                }
            }

            // Appending from a file is offered only when the loaded settings have ocm greater than
            // 0.
            miLoadCsv.IsEnabled = xCore.settings.ocm > 0;

            // Called once directly so the label shows the free count before any manager raises the
            // event.
            CallManager_EventCallManagerCallChanged();

            EventWindowCompletelyLoaded?.Invoke();
        }
        private void CallManager_EventRegistrationResultReceived(string result, Guid accountID)
        {

        }

        /// <summary>
        /// Writes the four values in the same order Window_Loaded reads them and replaces the whole
        /// file. Window_Closing calls it with null arguments, which the method never reads.
        /// </summary>
        private void SaveWindowSizePosition(object sender, SizeChangedEventArgs e)
        {
            using (StreamWriter sw = new StreamWriter("mon.cws", false, Encoding.UTF8))
            {
                sw.WriteLine(this.Width);
                sw.WriteLine(this.Height);
                sw.WriteLine(this.Left);
                sw.WriteLine(this.Top);
            }
        }
        /// <summary>
        /// Stores one width per column in column order. Window_Loaded applies them back by index.
        /// </summary>
        private void SaveListViewColumnsWidthes(object sender, SizeChangedEventArgs e)
        {
            List<double> widthes = new List<double>();
            for (int i = 0; i < ((GridView)lvCalls.View).Columns.Count; i++)
            {
                widthes.Add(((GridView)lvCalls.View).Columns[i].Width);
            }

            ObjectToXmlSerialization.SerializeObjSettings("moncols.cws", widthes);
        }
       
        private Call GetCall(Guid accountID, Guid itemID)
        {
            // The queue keeps its items in QueueItems and marks those it runs as enqueued. An item
            // that is not enqueued is not found, and this returns null.
            foreach (QueueItem queueItem in xCore.QueueItems)
            {
                // The scan is linear, and the first enqueued item whose call matches both IDs
                // wins.
                if (queueItem.IsEnqueueed && queueItem.QueueItemCall.AccountID == accountID && queueItem.QueueItemCall.ItemID == itemID)
                {
                    return queueItem.QueueItemCall;
                }
            }

            //нет звонка - это значит что элемент очереди добавлен из вне и для него нет звонка
            return null;
        }

        /// <summary>
        /// Called by a CallManager. The lookup runs on the caller's thread, and then
        /// Dispatcher.Invoke runs SetCallState on the window's thread, blocking until it finishes.
        /// When no item matches, _call is null and nothing changes. sipResponseCode is -1 when the
        /// caller passes none.
        /// </summary>
        private void CallStateChanged(CallStates callState, Guid accountID, Guid itemID, int sipResponseCode = -1)
        {
            //лог расшифровки статуса не нужен - для этого см лог консоль каждого аккаунта

            var _call = GetCall(accountID, itemID);

            this.Dispatcher.Invoke(new Action(() => {

                _call?.SetCallState(callState, itemID, sipResponseCode);
                
            }));
        }

        /// <summary>
        /// Recounts free managers on every change, because the event carries no data. For example,
        /// three managers with one busy show 2. The count is set through the Dispatcher because the
        /// label belongs to the UI thread.
        /// </summary>
        private void CallManager_EventCallManagerCallChanged()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                int freeCOunt = 0;
                foreach (CallManager.CallManager callManager in xCore.ActiveCallManagers)
                {
                    if (callManager.IsFree) 
                    {
                        freeCOunt++;
                    }
                    else
                    {

                    }
                }
                lblFreeCallManagersValue.Content = freeCOunt;

            }));

        }
       
       
       /// <summary>
       /// Order on close: restore ocm/ocmcsta into the settings, save the layout, detach the
       /// call-changed handler so the managers stop updating the label, then dispose the Core.
       /// </summary>
       private void Window_Closing(object sender, CancelEventArgs e)
        {
            xCore.settings.ocm = ocm;
            xCore.settings.ocmcsta = ocmcsta;

            SaveListViewColumnsWidthes(null, null);
            SaveWindowSizePosition(null, null);

            foreach (CallManager.CallManager callManager in xCore.ActiveCallManagers)
            {
                callManager.EventCallManagerCallChanged -= CallManager_EventCallManagerCallChanged;
            }

            xCore?.Dispose();
        }
        /// <summary>
        /// Picks the prefix from the clicked menu item. If the header is a Grid containing
        /// txbxOtherIndex, the box's text is used, or "" when it is blank. If the header is a Grid
        /// without that box, the default "9" stays. Otherwise the header text itself is used, for
        /// example "8". The custom-prefix menu is then allowed to close, and a sample is generated
        /// with that prefix.
        /// </summary>
        private void miGeneratePrefix_Click(object sender, RoutedEventArgs e)
        {
            prefix = "9";
            if (((MenuItem)sender).Header is Grid)
            {
                if ((((MenuItem)sender).Header as Grid).Children.Contains(txbxOtherIndex))
                {
                    prefix = string.IsNullOrEmpty(txbxOtherIndex.Text) ? "" : txbxOtherIndex.Text;
                }
            }
            else
            {
                prefix = ((MenuItem)sender).Header.ToString();
            }
            miCustomPrefix.StaysOpenOnClick = false;
            miGenerateSample_Click(null, null);
        }
        /// <summary>
        /// Rebuilds the sample queue from scratch, up to ten items. It first swaps the settings'
        /// ocm/ocmcsta for fixed test values, keeping the old ones in fields for Window_Closing.
        /// </summary>
        private void miGenerateSample_Click(object sender, RoutedEventArgs e)
        {
            xCore.QueueItems.Clear();

            ocm = xCore.settings.ocm;
            ocmcsta = xCore.settings.ocmcsta;

            xCore.settings.ocm = 3; //generate 3 call managers
            xCore.settings.ocmcsta = 1; //generate 1 channel each 

            Mouse.OverrideCursor = Cursors.Wait;

            IvrConfiguration ivrConfiguration = new IvrConfiguration();
            // Takes the first two letters of the culture's English name in lower case, for example
            // "English" -> "en". It needs a name at least two characters long.
            ivrConfiguration.Language = App.language.EnglishName.Remove(2).ToLower();
            // TTS is used if any one of the three providers is enabled.
            ivrConfiguration.UseTTS = xCore.settings.UseAwsTTS ||  xCore.settings.UseWinTTS || xCore.settings.UseGoogleTTS;
            ivrConfiguration.IvrForIncoming = false;
            ivrConfiguration.CreateTestScenario(PhoneKey.KEY_9);
            ivrConfiguration.CreateTestScenario(PhoneKey.None);

            List<string> testPhones = new List<string>();

            // On first run the file is written with the ten built-in entries from SetTestPhones,
            // so it can be edited later. Afterwards every line in the file is read, and a line may
            // hold two numbers separated by a comma.
            if (!File.Exists("testPhones.txt"))
            {
                using (StreamWriter sw = new StreamWriter("testPhones.txt", false, Encoding.UTF8))
                {
                    for (int i = 0; i < 10; i++)
                    {
                        string[] phones = SetTestPhones(i);
                        // Index 0 yields the line "555000101,555000201". Index 1 yields
                        // "555000102" with no comma.
                        sw.WriteLine(phones[0] + ((phones.Length == 1) ? "" : "," + phones[1]));
                        testPhones.Add(phones[0] + ((phones.Length == 1) ? "" : "," + phones[1]));
                    }
                }
            }
            else
            {
                using (StreamReader sr = new StreamReader("testPhones.txt", Encoding.UTF8))
                {
                    while (!sr.EndOfStream)
                    {
                        string sLine = sr.ReadLine();
                        testPhones.Add(sLine);
                    }
                }
            }
           
            // Unbound while the items are rebuilt, and bound again after the loop.
            lvCalls.ItemsSource = null;
            // One item for each of the file's first ten lines.
            for (int itemIdx = 0; itemIdx < 10 && itemIdx < testPhones.Count; itemIdx++)
            {
                // An item whose index divides evenly by the number of managers goes to GROUP 0,
                // and all others go to GROUP 1. With three managers, items 0, 3, 6 and 9 are GROUP
                // 0. With no managers every item is GROUP 0.
                int mngrCount = xCore.ActiveCallManagers.Count;
                int groupNumber = mngrCount == 0 || itemIdx % mngrCount == 0 ? 0 : 1;

                QueueItem item = new QueueItem
                {
                    QueueItemAction = QueueItemActions.PROCCESS,
                    QueueItemState = QueueItemStates.WAITING,
                    QueueItemStart = DateTime.Now,
                    ItemID = Guid.NewGuid()
                };
                // Even indexes get QueueTestScenario and odd indexes get QueueTestConfirmScenario.
                // The scenario list is re-read from the Scenarios folder under the base directory
                // for each item.
                item.QueueItemOptions = new QueueItemOptions(item)
                {
                    MinListenedPercent = 70,
                    RepeatPauseTime = 7,
                    Tries = 3,
                    OriginalTries = 3,
                    RingTime = 20,
                    Scenarios = IvrScenarios.GetScenariosList(AppDomain.CurrentDomain.BaseDirectory + @"Scenarios//"),
                    ScenarioName = itemIdx % 2 == 0 ? "QueueTestScenario" : "QueueTestConfirmScenario"
                };
                                
                // Priority is 9 minus the index, except index 3, which gets 8 like index 1. That
                // gives 9, 8, 7, 8, 5, 4, 3, 2, 1, 0. Variables carries the index and the group
                // number.
                item.QueueItemInfo = new QueueItemInfo(item)
                {
                    CalleeName = "TEST CALLEE " + (itemIdx + 1).ToString(),
                    ItemPhones = new List<QueueItemPhone>(),
                    Prefix = prefix,
                    Group = @"GROUP " + groupNumber.ToString(), 
                    State = CallResults.WAITING,
                    Priority = itemIdx == 3 ? 8 : 9 - itemIdx,
                    Variables = new List<int> { itemIdx, groupNumber }
                };

                // The first number is marked current. A second number is added only when the line
                // has a comma; any further fields are ignored.
                item.QueueItemInfo.ItemPhones.Add(new QueueItemPhone
                {
                    Phone = testPhones[itemIdx].Split(',')[0],
                    IsCurrent = true
                });
                if (testPhones[itemIdx].Split(',').Length > 1)
                {
                    item.QueueItemInfo.ItemPhones.Add(new QueueItemPhone
                    {
                        Phone = testPhones[itemIdx].Split(',')[1]
                    });
                }

                // The Call wraps a new empty QueueItem, not item. It copies the prefix, the first
                // phone and the scenario name. ResponseCode -1 matches the value used when no SIP
                // code is given.
                item.QueueItemCall = new Call(new QueueItem())
                {
                    CallAction = CallControlAction.CURRENT,
                    CallState = CallStates.NOCALL,
                    Prefix = item.QueueItemInfo.Prefix,
                    Phone = item.QueueItemInfo.ItemPhones[0].Phone,
                    CallResult = CallResults.WAITING,
                    IvrScenario = item.QueueItemOptions.ScenarioName,
                    RingDuration = 20,
                    ResponseCode = -1
                };

                xCore.QueueItems.Add(item);
            }

            lvCalls.ItemsSource = xCore.QueueItems;
            
            Mouse.OverrideCursor = null;
            // Reset, so a later plain sample generation has no prefix unless one is chosen again.
            prefix = string.Empty;

            // Forces the default view to re-read the collection after the bulk change.
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(xCore.QueueItems);
            collectionView.Refresh();
        }
        private void miLoadCsvReplace_Click(object sender, RoutedEventArgs e)
        {
            CsvWorker csvWorker = new CsvWorker(xCore.settings);
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Filter = @"Excel files(*.xlsx)| *.xlsx |csv files (*.csv)|*.csv|All files (*.*)|*.*";

            bool? isready = openFileDlg.ShowDialog();

            if (isready == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                xCore.QueueItems.Clear();
                // The queue object is replaced, so anything still holding the old collection no
                // longer sees these items. miShowRunning_Click rebinds the list to the new one.
                // A file that cannot be read leaves the list empty and says why.
                xCore.QueueItems = CsvWorker.ImportQueue(openFileDlg.FileName, xCore.settings, server: true) ?? xCore.QueueItems;
                // Shown whenever the import left a message, whether or not items were loaded.
                if (!string.IsNullOrEmpty(CsvWorker.result))
                {
                    MessageBox.Show(CsvWorker.result);
                }


                // Rebinding is needed here because xCore.QueueItems may now be a different object.
                miShowRunning_Click(sender, e);
            }
            // Runs even when the dialog was cancelled.
            Mouse.OverrideCursor = null;
        }
        private void miLoadCsv_Click(object sender, RoutedEventArgs e)
        {
            CsvWorker csvWorker = new CsvWorker(xCore.settings);
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Filter = @"Excel files(*.xlsx)| *.xlsx | csv files (*.csv)|*.csv|All files (*.*)|*.*";

            bool? isready = openFileDlg.ShowDialog();

            if (isready == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Appended items are copied into the existing queue.
                var queueItems = CsvWorker.ImportQueue(openFileDlg.FileName, xCore.settings, server:true);
                // A failed import shows its message and continues with an empty list, so the loop
                // adds nothing.
                if (queueItems == null)
                {
                    MessageBox.Show(CsvWorker.result);
                    queueItems = new LaNet.ExtendedTypes.BlockingList<QueueItem>();
                }
                // Existing items stay; imported ones are added after them.
                foreach (QueueItem queueItem in queueItems)
                {
                    xCore.QueueItems.Add(queueItem);
                }

                miShowRunning_Click(sender, e);
            }
            Mouse.OverrideCursor = null;
        }
        private void miSaveCsv_Click(object sender, RoutedEventArgs e)
        {
            CsvWorker csvWorker = new CsvWorker(xCore.settings);
            Microsoft.Win32.SaveFileDialog saveFileDlg = new Microsoft.Win32.SaveFileDialog();
            saveFileDlg.Filter = @"Excel files (*.xlsx)|*.xlsx|csv files (*.csv)|*.csv|All files (*.*)|*.*";

            bool? isready = saveFileDlg.ShowDialog();

            if (isready == true)
            {
                // Writes every item in the queue, whether selected or not. The format is whatever
                // SaveToCSV derives from the chosen name.
                CsvWorker.SaveToCSV(xCore.QueueItems, saveFileDlg.FileName);
            }
        }
        /// <summary>
        /// Setting ItemsSource to null first makes the list drop its old binding before it binds to
        /// the current collection.
        /// </summary>
        private void miShowRunning_Click(object sender, RoutedEventArgs e)
        {
            lvCalls.ItemsSource = null;
            lvCalls.ItemsSource = xCore.QueueItems;
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(xCore.QueueItems);
            collectionView.Refresh();
        }
        private void miExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Toggles each selected row. An item at DONE or later is dequeued and reset to WAITING but
        /// not queued again, so a second click starts it. Any other item is forced back to WAITING
        /// if it is between WAITING and DONE, enqueued, and the timers are started if idle. This
        /// relies on the QueueItemStates order: WAITING, then the running states, then DONE and
        /// above.
        /// </summary>
        private void miStartSelected_Click(object sender, RoutedEventArgs e)
        {
            foreach (object item in lvCalls.Items)
            {
                QueueItem curItem = (QueueItem)item;
                if (curItem.IsSelected)
                {
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        if (curItem.QueueItemState >= QueueItemStates.DONE) //удалить из очереди завершенный или отмененный
                        {
                            xCore.queueManager.DequeueItem(curItem);
                            curItem.QueueItemState = QueueItemStates.WAITING;
                        }
                        else //активировать - добавить в очередь
                        {
                            
                            if (curItem.QueueItemState > QueueItemStates.WAITING && curItem.QueueItemState < QueueItemStates.DONE)
                            {
                                curItem.QueueItemState = QueueItemStates.WAITING;
                            }
                            
                            xCore.queueManager.EnqueueItem(curItem);

                            if (!xCore.queueManager.IsRunning)
                            {
                                xCore.queueManager.StartTimers();
                            }
                        }
                    }));
                }
            }
        }
        /// <summary>
        /// Walks xCore.QueueItems rather than the list's rows. Tries goes back to OriginalTries (3
        /// for generated items), and the item is dequeued before being enqueued again.
        /// </summary>
        private void miRestartSelected_Click(object sender, RoutedEventArgs e)
        {
            // Only selected items have attempts, tries and state reset and are moved back into
            // the queue.
            foreach (QueueItem queueItem in xCore.QueueItems)
            {
                var item = queueItem;

                if (item.IsSelected)
                {
                    item.QueueItemAction = QueueItemActions.PROCCESS;
                    item.QueueItemState = QueueItemStates.WAITING;
                    item.QueueItemInfo.State = CallResults.WAITING;
                    item.QueueItemOptions.Tries = item.QueueItemOptions.OriginalTries;
                    item.QueueItemInfo.SummaryAttempts = 0;

                    xCore.queueManager.DequeueItem(item);
                    xCore.queueManager.EnqueueItem(item);

                    if (!xCore.queueManager.IsRunning)
                    {
                        xCore.queueManager.StartTimers();
                    }
                }
            }
        }
        /// <summary>
        /// Selects every row and then uses the toggle rule. Items already at DONE or later are only
        /// dequeued on this pass, not started.
        /// </summary>
        private void miStartAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (object item in lvCalls.Items)
            {
                ((QueueItem)item).IsSelected = true;
            }
            miStartSelected_Click(sender, e);
        }
        /// <summary>
        /// Dequeues each selected item whatever its state. The queue timers keep running.
        /// </summary>
        private void miStopSelected_Click(object sender, RoutedEventArgs e)
        {
            foreach (object item in lvCalls.Items)
            {
                QueueItem curItem = (QueueItem)item;
                if (curItem.IsSelected)
                {
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        xCore.queueManager.DequeueItem(curItem);
                        curItem.QueueItemState = QueueItemStates.WAITING;
                    }));
                }
            }
        }
        /// <summary>
        /// Stops the timers first. Then every row is deselected, dequeued and set back to WAITING.
        /// </summary>
        private void miStopAll_Click(object sender, RoutedEventArgs e)
        {
            xCore.queueManager.StopTimers();

            foreach (object item in lvCalls.Items)
            {
                QueueItem curItem = (QueueItem)item;
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    curItem.IsSelected = false;
                    xCore.queueManager.DequeueItem(curItem);
                    curItem.QueueItemState = QueueItemStates.WAITING;
                }));
            }

        }

        private void cmiDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            cmi_Handlers.cmiDeleteItem_Click(sender, e);
        }
        private void cmiEditItem_Click(object sender, RoutedEventArgs e)
        {
            cmi_Handlers.cmiEditItem_Click(sender, e);
        }
        private void cmiAddItem_Click(object sender, RoutedEventArgs e)
        {
            cmi_Handlers.cmiAddItem_Click(sender, e);
        }
        private void cmiPauseItem_Click(object sender, RoutedEventArgs e)
        {
            cmi_Handlers.cmiPauseItem_Click(sender, e);
        }
        private void cmiResumeItem_Click(object sender, RoutedEventArgs e)
        {
            cmi_Handlers.cmiResumeItem_Click(sender, e);
        }
        private void cmiRestartItem_Click(object sender, RoutedEventArgs e)
        {
            cmi_Handlers.cmiRestartItem_Click(sender, e);
        }

        private void lvCalls_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
     
        /// <summary>
        /// Applies the same toggle rule as miStartSelected_Click to the single QueueItem stored in
        /// the button's Tag.
        /// </summary>
        private void btnQueueItemAction_Click(object sender, RoutedEventArgs e)
        {
            QueueItem item = (QueueItem)(((Button)sender).Tag); 
            
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                if (item.QueueItemState >= QueueItemStates.DONE) //удалить из очереди завершенный или отмененный
                {
                    xCore.queueManager.DequeueItem(item);
                    item.QueueItemState = QueueItemStates.WAITING;
                }
                else //активировать - добавить в очередь
                {

                    if (item.QueueItemState > QueueItemStates.WAITING && item.QueueItemState < QueueItemStates.DONE)
                    {
                        item.QueueItemState = QueueItemStates.WAITING;
                    }

                    xCore.queueManager.EnqueueItem(item);

                    if (!xCore.queueManager.IsRunning)
                    {
                        xCore.queueManager.StartTimers();
                    }
                }
            }));
        }

        #region CONTEXTMENU DOTS SENDER
        /// <summary>
        /// Opens the button's context menu below it and keeps it open. A sender without a
        /// ContextMenu is ignored.
        /// </summary>
        private void ExpandButtonMenu(object sender)
        {
            if (sender is Button && (sender as Button).ContextMenu != null)
            {
                (sender as Button).ContextMenu.IsEnabled = true;
                (sender as Button).ContextMenu.PlacementTarget = (sender as Button);
                (sender as Button).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                (sender as Button).ContextMenu.StaysOpen = true;
                (sender as Button).ContextMenu.IsOpen = true;
            }
        }
        #endregion

        
        /// <summary>
        /// Returns the built-in entries for indexes 0 to 9, some with a second number. Any other
        /// index gets the single number in the default branch.
        /// </summary>
        private string[] SetTestPhones(int itemIdx)
        {
            switch (itemIdx)
            {
                case 0:
                    return new string[] { "555000101", "555000201" };
                case 1:
                    return new string[] { "555000102" };
                case 2:
                    return new string[] { "555000103" };
                case 3:
                    return new string[] { "555000104", "555000202" };
                case 4:
                    return new string[] { "555000105" };
                case 5:
                    return new string[] { "555000106"};
                case 6:
                    return new string[] { "555000107" };
                case 7:
                    return new string[] { "555000108", "555000203" };
                case 8:
                    return new string[] { "555000109" };
                case 9: 
                    return new string[] { "555000110" };
                default: 
                    return new string[] { "555000111" };
            }
        }
    }
}
