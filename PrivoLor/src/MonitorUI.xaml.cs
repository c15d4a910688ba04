/*
 * Runs the main monitoring window: it holds the client-side copy of a server-run call queue, and
 * it turns server messages into list updates, menu states and log lines. The constructor
 * subscribes to static events on MessageHandler and WS_Client. Login results go to
 * WS_Client_EventConnectionChanged, which stores the server settings, rights, scenario and sound
 * lists, and then requests the queue. Full-queue pushes, item changes, add and delete
 * acknowledgements, and info notices each merge into the shared queueItems collection or append to
 * the lblErrors log. The flags IgnoreServerQueue, AvoidListClearing, DoNotRequestWholeQueue and
 * IsDelayedClosing, together with onDemandUpdateTimer, carry state between these handlers. Menu,
 * button and hot-key actions mostly forward to MiHandlers and CMI_Handlers after resetting those
 * flags.
 */
using GlobalTypes;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations.Users;
using GlobalTypes.Interaction;
using GlobalTypes.IVR;
using GlobalTypes.Queue.Item;
using GlobalTypes.Helpers;
using PrivoLor.WebSockets;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using System.Timers;
using ObjectToXmlSerialization = GlobalTypes.Configurations.XmlObjectSerialization;

namespace PrivoLor {
    /// <summary>
    /// Raised near the end of Window_Loaded, after the column and form parameters are applied and
    /// before the optional automatic connect.
    /// </summary>
    public delegate void WindowCompletelyLoaded();

    public partial class MonitorUI : Window, INotifyPropertyChanged {
        /// <summary>
        /// Repeating 30-second timer that periodically re-requests the queue. It is non-null only
        /// while polling is active. StartOnDemandTimer creates it.
        /// EnablingConnectDependingMenuItems, the QUEUE_FINALIZED supplement and
        /// DisposeOnDemandTimer each dispose it and hide imgTimedUpdate.
        /// </summary>
        private System.Timers.Timer onDemandUpdateTimer;

        public MiHandlers miHandlers;
        private CMI_Handlers cmi_Handlers;

        /// <summary>
        /// Maps a locale code to an index into languages. LanguageChanged looks up
        /// languages[locales[settings.locale]], so the list passed to the constructor must hold at
        /// least three cultures in the order en, ru, ro.
        /// </summary>
        private Dictionary<String, int> locales;
        private List<CultureInfo> languages;
        /// <summary>
        /// Newline-separated account list. It is built from a semicolon-separated server string, so
        /// "a;b" becomes "a\nb". It is shown in the information panel and the log.
        /// </summary>
        private string accounts;
        private string serverVersion;
        /// <summary>
        /// Set from the login dictionary or a LICENCE_FOUND notice, and reset to "NOT ACTIVATED" on
        /// LNF_CANNOT_START or LICENCE_NOT_FOUND. lChnls and lCsta follow the same path, with
        /// lChnls reset to 0 and lCsta reset to false.
        /// </summary>
        private string lState;
        private int lChnls;
        private bool lCsta;

        public FileExchanger fileExchanger;
        public GlobalTypes.Configurations.AppSettings.Settings serverSettings;

        /// <summary>
        /// Static, so every instance shares it. SetupRights sets it from the approved login, and
        /// UpdateRights uses it to pick this user's entry.
        /// </summary>
        private static Guid LoggedInUserGuid { get; set; }
        public static string Endpoint { get; set; }
        /// <summary>
        /// Identifies this client in requests and notices. For an Endpoint of "ws1" it yields
        /// "ws1[" plus the user guid plus "]". File-update notices carrying this same CLIENTID are
        /// not downloaded again.
        /// </summary>
        public static string RuntimeClientID { get { return Endpoint + "[" + LoggedInUserGuid.ToString() + "]"; } }
        public Settings settings { get; set; }
        public WS_Client wsClient;
        public ObservableCollection<QueueItem> queueItems;


        /// <summary>
        /// PopulateScenarioNamesAndSounds clears and refills these four lists after each approved
        /// login. Scenario and sound names hold file names only, with no folders.
        /// </summary>
        public List<string> ServerScenarioNames { get; set; } 
        public List<string> ServerSoundFiles { get; set; } 
        public List<Jfileinfo> ServerSoundFileInfos { get; set; }
        public List<string> NotReceivedReports { get; set; }

        public delegate void LanguageChangedHandler(CultureInfo culture);
        public delegate void UpdateQueueSettingHandler(UpdateQuequecControls updateControl);
        public delegate void ItemChangeHandler(QueueItem item, QueItemChanged changeCharacteristics);

