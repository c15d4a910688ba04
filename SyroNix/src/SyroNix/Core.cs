#region Using Directives

using CallManager;
using GlobalTypes;
using GlobalTypes.AppData;
using GlobalTypes.Call;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.Configurations.Users;
using GlobalTypes.DB;
using GlobalTypes.Helpers;
using GlobalTypes.Integration;
using GlobalTypes.Interaction;
using GlobalTypes.Log;
using GlobalTypes.Queue.Item;
using GlobalTypes.Queue.Queue;
using GlobalTypes.XLSX_Reports;
using LaNet.ExtendedTypes;
using LaNet.Integration;
using LaNet.PROTOCOL;
using LaNet.TCP;
using SyroNix.CLI;
using SyroNix.Connector;
using WebSockets.Server;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using TcpConsole = LaNet.TCP.TcpConsole.TcpConsole;

#endregion

namespace SyroNix
{
    /// <summary>
    /// The service core: loads the configuration, checks the licence, runs the command line, owns
    /// the queue, the call managers, the file watchers, the web server and the PBX or integration
    /// link, and stops all of them on Dispose.
    /// </summary>
    public class Core : IDisposable
    {
        #region Static

        /// <summary>
        /// SIP accounts from ocmsipaccounts.xml.
        /// </summary>
        public static List<SipAccount> ocm_SIP_Accounts = new List<SipAccount>();

        /// <summary>
        /// Folder the web server serves its pages from, with its trailing separator: the routes add
        /// names to it both with and without a leading one.
        /// </summary>
        public static string WebRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebRoot") + Path.DirectorySeparatorChar;

        public static string ivrScenariosFolder = "Scenarios";

        public static int rnd;
        public static string currentBrowser = string.Empty;
        public static string loggedInUserName = string.Empty;
        public static DateTimeFormatInfo dtFormatInfo = CultureInfo.CurrentCulture.DateTimeFormat;

        /// <summary>
        /// The licence checker of the running core; web activation goes through it.
        /// </summary>
        private static Checker checker;

        public static event DataTickHandler EventDataTick;
        public static event FileInfoTickHandler EventFileInfoTick;
        public static event CoreConnectionStateChangedHandler EventConnectionStateChanged;

        /// <summary>
        /// Sends a message to every connected web client.
        /// </summary>
        public static void On_EventDataTick(string message, bool isReport, bool sendAnyway, bool resetOnDemand = false)
        {
            EventDataTick?.Invoke(message, isReport, sendAnyway, resetOnDemand);
        }

        /// <summary>
        /// Web events that concern the core: activation of a licence key.
        /// </summary>
        public static void ProcessMuxWebEvent(MuxWebEvent mwevent)
        {
            if (mwevent?.args == null)
            {
                return;
            }
            if (mwevent.args.EventType == EvtTypes.activate)
            {
                Checker keyChecker = checker ?? new Checker(Starter.xCore != null ? Starter.xCore.settings : new Settings());
                keyChecker.SetLicenseKey(mwevent.args.EventStringArg, AppLogFile, ErrLogFile);
                TcpConsole.WriteLine("Activation result: " + keyChecker.activationResult + " State: " + keyChecker.actState);
            }
        }

        private static string AppLogFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"); }
        }

        private static string ErrLogFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"); }
        }

        #endregion

        #region Instance data

        public Settings settings;
        public List<User> ocm_Users;

        public BlockingList<QueueItem> QueueItems { get; set; }
        public BlockingList<QueueItem> FinalQueueItemsSnapshot { get; set; }
        public QueueData queueData { get; set; }
        public BlockingList<CallManager.CallManager> ActiveCallManagers;
        public ObservableCollection<Call> Calls = new ObservableCollection<Call>();

        public QueueManager queueManager;
        public StartStopOperations startStopOperations;
        public ItemsCRUD itemsCRUD;
        public FileSender fileSender;
        public XlsxReport xlsxReport;
        public FileWhatchers fileWhatchers;
        public CustomerKeysValidator customerKeysValidator;

        public PBXWorker PbxWorker;
        public WebServer wsServer;

        public ConnectionController cController;
        public HeartbeatProcessor heartbeatProcessor;
        public IntegrationProcessor integrationProcessor;
        public ConnectionStates cControllerState = ConnectionStates.Disconnected;

        public bool completelyInitialized;

        /// <summary>
        /// True when any active call manager waits for a PBX or integration signal to start its IVR.
        /// </summary>
        public bool SynchroRequired
        {
            get { return ActiveCallManagers.Any(cm => cm != null && cm.IsSyncroRequired); }
        }

        public event CallManagersDeactivatedHandler EventCallManagersDeactivated;

        private bool fromManager;
        private bool disposed;
        private Thread commandThread;
        private System.Timers.Timer licenseTimer;
        private System.Threading.Timer reconnectTimer;
        private System.Threading.Timer dataBaseInputTimer;
        /// <summary>
        /// Rows read from the database input to be loaded as the queue once no queue runs.
        /// </summary>
        private BlockingList<QueueItem> dataBaseInputItems;

        /// <summary>
        /// File intents sent and not yet acknowledged, by intent id.
        /// </summary>
        private readonly Dictionary<Guid, JfileIntent> pendingIntents = new Dictionary<Guid, JfileIntent>();

        #endregion

        #region Constructors

        /// <summary>
        /// Starts the core.
        /// </summary>
        /// <param name="regKey">licence key given at start (service mode)</param>
        /// <param name="fromManager">embedded in the manager: no command line, web server or links</param>
        /// <param name="activation">activate regKey before checking the licence</param>
        public Core(string regKey, bool fromManager, bool activation)
        {
            this.fromManager = fromManager;

            LoadConfiguration();

            // Licence
            checker = new Checker(settings);
            if (activation)
            {
                // The start argument check accepts its own clear word; the checker knows the clear
                // request by another name.
                string key = regKey == "garriraclearregistry" ? "CLEAR_REGISTRY_KEY_PLACEHOLDER" : regKey;
                checker.SetLicenseKey(key, AppLogFile, ErrLogFile);
                checker.PeriodicalCheck();
            }
            licenseTimer = new System.Timers.Timer(3600000);
            licenseTimer.AutoReset = true;
            licenseTimer.Elapsed += (sender, e) => checker?.PeriodicalCheck();
            licenseTimer.Start();

            // Command line
            if (!fromManager)
            {
                Starter.tcpConsole = new TcpConsole("SyroNix", !RegistrationData.IsService);
            }

            TcpConsole.WriteLine(settings.AppVersion + " starting...");
            TcpConsole.WriteLine(checker.license == null
                ? "License Not Found. State: " + checker.actState
                : Checker.PrintLicense(checker.license));

            // Queue
            queueData = new QueueData();
            QueueItems = new BlockingList<QueueItem>();
            ActiveCallManagers = new BlockingList<CallManager.CallManager>();
            queueManager = new QueueManager(this);
            queueManager.EventQueueManagerReportCompleted += QueueManager_EventQueueManagerReportCompleted;
            startStopOperations = new StartStopOperations(this);
            itemsCRUD = new ItemsCRUD(this);

            // File watchers
            customerKeysValidator = new CustomerKeysValidator();
            if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Queue")))
            {
                Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Queue"));
            }
            fileWhatchers = new FileWhatchers(this);
            fileWhatchers.EventSettingsFileChanged += FileWhatchers_EventSettingsFileChanged;
            fileWhatchers.EventAccountsFileChanged += FileWhatchers_EventAccountsFileChanged;
            fileWhatchers.EventCustomerKeysFileChanged += FileWhatchers_EventCustomerKeysFileChanged;
            fileWhatchers.EventUserRightsChanged += FileWhatchers_EventUserRightsChanged;
            fileWhatchers.EventQueueFileChanged += FileWhatchers_EventQueueFileChanged;

            if (!fromManager)
            {
                StartWebServer();
                StartLinks();

                int activated = SetActiveCallManagers(int.MaxValue);
                TcpConsole.WriteLine("Number of CM activated: " + activated);
                StartDataBaseInput();

                // netsh exists on Windows only.
                if (RegistrationData.IsService && Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    new UpdateFirewall("SyroNix Web", "SyroNix web server", settings.WS_IPaddress, settings.Port.ToString(), System.Net.TransportType.Tcp);
                }
            }

            completelyInitialized = true;

            if (!fromManager)
            {
                TcpConsole.WriteLine("Ready. Type HELP for the list of commands.");
                commandThread = new Thread(CommandLoop);
                commandThread.Name = "Command Line Thread";
                // In console mode Main returns right after this constructor: the command line
                // keeps the process alive until QUIT or EXIT.
                commandThread.IsBackground = RegistrationData.IsService;
                commandThread.Start();
            }
        }

        /// <summary>
        /// Light core for the manager's account test: configuration only.
        /// </summary>
        public Core(bool fromManager)
        {
            this.fromManager = fromManager;
            LoadConfiguration();
            queueData = new QueueData();
            QueueItems = new BlockingList<QueueItem>();
            ActiveCallManagers = new BlockingList<CallManager.CallManager>();
        }

        private void LoadConfiguration()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // The number combiners (????Combiner.dll beside the program) for variable messages.
            new GlobalTypes.IVR.AssemblyLoader();

            settings = (Settings)XmlObjectSerialization.DeserializeObjSettings("settings.xml", typeof(Settings)) ?? new Settings();
            RegistrationData.LogLevel = settings.LogLevel;

            ocm_Users = (List<User>)XmlObjectSerialization.DeserializeObjSettings("ocmusers.xml", typeof(List<User>)) ?? new List<User>();
            OCM_Users.OcmUsers = ocm_Users;

            LoadAccounts();
            LoadCallReasons();
            SetupDataBase();
        }

        /// <summary>
        /// With the database in use, the queue input and reports go to the MS SQL or PostgreSQL
        /// server the settings name.
        /// </summary>
        private void SetupDataBase()
        {
            if (!settings.UseDB)
            {
                return;
            }
            new DataBaseJob(settings);
            if (settings.UseMS_DB)
            {
                DataBaseJob.SetupMS_DataBaseConnectionString();
            }
            else
            {
                DataBaseJob.SetupPG_DataBaseConnectionString();
            }
        }

        /// <summary>
        /// Fills the cause and SIP state dictionaries from CallReasons/*.txt ("code;text" lines).
        /// </summary>
        private static void LoadCallReasons()
        {
            LoadCallReasons("en_causes.txt", RegistrationData.CallReasons.enCauses);
            LoadCallReasons("ru_causes.txt", RegistrationData.CallReasons.ruCauses);
            LoadCallReasons("ro_causes.txt", RegistrationData.CallReasons.roCauses);
            LoadCallReasons("en_sip_states.txt", RegistrationData.CallReasons.enSipStates);
            LoadCallReasons("ru_sip_states.txt", RegistrationData.CallReasons.ruSipStates);
            LoadCallReasons("ro_sip_states.txt", RegistrationData.CallReasons.roSipStates);
        }

        private static void LoadCallReasons(string fileName, Dictionary<int, string> dictionary)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CallReasons", fileName);
            if (!File.Exists(path))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(path, System.Text.Encoding.UTF8))
            {
                int separator = line.IndexOf(';');
                int code;
                if (separator > 0 && int.TryParse(line.Substring(0, separator).Trim(), out code))
                {
                    dictionary[code] = line.Substring(separator + 1).Trim();
                }
            }
        }

        private void LoadAccounts()
        {
            ocm_SIP_Accounts = (List<SipAccount>)XmlObjectSerialization.DeserializeObjSettings("ocmsipaccounts.xml", typeof(List<SipAccount>)) ?? new List<SipAccount>();
            for (int i = 0; i < ocm_SIP_Accounts.Count; i++)
            {
                ocm_SIP_Accounts[i].AccountIndex = i;
            }
        }

        #endregion

        #region Command line

        /// <summary>
        /// Reads commands from the local console and the remote console and runs them. QUIT or EXIT
        /// from the remote console ends that session; typed in the local console it stops the
        /// program.
        /// </summary>
        private void CommandLoop()
        {
            while (!disposed)
            {
                string cmd = TcpConsole.ReadLine();
                if (disposed)
                {
                    break;
                }
                if (cmd == null)
                {
                    Thread.Sleep(200);
                    continue;
                }

                string command = cmd.Trim().ToUpper();
                if (command == "QUIT" || command == "EXIT")
                {
                    if (Starter.tcpConsole != null && Starter.tcpConsole.RemoteConnected)
                    {
                        // Ends the remote session: the console and its local reader stay and wait for a client.
                        TcpConsole.WriteLine("Session closed.");
                        // Gives the goodbye time to reach the client before the session ends.
                        Thread.Sleep(500);
                        Starter.tcpConsole.EndSession();
                        continue;
                    }
                    if (!RegistrationData.IsService)
                    {
                        // This thread keeps the console-mode process alive: when it ends, the
                        // process ends (Environment.Exit would wait forever under Mono on a
                        // terminal while the console reader holds the console).
                        TcpConsole.WriteLine("Stopping...");
                        Dispose();
                        Environment.ExitCode = Initialization.ExitCode;
                        break;
                    }
                    continue;
                }

                if (command.Length == 0)
                {
                    TcpConsole.WriteLine(string.Empty);
                    continue;
                }

                try
                {
                    RegistrationData.OutToTcp = RegistrationData.IsService || (Starter.tcpConsole != null && Starter.tcpConsole.RemoteConnected);
                    if (!Commander.Command(cmd, this))
                    {
                        TcpConsole.WriteLine("Unknown command: " + cmd + ". Type HELP for the list of commands.");
                    }
                }
                catch (Exception ex)
                {
                    TcpConsole.WriteLine("Command " + command + " failed: " + ex.Message);
                }
            }
        }

        #endregion

        #region Web server and links

        private void StartWebServer()
        {
            try
            {
                wsServer = new WebServer(ServiceFactory, RoutesSetup.Setup(), new WebSocketLogger());
                wsServer.Listen(System.Net.IPAddress.Parse(settings.WS_IPaddress), settings.Port);
                RoutesSetup.EventRestarServiceRequest += RoutesSetup_EventRestarServiceRequest;
                RoutesSetup.EventForceBan += RoutesSetup_EventForceBan;
                TcpConsole.WriteLine("Web server listens at " + settings.WS_IPaddress + ":" + settings.Port);
            }
            catch (Exception ex)
            {
                TcpConsole.WriteLine("Web server could not start: " + ex.Message);
            }
        }

        /// <summary>
        /// Each web socket connection gets its own service bound to this core.
        /// </summary>
        private IService ServiceFactory(Stream stream, System.Net.Sockets.TcpClient tcpClient, string path, ConnectionType connectionType, Dictionary<string, string> headers)
        {
            ConnectionDetails connectionDetails = new ConnectionDetails(stream, tcpClient, path, connectionType, headers);
            MuxWebSocketService service = new MuxWebSocketService(connectionDetails, new WebSocketLogger(), this);
            RoutesSetup.EventForceBan += service.SendForceBan;
            service.SetupTimer(false);
            return service;
        }

        private void RoutesSetup_EventRestarServiceRequest()
        {
            Initialization.ExitCode = 1;
            Initialization.Restarter = loggedInUserName;
            Initialization.starter?.OnStopOutside();
        }

        private void RoutesSetup_EventForceBan()
        {
            TcpConsole.WriteLine("Controlling web client force-banned by " + loggedInUserName);
        }

        /// <summary>
        /// The integration server connector or the PBX worker, as the settings choose. Either is
        /// needed only when a SIP account waits for a signal to start its IVR.
        /// </summary>
        private void StartLinks()
        {
            if (!ocm_SIP_Accounts.Any(acc => acc.WaitSignalToStartIVR))
            {
                return;
            }

            if (settings.IsBralerioUsed)
            {
                heartbeatProcessor = new HeartbeatProcessor(this);
                integrationProcessor = new IntegrationProcessor(this);
                // The service logs in as the manager's connection test does.
                GeneralData gd = new GeneralData
                {
                    serverIP = settings.SrvIP,
                    serverPort = settings.SrvPort.ToString(),
                    login = "OCM",
                    psw = "<password>",
                    clientType = "OCM"
                };
                cController = new ConnectionController(this, gd);
                cController.ConnectionStateChangedEvent += CController_ConnectionStateChangedEvent;
                try
                {
                    cController.Connect();
                }
                catch (Exception ex)
                {
                    TcpConsole.WriteLine("Integration server connection error: " + ex.Message);
                }
            }
            else
            {
                StartPbxWorker(true);
            }
        }

        /// <param name="connectType">true at start; a health state to recreate the PBX handler and
        /// reconnect until the PBX answers</param>
        private void StartPbxWorker(object connectType)
        {
            PbxWorker = new PBXWorker(settings, this);
            PBXWorker worker = PbxWorker;
            // The worker retries and reconnects on its own; it runs beside the command line.
            Thread pbxThread = new Thread(() => worker.CstaConnect(connectType));
            pbxThread.Name = "PBX Worker Thread";
            pbxThread.IsBackground = true;
            pbxThread.Start();
        }

        private void CController_ConnectionStateChangedEvent(ConnectionStates state)
        {
            cControllerState = state;
            TcpConsole.WriteLine("Integration server connection state: " + state);
            EventConnectionStateChanged?.Invoke(state, SynchroRequired);

            // A lost link is tried again 5 s later; a failed try reports the loss again.
            if ((state == ConnectionStates.ConnectionLost || state == ConnectionStates.ServerClosed) && !disposed)
            {
                lock (this)
                {
                    if (reconnectTimer == null)
                    {
                        reconnectTimer = new System.Threading.Timer(ReconnectController, null, Timeout.Infinite, Timeout.Infinite);
                    }
                    reconnectTimer.Change(5000, Timeout.Infinite);
                }
            }
        }

        private void ReconnectController(object state)
        {
            if (disposed)
            {
                return;
            }
            TcpConsole.WriteLine("Reconnecting to the integration server at " + settings.SrvIP + ":" + settings.SrvPort + "...");
            try
            {
                cController.Connect(true);
            }
            catch (Exception ex)
            {
                TcpConsole.WriteLine("Integration server connection error: " + ex.Message);
            }
        }

        /// <summary>
        /// A PBX health problem closes the worker and starts a new one.
        /// </summary>
        public void RestartPbxWorker(HealthStates healthState)
        {
            TcpConsole.WriteLine("PBX link problem: " + healthState + ". Restarting PBX worker...");
            PbxWorker?.Close();
            if (!disposed)
            {
                // The monitors belonged to the closed link: the new one starts them again.
                PBXWorker.MOList.Clear();
                StartPbxWorker(healthState);
            }
        }

        public void On_EvtHeartbeat(DateTime serverTime)
        {
            RegistrationData.timeDelta = DateTime.Now - serverTime;
        }

        public void On_ConnectionRejectedEvent(string cause)
        {
            TcpConsole.WriteLine("Integration server connection lost: " + cause);
        }

        /// <summary>
        /// Asks the integration server for the synchro data of a call.
        /// </summary>
        public void SynchroDataProvider_EventCallDataRequest(SynchroData callDataRequest)
        {
            if (cController?.requestTransmitter == null)
            {
                TcpConsole.WriteLine("Synchro data request not sent: integration server not connected.");
                return;
            }
            XmlDocument doc = LaNet.XmlUtils.xmlBuilder.SetupBaseDoc("INTEGRATION");
            LaNet.XmlUtils.xmlBuilder.AddNode(doc, "INTEGRATION", null, null, null, "COMMAND", null, null, "CALL_SYNCHRO_DATA_REQUEST");
            LaNet.XmlUtils.xmlBuilder.AddNode(doc, "INTEGRATION", null, null, null, "CALL_SYNCHRO_DATA_REQUEST", null, null, BinaryObjectSerialization.Serialization(callDataRequest));
            cController.requestTransmitter.SendRequest("INTEGRATION", "CALL_SYNCHRO_DATA_REQUEST", string.Empty, doc);
        }

        #endregion

        #region Call managers

        /// <summary>
        /// Creates call managers for the SIP accounts not active yet, up to max and the licensed
        /// number of channels. Returns the number of active call managers.
        /// </summary>
        public int SetActiveCallManagers(int max)
        {
            int limit = Math.Min(max, Math.Max(settings.ocm, 0));

            foreach (SipAccount account in ocm_SIP_Accounts)
            {
                if (ActiveCallManagers.Count >= limit)
                {
                    break;
                }
                if (ActiveCallManagers.Any(cm => cm != null && cm.AccountID == account.accountID))
                {
                    continue;
                }

                account.AccountIndex = ocm_SIP_Accounts.IndexOf(account);
                CallManager.CallManager callManager = new CallManager.CallManager(settings, account, queueData);
                if (callManager.synchroDataProvider != null)
                {
                    callManager.synchroDataProvider.EventCallDataRequest += new SynchroDataProvider.BralerioCallDataRequestHandler(SynchroDataProvider_EventCallDataRequest);
                }
                ActiveCallManagers.Add(callManager);
            }

            if (ActiveCallManagers.Count > 0 && PbxWorker != null && PbxWorker.pbxHandler != null && PbxWorker.pbxHandler.IsConnected)
            {
                PbxWorker.RestartMonitor();
            }

            return ActiveCallManagers.Count;
        }

        /// <summary>
        /// Adds up to n more call managers.
        /// </summary>
        public int AddActiveManagers(int n)
        {
            return SetActiveCallManagers(ActiveCallManagers.Count + n);
        }

        /// <summary>
        /// Closes every active call manager and tells the queue manager. Returns how many were
        /// closed.
        /// </summary>
        public int ResetActiveCallManagers(bool byUser)
        {
            int n = 0;
            foreach (CallManager.CallManager cm in ActiveCallManagers)
            {
                if (cm != null)
                {
                    cm.Close();
                    n++;
                }
            }
            ActiveCallManagers.Clear();

            EventCallManagersDeactivated?.Invoke(byUser);
            return n;
        }

        /// <summary>
        /// Number of free call managers.
        /// </summary>
        public int GetFreeCmNr(int freeCM)
        {
            return ActiveCallManagers.Count(cm => cm != null && cm.IsFree);
        }

        public string GetActiveAccountsDescription()
        {
            return string.Join(";", ActiveCallManagers.Where(cm => cm != null).Select(cm => cm.accountName));
        }

        public string GetLicType()
        {
            return checker?.actState;
        }

        #endregion

        #region Queue

        /// <summary>
        /// Starts all items or the selected ones. Returns -1 when none was started.
        /// </summary>
        public int StartSelectedItems(bool all = false)
        {
            if (ActiveCallManagers.Count == 0)
            {
                SetActiveCallManagers(int.MaxValue);
            }
            List<QueueItem> selected = all ? null : QueueItems.Where(itm => itm.IsSelected).ToList();
            int n = startStopOperations.StartSelectedItems(all, selected);
            return n == 0 ? -1 : n;
        }

        /// <summary>
        /// Stops all items or the selected ones. Returns -1 when none was stopped.
        /// </summary>
        public int StopSelectedItems(bool all = false)
        {
            List<QueueItem> selected = all ? null : QueueItems.Where(itm => itm.IsSelected).ToList();
            int n = startStopOperations.StopSelectedItems(all, selected);
            return n == 0 ? -1 : n;
        }

        /// <summary>
        /// Adds ten sample items to the queue. Returns -1 when none was made.
        /// </summary>
        public int GenerateQueueSample()
        {
            int before = QueueItems.Count;
            int n = startStopOperations.GenerateQueueSample();
            for (int i = before; i < QueueItems.Count; i++)
            {
                QueueItems[i].OrderNumber = i + 1;
                QueueItems[i].Queue = queueData;
                QueueItems[i].EventItemStateChanged += ItemChangedItsStateHandler;
            }
            return n == 0 ? -1 : n;
        }

        /// <summary>
        /// An item changed: clients that do not ask for changes on demand get it at once.
        /// </summary>
        public void ItemChangedItsStateHandler(object item, PropertyChangedEventArgs e = null)
        {
            QueueItem queueItem = item as QueueItem;
            if (queueItem == null || RegistrationData.BlockPropertChangedPropagation)
            {
                return;
            }

            if (RegistrationData.LogLevel >= 4 || RegistrationData.LogCategories.Contains(LogCategory.ITEM))
            {
                TcpConsole.WriteLine("Item " + queueItem.OrderNumber + " " + queueItem.QueueItemInfo?.CalleeName + " changed " + e?.PropertyName + ": " + queueItem.QueueItemState.PlainName());
            }

            SendItems(Jheaders.QUEUEITEMCHANGE, new List<QueueItem>() { queueItem }, false);
        }

        public void UserAddedItemHandler(object item, PropertyChangedEventArgs e)
        {
            SendItems(Jheaders.QUEUEITEMADD, ItemsOf(item), true);
        }

        public void UserUpdatedItemHandler(object item, PropertyChangedEventArgs e)
        {
            SendItems(Jheaders.QUEUEITEMCHANGE, ItemsOf(item), true);
        }

        public void UserRemovedItemdHandler(object item, PropertyChangedEventArgs e)
        {
            SendItems(Jheaders.QUEUEITEMDEL, ItemsOf(item), true);
        }

        private static List<QueueItem> ItemsOf(object item)
        {
            if (item is QueueItem)
            {
                return new List<QueueItem>() { (QueueItem)item };
            }
            return item as List<QueueItem> ?? new List<QueueItem>();
        }

        private void SendItems(Jheaders header, List<QueueItem> items, bool sendAnyway)
        {
            Jqueue jqueue = new Jqueue
            {
                Header = header,
                CLIENTID = "SYSTEM",
                ITEMS = items
            };
            On_EventDataTick(jqueue.SerializeObjectNoCache(), false, sendAnyway);
        }

        /// <summary>
        /// Queue changes from a web client: each request goes to the start/stop operations or to the
        /// item changes.
        /// </summary>
        public void QueueItemsChangeRequestReceivedHandler(Jqueue jqueue, List<QueueItem> items, Jheader jheader, string clientEndpoint)
        {
            List<QueueItem> received = items ?? new List<QueueItem>();
            Jheaders header = jheader.Header;
            string userName = loggedInUserName;

            // A finished queue has closed the call managers: a start opens them again.
            if ((header == Jheaders.JQUEUE_START || header == Jheaders.JQUEUE_ITEM_START || header == Jheaders.JQUEUE_ITEM_RESET) && ActiveCallManagers.Count == 0)
            {
                SetActiveCallManagers(int.MaxValue);
            }

            if (header == Jheaders.JQUEUE_START)
            {
                // A new item (added or cloned in the Monitor) comes only with its start: it is added and started.
                List<QueueItem> added = received.Where(r => QueueItems.Count > 0 && !QueueItems.Any(q => q.ItemID == r.ItemID)).ToList();
                if (added.Count > 0) itemsCRUD.AddItem(added, userName, clientEndpoint);
                startStopOperations.StartSelectedItems(false, received.Except(added).ToList());
            }
            else if (header == Jheaders.StartAll)
            {
                StartSelectedItems(true);
            }
            else if (header == Jheaders.StopAll)
            {
                StopSelectedItems(true);
            }
            else if (header == Jheaders.JQUEUE_ITEM_START)
            {
                foreach (QueueItem item in received) startStopOperations.StartItem(item);
            }
            else if (header == Jheaders.JQUEUE_ITEM_STOP)
            {
                foreach (QueueItem item in received) startStopOperations.StopItem(item);
            }
            else if (header == Jheaders.JQUEUE_ITEM_STOPSUCCESSFUL)
            {
                foreach (QueueItem item in received) startStopOperations.StopItemSuccessful(item);
            }
            else if (header == Jheaders.JQUEUE_ITEM_RESET)
            {
                foreach (QueueItem item in received) startStopOperations.RestartItem(item);
            }
            else if (header == Jheaders.JQUEUE_ITEMS_REMOVED)
            {
                itemsCRUD.DeleteItems(received, userName, clientEndpoint);
            }
            else if (header == Jheaders.JQUEUE_ITEMS_EDITED)
            {
                List<QueueItem> known = received.Where(r => QueueItems.Any(q => q.ItemID == r.ItemID)).ToList();
                List<QueueItem> added = received.Where(r => !QueueItems.Any(q => q.ItemID == r.ItemID)).ToList();
                if (known.Count > 0) itemsCRUD.UpdateItem(known, userName, clientEndpoint);
                if (added.Count > 0) itemsCRUD.AddItem(added, userName, clientEndpoint);
            }
            else
            {
                TcpConsole.WriteLine("Queue request " + header + " from " + clientEndpoint + " with " + received.Count + " items.");
            }
        }

        private void QueueManager_EventQueueManagerReportCompleted(string report, bool isDataBaseReport)
        {
            TcpConsole.WriteLine("Queue report completed: " + report);
            if (!isDataBaseReport && File.Exists(report))
            {
                fileSender = new FileSender(this, null);
                fileSender.SendReportFileIntent(new FileInfo(report));
            }
        }

        /// <summary>
        /// Loads a queue file, or the items given (read from the database input table it names),
        /// into the queue, as QUEUE OPEN does, and starts it when the settings ask to start on
        /// download.
        /// </summary>
        private void LoadQueueFile(string fullPath, BlockingList<QueueItem> items = null)
        {
            if (queueManager.IsRunning)
            {
                TcpConsole.WriteLine("Queue is running: " + fullPath + " is not loaded.");
                return;
            }

            items = items ?? CsvWorker.ImportQueue(fullPath, settings, true);
            if (items == null)
            {
                TcpConsole.WriteLine("Error with queue file parsing. Path: " + fullPath);
                return;
            }

            QueueItems.Clear();
            queueData.QueueName = Path.GetFileNameWithoutExtension(fullPath) + "_" + DateTime.Now.ToString("dd-MM-yyyy HH_mm_ss");
            queueData.QueueID = Guid.NewGuid();
            if (!settings.UseDB || settings.AlwaysCreateExcelReport)
            {
                xlsxReport = new XlsxReport(settings.FullLogFile);
            }
            QueueItems = items;
            // A queue loaded after a finished one is the queue the clients see.
            queueManager.QueueIsFinalized = false;
            FinalQueueItemsSnapshot = null;
            foreach (QueueItem item in QueueItems)
            {
                item.EventItemStateChanged += ItemChangedItsStateHandler;
                item.Queue = queueData;
            }
            TcpConsole.WriteLine(QueueItems.Count + " items loaded from " + fullPath);

            if (settings.StartOnDownload)
            {
                int n = StartSelectedItems(true);
                TcpConsole.WriteLine("Selected items count: " + (n == -1 ? "Zero!!!" : n.ToString()));
            }
        }

        #endregion

        #region Database input

        /// <summary>
        /// Every UpdateInterval seconds, with the database in use, the new rows of the input table
        /// become queue items.
        /// </summary>
        private void StartDataBaseInput()
        {
            long interval = (long)(settings.UpdateInterval * 1000);
            dataBaseInputTimer = new System.Threading.Timer(ReadDataBaseInput, new object(), interval, interval);
        }

        /// <summary>
        /// The rows are added to the running queue when one of them asks to append (IsAppend) and
        /// loaded as the queue otherwise, once no queue runs.
        /// </summary>
        private void ReadDataBaseInput(object state)
        {
            // A read still going skips this tick.
            if (!settings.UseDB || !Monitor.TryEnter(state))
            {
                return;
            }
            try
            {
                string table = settings.UseMS_DB ? settings.MS_TableName : settings.PG_TableName;
                using (System.Data.DataTable rows = DataBaseJob.GetNewItems(table))
                {
                    if (rows != null && rows.Rows.Count > 0)
                    {
                        BlockingList<QueueItem> items = new DataTableWorker().ImportQueue(rows, settings);
                        if (Convert.ToBoolean(rows.ExtendedProperties["IsAppend"]) && queueManager.IsRunning)
                        {
                            // Ready to be dialled, as the items of a started queue are.
                            foreach (QueueItem item in items)
                            {
                                item.QueueItemState = QueueItemStates.Ready;
                            }
                            itemsCRUD.AddItem(items.ToList(), table);
                        }
                        else
                        {
                            dataBaseInputItems = dataBaseInputItems ?? new BlockingList<QueueItem>();
                            foreach (QueueItem item in items)
                            {
                                item.OrderNumber = dataBaseInputItems.Count + 1;
                                dataBaseInputItems.Add(item);
                            }
                        }
                    }
                }
                if (dataBaseInputItems != null && !queueManager.IsRunning)
                {
                    LoadQueueFile(table, dataBaseInputItems);
                    dataBaseInputItems = null;
                }
            }
            catch (Exception ex)
            {
                TcpConsole.WriteLine("Database input error: " + ex.Message);
            }
            finally
            {
                Monitor.Exit(state);
            }
        }

        #endregion

        #region Clients: files, requests, info

        /// <summary>
        /// Offers a file to the web clients. A report is not offered when the logged-in user may not
        /// receive reports.
        /// </summary>
        public JfileIntent SendFileIntent(FileInfo fileInfo, Jinstructions instruction, string clientId)
        {
            JfileIntent intent = new JfileIntent
            {
                Header = Jheaders.FILE_INTEND,
                CLIENTID = clientId,
                FILENAME = fileInfo.Name,
                FULLORIGINFILENAME = fileInfo.FullName,
                FILELENGTH = fileInfo.Exists ? (int)fileInfo.Length : 0,
                INSTRUCTION = instruction
            };

            if (instruction == Jinstructions.ReportFile)
            {
                User user = ocm_Users.FirstOrDefault(u => u.Name == loggedInUserName || u.Login == loggedInUserName);
                if (user == null || user.UserRights == null || !user.UserRights.IsReportAvailable)
                {
                    intent.NotAllowed = true;
                    return intent;
                }
            }

            lock (pendingIntents)
            {
                pendingIntents[intent.ID] = intent;
            }
            On_EventDataTick(intent.SerializeObjectNoCache(), instruction == Jinstructions.ReportFile, true);
            return intent;
        }

        /// <summary>
        /// The client accepted a file intent: the file itself is sent.
        /// </summary>
        public void EventFileIntentACK_Handler(JfileIntent jfileIntent)
        {
            JfileIntent intent;
            lock (pendingIntents)
            {
                if (!pendingIntents.TryGetValue(jfileIntent.ID, out intent))
                {
                    intent = jfileIntent;
                }
                pendingIntents.Remove(jfileIntent.ID);
            }
            if (!string.IsNullOrEmpty(intent.FULLORIGINFILENAME) && File.Exists(intent.FULLORIGINFILENAME))
            {
                EventFileInfoTick?.Invoke(new FileInfo(intent.FULLORIGINFILENAME));
            }
        }

        /// <summary>
        /// The client got a file: the next one may go.
        /// </summary>
        public void EventFileReceivedACK_Handler(JfileIntent jfileIntent)
        {
            fileSender?.SendNextFile(jfileIntent);
        }

        /// <summary>
        /// A file uploaded by a client is moved from Downloaded to the folder its kind belongs to.
        /// </summary>
        public void EventFileDownloadedHandler(JfileIntent jfileIntent, string endpoint)
        {
            string folder;
            switch (jfileIntent.INSTRUCTION)
            {
                case Jinstructions.WavMohFile:
                    folder = "Sounds";
                    break;
                case Jinstructions.ScenarioCollection:
                    folder = ivrScenariosFolder;
                    break;
                case Jinstructions.QueueCsvFile:
                    folder = "Queue";
                    break;
                default:
                    TcpConsole.WriteLine("File " + jfileIntent.FILENAME + " from " + endpoint + " kept in Downloaded.");
                    return;
            }

            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Downloaded", Path.GetFileName(jfileIntent.FILENAME));
            string targetFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            string target = Path.Combine(targetFolder, Path.GetFileName(jfileIntent.FILENAME));
            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }
            if (File.Exists(target))
            {
                File.Delete(target);
            }
            File.Move(source, target);
            TcpConsole.WriteLine("File " + jfileIntent.FILENAME + " from " + endpoint + " moved to " + folder + ".");
        }

        /// <summary>
        /// Requests from web clients: files, control settings and the queue state.
        /// </summary>
        public void EventRequestReceived(Jrequest jrequest)
        {
            if (jrequest.REQUESTOBJECT == "AllFiles" || jrequest.REQUESTOBJECT == "SingleFile")
            {
                fileSender = new FileSender(this, jrequest);
                return;
            }

            switch (jrequest.REQUEST)
            {
                case "UPDATE_RESTORE_ZERO":
                    settings.RestoreZero = Convert.ToBoolean(jrequest.REQUESTOBJECT);
                    break;
                case "UPDATE_USE_FFMPEG":
                    settings.ConvertSoundByFfmpeg = Convert.ToBoolean(jrequest.REQUESTOBJECT);
                    break;
                case "UPDATE_STRATEGY":
                    settings.Strategy = Convert.ToInt32(jrequest.REQUESTOBJECT);
                    break;
                case "QUEUE_STATE":
                    jrequest.REQUESTARGS = new List<string>() { queueManager.IsRunning.ToString() };
                    return;
                default:
                    return;
            }
            settings.NotifyPropertyChanged();
        }

        public void EventForceQueueSendAcknowledged()
        {
            startStopOperations.waitAcknowledge?.Set();
        }

        /// <summary>
        /// Sends one info element to every web client.
        /// </summary>
        public void SendInfoElement(string info, string value, string arg)
        {
            Jinfo jinfo = new Jinfo
            {
                Header = Jheaders.Info,
                CLIENTID = "SYSTEM",
                INFO = info,
                INFOVALUE = value,
                INFODICTIONARY = new Dictionary<string, string>() { { "DATA", arg } }
            };
            On_EventDataTick(jinfo.SerializeObjectNoCache(), false, false);
        }

        #endregion

        #region File watchers

        private void FileWhatchers_EventSettingsFileChanged()
        {
            Settings loaded = (Settings)XmlObjectSerialization.DeserializeObjSettings("settings.xml", typeof(Settings));
            if (loaded == null)
            {
                TcpConsole.WriteLine("settings.xml could not be read; settings kept.");
                return;
            }
            settings = loaded;
            RegistrationData.LogLevel = settings.LogLevel;
            SetupDataBase();
            // The licensed values are not stored in the file.
            if (checker != null)
            {
                checker.settings = settings;
                checker.SetLicensedSettings(checker.license, settings);
            }
            TcpConsole.WriteLine("Settings reloaded.");
        }

        private void FileWhatchers_EventAccountsFileChanged()
        {
            LoadAccounts();
            TcpConsole.WriteLine("SIP accounts reloaded: " + ocm_SIP_Accounts.Count);
        }

        private void FileWhatchers_EventCustomerKeysFileChanged()
        {
            customerKeysValidator.UpdateCustomerKeys();
            TcpConsole.WriteLine("Customer keys reloaded: " + customerKeysValidator.CustomerKeys.Count);
        }

        private void FileWhatchers_EventUserRightsChanged()
        {
            TcpConsole.WriteLine("Users reloaded: " + ocm_Users.Count);
        }

        private void FileWhatchers_EventQueueFileChanged(string fullPath, FileAction fileAction)
        {
            if (fileAction == FileAction.created || fileAction == FileAction.changed)
            {
                LoadQueueFile(fullPath);
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Stops the queue, the call managers, the links, the web server, the watchers, the licence
        /// timer and the command line.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;

            licenseTimer?.Stop();
            licenseTimer?.Dispose();
            dataBaseInputTimer?.Dispose();

            if (queueManager != null)
            {
                queueManager.StopTimers();
                queueManager.IsRunning = false;
                queueManager.Close();
            }

            if (ActiveCallManagers != null)
            {
                foreach (CallManager.CallManager cm in ActiveCallManagers)
                {
                    cm?.Close();
                }
                ActiveCallManagers.Clear();
            }

            PbxWorker?.Close();
            reconnectTimer?.Dispose();
            if (cController != null)
            {
                cController.ConnectionStateChangedEvent -= CController_ConnectionStateChangedEvent;
                cController.SayByAndDisconnect();
            }

            if (wsServer != null)
            {
                RoutesSetup.EventRestarServiceRequest -= RoutesSetup_EventRestarServiceRequest;
                RoutesSetup.EventForceBan -= RoutesSetup_EventForceBan;
                wsServer.Dispose();
            }

            if (fileWhatchers != null)
            {
                fileWhatchers.EventSettingsFileChanged -= FileWhatchers_EventSettingsFileChanged;
                fileWhatchers.EventAccountsFileChanged -= FileWhatchers_EventAccountsFileChanged;
                fileWhatchers.EventCustomerKeysFileChanged -= FileWhatchers_EventCustomerKeysFileChanged;
                fileWhatchers.EventUserRightsChanged -= FileWhatchers_EventUserRightsChanged;
                fileWhatchers.EventQueueFileChanged -= FileWhatchers_EventQueueFileChanged;
                foreach (QueuedSystemFileWatcher watcher in new[] { fileWhatchers.SettingsConfigWatcher, fileWhatchers.AccountsConfigWatcher,
                    fileWhatchers.CustomerKeysWatcher, fileWhatchers.UsersConfigWatcher, fileWhatchers.QueueWatcher, fileWhatchers.CsvQueueWatcher })
                {
                    watcher.EnableRaisingEvents = false;
                    watcher.Dispose();
                }
            }

            if (checker != null && ReferenceEquals(checker.settings, settings))
            {
                checker = null;
            }

            GlobalEvents.On_CoreDisposedEvent();

            if (Starter.tcpConsole != null && !fromManager)
            {
                Starter.tcpConsole.Stop();
                Starter.tcpConsole = null;
            }
        }

        #endregion
    }
}