        public event WindowCompletelyLoaded EventWindowCompletelyLoaded;
        public event LanguageChangedHandler LanguageChangedEvent;
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName = "") {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private ConnectionStates connectionState;
        /// <summary>
        /// Every assignment, even to the same value, sets IsConnected. That setter runs
        /// EnablingConnectDependingMenuItems, which toggles the menus and tears down the on-demand
        /// timer.
        /// </summary>
        public ConnectionStates ConnectionState {
            get { return connectionState;}
            set {
                connectionState = value;
                IsConnected = connectionState == ConnectionStates.opened;
                NotifyPropertyChanged("ConnectionState");
            }
        }
        
        /// <summary>
        /// Set true by a user-initiated connect. While it is true, a closed connection without a
        /// login result keeps the current list instead of clearing it. An approved login resets it
        /// to false.
        /// </summary>
        private bool AvoidListClearing {get;set;}
        /// <summary>
        /// True when the user declined to view the server's running or finalized queue at login.
        /// MessageHandler_EventItemChangedReceived drops all item changes while it is set. A full
        /// queue push and most queue actions reset it to false.
        /// </summary>
        public bool IgnoreServerQueue { get; set; }
        /// <summary>
        /// Set by Start All. While it is true, NEW_QUEUE, NEW_QUEUE_LOADED and NEW_QUEUE_STARTED
        /// notices no longer trigger a full-queue request. Within this class it is only ever set to
        /// true.
        /// </summary>
        public bool DoNotRequestWholeQueue { get; set; }

        private bool isConnected;
        /// <summary>
        /// Its setter runs EnablingConnectDependingMenuItems, which enables or disables the
        /// connection-dependent menu items through Dispatcher.Invoke, and then notifies bindings.
        /// </summary>
        public bool IsConnected {
            get { return isConnected; }
            set {
                isConnected = value;
                EnablingConnectDependingMenuItems(isConnected);
                NotifyPropertyChanged("IsConnected");
            }
        }
        /// <summary>
        /// These four rights are copied from the login in SetupRights and replaced by UpdateRights.
        /// BtnInfo_Click reports them, and SetupServerSettings and the report logic test them.
        /// </summary>
        public bool IsItemChangeAvailable { get; set; }
        public bool IsReportReceiveAllowed { get; set; }
        public bool IsStartStopEnabled { get; set; }
        public bool IsServiceRestartEnabled { get; set; }
        public int NumberOfItemsInFile { get; set; }

        
        public AutoResetEvent ResetDelayedCloseEvent;
        private ContextMenu btnScenarioContextMenu = new ContextMenu();

        /// <summary>
        /// One-shot timer started when report creation begins. After 15 s it calls
        /// UnblockWindowClose, and an EXCEL_REPORT_RECEIVED notice disposes it sooner.
        /// </summary>
        public System.Threading.Timer WaitReportTimer;
        /// <summary>
        /// While true, Window_Closing cancels every close attempt and shows a "report in progress"
        /// message.
        /// </summary>
        public bool IsDelayedClosing { get; set; }
        public FormParams fParams;

        /// <summary>
        /// Creates the handler helpers and initial collections, then wires the window to the static
        /// socket and message events. The handlers wrap control access in Dispatcher.Invoke or
        /// DoOnUIThread, so they can be raised from threads other than the UI thread. Setting
        /// DataContext to this lets XAML bindings reach IsConnected, ConnectionState and settings.
        /// </summary>
        public MonitorUI(List<CultureInfo> languages, Settings settings) {
            this.settings = settings;
            this.serverSettings = new GlobalTypes.Configurations.AppSettings.Settings();
            
            // The helpers receive this window before InitializeComponent runs, so they must not
            // touch named controls during their own construction.
            miHandlers = new MiHandlers(this);
            cmi_Handlers = new CMI_Handlers(this);
            
            this.languages = languages;
            InitializeComponent();
            
            locales = new Dictionary<string, int>();
            locales.Add("en", 0);
            locales.Add("ru", 1);
            locales.Add("ro", 2);
            
            ServerScenarioNames = new List<string>();
            ServerSoundFiles = new List<string>();
            ServerSoundFileInfos = new List<Jfileinfo>();
            NotReceivedReports = new List<string>();

            fileExchanger = new FileExchanger(this);
        
            queueItems = new ObservableCollection<QueueItem>();

            AssemblyLoader msl = new AssemblyLoader();

            // Each handler below covers one message kind: full queue, item changes, rights update,
            // info notices, add and delete acknowledgements, and pings.
            WebSockets.MessageProcessor.MessageHandler.EventQueueItemsReceived += MessageHandler_EventQueueItemsReceived;
            WebSockets.MessageProcessor.MessageHandler.EventItemChangesReceived += MessageHandler_EventItemChangedReceived;

            WebSockets.MessageProcessor.MessageHandler.EventUpdateRequestReceived += UpdateRights;
            WebSockets.MessageProcessor.MessageHandler.EventInfoElementReceived += MessageHandler_EventInfoElementReceived;
            WebSockets.MessageProcessor.MessageHandler.EventItemAddedAcknowledge += MessageHandler_EventItemAddedAcknowledge;
            WebSockets.MessageProcessor.MessageHandler.EventItemDeletedAcknowledge += MessageHandler_EventItemDeletedAcknowledge;
            WebSockets.MessageProcessor.MessageHandler.EventPingReceived += MessageHandler_EventPingReceived;

            WS_Client.EventConnectionChanged += WS_Client_EventConnectionChanged;
            btnScenarioContextMenu.MaxHeight = 640;
            // The window binds to itself, so the NotifyPropertyChanged calls for ConnectionState,
            // IsConnected and settings refresh the XAML bindings.
            this.DataContext = this;
            App.EvtLanguageChanged += App_EvtLanguageChanged;
        }

        /// <summary>
        /// After an application-wide language switch, the column-visibility menu entries are
        /// rebuilt so their headers use the new language.
        /// </summary>
        private void App_EvtLanguageChanged(object sender, LaNet.Utilits.ExtendedEventArgs e) {
            ParametersHelpers.UpdateColWidthsMenuItems(this);
        }
        /// <summary>
        /// Applies the logged-in user's rights to the flags and menus. A login without USER returns
        /// early, leaving the previous guid, endpoint and rights in place. The rights enable the
        /// main menu and context-menu commands. Unlike UpdateRights, it leaves the add, delete and
        /// edit buttons alone.
        /// </summary>
        private void SetupRights(Jlogin jlogin) {
            if (jlogin.USER == null) return;
            LoggedInUserGuid = jlogin.USER.UserGuid;
            Endpoint = jlogin.ENDPOIINT;

            IsItemChangeAvailable = jlogin.USER.UserRights.IsItemChangeAvailable;
            IsReportReceiveAllowed = jlogin.USER.UserRights.IsReportAvailable;
            IsStartStopEnabled = jlogin.USER.UserRights.IsStartStopAvailable;
            IsServiceRestartEnabled = jlogin.USER.UserRights.IsServiceRestartEnabled;

            Dispatcher.Invoke(() => {
                miPauseSelected.IsEnabled = miResumeSelected.IsEnabled = miRestartSelected.IsEnabled = miStopSelected.IsEnabled = miStopAll.IsEnabled = miStartSelected.IsEnabled = miStartAll.IsEnabled = jlogin.USER.UserRights.IsStartStopAvailable;
                miLoadCsvReplace.IsEnabled = miLoadCsvAppend.IsEnabled = miDeleteSelected.IsEnabled = jlogin.USER.UserRights.IsItemChangeAvailable;

                cmiAddItem.IsEnabled = jlogin.USER.UserRights.IsItemChangeAvailable;
                cmiDeleteItem.IsEnabled = jlogin.USER.UserRights.IsItemChangeAvailable;
                cmiEditItem.IsEnabled = jlogin.USER.UserRights.IsItemChangeAvailable;

                cmiPauseItem.IsEnabled = jlogin.USER.UserRights.IsStartStopAvailable;
                cmiResumeItem.IsEnabled = jlogin.USER.UserRights.IsStartStopAvailable;
                cmiRestartItem.IsEnabled = jlogin.USER.UserRights.IsStartStopAvailable;
                cmiStopItemAsSuccessful.IsEnabled = jlogin.USER.UserRights.IsStartStopAvailable;
                
                miRestartService.IsEnabled = jlogin.USER.UserRights.IsServiceRestartEnabled;
            });
        }
        /// <summary>
        /// Adopts the server's settings object and reconciles three options with the local
        /// settings. For each of RestoreZero, ConvertSoundByFfmpeg and Strategy, a value that
        /// differs from the local one overwrites it. If the user may change items, the value is
        /// also sent back as a SETCONTROLS request. Example: the server has Strategy 2 and the
        /// local setting is 0, so the local setting becomes 2 and "UPDATE_STRATEGY" is sent with
        /// REQUESTOBJECT "2". A login without ARGLIST returns before anything is adopted.
        /// </summary>
        private void SetupServerSettings(Jlogin jlogin) {
            if (jlogin == null) return;
            if (jlogin.ARGLIST == null) return;

            string akey = string.Empty;
            string skey = string.Empty;
            serverSettings = jlogin.SERVER_SETTINGS;
            foreach (string par in jlogin.ARGLIST) {
                if (par.StartsWith("AWSAccessKeyId")) {
                    akey = par;
                    serverSettings.Akey = akey;
                }
                if (par.StartsWith("AWSSecretKey")) {
                    skey = par;
                    serverSettings.Skey = skey;
                }
            }
            using (StreamWriter sw = new StreamWriter("rootkey.csv", false, Encoding.UTF8)) {
                sw.WriteLine(akey);
                sw.WriteLine(skey);
            }

            if (serverSettings.RestoreZero != settings.RestoreZero) {
                settings.RestoreZero = serverSettings.RestoreZero;
                if (IsItemChangeAvailable) {
                    Jrequest jrequest = new Jrequest() { Header = Jheaders.SETCONTROLS, REQUEST = "UPDATE_RESTORE_ZERO", REQUESTOBJECT = serverSettings.RestoreZero.ToString(), CLIENTID = RuntimeClientID };
                    wsClient.ws?.Send(jrequest.SerializeObjectNoCache<Jrequest>());
                }
            }
            if (serverSettings.ConvertSoundByFfmpeg != settings.ConvertSoundByFfmpeg) {
                settings.ConvertSoundByFfmpeg = serverSettings.ConvertSoundByFfmpeg;
                if (IsItemChangeAvailable) {
                    Jrequest jrequest = new Jrequest() { Header = Jheaders.SETCONTROLS, REQUEST = "UPDATE_USE_FFMPEG", REQUESTOBJECT = serverSettings.ConvertSoundByFfmpeg.ToString(), CLIENTID = RuntimeClientID };
                    wsClient.ws?.Send(jrequest.SerializeObjectNoCache<Jrequest>());
                }
            }
            if (serverSettings.Strategy != settings.Strategy) {
                settings.Strategy = serverSettings.Strategy;
                if (IsItemChangeAvailable) {
                    Jrequest jrequest = new Jrequest() { Header = Jheaders.SETCONTROLS, REQUEST = "UPDATE_STRATEGY", REQUESTOBJECT = serverSettings.Strategy.ToString(), CLIENTID = RuntimeClientID };
                    wsClient.ws?.Send(jrequest.SerializeObjectNoCache<Jrequest>());
                }
            }
            // Refreshes the option and strategy check marks so the menus show the values that were
            // just reconciled.
            SetOptionsView();
            SetStrategyItemsView();
        }

        public void SetOptionsView() {
            this.Dispatcher.Invoke(() => {
                miRestoreZero.IsChecked = settings.RestoreZero;
                miUseFfmpeg.IsChecked = settings.ConvertSoundByFfmpeg;
            });
        }
        /// <summary>
        /// Strategy values other than 0, 1 and 2 check nothing, leaving the previous check marks in
        /// place.
        /// </summary>
        public void SetStrategyItemsView() {
            this.Dispatcher.Invoke(() => {
                if (settings.Strategy == 0) { maxReachStgy.IsChecked = true; }
                if (settings.Strategy == 1) { topFastestStgy.IsChecked = true; }
                if (settings.Strategy == 2) { maxReachIgnoreRepeatTimerStgy.IsChecked = true; }
            });
        }
        /// <summary>
        /// Rebuilds the server file lists from the login, keeping one entry per file name. Scenario
        /// and sound paths are reduced with Path.GetFileName, so "a\\x.scn" and "b\\x.scn" become a
        /// single "x.scn". File infos are de-duplicated by exact FILENAME. Null or empty scenario
        /// and sound lists simply leave those lists empty. It then starts the "scenarios" check
        /// right away and the "request" check after a delay.
        /// </summary>
        private void PopulateScenarioNamesAndSounds(List<string> scenarioNames, List<string> sounds, List<Jfileinfo> soundFileInfos, List<string> notReceivedReports) {
            ServerScenarioNames.Clear();
            ServerSoundFiles.Clear();
            ServerSoundFileInfos.Clear();
            NotReceivedReports.Clear();
            if (scenarioNames != null)
                if (scenarioNames.Count > 0)
                    foreach (string scn in scenarioNames) {
                        if (!ServerScenarioNames.Contains(Path.GetFileName(scn)))
                            ServerScenarioNames.Add(Path.GetFileName(scn));
                    }
            if (soundFileInfos != null) {
                if (soundFileInfos.Count > 0) {
                    foreach (Jfileinfo fi in soundFileInfos) {
                        if (ServerSoundFileInfos.Where(f => f.FILENAME == fi.FILENAME).Count() == 0) ServerSoundFileInfos.Add(fi);
                    }
                }
            }
            if (sounds != null)
                if (sounds.Count > 0)
                    foreach (string snd in sounds)
                        if (!ServerSoundFiles.Contains(Path.GetFileName(snd)))
                            ServerSoundFiles.Add(Path.GetFileName(snd));
            foreach (string nsr in notReceivedReports) NotReceivedReports.Add(nsr);
            fileExchanger.DelayedCheckStart("scenarios", true);
            RequestAbsentFiles();
        }
        /// <summary>
        /// Starts a one-shot 1200 ms timer. Its callback stops and disposes the timer and starts
        /// the "request" check, so that check begins 1.2 s after the "scenarios" check started in
        /// PopulateScenarioNamesAndSounds.
        /// </summary>
        private void RequestAbsentFiles() {
            System.Timers.Timer requestTimer = new System.Timers.Timer(1200);
            requestTimer.AutoReset = false;
            requestTimer.Elapsed += (sender, e) => {
                requestTimer.Stop();
                fileExchanger.DelayedCheckStart("request", false);
                requestTimer.Dispose();
            };
            requestTimer.Start();
        }
        /// <summary>
        /// Applies a rights broadcast. Only the entry whose UserGuid matches LoggedInUserGuid
        /// changes anything. For that entry it updates the four flags and the same menus as
        /// SetupRights, plus the add, delete and edit buttons. Entries for other users are ignored.
        /// </summary>
        private void UpdateRights(Jupdate jupdate) {
            foreach (User user in jupdate.USERS) {
                if (user.UserGuid == LoggedInUserGuid) {
                    IsItemChangeAvailable = user.UserRights.IsItemChangeAvailable;
                    IsStartStopEnabled = user.UserRights.IsStartStopAvailable;
                    IsServiceRestartEnabled = user.UserRights.IsServiceRestartEnabled;
                    IsReportReceiveAllowed = user.UserRights.IsReportAvailable;
                    this.Dispatcher.Invoke(() => {
                        miPauseSelected.IsEnabled = miResumeSelected.IsEnabled = miRestartSelected.IsEnabled = miStopSelected.IsEnabled = miStopAll.IsEnabled = miStartSelected.IsEnabled = miStartAll.IsEnabled = user.UserRights.IsStartStopAvailable;
                        miLoadCsvReplace.IsEnabled = miLoadCsvAppend.IsEnabled = miDeleteSelected.IsEnabled = user.UserRights.IsItemChangeAvailable;
                        
                        cmiPauseItem.IsEnabled = user.UserRights.IsStartStopAvailable;
                        cmiResumeItem.IsEnabled = user.UserRights.IsStartStopAvailable;
                        cmiRestartItem.IsEnabled = user.UserRights.IsStartStopAvailable;
                        cmiStopItemAsSuccessful.IsEnabled = user.UserRights.IsStartStopAvailable;

                        cmiAddItem.IsEnabled = user.UserRights.IsItemChangeAvailable;
                        cmiDeleteItem.IsEnabled = user.UserRights.IsItemChangeAvailable;
                        cmiEditItem.IsEnabled = user.UserRights.IsItemChangeAvailable;

                        btnAddItem.IsEnabled = btnDeleteItem.IsEnabled = btnEditItem.IsEnabled = user.UserRights.IsItemChangeAvailable;
                        
                        miRestartService.IsEnabled = user.UserRights.IsServiceRestartEnabled;
                    });
                }
            }
        }
        /// <summary>
        /// Enables or disables the commands that need a server. It also disposes any on-demand
        /// timer on both connect and disconnect. Elapsed is detached first so no further refresh
        /// runs. The Disposed handler nulls the field and hides the polling icon, and it runs
        /// inside the same Dispatcher.Invoke.
        /// </summary>
        private void EnablingConnectDependingMenuItems(bool isConnected) {
            this.Dispatcher.Invoke(() => {
                miLoadCsv.IsEnabled = isConnected;
                miShowRunning.IsEnabled = isConnected;
                miStartSelected.IsEnabled = isConnected;
                miStartAll.IsEnabled = isConnected;
                
                miStopSelected.IsEnabled = isConnected;
                miStopAll.IsEnabled = isConnected;
                miRestartSelected.IsEnabled = isConnected;
                miPauseSelected.IsEnabled = isConnected;
                cmiPauseItem.IsEnabled = isConnected;
                cmiRestartItem.IsEnabled = isConnected;
                cmiResumeItem.IsEnabled = isConnected;
                cmiStopItemAsSuccessful.IsEnabled = isConnected;


                miResumeSelected.IsEnabled = isConnected;
                if (onDemandUpdateTimer != null) {
                    onDemandUpdateTimer.Elapsed -= OnDemandUpdateTimer_Elapsed;
                    onDemandUpdateTimer.Disposed += (dsender, de) => {
                        onDemandUpdateTimer = null;
                        imgTimedUpdate.Visibility = Visibility.Collapsed;
                    };
                    onDemandUpdateTimer.Dispose();
                }
                miRestartService.IsEnabled = isConnected;
            });
        }
        /// <summary>
        /// Handles every connection state change. With a login result, it logs the connection,
        /// reads the server dictionary, and, if approved, parses queue arguments, asks whether to
        /// show an existing queue, applies settings, rights and file lists, then requests or skips
        /// the queue. Without approval it logs a close and closes the client. Without a login
        /// result, a closed state clears the list unless AvoidListClearing is set.
        /// </summary>
        private void WS_Client_EventConnectionChanged(ConnectionStates cState, Jlogin jlogin) {

            ConnectionState = cState;
            if (jlogin != null) {
                this.Dispatcher.Invoke(() => {
                    // The "lstate" value is compared without regard to case, so "False" or "FALSE"
                    // also logs the LicenceNotFound message.
                    if (jlogin.RESULT.ADICTIONARY.ContainsKey("lstate")) {
                        if (jlogin.RESULT.ADICTIONARY["lstate"].ToLower() == "false") {
                            Paragraph lnfpar = new Paragraph(new Run(Utilities.GetLogMessage("LicenceNotFound", false)));
                            lblErrors.Document.Blocks.Add(lnfpar);
                        }
                    }
                    Paragraph cncpar = new Paragraph(new Run(Utilities.GetLogMessage("ConnectedToServer", false)));
                    lblErrors.Document.Blocks.Add(cncpar);
                    if (jlogin.RESULT.ADICTIONARY.ContainsKey("version")) {
                        serverVersion = jlogin.RESULT.ADICTIONARY["version"];
                    }
                    if (jlogin.RESULT.ADICTIONARY.ContainsKey("lstatetype")) {
                        lState = jlogin.RESULT.ADICTIONARY["lstatetype"];
                    }
                    if (jlogin.RESULT.ADICTIONARY.ContainsKey("lstatechns")) {
                        // Convert.ToInt32 throws on a non-numeric value. For "lstatecsta", "1"
                        // becomes true and "0" becomes false, because any non-zero integer
                        // converts to true.
                        lChnls = Convert.ToInt32(jlogin.RESULT.ADICTIONARY["lstatechns"]);
                    }
                    if (jlogin.RESULT.ADICTIONARY.ContainsKey("lstatecsta")) {
                        lCsta = Convert.ToBoolean(Convert.ToInt32(jlogin.RESULT.ADICTIONARY["lstatecsta"]));
                    }
                });
                if (jlogin.RESULT.ADICTIONARY.ContainsKey("approved")) {
                    string queueItemsCount = string.Empty;
                    string queueFinalizedItemsCount = string.Empty;
                    string queueState = string.Empty;
                    string queueName = string.Empty;
                    string accounts = string.Empty;
                    foreach (string arg in jlogin.ARGLIST) {
                        // Each argument has the form NAME=value. For "QUEUE_ITEMS=12", Replace
                        // strips the prefix and leaves "12".
                        if (arg.StartsWith("QUEUE_ITEMS=")) {
                            queueItemsCount = arg.Replace("QUEUE_ITEMS=", "");
                        }
                        if (arg.StartsWith("QUEUE_FINALIZED_ITEMS=")) {
                            queueFinalizedItemsCount = arg.Replace("QUEUE_FINALIZED_ITEMS=", "");
                        }
                        if (arg.StartsWith("QUEUE_STATE=")) {
                            queueState = arg.Replace("QUEUE_STATE=", "");
                        }
                        if (arg.StartsWith("QUEUE_NAME=")) {
                            queueName = arg.Replace("QUEUE_NAME=", "");
                        }
                        if (arg.StartsWith("Active_Accounts=")) {
                            // This local variable hides the field. The field is only assigned
                            // inside the UI-thread callback, and only when the list is non-empty.
                            accounts = arg.Replace("Active_Accounts=", "").Replace(";", "\n");
                            this.DoOnUIThread(() => {
                                if (!string.IsNullOrEmpty(accounts)) {
                                    this.accounts = accounts;
                                    Paragraph accpar = new Paragraph(new Run(Application.Current.FindResource("Accounts").ToString() + ":\n" + accounts));
                                    lblErrors.Document.Blocks.Add(accpar);
                                }
                            });
                        }
                    }
                    // The prompt appears only when the server reports a non-zero item count
                    // together with a queue state. "Yes" clears the local list and accepts server
                    // pushes, while "No", the default, sets IgnoreServerQueue. The state text
                    // reads "isRunning" for "true" in any letter case and "isLoaded" otherwise.
                    if (!string.IsNullOrEmpty(queueItemsCount) && queueItemsCount != "0") {
                        if (!string.IsNullOrEmpty(queueState)) {
                            this.Dispatcher.Invoke(() => {
                                if (MessageBox.Show(Application.Current.FindResource("Queue").ToString() + " " + queueName + " " + (queueState.ToLower() == "true" ? Application.Current.FindResource("isRunning").ToString() : Application.Current.FindResource("isLoaded").ToString()) + " " + Application.Current.FindResource("showRunning").ToString(),
                                                Application.Current.FindResource("SHOW").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                                    queueItems?.Clear();
                                    IgnoreServerQueue = false;
                                } else {
                                    IgnoreServerQueue = true;
                                }
                            });
                        }
                    }
                    // The finalized-items prompt can follow the first one, and whichever answer
                    // comes last decides IgnoreServerQueue.
                    if (!string.IsNullOrEmpty(queueFinalizedItemsCount) && queueFinalizedItemsCount != "0") {
                        this.Dispatcher.Invoke(() => {
                            if (MessageBox.Show(Application.Current.FindResource("showLastSnapShot").ToString(), Application.Current.FindResource("Queue").ToString().ToUpper(),
                                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                                queueItems?.Clear();
                                IgnoreServerQueue = false;
                            } else {
                                IgnoreServerQueue = true;
                            }
                        });
                    }
                    // Runs in this order: server settings, then rights, then file lists, then the
                    // queue request or name reset.
                    AvoidListClearing = false;
                    SetupServerSettings(jlogin);
                    SetupRights(jlogin);
                    PopulateScenarioNamesAndSounds(jlogin.SCNLIST, jlogin.SOUNDSLIST, jlogin.SOUND_FILEINFO_LIST, jlogin.NOT_SENT_REPORTS);
                    // A null sender means miShowRunning_Click does not clear the list again. A
                    // "Yes" answer above has already cleared it.
                    if (!IgnoreServerQueue)
                        miShowRunning_Click(null, null);
                    else {
                        this.DoOnUIThread(() => {
                            lblCurrentQueueNameValue.Content = string.Empty;
                            if(!string.IsNullOrEmpty(accounts)) {
                                Paragraph accpar = new Paragraph(new Run(accounts));
                                lblErrors.Document.Blocks.Add(accpar);
                            }
                        });
                    }
                } else {
                    if (cState == ConnectionStates.closed) {
                        this.Dispatcher.Invoke(() => {
                            Paragraph cnlpar = new Paragraph(new Run(Utilities.GetLogMessage("ConnectionClosed", false)));
                            lblErrors.Document.Blocks.Add(cnlpar);
                        });
                    }
                    // A login without "approved" ends the session by closing the socket with "Job
                    // finished".
                    if (wsClient != null) wsClient.Close("Job finished");
                }
            } else {
                if (cState == ConnectionStates.closed) {
                    this.Dispatcher.Invoke(() => {
                        // The list stays intact after a user-started connect, because
                        // miConnect_Click sets AvoidListClearing before connecting.
                        if(!AvoidListClearing) queueItems.Clear();
                        Paragraph cnlpar = new Paragraph(new Run(Utilities.GetLogMessage("ConnectionClosed", false)));
                        lblErrors.Document.Blocks.Add(cnlpar);
                        var collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(this.queueItems);
                        collectionView.Refresh();
                    });
                }
            }
        }

        /// <summary>
        /// Merges a full or partial queue snapshot into queueItems. The supplement selects extra
        /// behaviour: a bool true starts the 30 s polling timer; "QUEUE_FINALIZED" stops polling
        /// and skips the view reset and the scenario check; "FORCE_ENQUEUED" sends a FORCEENQUEUED
        /// acknowledgement after the merge. Items are matched by ItemID and updated in place, and
        /// unknown ones are appended as fresh copies. Any exception during the merge is swallowed.
        /// </summary>
        private void MessageHandler_EventQueueItemsReceived(List<QueueItem> receivedQueueItems, object supplement = null) {
            string response = string.Empty;
            
            if (supplement is bool && (bool)supplement) {
                StartOnDemandTimer();
            }
            if (supplement is string) {
                if (supplement.ToString() == "QUEUE_FINALIZED") { 
                    if (onDemandUpdateTimer != null) {
                        onDemandUpdateTimer.Elapsed -= OnDemandUpdateTimer_Elapsed;
                        onDemandUpdateTimer.Disposed += (dsender, de) => {
                            onDemandUpdateTimer = null;
                            this.Dispatcher.Invoke(() => {
                                imgTimedUpdate.Visibility = Visibility.Collapsed;
                            });
                        };
                        onDemandUpdateTimer.Dispose();
                    }
                }
                if (supplement.ToString() == "FORCE_ENQUEUED") { 
                    response = "FORCE_ENQUEUED";
                }
            }
            // Keeps the selected row index so it can be restored after the list is rebound, since
            // the view is detached below. The value -1 means no row was selected.
            int selectedItemIndex = -1;
            if (supplement?.ToString() != "QUEUE_FINALIZED") {
                this.DoOnUIThread(() => {
                    if (receivedQueueItems.Count == 0) { 
                        lblCurrentQueueNameValue.Content = string.Empty;
                    }
                    // queueItems itself keeps its contents. Only the list view is detached until
                    // it is rebound to queueItems further down.
                    lvCalls.ItemsSource = new Object[] { }; // for fast clearing
                    if (lvCalls.SelectedItem != null) selectedItemIndex = lvCalls.SelectedIndex;
                });
            }
            try {
                foreach (QueueItem receivedItem in receivedQueueItems) {

                    // Builds the tooltip for an item with an incompatible scenario from its first
                    // failure. Example: a failure with branch "Main" and step "Play" gives the
                    // localized failure text, then "\r\nBranch: Main\r\nStep: Play". With an empty
                    // StepName, only the failure text is used.
                    if (receivedItem.UncompatibleScenario) {
                        if (receivedItem.Failures.Count > 0) {
                            receivedItem.ScenarioErrorTooltip = Application.Current.FindResource(receivedItem.Failures[0].FailureCode.ToString()).ToString() +
                            (!string.IsNullOrEmpty(receivedItem.Failures[0].StepName) ?
                                "\r\n" + Application.Current.FindResource("Branch").ToString() + ": " + receivedItem.Failures[0].BranchName +
                                "\r\n" + Application.Current.FindResource("Step").ToString() + ": " + receivedItem.Failures[0].StepName :
                                "");
                        }
                    }
                    bool itemMoved = false;
                    foreach (QueueItem item in queueItems) {
                        if (item.ItemID == receivedItem.ItemID) {
                            // The selection is saved and restored around the copy, so a server
                            // update never changes which rows the user has ticked.
                            bool selectedState = item.IsSelected;
                            receivedItem.CopyToInstance(item, false);
                            item.IsSelected = selectedState;
                            itemMoved = true;
                            break;
                        }
                    }
                    // Items not yet present are copied into a new instance and start unselected.
                    if (!itemMoved) {
                        QueueItem item = new QueueItem();
                        receivedItem.CopyToInstance(item, false);
                        item.IsSelected = false;
                        this.DoOnUIThread(() => {
                            queueItems.Add(item);
                        });
                    }
                }
                if (!string.IsNullOrEmpty(response)) {
                    Jrequest jrequest = new Jrequest() { Header = Jheaders.FORCEENQUEUED };
                    wsClient.ws?.Send(jrequest.SerializeObjectNoCache<Jrequest>());
                }

                // Rebinds the list, clears any search filter and sorts by OrderNumber ascending.
                // If the first item has a Queue, the header shows that queue's name.
                this.DoOnUIThread(() => {
                    lvCalls.Items.Filter = null;
                    lvCalls.ItemsSource = queueItems;
                    var itemCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(lvCalls.ItemsSource);
                    itemCollectionView.SortDescriptions.Add(new SortDescription("OrderNumber", ListSortDirection.Ascending));
                    if (selectedItemIndex != -1) lvCalls.SelectedIndex = selectedItemIndex;
                    if ((queueItems.Count > 0) && (queueItems[0].Queue != null)) {
                        lblCurrentQueueNameValue.Content = queueItems[0].Queue.QueueName;
                    }
                });
                // A received snapshot re-enables item-change processing, even if the user declined
                // the queue at login.
                IgnoreServerQueue = false;
                if (supplement?.ToString() != "QUEUE_FINALIZED") miHandlers.CheckIncorrectScenarioItems();
            } catch (Exception) { }
        }

        /// <summary>
        /// Applies incremental item changes, which are dropped entirely while IgnoreServerQueue is
        /// set. A known ItemID is updated in place with its selection preserved. An unknown item is
        /// added unless it is marked IsDeleted, so a deletion for an item not shown is a no-op.
        /// Errors are reported to the console, and the elapsed time is written out afterwards.
        /// </summary>
        private void MessageHandler_EventItemChangedReceived(List<QueueItem> receivedQueueItems) {
            if (IgnoreServerQueue) return;
            DateTime dt = DateTime.Now;
            try {
                foreach (QueueItem receivedItem in receivedQueueItems) {
                    bool itemMoved = false;
                    for (int i = 0; i < queueItems.Count; i++) {
                        if (queueItems[i].ItemID == receivedItem.ItemID) {
                            this.DoOnUIThread(() => {
                                bool selectedState = queueItems[i].IsSelected;

                                receivedItem.CopyToInstance(queueItems[i], false);

                                queueItems[i].IsSelected = selectedState;
                            });
                            itemMoved = true;                            
                            break;
                        }
                    }
                    if (!itemMoved && !receivedItem.IsDeleted) {
                        this.DoOnUIThread(() => {
                            QueueItem item = new QueueItem();
                            receivedItem.CopyToInstance(item, false);
                            item.IsSelected = false;
                            queueItems.Add(item);
                        });
                    }
                }
            } catch (Exception) {
                System.Console.WriteLine("Some error Updating item.");
            }
            System.Console.WriteLine("Items update time: " + (DateTime.Now - dt).TotalMilliseconds.ToString() + "\r\nItem Account Name: " + receivedQueueItems[0].QueueItemCall.AccountName);
        }

        /// <summary>
        /// Adds a newly created item unless it is already shown. If any received ItemID is already
        /// present, the method returns and adds nothing. Otherwise only the first received item is
        /// copied and added. Example: received [A, B] with B shown adds nothing; received [A, B]
        /// with neither shown adds only A.
        /// </summary>
        private void MessageHandler_EventItemAddedAcknowledge(List<QueueItem> receivedQueueItems) {
            foreach (QueueItem item in queueItems) {
                foreach (QueueItem queueItem in receivedQueueItems) {
                    if (item.ItemID == queueItem.ItemID) {
                        return; // item is already present
                    }
                }
            }
            this.Dispatcher.Invoke(() => {
                QueueItem item = new QueueItem();
                item = receivedQueueItems[0].CopyToInstance(item, false);
                queueItems.Add(item);
                var collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(this.queueItems);
                collectionView.Refresh();  
            });
        }
        /// <summary>
        /// Removes acknowledged deletions. For a single item it scans from the end and removes the
        /// first match. For several items it removes each one found, skipping IDs not present. In
        /// every case, including an empty list, the ItemsSource is set to null and back to
        /// queueItems, which rebuilds the rows.
        /// </summary>
        private void MessageHandler_EventItemDeletedAcknowledge(List<QueueItem> receivedQueueItems) {
            this.Dispatcher.Invoke(() => {
                if (receivedQueueItems.Count == 1) {
                    Guid itemID = receivedQueueItems[0].ItemID;
                    for (int i = queueItems.Count - 1; i >= 0; i--) {
                        if (queueItems[i].ItemID == itemID) {
                            queueItems.RemoveAt(i);
                            break;
                        }
                    }
                } else if (receivedQueueItems.Count > 1) {
                    foreach (QueueItem item in receivedQueueItems) {
                        QueueItem itemToDelete = queueItems.Where(i => i.ItemID == item.ItemID).FirstOrDefault();
                        if(itemToDelete != null) queueItems.Remove(itemToDelete);
                    }
                }
                lvCalls.ItemsSource = null;
                lvCalls.ItemsSource = queueItems;
            });
        }

        /// <summary>
        /// Routes a server notice by its INFO string to the log, the status labels, license fields,
        /// file downloads or queue refreshes. userData is built first from the optional USER and
        /// USER_IP entries. Example: USER "op1" and USER_IP "h1" give " from op1[h1]", with "from"
        /// localized. With only USER_IP the result is "[h1]". DATA is copied to data for the
        /// progress and report messages.
        /// </summary>
        private void MessageHandler_EventInfoElementReceived(Jinfo jinfo) {
            string userData = string.Empty;
            string data = string.Empty;
            if (jinfo.INFODICTIONARY != null) {
                if (jinfo.INFODICTIONARY.ContainsKey("USER")) {
                    userData = " " + Application.Current.FindResource("from").ToString() + " ";
                    userData += jinfo.INFODICTIONARY["USER"];
                }
                if (jinfo.INFODICTIONARY.ContainsKey("USER_IP")) {
                    userData = userData + "[" + jinfo.INFODICTIONARY["USER_IP"] + "]";
                }
                if (jinfo.INFODICTIONARY.ContainsKey("DATA")) {
                    data += jinfo.INFODICTIONARY["DATA"];
                }
            }
            // The "E" entry, if present, becomes the red error line. Otherwise the localized
            // INFOVALUE is logged. In both cases INFOVALUE is written to the free-call-managers
            // label, and the document foreground is set back to black after the red run.
            if (jinfo.INFO == "ERROR") {
                string info = string.Empty;
                if (jinfo.INFODICTIONARY != null)
                    if (jinfo.INFODICTIONARY.Keys.Contains("E")) info += "ERROR: " + jinfo.INFODICTIONARY["E"];
                this.DoOnUIThread(() => {
                    lblFreeCallManagers.Content = jinfo.INFOVALUE;
                    lblErrors.Document.Foreground = Brushes.Red;
                    if (!string.IsNullOrEmpty(info)) {
                        Run errorRun = new Run(info);
                        errorRun.Foreground = Brushes.Red;
                        lblErrors.Document.Blocks.Add(new Paragraph(errorRun));
                    } else {
                        Run errorRun = new Run(Utilities.GetLogMessage("ERROR: " + jinfo.INFOVALUE, false));
                        errorRun.Foreground = Brushes.Red;
                        lblErrors.Document.Blocks.Add(new Paragraph(errorRun));
                    }
                    lblErrors.Document.Foreground = Brushes.Black;
                });
            }

            if (jinfo.INFO == "WARNING") {
                this.DoOnUIThread(() => {
                    lblErrors.Document.Foreground = Brushes.Red;
                    Run warningRun = new Run("WARNING: " + Utilities.GetLogMessage(jinfo.INFOVALUE, true));
                    warningRun.Foreground = Brushes.Orange;
                    lblErrors.Document.Blocks.Add(new Paragraph(warningRun));
                    lblErrors.Document.Foreground = Brushes.Black;
                });
            }

            // New-queue notices request the whole queue unless Start All set
            // DoNotRequestWholeQueue. Only NEW_QUEUE_STARTED clears the list first. Passing true
            // as sender keeps miShowRunning_Click from clearing it a second time.
            if (jinfo.INFO == "NOPANIC") {
                if (jinfo.INFOVALUE == "NEW_QUEUE" || jinfo.INFOVALUE == "NEW_QUEUE_LOADED" || jinfo.INFOVALUE == "NEW_QUEUE_STARTED") {
                    if (!DoNotRequestWholeQueue) {
                        if (jinfo.INFOVALUE == "NEW_QUEUE_STARTED") {
                            this.DoOnUIThread(() => {
                                queueItems.Clear();
                            });
                        }
                        miShowRunning_Click(true, null);
                    }
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false))));
                    });
                }
            }

            // Progress-style account messages. When the part of DATA before the first '-' is "1",
            // a new paragraph starts. For example, "1-40" logs "<message> Nr 1-40". Any other
            // counter, such as "2-40", rewrites the last line of the last log block, so the counts
            // overwrite each other on one line.
            if (jinfo.INFO == "ACCOUNT_STATE") {
                if (jinfo.INFOVALUE == "ACTIVATED" || jinfo.INFOVALUE == "DEACTIVATED") {
                    if (!string.IsNullOrEmpty(data)) {
                        if (data.Split('-')[0] == "1") {
                            this.DoOnUIThread(() => {
                                iniItemParagraph = new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + " Nr " + data));
                                lblErrors.Document.Blocks.Add(iniItemParagraph);
                            });
                        } else {
                            this.DoOnUIThread(() => {
                                // Finds the last line of the last block by splitting on CR and LF
                                // characters, then selects from that line's start to the block end
                                // and replaces it. The replacement goes through
                                // lblErrors.Selection, so the user's selection moves there. Any
                                // message appended in between becomes the line that gets
                                // rewritten.
                                TextPointer start = lblErrors.Document.Blocks.LastBlock.ContentStart;
                                TextPointer end = lblErrors.Document.Blocks.LastBlock.ContentEnd;
                                TextRange paragraphAsRange = new TextRange(start, end);
                                string lineToReplace = paragraphAsRange.Text.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.None).ToList().Last();
                                TextPointer s = lblErrors.Document.Blocks.LastBlock.ContentEnd.GetPositionAtOffset(-lineToReplace.Length - 1);
                                lblErrors.Selection.Select(s, end);
                                lblErrors.Selection.Text = Utilities.GetLogMessage(jinfo.INFOVALUE, false) + " Nr " + data;
                            });
                        }
                    }
                }
            }

            // Stores the active accounts for the information panel and logs them with semicolons
            // turned into line breaks.
            if (jinfo.INFO == "ACTIVE_ACCOUNTS") {
                if (!string.IsNullOrEmpty(jinfo.INFOVALUE)) {
                    string accounts = jinfo.INFOVALUE.Replace(";", "\n");
                    this.accounts = accounts;
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage("Accounts", false) + ":\n" + accounts)));
                    });
                }
            }
            
            if (jinfo.INFO == "QueueUpdated") {
                this.DoOnUIThread(() => {
                    lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage("QueueUpdated", false))));
                });
            }

            // Logs the scenario change. When another client made it, the file is scheduled for
            // download. INFOVALUE "intro" maps to "Scenarios\\intro.scn".
            if (jinfo.INFO == "ScnFilesUpdated") {
                this.DoOnUIThread(() => {
                    lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFO, false) + " " + jinfo.INFOVALUE + ".scn" + userData)));
                });
                if (jinfo.CLIENTID != RuntimeClientID)
                    fileExchanger.DelayedRequestStart("Scenarios\\" + Path.GetFileNameWithoutExtension(jinfo.INFOVALUE) + ".scn");
            }
            // Sound files are always requested with a .wav extension. An INFOVALUE of "a.mp3"
            // requests "Sounds\\a.wav". Changes made by this client are not downloaded.
            if (jinfo.INFO == "SoundFilesUpdated") {
                this.DoOnUIThread(() => {
                    lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFO, false) + " " + jinfo.INFOVALUE + userData)));
                });
                if (jinfo.CLIENTID != RuntimeClientID)
                    fileExchanger.DelayedRequestStart("Sounds\\" + Path.GetFileNameWithoutExtension(jinfo.INFOVALUE) + ".wav");
            }
            if (jinfo.INFO == "File...") {
                this.DoOnUIThread(() => {
                    lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFO, false) + " " + jinfo.INFOVALUE)));
                });
            }
            if (jinfo.INFO == "QUEUE_STATE") {
                
                // A new queue load stops polling, clears the list, logs who asked for it and
                // starts the "preparing" animation at rate 6.
                if (jinfo.INFOVALUE == "NEW_QUEUE_LOAD_REQUEST") {
                    DisposeOnDemandTimer();
                    this.DoOnUIThread(() => {
                        queueItems.Clear();
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + (string.IsNullOrEmpty(userData) ? "" : userData))));
                    });
                    Utilities.DoOnUIThread(this, () => {
                        var imageController = new ApplyImageAnimation(imgPreparing, 6/*rate*/);
                    });
                }
                // Counts item initialization on one line. DATA "1" starts a new paragraph, and
                // later values such as "2" or "3" overwrite its last line in the same way as the
                // account progress. Empty DATA logs nothing.
                if (jinfo.INFOVALUE == "ITEM_INITIALIZATION") {
                    if (!string.IsNullOrEmpty(data)) {
                        if (data == "1") {
                            this.DoOnUIThread(() => {
                                iniItemParagraph = new Paragraph(new Run(Utilities.GetLogMessage("ITEM_INITIALIZATION", false) + " " + data));
                                lblErrors.Document.Blocks.Add(iniItemParagraph);
                            });
                        } else {
                            this.DoOnUIThread(() => {
                                TextPointer start = lblErrors.Document.Blocks.LastBlock.ContentStart;
                                TextPointer end = lblErrors.Document.Blocks.LastBlock.ContentEnd;
                                TextRange paragraphAsRange = new TextRange(start, end);
                                string lineToReplace = paragraphAsRange.Text.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.None).ToList().Last();
                                TextPointer s = lblErrors.Document.Blocks.LastBlock.ContentEnd.GetPositionAtOffset(-lineToReplace.Length - 1);
                                lblErrors.Selection.Select(s, end);
                                lblErrors.Selection.Text = Utilities.GetLogMessage("ITEM_INITIALIZATION", false) + " " + data;
                            });
                        }
                    }
                }
                // Same one-line counter as above, labelled with the ENQUEUE_ITEMS message.
                if (jinfo.INFOVALUE == "ITEM_ENQUEUEING") {
                    if (!string.IsNullOrEmpty(data)) {
                        if (data == "1") {
                            this.DoOnUIThread(() => {
                                iniItemParagraph = new Paragraph(new Run(Utilities.GetLogMessage("ENQUEUE_ITEMS", false) + " " + data));
                                lblErrors.Document.Blocks.Add(iniItemParagraph);
                            });
                        } else {
                            this.DoOnUIThread(() => {
                                TextPointer start = lblErrors.Document.Blocks.LastBlock.ContentStart;
                                TextPointer end = lblErrors.Document.Blocks.LastBlock.ContentEnd;
                                TextRange paragraphAsRange = new TextRange(start, end);
                                string lineToReplace = paragraphAsRange.Text.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.None).ToList().Last();
                                TextPointer s = lblErrors.Document.Blocks.LastBlock.ContentEnd.GetPositionAtOffset(-lineToReplace.Length - 1);
                                lblErrors.Selection.Select(s, end);
                                lblErrors.Selection.Text = Utilities.GetLogMessage("ENQUEUE_ITEMS", false) + " " + data;
                            });
                        }
                    }
                }
                if (jinfo.INFOVALUE == "ENQUEUE_ITEMS") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false))));
                    });
                }
                if (jinfo.INFOVALUE == "QUEUE_STOP_REQUESTED") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + (string.IsNullOrEmpty(userData) ? "" : userData))));
                    });
                }
                if (jinfo.INFOVALUE == "PAUSED" || jinfo.INFOVALUE == "RESUMED") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage("Queue", false) + " " + Utilities.GetLogMessage(jinfo.INFOVALUE, true))));
                    });
                }
                // Marks the state as not activated, shows the "lnf" text in the license field and
                // refreshes the queue.
                if (jinfo.INFOVALUE == "LNF_CANNOT_START") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage("lnf", false))));
                        txbxLicenseInfo.Content = Application.Current.FindResource("lnf").ToString();
                    });
                    lState = "NOT ACTIVATED";
                    lChnls = 0;
                    lCsta = false;
                    miShowRunning_Click(true, null); // In case if Enqueued items received, but not started, because of license was not found
                }
                if (jinfo.INFOVALUE == "LICENCE_NOT_FOUND") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage("lnf", false))));
                        txbxLicenseInfo.Content = Application.Current.FindResource("lnf").ToString();
                    });
                    lState = "NOT ACTIVATED";
                    lChnls = 0;
                    lCsta = false;
                    miShowRunning_Click(true, null); // In case if Enqueued items received, but not started, becaause of license was not found
                }
                // Updates the three values from the notice's dictionary, clears the license
                // warning and refreshes the queue through miHandlers directly, bypassing the
                // window's own click wrapper.
                if (jinfo.INFOVALUE == "LICENCE_FOUND") {
                    if (jinfo.INFODICTIONARY.ContainsKey("lstatetype")) {
                        lState = jinfo.INFODICTIONARY["lstatetype"];
                    }
                    if (jinfo.INFODICTIONARY.ContainsKey("lstatechns")) {
                        lChnls = Convert.ToInt32(jinfo.INFODICTIONARY["lstatechns"]);
                    }
                    if (jinfo.INFODICTIONARY.ContainsKey("lstatecsta")) {
                        lCsta = Convert.ToBoolean(Convert.ToInt32(jinfo.INFODICTIONARY["lstatecsta"]));
                    }
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false))));
                        txbxLicenseInfo.Content = string.Empty;
                    });
                    miHandlers.miShowRunning_Click(null, null); // В случае, если в памяти уже были поставленные но еще не запущенные из-за отсутствия лицензии итемы
                }
                if (jinfo.INFOVALUE == "DEQUEUE_ITEMS") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false))));
                    });
                }
                // Counts dequeued items on one line: DATA "1" starts the paragraph and later
                // values overwrite its last line.
                if (jinfo.INFOVALUE == "DEQUEUEING_ITEM") {
                    if (!string.IsNullOrEmpty(data)) {
                        if (data == "1") {
                            this.DoOnUIThread(() => {
                                iniItemParagraph = new Paragraph(new Run(Utilities.GetLogMessage("DEQUEUE_ITEM", false) + " " + data));
                                lblErrors.Document.Blocks.Add(iniItemParagraph);
                            });
                        } else {
                            this.DoOnUIThread(() => {
                                TextPointer start = lblErrors.Document.Blocks.LastBlock.ContentStart;
                                TextPointer end = lblErrors.Document.Blocks.LastBlock.ContentEnd;
                                TextRange paragraphAsRange = new TextRange(start, end);
                                string lineToReplace = paragraphAsRange.Text.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.None).ToList().Last();
                                TextPointer s = lblErrors.Document.Blocks.LastBlock.ContentEnd.GetPositionAtOffset(-lineToReplace.Length - 1);
                                lblErrors.Selection.Select(s, end);
                                lblErrors.Selection.Text = Utilities.GetLogMessage("DEQUEUE_ITEM", false) + " " + data;
                            });
                        }
                    }
                }
                // The request notices below each log the localized request name, followed by who
                // sent it when USER or USER_IP was supplied.
                if (jinfo.INFOVALUE == "SINGLE_ITEM_START_REQUEST") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + (string.IsNullOrEmpty(userData) ? "" : userData))));
                    });
                }
                if (jinfo.INFOVALUE == "SELECTED_ITEMS_START_REQUEST") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + (string.IsNullOrEmpty(userData) ? "" : userData))));
                    });
                }
                if (jinfo.INFOVALUE == "ITEM_STOP_REQUEST") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + (string.IsNullOrEmpty(userData) ? "" : userData))));
                    });
                }
                if (jinfo.INFOVALUE == "SELECTED_ITEMS_STOP_REQUEST") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + (string.IsNullOrEmpty(userData) ? "" : userData))));
                    });
                }

                if (jinfo.INFOVALUE == "ITEM_RESTART_REQUEST") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + (string.IsNullOrEmpty(userData) ? "" : userData))));
                    });
                }
                if (jinfo.INFOVALUE == "SELECTED_ITEMS_RESTART_REQUEST") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + (string.IsNullOrEmpty(userData) ? "" : userData))));
                    });
                }
                if (jinfo.INFOVALUE == "ITEM_ADD_REQUEST") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + (string.IsNullOrEmpty(userData) ? "" : userData))));
                    });
                }
                if (jinfo.INFOVALUE == "ITEM_UPDATE_REQUEST") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + (string.IsNullOrEmpty(userData) ? "" : userData))));
                    });
                }
                if (jinfo.INFOVALUE == "ITEM_REMOVE_REQUEST") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + (string.IsNullOrEmpty(userData) ? "" : userData))));
                    });
                }
                if (jinfo.INFOVALUE == "SELECTED_ITEMS_REMOVE_REQUEST") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + (string.IsNullOrEmpty(userData) ? "" : userData))));
                    });
                }
                
                if (jinfo.INFOVALUE == "FINALIZED") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage("Queue", false) + " " + Utilities.GetLogMessage(jinfo.INFOVALUE, true))));
                    });
                }
                if (jinfo.INFOVALUE == "DB_REPORT_CREATED") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + ": " + data)));
                    });
                }
                if (jinfo.INFOVALUE == "EXCEL_REPORT_CREATED") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + ": " + data)));
                    });
                }
                // The report has arrived, so closing the window is allowed again and the wait
                // timer is dropped before the queue is refreshed.
                if (jinfo.INFOVALUE == "EXCEL_REPORT_RECEIVED") {
                    IsDelayedClosing = false;
                    WaitReportTimer?.Dispose();
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false) + ": " + data)));
                    });
                    miHandlers.miShowRunning_Click(true, null);
                }
                // Plays the completion animation. The queue is refreshed only when no report is
                // pending, so an expected report does not trigger a refresh yet.
                if (jinfo.INFOVALUE == "FULLY_FINALIZED") {
                    this.DoOnUIThread(() => {
                        lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage("Queue", false) + " " + Utilities.GetLogMessage(jinfo.INFOVALUE, true))));
                        var imageController = new ApplyImageAnimation(imgQueueCompleted, 6);
                    });                    
                    if (!IsDelayedClosing) miHandlers.miShowRunning_Click(true, null);
                }
            }
            
            // Builds the status line from single-letter counters. Example: INFOVALUE "RUNNING"
            // with I=3, P=1, S=5, U=0, C=1, T=3725 gives "RUNNING   Idle: 3 In progress: 1
            // Successful: 5 Unsuccessful: 0 Active calls: 1 Time: 01:02:05". The label is updated
            // only when the dictionary is present.
            if (jinfo.INFO == "QUEUE_STATE_ONLINE") {
                string info = string.Empty;
                info = jinfo.INFOVALUE + "  ";
                if (jinfo.INFODICTIONARY != null) {
                    if (jinfo.INFODICTIONARY.Keys.Contains("I")) info += " Idle: " + jinfo.INFODICTIONARY["I"];
                    if (jinfo.INFODICTIONARY.Keys.Contains("P")) info += " In progress: " + jinfo.INFODICTIONARY["P"];
                    if (jinfo.INFODICTIONARY.Keys.Contains("S")) info += " Successful: " + jinfo.INFODICTIONARY["S"];
                    if (jinfo.INFODICTIONARY.Keys.Contains("U")) info += " Unsuccessful: " + jinfo.INFODICTIONARY["U"];
                    if (jinfo.INFODICTIONARY.Keys.Contains("C")) {
                        // Active calls are left out once the queue state is FINALIZED.
                        if (jinfo.INFOVALUE != "FINALIZED") info += " Active calls: " + jinfo.INFODICTIONARY["C"];
                    }
                    if (jinfo.INFODICTIONARY.Keys.Contains("T")) {
                        TimeSpan timesp = new TimeSpan(0, 0, 0);
                        double doub = 0.0;
                        // T is seconds, formatted as HH:MM:SS. TimeSpan.Hours drops whole days, so
                        // 90000 s shows as "01:00:00". A non-numeric T adds nothing.
                        if (double.TryParse(jinfo.INFODICTIONARY["T"], out doub)) {
                            timesp = TimeSpan.FromSeconds(doub);
                            info += " Time: " + timesp.Hours.ToString().PadLeft(2, '0') + ":" + timesp.Minutes.ToString().ToString().PadLeft(2, '0') + ":" + timesp.Seconds.ToString().PadLeft(2, '0');
                        }
                    }
                    if (jinfo.INFODICTIONARY.Keys.Contains("Q")) {
                        this.DoOnUIThread(() => {
                            if(!string.IsNullOrEmpty(jinfo.INFODICTIONARY["Q"])) lblCurrentQueueNameValue.Content = jinfo.INFODICTIONARY["Q"];
                        });
                    }
                    // R true with W true shows the queue name green, and R true with W false shows
                    // it red. R true without W leaves the color unchanged. Any other R value turns
                    // it red.
                    if (jinfo.INFODICTIONARY.Keys.Contains("R")) {
                        if (jinfo.INFODICTIONARY["R"].ToLower() == "true") {
                            if (jinfo.INFODICTIONARY.Keys.Contains("W")) {
                                this.DoOnUIThread(() => {
                                    lblCurrentQueueNameValue.Foreground = jinfo.INFODICTIONARY["W"].ToLower() == "true" ? Brushes.Green : Brushes.Red;
                                });
                            }
                        } else {
                            this.DoOnUIThread(() => {
                                lblCurrentQueueNameValue.Foreground = Brushes.Red;
                            });
                        }
                    }
                    this.DoOnUIThread(() => {
                        lblFreeCallManagers.Content = info;
                    });
                    if (jinfo.INFOVALUE == "FINALIZED") {
                        this.DoOnUIThread(() => {
                            lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage("Queue", false) + " " + Utilities.GetLogMessage(jinfo.INFOVALUE, true))));
                        });
                          
                    }
                }
            }
            if (jinfo.INFO == "ITEMS_ADDED") {
                this.DoOnUIThread(() => {
                    lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFO, false) + " " + jinfo.INFOVALUE)));
                });
            }
            // When reporting starts and the user may receive reports, closing is blocked. A
            // one-shot timer clears the block after 15 s, because the Timeout.Infinite period
            // prevents it from repeating. An EXCEL_REPORT_RECEIVED notice clears it sooner.
            if (jinfo.INFO == "QUEUE_STATE_START_REPORT_CREATING") {
                string itemsFinalizedQuoted = string.Empty;
                itemsFinalizedQuoted = jinfo.INFOVALUE;
                if (jinfo.INFOVALUE == "REPORTING") {
                    if (IsReportReceiveAllowed) {
                        IsDelayedClosing = true;
                        WaitReportTimer = new System.Threading.Timer(UnblockWindowClose, null, 15000, Timeout.Infinite);
                    }
                }
                this.DoOnUIThread(() => {
                    lblErrors.Document.Blocks.Add(new Paragraph(new Run(Utilities.GetLogMessage(jinfo.INFOVALUE, false))));
                });
            }
        }
        private void ConfirmShowRunningQueue() {
        }

        /// <summary>
        /// A ping carries a counter after the first '!'. "x!0" or a negative value shows the "lnf"
        /// text, "x!3" clears the license field, and a non-numeric counter or a ping without '!'
        /// changes nothing. With "a!5!b", only "5" is read.
        /// </summary>
        private void MessageHandler_EventPingReceived(string pinfo) {
            if (!string.IsNullOrEmpty(pinfo) && pinfo.Contains("!")) {
                int lnfCounter = -1;
                if (Int32.TryParse(pinfo.Split('!')[1], out lnfCounter)) {
                    if (lnfCounter <= 0)
                        Utilities.DoOnUIThread(this, () => {
                            txbxLicenseInfo.Content = Application.Current.FindResource("lnf").ToString();
                        });
                    else
                        Utilities.DoOnUIThread(this, () => {
                            if(txbxLicenseInfo.Content != null && txbxLicenseInfo.Content.ToString() != string.Empty) txbxLicenseInfo.Content = string.Empty; 
                        });
                }
            }
        }

        /// <summary>
        /// A server that sends the queue on demand only is asked for the changes every 30 s.
        /// </summary>
        private void StartOnDemandTimer() {
            // A running timer is reused, so repeated polling supplements never stack timers. Each
            // tick asks miHandlers for the queue with the timer as sender, and the icon shows that
            // polling is active.
            if (onDemandUpdateTimer != null) return;
            onDemandUpdateTimer = new System.Timers.Timer(30000);
            onDemandUpdateTimer.AutoReset = true;
            onDemandUpdateTimer.Elapsed += OnDemandUpdateTimer_Elapsed;
            onDemandUpdateTimer.Start();
            this.DoOnUIThread(() => {
                imgTimedUpdate.Visibility = Visibility.Visible;
            });
        }
        private void OnDemandUpdateTimer_Elapsed(object sender, ElapsedEventArgs e) {
            miHandlers.miShowRunning_Click(sender, null);
        }
        /// <summary>
        /// Stops and disposes the timer and nulls the field, so StartOnDemandTimer can create a new
        /// one later. Does nothing when polling is already off.
        /// </summary>
        public void DisposeOnDemandTimer() {
            if (onDemandUpdateTimer != null) {
                onDemandUpdateTimer.Stop();
                onDemandUpdateTimer.Dispose();
                onDemandUpdateTimer = null;
                this.Dispatcher.Invoke(() => {
                    imgTimedUpdate.Visibility = Visibility.Collapsed;
                });
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread as a System.Threading.Timer callback. It ends the close
        /// block when no report arrived within 15 s.
        /// </summary>
        private void UnblockWindowClose(object state) {
            WaitReportTimer.Dispose();
            IsDelayedClosing = false;
        }

        #region Application call centers handlers
        /// <summary>
        /// Clicking text equal to the localized "Select" caption changes the selection. A left
        /// click inverts each row's selection, so 2 selected out of 5 becomes the other 3. A right
        /// click clears every selection.
        /// </summary>
        private void lvCalls_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            if (e.OriginalSource is TextBlock) {
                if (((TextBlock)e.OriginalSource).Text == Application.Current.FindResource("Select").ToString()) {
                    foreach (QueueItem item in queueItems) {
                        if (e.LeftButton == MouseButtonState.Pressed)
                            item.IsSelected = !item.IsSelected;
                        if (e.RightButton == MouseButtonState.Pressed)
                            item.IsSelected = false;
                        
                    }
                }
            }
        }
        private void ChbxItemSelected_Click(object sender, RoutedEventArgs e) {
        }
        #endregion
        #region Application menu and buttons handlers
        /// <summary>
        /// Keeps the current list if the attempt ends in a closed connection without a login
        /// result.
        /// </summary>
        private void miConnect_Click(object sender, RoutedEventArgs e) {
            AvoidListClearing = true;
            miHandlers.miConnect_Click(sender, e);
        }
        private void miOpen_Click(object sender, RoutedEventArgs e) {
            miHandlers.miOpen_Click(sender, e);
        }
        /// <summary>
        /// Each queue action below resets IgnoreServerQueue first, so the server's resulting pushes
        /// and item changes update the list again.
        /// </summary>
        private void miStartSelected_Click(object sender, RoutedEventArgs e) {
            IgnoreServerQueue = false;
            miHandlers.miStartSelected_Click(sender, e);
        }
        private void miRestartSelected_Click(object sender, RoutedEventArgs e) {
            IgnoreServerQueue = false;
            miHandlers.miRestartSelected_Click(sender, e);
        }
        private void miStopSelected_Click(object sender, RoutedEventArgs e) {
            IgnoreServerQueue = false;
            miHandlers.miStopSelected_Click(sender, e);
        }
        private void miStartAll_Click(object sender, RoutedEventArgs e) {
            IgnoreServerQueue = false;
            // Also stops new-queue notices from triggering a full-queue request, since the started
            // queue is expected to arrive through item pushes.
            DoNotRequestWholeQueue = true;
            miHandlers.miStartAll_Click(sender, e);
        }
        private void miStopAll_Click(object sender, RoutedEventArgs e) {
            IgnoreServerQueue = false;
            miHandlers.miStopAll_Click(sender, e);
        }
        private void miLoadCsvAppend_Click(object sender, RoutedEventArgs e) {
            IgnoreServerQueue = false;
            miHandlers.miLoadCsvAppend_Click(sender, e);
        }
        private void miLoadCsvReplace_Click(object sender, RoutedEventArgs e) {
            IgnoreServerQueue = false;
            miHandlers.miLoadCsvReplace_Click(sender, e);
        }
        private void miPauseSelected_Click(object sender, RoutedEventArgs e) {
            IgnoreServerQueue = false;
            miHandlers.miPauseSelected_Click(sender, e);
        }
        private void miResumeSelected_Click(object sender, RoutedEventArgs e) {
            IgnoreServerQueue = false;
            miHandlers.miResumeSelected_Click(sender, e);
        }
        internal void miDeleteSelected_Click(object sender, RoutedEventArgs e) {
            miHandlers.miDeleteSelected_Click(sender, e);
            var collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(this.queueItems);
            // Refreshes the default view of queueItems so the rows reflect deletions made by the
            // handler.
            collectionView.Refresh();  // for early object binding (lvCalls.ItemsSource = queueItems) this will enough
        }
        private void miSave_Click(object sender, RoutedEventArgs e) {
            miHandlers.miSave_Click(sender, e);
        }
        private void miSaveAs_Click(object sender, RoutedEventArgs e) {
            miHandlers.miSaveAs_Click(sender, e);
        }
        /// <summary>
        /// Only a real menu click clears the list and accepts server pushes again. Programmatic
        /// callers pass null or true and keep the list. The handler always receives true as its
        /// sender.
        /// </summary>
        private void miShowRunning_Click(object sender, RoutedEventArgs e) {
            if (sender is MenuItem) {
                queueItems.Clear();
                IgnoreServerQueue = false;
            }
            miHandlers.miShowRunning_Click(true, e);
        }
        private void miClear_Click(object sender, RoutedEventArgs e) {
            miHandlers.miClear_Click(sender, e);
        }
        private void MiColumnsVisibility_Click(object sender, RoutedEventArgs e) {
            miHandlers.miColumnsVisibility_Click(sender, e);
        }
        private void miRestoreZero_Click(object sender, RoutedEventArgs e) {
            miHandlers.miRestoreZero_Click(sender, e);            
        }
        private void miUseFfmpeg_Click(object sender, RoutedEventArgs e) {
            miHandlers.miUseFfmpeg_Click(sender, e);            
        }
        private void MiHelpContens_Click(object sender, RoutedEventArgs e) {
            miHandlers.MiHelpContens_Click(sender, e);
        }
        private void MiHelpVisit_Click(object sender, RoutedEventArgs e) {
            miHandlers.MiHelpVisit_Click(sender, e);
        }
        private void MiHelpAbout_Click(object sender, RoutedEventArgs e) {
            miHandlers.MiHelpAbout_Click(sender, e);
        }

        private void miExit_Click(object sender, RoutedEventArgs e) { Close(); }
        private void BtnSearchItem_Click(object sender, RoutedEventArgs e) {
            miHandlers.BtnSearchItem_Click(sender, e);
        }
        private void CommandPageUpExecuted(object sender, ExecutedRoutedEventArgs e) {
            miHandlers.BtnPageUp_Click(sender, e);
        }
        private void CommandPageDownExecuted(object sender, ExecutedRoutedEventArgs e) {
            miHandlers.BtnPageDown_Click(sender, e);
        }

        /// <summary>
        /// Enter in the search box switches to the first search mode, then runs the search.
        /// </summary>
        private void EnterKeyOnSearchTextbox(object sender, ExecutedRoutedEventArgs e) {
            if (this.txblSearch.IsKeyboardFocused || this.txblSearch.IsFocused) {
                cmbxSearch.SelectedItem = cmbxSearch.Items[0];
                BtnSearchItem_Click(sender, e);
            }
        }
        private void Hot_Click(object sender, RoutedEventArgs e) {
            // The hot-queue number comes from the button name after its first three characters. A
            // name such as "hot2" gives 2. A name without a number there throws FormatException.
            int hotIndex = Int32.Parse((((Button)sender).Name).Remove(0, 3));
            miHandlers.miStartHot(hotIndex);
        }
        private void Hot_RightButtonClick(object sender, RoutedEventArgs e) {
            int hotIndex = Int32.Parse((((Button)sender).Name).Remove(0, 3));
            miHandlers.miSetHotQueue(sender, e, hotIndex);
        }
        private void CmbxSearch_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            BtnSearchItem_Click(sender, e);
        }
        /// <summary>
        /// Rebuilds the scenario menu from the local Scenarios folder on every click. An "Add"
        /// entry tagged "add" comes first, then one entry per .scn file. Headers double each
        /// underscore because WPF reads a single underscore as an access-key marker. "my_scn" is
        /// shown as "my_scn", while the Tag keeps the plain file name.
        /// </summary>
        private void BtnScenario_Click(object sender, RoutedEventArgs e) {
            btnScenarioContextMenu.Items.Clear();
            List<string> scenarios = Directory.GetFiles("Scenarios", "*.scn").ToList();
            MenuItem mni = new MenuItem();
            mni.Click -= BtnScenarioMenuItemClick;
            mni.Header = Application.Current.FindResource("Add").ToString();
            mni.Tag = "add";
            mni.Click += BtnScenarioMenuItemClick;
            btnScenarioContextMenu.Items.Add(mni);
            foreach (string file in scenarios) {
                MenuItem mniItem = new MenuItem();
                mniItem.Click -= BtnScenarioMenuItemClick;
                string header = Path.GetFileNameWithoutExtension(file);
                if (header.Contains('_')) {
                    mniItem.Header = header.Replace("_", "__");
                    header.Insert(header.IndexOf('_'), "_");
                }
                else
                    mniItem.Header = header;
                mniItem.Tag = Path.GetFileNameWithoutExtension(file);
                mniItem.Click += BtnScenarioMenuItemClick;
                btnScenarioContextMenu.Items.Add(mniItem);
            }
            btnScenarioContextMenu.StaysOpen = true;
            btnScenarioContextMenu.IsOpen = true;
        }
        
        /// <summary>
        /// Fills the information overlay. Labels are padded to 45 characters so the values line up
        /// in a column. While the connection is idle, every server-dependent value shows "-".
        /// </summary>
        private void BtnInfo_Click(object sender, RoutedEventArgs e) {
            txbxInformation.Visibility = Visibility.Visible;
            txbxInformation.Text = Application.Current.FindResource("INFORMATION").ToString() + ":\n\n" +
                        (Application.Current.FindResource("Connection").ToString() + ": " + settings.svrIP + " : ").PadRight(45, ' ') + Application.Current.FindResource(ConnectionState.ToString().ToUpper()).ToString() + "\n\n" +

                        (Application.Current.FindResource("serverVersion").ToString() + ": ").PadRight(45, ' ') + (ConnectionState == ConnectionStates.idle ? "-" : serverVersion) + "\n" +
                        (Application.Current.FindResource("lstatetype").ToString() + ": ").PadRight(45, ' ') + (ConnectionState == ConnectionStates.idle ? "-" : lState) + "\n" +
                        (Application.Current.FindResource("lstatechns").ToString() + ": ").PadRight(45, ' ') + (ConnectionState == ConnectionStates.idle ? "-" : lChnls.ToString()) + "\n" +
                        (Application.Current.FindResource("lstatecsta")?.ToString() + ": ").PadRight(45, ' ') + (ConnectionState == ConnectionStates.idle ? "-" : (lCsta ? Application.Current.FindResource("Yes").ToString() : Application.Current.FindResource("No").ToString())) + "\n" +

                        Application.Current.FindResource("Permissions").ToString() + ":\n" +
                        (Application.Current.FindResource("Start/stop").ToString() + ":").PadRight(45, ' ') + (ConnectionState == ConnectionStates.idle ? "-" : (IsStartStopEnabled ? Application.Current.FindResource("Allowed").ToString() : Application.Current.FindResource("Not Allowed").ToString())) + "\n" +
                        (Application.Current.FindResource("Item Change").ToString() + ":").PadRight(45, ' ') + (ConnectionState == ConnectionStates.idle ? "-" : (IsItemChangeAvailable ? Application.Current.FindResource("Allowed").ToString() : Application.Current.FindResource("Not Allowed").ToString())) + "\n" +
                        (Application.Current.FindResource("ReceiveReports").ToString() + ":").PadRight(45, ' ') + (ConnectionState == ConnectionStates.idle ? "-" : (IsReportReceiveAllowed ? Application.Current.FindResource("Allowed").ToString() : Application.Current.FindResource("Not Allowed").ToString())) + "\n" +
                        (Application.Current.FindResource("Restart Service").ToString() + ":").PadRight(45, ' ') + (ConnectionState == ConnectionStates.idle ? "-" : (IsServiceRestartEnabled ? Application.Current.FindResource("Allowed").ToString() : Application.Current.FindResource("Not Allowed").ToString())) + "\n\n" +
                        (Application.Current.FindResource("Accounts").ToString() + ": ").PadRight(45, ' ') + (ConnectionState == ConnectionStates.idle ? "-" : "\n" + this.accounts ?? string.Empty)
                        ;
        }
        private void Information_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            txbxInformation.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The "add" tag opens an empty scenario editor, and any other tag opens that scenario by
        /// name. A scenario file named "add.scn" therefore also opens as a new scenario. The editor
        /// is modal.
        /// </summary>
        private void BtnScenarioMenuItemClick(object sender, RoutedEventArgs e) {
            btnScenarioContextMenu.IsOpen = false;
            string scenarioFileName = string.Empty;
            if (sender is MenuItem) {
                scenarioFileName = ((MenuItem)sender).Tag.ToString();
            }
            ScenarioWindow scenarioWindow = new ScenarioWindow(this, scenarioFileName == "add" ? null : scenarioFileName);
            scenarioWindow.ShowDialog();
        }

        private void cmiDeleteItem_Click(object sender, RoutedEventArgs e) {
            cmi_Handlers.cmiDeleteItem_Click(sender, e);
        }
        private void cmiEditItem_Click(object sender, RoutedEventArgs e) {
            cmi_Handlers.cmiEditItem_Click(sender, e);
            QueueItem item = null;
            if (sender is MenuItem) {
                item = (QueueItem)((MenuItem)sender).Tag;
            }
            if (sender is Button) {
                if (lvCalls.SelectedItem != null) {
                    item = (QueueItem)lvCalls.SelectedItem;
                }
            }
        }
        /// <summary>
        /// After adding an item, a scenario check is scheduled, but only while the socket is open.
        /// </summary>
        private void cmiAddItem_Click(object sender, RoutedEventArgs e) {
            cmi_Handlers.cmiAddItem_Click(sender, e);
            if (wsClient != null && wsClient.ws != null && wsClient.ws.IsAlive) {
                fileExchanger.DelayedCheckStart("scenarios", true);
            }
        }
        private void cmiAddClonedItem_Click(object sender, RoutedEventArgs e) {
            if (lvCalls.SelectedItem != null) {
                QueueItem item = (QueueItem)lvCalls.SelectedItem;
                cmi_Handlers.cmiAddClonedItem_Click(sender, e, item);
                if (wsClient != null && wsClient.ws != null && wsClient.ws.IsAlive) {
                    fileExchanger.DelayedCheckStart("scenarios", true);
                }
            }
        }
        /// <summary>
        /// Pause and resume map to the handler's stop and start item commands.
        /// </summary>
        private void cmiPauseItem_Click(object sender, RoutedEventArgs e) {
            IgnoreServerQueue = false;
            cmi_Handlers.cmiStopItem_Click(sender, e);
        }
        private void cmiResumeItem_Click(object sender, RoutedEventArgs e) {
            IgnoreServerQueue = false;
            cmi_Handlers.cmiStartItem_Click(sender, e);
        }
        private void cmiRestartItem_Click(object sender, RoutedEventArgs e) {
            IgnoreServerQueue = false;
            cmi_Handlers.cmiRestartItem_Click(sender, e);
        }
        private void CmiStopItemAsSuccessful_Click(object sender, RoutedEventArgs e) {
            IgnoreServerQueue = false;
            cmi_Handlers.CmiStopItemAsSuccessful_Click(sender, e);
        }
        /// <summary>
        /// Opens the button's own context menu below it on a normal click and keeps it open.
        /// </summary>
        private void ExpandMenu_Click(object sender, RoutedEventArgs e) {
            if (sender is Button && (sender as Button).ContextMenu != null) {
                (sender as Button).ContextMenu.IsEnabled = true;
                (sender as Button).ContextMenu.PlacementTarget = (sender as Button);
                (sender as Button).ContextMenu.Placement = PlacementMode.Bottom;
                (sender as Button).ContextMenu.StaysOpen = true;
                (sender as Button).ContextMenu.IsOpen = true;
            }
        }
        /// <summary>
        /// Static, so every instance of this window shares it. The progress handlers assign each
        /// new counter paragraph here, while their rewrites always target the document's last
        /// block.
        /// </summary>
        private static Paragraph iniItemParagraph = new Paragraph();
        #endregion

        #region Window events

        /// <summary>
        /// Runs once the window has loaded. It creates the working folders under the current
        /// directory and applies the saved locale, which also writes settings.xml. It marks the
        /// state idle, seeds serverSettings from the local options and restores the columns and
        /// form. It then raises EventWindowCompletelyLoaded and connects automatically when
        /// useLastLogin is set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            if (!Directory.Exists("Scenarios")) { Directory.CreateDirectory("Scenarios"); }
            if (!Directory.Exists("Sounds")) { Directory.CreateDirectory("Sounds"); }
            if (!Directory.Exists("Modified")) { Directory.CreateDirectory("Modified"); }

            LanguageChanged(null, null);
            ConnectionState = ConnectionStates.idle;
            IsConnected = false;
            lblErrors.Height = 36;
            serverSettings.RestoreZero = settings.RestoreZero;
            serverSettings.ConvertSoundByFfmpeg = settings.ConvertSoundByFfmpeg;
            serverSettings.Strategy = settings.Strategy;

            List<ColDefinition> colDefs;
            // On first run, coldefs.xml is created from the current columns. Each column is shown
            // at its current width and keyed by the resource key of its header.
            if (!File.Exists("coldefs.xml")) {
                
                colDefs = new List<ColDefinition>();
                foreach (GridViewColumn col in ((GridView)lvCalls.View).Columns) {
                    ColDefinition cd = new ColDefinition() { Width = col.Width, ColumnId = ParametersHelpers.GetResourceKey(col.Header.ToString()), Show = true, WidthBeforeHide = col.Width };
                    colDefs.Add(cd);
                }
                fParams = new FormParams() { colDefinitions =  colDefs, FWidth = this.ActualWidth, FHeight = this.ActualHeight, FLeft = this.Left, FTop = this.Top, FState = (int)this.WindowState };
                ObjectToXmlSerialization.SerializeObjSettings("coldefs.xml", fParams);
            }
            ParametersHelpers.PopulateFormParams(ref fParams);
            ParametersHelpers.SetColumnsAndForm(this, fParams);
            SetOptionsView();
            SetStrategyItemsView();
            EventWindowCompletelyLoaded?.Invoke();
            if (settings.useLastLogin) {
                miConnect_Click(null, null);
            }
            SetOptionsView();
            SetStrategyItemsView();
        }

        /// <summary>
        /// A pending report cancels the close. Otherwise the socket is closed, and then the
        /// settings and column state are saved.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (IsDelayedClosing) {
                MessageBox.Show(Utilities.GetLogMessage("ReportInProgress", true), string.Empty, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                e.Cancel = true;
                return;
            } else {
                if (wsClient != null) wsClient.Close("Job finished");

                ObjectToXmlSerialization.SerializeObjSettings("settings.xml", settings);
                ParametersHelpers.SaveColumnsAndFormState(this);
            }
        }
        /// <summary>
        /// Rewrites mon.cws on every size change, holding width, height, left and top on four
        /// lines.
        /// </summary>
        private void SaveWindowSizePosition(object sender, SizeChangedEventArgs e) {
            // Save window size and position
            using (StreamWriter sw = new StreamWriter("mon.cws", false, Encoding.UTF8)) {
                sw.WriteLine(Width);
                sw.WriteLine(Height);
                sw.WriteLine(Left);
                sw.WriteLine(Top);
            }
        }
        /// <summary>
        /// Serializes the current width of each list column, in column order, to moncols.cws.
        /// </summary>
        private void SaveListViewColumnsWidthes(object sender, SizeChangedEventArgs e) {
            List<double> listViewColumnWidthes = new List<double>();
            for (int i = 0; i < ((GridView)lvCalls.View).Columns.Count; i++) {
                listViewColumnWidthes.Add(((GridView)lvCalls.View).Columns[i].Width);
            }
            ObjectToXmlSerialization.SerializeObjSettings("moncols.cws", listViewColumnWidthes);
        }
        private void English_Click(object sender, RoutedEventArgs e) {
            settings.locale = "en";
            LanguageChanged(null, null);
        }
        private void Russian_Click(object sender, RoutedEventArgs e) {
            settings.locale = "ru";
            LanguageChanged(null, null);
        }
        private void Romanian_Click(object sender, RoutedEventArgs e) {
            settings.locale = "ro";
            LanguageChanged(null, null);
        }
        /// <summary>
        /// Checks the menu entry matching settings.locale, saves the settings and announces the
        /// culture. An unknown locale checks nothing, and with listeners attached the lookup in
        /// locales throws KeyNotFoundException.
        /// </summary>
        public void LanguageChanged(object sender, EventArgs e) {
            English.IsChecked = Russian.IsChecked = Romanian.IsChecked = false;

            switch (settings.locale) {
                case "en": 
                    English.IsChecked = true; 
                    break;
                case "ru": 
                    Russian.IsChecked = true; 
                    break;
                case "ro": 
                    Romanian.IsChecked = true; 
                    break;
            }
           
            ObjectToXmlSerialization.SerializeObjSettings("settings.xml", settings);

            NotifyPropertyChanged("settings");
            if (LanguageChangedEvent != null) {
                LanguageChangedEvent(languages[locales[settings.locale]]);
            }
        }

        /// <summary>
        /// Toggles the log height. Below 40 it expands to 200, and above 100 it collapses to 36 and
        /// scrolls to the end. A height from 40 to 100 is left as it is.
        /// </summary>
        private void btnShowHidLog_Click(object sender, RoutedEventArgs e) {
            Image img = new Image();
            if (lblErrors.Height < 40) {
                lblErrors.Height = 200;
                img.Source = new BitmapImage(new Uri("pack://application:,,,/OCM Monitor;component/Resources/down.png", UriKind.RelativeOrAbsolute));
                btnShowHideLog.Content = img;
            }
            else if (lblErrors.Height > 100) {
                img.Source = new BitmapImage(new Uri("pack://application:,,,/OCM Monitor;component/Resources/up.png", UriKind.RelativeOrAbsolute));
                btnShowHideLog.Content = img;
                lblErrors.Height = 36;
                lblErrors.ScrollToEnd();
            }
        }
        /// <summary>
        /// Keeps the newest log line visible after each change.
        /// </summary>
        private void LblErrors_TextChanged(object sender, TextChangedEventArgs e) {
            Utilities.DoOnUIThread(this, () => {
                lblErrors.ScrollToEnd();
            });

        }
        #endregion

        #region Comboxes Collpased event fix for not becoming white on mouse scroll (hover)
        /// <summary>
        /// Saves the index when the dropdown opens and restores it when it closes. Any selection
        /// change made while the list was open is undone. For example, opening at 2 and picking 4
        /// ends at 2.
        /// </summary>
        private void CmbxScenarios_DropDownOpened(object sender, EventArgs e) {
            (sender as ComboBox).Tag = (sender as ComboBox).SelectedIndex;
        }
        private void CmbxScenarios_DropDownClosed(object sender, EventArgs e) {
            (sender as ComboBox).SelectedIndex = Convert.ToInt16((sender as ComboBox).Tag);
        }
        #endregion
        #region Application hot keys
        /// <summary>
        /// Window hot keys. Ctrl+O opens a file, Ctrl+K connects, Ctrl+S saves, Esc hides the
        /// information overlay, F1 opens help, F5 starts all and F6 stops all. Ctrl+F1 to Ctrl+F3
        /// start hot queue 1 to 3 if one is configured. Server commands first show the
        /// not-connected message when there is no client or the socket is not open.
        /// </summary>
        private void ocmWindow_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.O && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) {
                miOpen_Click(null, null);
            } else if (e.Key == Key.K && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) {
                miConnect_Click(null, null);
            } else if (e.Key == Key.S && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) {
                miSave_Click(null, null);
            } else if (e.Key == Key.Escape) {
                if (txbxInformation.Visibility == Visibility.Visible) txbxInformation.Visibility = Visibility.Collapsed;
            } else if (e.Key == Key.F1 && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)) {
                MiHelpContens_Click(null, null);
            } else if (e.Key == Key.F5) {
                if (wsClient == null || wsClient.ws.ReadyState != WebSocketSharp.WebSocketState.Open) miHandlers.NotConnectedMessage();
                else {
                    if (miStartAll.IsEnabled) miStartAll_Click(sender, e);
                }
            } else if (e.Key == Key.F6) {
                if (wsClient == null || wsClient.ws.ReadyState != WebSocketSharp.WebSocketState.Open) miHandlers.NotConnectedMessage();
                else {
                    if (miStartAll.IsEnabled) miStopAll_Click(sender, e);
                }
            } else if (e.Key == Key.F1 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) {
                if (string.IsNullOrEmpty(settings.Hot1)) return;
                if (wsClient == null || wsClient.ws.ReadyState != WebSocketSharp.WebSocketState.Open) miHandlers.NotConnectedMessage();
                else {
                    if (miStopAll.IsEnabled) miHandlers.miStartHot(1);
                }
            } else if (e.Key == Key.F2 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) {
                if (string.IsNullOrEmpty(settings.Hot2)) return;
                if (wsClient == null || wsClient.ws.ReadyState != WebSocketSharp.WebSocketState.Open) miHandlers.NotConnectedMessage();
                else {
                    if (miStopAll.IsEnabled) miHandlers.miStartHot(2);
                }
            } else if (e.Key == Key.F3 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) {
                if (string.IsNullOrEmpty(settings.Hot3)) return;
                if (wsClient == null || wsClient.ws.ReadyState != WebSocketSharp.WebSocketState.Open) miHandlers.NotConnectedMessage();
                else {
                    if (miStopAll.IsEnabled) miHandlers.miStartHot(3);
                }
            }
        }
        #endregion

        /// <summary>
        /// The strategy index comes from the item's Tag. Clicking an already checked item unchecks
        /// it, so it is checked again and one strategy always stays selected. The index is then
        /// sent through miSetStrategy.
        /// </summary>
        private void Stgy_Click(object sender, RoutedEventArgs e) {
            int stgy = Convert.ToInt16(((MenuItem)e.OriginalSource).Tag);
            bool ischecked = ((MenuItem)e.OriginalSource).IsChecked;

            switch (stgy) {
                case 0: if (!ischecked) maxReachStgy.IsChecked = true; break;
                case 1: if (!ischecked) topFastestStgy.IsChecked = true; break;
                case 2: if (!ischecked) maxReachIgnoreRepeatTimerStgy.IsChecked = true; break;
            }
            miHandlers.miSetStrategy(stgy);
        }
        /// <summary>
        /// Each Checked handler unchecks the other two strategy items, so the three behave like
        /// radio buttons.
        /// </summary>
        private void maxReachStgy_Checked(object sender, RoutedEventArgs e) {
            topFastestStgy.IsChecked = false;
            maxReachIgnoreRepeatTimerStgy.IsChecked = false;
        }
        private void timerPriorityStgy_Checked(object sender, RoutedEventArgs e) {
            maxReachStgy.IsChecked = false;
            maxReachIgnoreRepeatTimerStgy.IsChecked = false;
        }
        private void maxReachIgnoreRepeatTimerStgy_Checked(object sender, RoutedEventArgs e) {
            maxReachStgy.IsChecked = false;
            topFastestStgy.IsChecked = false;
        }

        /// <summary>
        /// The service restart request is sent only after the user confirms with Yes.
        /// </summary>
        private void miRestartService_Click(object sender, RoutedEventArgs e) {
            if (MessageBox.Show(Application.Current.FindResource("areYouSureToRestart").ToString(), Application.Current.FindResource("restartCaption").ToString(), 
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes) {
                miHandlers.SendRestartRequest();
            }

        }
        
    }
}
