/*
 * Shows a test window that activates SIP accounts, attaches each one to a call manager, and lets
 * the user register accounts and place or end one test IVR call per account. On load it first
 * checks the CSTA link. If that check fails, it shows an error, stops the app and closes any
 * Carmona controller. Otherwise it builds a Core, one test Call per active account and a PBX
 * monitor, then starts three timers. Buttons carry an account Guid in Tag, which GetCall and
 * GetCallManager resolve by linear search over core.Calls and core.ActiveCallManagers.
 * Call-manager events update bound state through Dispatcher.Invoke, and the converters at the end
 * map register, action, state and result enums to image URIs or color names.
 */
using CallManager;
using SyroNix;
using SyroNix.HR_Timer;
using SyroNix.Connector;
using GlobalTypes.Call;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.Extensions;
using GlobalTypes.Queue.Item;
using LaNet.PROTOCOL;
using LaNet.Logger;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LaNet.TCP.TcpConsole;
using GlobalTypes.Queue.Queue;

namespace OCM_Manager.Subforms
{
    public partial class AccountsTest : Window
    {
        #region Поля

        /// <summary>
        /// Created only on the success path of Window_Loaded and stays null when the CSTA check
        /// fails, which is why Window_Closing and StopCalls test it for null.
        /// </summary>
        public Core core;
        private ManagerUI managerUI;
        /// <summary>
        /// Accounts passed in by the caller; only CheckCstaConnection reads them, while the account
        /// loop in Window_Loaded walks Core.ocm_SIP_Accounts instead.
        /// </summary>
        private List<SipAccount> ocmSipAccounts;
        private HighResolutionTimer highResolutionTimer;
        /// <summary>
        /// Filled by SetupGeneralDataAndMessProcessors and handed to the ConnectionController that
        /// StartConnection creates, so setup must run before StartConnection.
        /// </summary>
        private GeneralData gd;
        /// <summary>
        /// Created lazily by StartConnection, and closed and set back to null in Window_Loaded when
        /// the CSTA check fails.
        /// </summary>
        private ConnectionController cController;
        #endregion

        #region Свойства

        /// <summary>
        /// Таймер повтора вызова
        ///
        /// </summary>
        System.Timers.Timer RepeatTimer
        {
            get;
            set;
        }

        /// <summary>
        /// Таймер ожидания нажатия клавиши
        ///
        /// </summary>
        System.Timers.Timer KeyWaitTimer
        {
            get;
            set;
        }

        #endregion

        #region Конструктор

        /// <summary>
        /// Инициализация окна ручной обработки вызовов
        ///
        /// </summary>
        /// <param name="managerUI">ManagerUI</param>
        public AccountsTest(ManagerUI managerUI, List<SipAccount> ocmSavedSipAccounts)
        {
            ocmSipAccounts = ocmSavedSipAccounts;
            this.managerUI = managerUI;

            InitializeComponent();

            // инициализируем звонилку
            highResolutionTimer = new HighResolutionTimer();
            highResolutionTimer.Interval = 20;
            // Ticks go to a shared static handler in GlobalEvents rather than to this window; the
            // timer stays stopped until Window_Loaded has built the core.
            highResolutionTimer.Elapsed += new EventHandler<HighResolutionTimerElapsedEventArgs>(GlobalEvents.On_EventPacketTimerTick);
            highResolutionTimer.Stop(true);

            // инициализируем таймер повтора вызова
            RepeatTimer = new System.Timers.Timer(1000);
            // AutoReset keeps it firing every 1000 ms until Window_Closing stops it.
            RepeatTimer.AutoReset = true;
            RepeatTimer.Elapsed += new System.Timers.ElapsedEventHandler(GlobalEvents.On_EventRepeatTimerTick);
            RepeatTimer.Stop();

            // инициализируем таймер ожидания нажатия клавиши
            KeyWaitTimer = new System.Timers.Timer(100);
            // Fires every 100 ms once started; like the other timers it is started only at the end
            // of a successful load.
            KeyWaitTimer.AutoReset = true;
            KeyWaitTimer.Elapsed += new System.Timers.ElapsedEventHandler(GlobalEvents.On_EventKeyWaitTimerTick);
            KeyWaitTimer.Stop();

            // закрытие внешнего окна
            managerUI.EventFormClosed += new FormClosedHandler(ManagerUI_EventFormClosed);

        }

        /// <summary>
        /// Runs when the owning ManagerUI closes: pending calls are cancelled or hung up first,
        /// then closing this window triggers Window_Closing, which stops the timers and disposes
        /// the core.
        /// </summary>
        private void ManagerUI_EventFormClosed(object sender)
        {
            StopCalls();
            this.Close();
        }

        #endregion

        #region Окно - Загрузка и закрытие

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hidden up front and made visible only on the failed-check path below.
            lblErrorMessage.Visibility = Visibility.Hidden;

            Initialization initialization = new Initialization(null, null);                       

            // Failure path: shrink the call list to make room for the error text, show the
            // localized "cstaError" resource, log, stop the app and drop any controller created
            // during the check.
            if (!CheckCstaConnection())
            {
                lvCalls.Height = 120;

                // FindResource throws if the "cstaError" key is missing from the application
                // resources.
                lblErrorMessage.Text = Application.Current.FindResource("cstaError").ToString();

                lblErrorMessage.Visibility = Visibility.Visible;

                CLog.Info("CTI устройство выбрано но не реагирует", false, managerUI.settings.DetailedLog);

                ManagerUI.StopApp();

                if (cController != null)
                {
                    cController.Close();
                    cController = null;
                }
            }
            else
            {
                // The core is created only on this path, so the Calls and ActiveCallManagers
                // lookups elsewhere depend on a successful check.
                core = new Core(false);
                
                // загружаем SIP-аккаунты
                foreach (SipAccount sipAccount in Core.ocm_SIP_Accounts)
                {
                    // Position in the full list, inactive accounts included, so test names and
                    // phones follow it; for example, index 2 gives "TEST CALLEE 3" and phone
                    // "555000113".
                    int accIndex = Core.ocm_SIP_Accounts.IndexOf(sipAccount);

                    if (sipAccount.IsActive)
                    {
                        if (managerUI.settings.DetailedLog)
                        {
                            TcpConsole.WriteLine("Activated account: " + sipAccount.AccountName);
                        }

                        // Reset so RegistraionStateToStatusImage shows the unregistered icon until
                        // the user clicks register.
                        sipAccount.RegisterState = RegisterStates.UNDEFINED;
                        sipAccount.AccountIndex = Core.ocm_SIP_Accounts.IndexOf(sipAccount);

                        // Only active accounts reach the list view, so each button Tag there
                        // belongs to an account with a call manager.
                        lvAccounts.Items.Add(sipAccount);

                        // инициализируем соответствующий менеджер вызовов
                        CallManager.CallManager cm = null;
                        // Each account gets its own call manager unless it is both multichannel
                        // and options-allowed. Such accounts reuse the first manager already
                        // created for that kind; the first such account creates that manager.
                        if (!sipAccount.IsMultichannel || !sipAccount.IsOptionsAllowed
                            || !core.ActiveCallManagers.Any(cmsa => cmsa.sipAccount.IsOptionsAllowed == true && cmsa.sipAccount.IsMultichannel == true))
                        {
                            // A fresh manager subscribes to both events; its synchroDataProvider
                            // is hooked to the core only when it exists.
                            cm = new CallManager.CallManager(managerUI.settings, sipAccount, null);
                            cm.EventCallStateChanged += new CallStatetHandler(CallStateChanged);
                            cm.EventCallManagerCallChanged += new CallManager.CallManagerCallChanged(CallManager_EventCallManagerCallChanged);

                            if (cm.synchroDataProvider != null)
                                cm.synchroDataProvider.EventCallDataRequest += new GlobalTypes.Integration.SynchroDataProvider.BralerioCallDataRequestHandler(core.SynchroDataProvider_EventCallDataRequest);

                            // Once added, this manager satisfies the Any test above for later
                            // multichannel, options-allowed accounts.
                            core.ActiveCallManagers.Add(cm);
                        }
                        else
                        {
                            // ловим тот менеджер вызовов к которому привязан аккаунт
                            cm = core.ActiveCallManagers.Where(cmsa => cmsa.sipAccount.IsOptionsAllowed == true && cmsa.sipAccount.IsMultichannel == true).FirstOrDefault();
                            // Each account that reuses the shared manager adds these handlers
                            // again, so its events reach CallStateChanged and the free-count
                            // handler once per attached account.
                            cm.EventCallStateChanged += new CallStatetHandler(CallStateChanged);
                            cm.EventCallManagerCallChanged += new CallManager.CallManagerCallChanged(CallManager_EventCallManagerCallChanged);
                        }

                        // выполняем привязку
                        Call call = new Call(null)
                        {
                            AccountID = cm.AccountID,
                            AccountName = cm.sipAccount.AccountName,
                            PureAccountName = cm.sipAccount.AccountName,
                            CallAction = CallControlAction.UNDEFINED,
                            CallState = CallStates.UNDEFINED,
                            Phone = "555000111",
                            Prefix = "9",
                            CallResult = CallResults.UNDEFINED,
                            IvrScenarios = IvrScenarios.GetScenariosList(AppDomain.CurrentDomain.BaseDirectory + Core.ivrScenariosFolder),
                            ResponseCode = -1
                        };

                        // When the folder yields no scenarios, IvrConfigManage runs and the folder
                        // is read again; if it is still empty, First() below throws
                        // InvalidOperationException.
                        if (call.IvrScenarios.Count == 0)
                        {
                            managerUI.IvrConfigManage();
                            call.IvrScenarios = IvrScenarios.GetScenariosList(AppDomain.CurrentDomain.BaseDirectory + Core.ivrScenariosFolder);
                        }

                        // The first scenario in the list becomes the test call's scenario.
                        call.IvrScenario = call.IvrScenarios.First();

                        QueueItem queueItem = new QueueItem();
                        queueItem.QueueItemInfo = new QueueItemInfo(queueItem)
                            {
                                CalleeName = "TEST CALLEE " + (accIndex + 1).ToString(),
                                ItemPhones = new List<QueueItemPhone> { new QueueItemPhone() { Phone = "55500011" + (accIndex + 1).ToString() } },
                                Priority = 0,
                                State = CallResults.UNDEFINED,
                                Group = string.Empty
                            };

                        queueItem.QueueItemOptions = new QueueItemOptions(queueItem)
                        {
                            ScenarioName = call.IvrScenario,
                            MinListenedPercent = 70,
                            Tries = 1,
                            OriginalTries = 1,
                            RepeatPauseTime = 20
                        };

                        // Calls for accounts that share a manager carry that manager's AccountID,
                        // so a lookup by that Guid returns the earliest such call.
                        core.Calls.Add(call);
                    }
                }

                // The PBX connection is opened only if not already connected, but the monitor
                // restarts either way.
                if (core.PbxWorker != null)
                {
                    if (!core.PbxWorker.pbxHandler.IsConnected)
                    {
                        core.PbxWorker.CstaConnect("125");
                    }

                    core.PbxWorker.RestartMonitor();
                }

                // Binds the list to the same collection that GetCall searches, so SetCallState
                // changes appear in the rows.
                lvCalls.ItemsSource = core.Calls;

                // запускаем таймеры
                highResolutionTimer.Start();
                // Timers start last, after accounts, calls and the PBX monitor are in place.
                RepeatTimer.Start();
                KeyWaitTimer.Start();
            }
            
        }

        /// <summary>
        /// Timers are stopped before disposal, and the call-changed handler is removed from every
        /// manager before the core is disposed.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            highResolutionTimer?.Stop(true);
            RepeatTimer?.Stop();
            KeyWaitTimer?.Stop();

            highResolutionTimer.Dispose();
            RepeatTimer?.Dispose();
            KeyWaitTimer?.Dispose();

            if (core != null)
            {               
                foreach (CallManager.CallManager cm in core.ActiveCallManagers)
                {
                    cm.EventCallManagerCallChanged -= CallManager_EventCallManagerCallChanged;
                }

                core?.Dispose();
            }
        }
        #endregion

        #region Аккаунты

        /// <summary>
        /// Left empty, so selecting an account has no effect.
        /// </summary>
        private void lvAccounts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            // Each action button stores its account's Guid in Tag; the cast throws if Tag holds
            // anything else.
            Guid accountID = (Guid)((Button)sender).Tag;

            if (core.ActiveCallManagers.Count > 0)
            {
                foreach (CallManager.CallManager cm in core.ActiveCallManagers)
                {
                    if (cm.AccountID.Equals(accountID))
                        {
                        // Any state other than REGISTERED, including IN_PROGRESS, starts
                        // registration. IN_PROGRESS is set first so the status icon switches
                        // before the result arrives.
                        if (cm.sipAccount.RegisterState != RegisterStates.REGISTERED)
                        {
                            cm.sipAccount.RegisterState = RegisterStates.IN_PROGRESS;
                            cm.Register(cm.AccountID);
                        }
                        else
                        {
                            cm.Unregister(cm.AccountID);
                        }
                        // Stops at the first manager with this AccountID.
                        break;
                    }
                }
            }
        }
        #endregion

        #region Вызовы

        /// <summary>
        /// Toggles the account's test call, dialing when it is idle or cancelling or hanging up an
        /// active one.
        /// </summary>
        private void btnCallAction_Click(object sender, RoutedEventArgs e)
        {
            Guid accountID = (Guid)((Button)sender).Tag;
            Call call = GetCall(accountID);

            if (call != null)
            {
                // A new call starts only when the state is one of the idle-like states and no
                // action is pending; any other combination falls to cancel or hang-up.
                if ((call.CallState == CallStates.IDLE || call.CallState == CallStates.UNREGISTERED || call.CallState == CallStates.FREE || call.CallState == CallStates.RELESED
                     || call.CallState == CallStates.HANGED_UP || call.CallState == CallStates.UNDEFINED) && call.CallAction == CallControlAction.UNDEFINED)
                {
                    // START paints the row LightBlue through CallResultToBackground.
                    call.CallResult = CallResults.START;

                    // The existing Call is wrapped in a fresh QueueItem; if no manager matches, ?.
                    // skips the call silently.
                    GetCallManager(accountID)?.IvrCall(new QueueItem() { QueueItemCall = call }, null);
                }
                else
                {
                    // CALL cancels an outgoing attempt and HANG sends Bye; other action values do
                    // nothing here.
                    if (call.CallAction == CallControlAction.CALL)
                    {
                        GetCallManager(accountID)?.CancelCall(call.AccountID);
                    }

                    if (call.CallAction == CallControlAction.HANG)
                    {
                        GetCallManager(accountID)?.Bye(call.AccountID);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first manager whose AccountID matches, or null when none
        /// does.
        /// </summary>
        private CallManager.CallManager GetCallManager(Guid accountID)
        {
            foreach (CallManager.CallManager cm in core.ActiveCallManagers)
            {
                if (cm.AccountID.Equals(accountID))
                {
                    return cm;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search over core.Calls that returns the first match or null.
        /// </summary>
        private Call GetCall(Guid accountID)
        {
            foreach (Call call in core.Calls)
            {
                if (call.AccountID.Equals(accountID))
                {
                    return call;
                }
            }
            return null;
        }

        /// <summary>
        /// Applies the same cancel or Bye rule as btnCallAction_Click to the call of every manager;
        /// before a successful load the core is null and nothing happens.
        /// </summary>
        private void StopCalls()
        {
            if (core != null)
            {
                foreach (CallManager.CallManager cm in core.ActiveCallManagers)
                {
                    Call call = GetCall(cm.AccountID);

                    if (call != null)
                    {
                        if (call.CallAction == CallControlAction.CALL)
                        {
                            GetCallManager(cm.AccountID)?.CancelCall(call.AccountID);
                        }

                        if (call.CallAction == CallControlAction.HANG)
                        {
                            GetCallManager(cm.AccountID)?.Bye(call.AccountID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The call is found on the raising thread. Dispatcher.Invoke then runs SetCallState on the
        /// window's thread and blocks the caller until it finishes, and an unknown account leaves
        /// call null and changes nothing.
        /// </summary>
        private void CallStateChanged(CallStates callState, Guid accountID, Guid itemID, int sipResponseCode = -1)
        {
            Call call = GetCall(accountID);

            Dispatcher.Invoke(new Action(() => {
                call?.SetCallState(callState, itemID, sipResponseCode);
            }));
        }

        /// <summary>
        /// Counts managers whose IsFree is true and pushes the total to the label on the UI thread;
        /// for example, three managers with two free show 2.
        /// </summary>
        private void CallManager_EventCallManagerCallChanged()
        {
            int FreeCallManagersNumber = 0;

            foreach (CallManager.CallManager cm in core.ActiveCallManagers)
            {
                if (cm.IsFree)
                {
                    FreeCallManagersNumber++;
                }
            }

            Dispatcher.Invoke(new Action(() => {
                lblFreeCallManagersValue.Content = FreeCallManagersNumber;
            }));
        }

        /// <summary>
        /// A real CSTA check runs only when some active account waits for a signal to start IVR;
        /// otherwise it passes. With such accounts, the chosen link (PBX or Carmona) must answer.
        /// </summary>
        private bool CheckCstaConnection()
        {
            // Only active accounts that wait for a start signal make the link checks below run.
            int waitSignalToStartCount = ocmSipAccounts.Where(acc => acc.IsActive == true && acc.WaitSignalToStartIVR).Count();

            if (waitSignalToStartCount > 0)
            {
                /////////////////////////////
                // ТЕЛЕФОННАЯ ПЛАТФОРМА    //
                /////////////////////////////
                if (managerUI.settings.IsPbxUsed)
                {                    
                    // A throwaway PBXWorker is used only to probe the configured server address
                    // and port.
                    PBXWorker pw = new PBXWorker(managerUI.settings, null, false);
                    // Any reply other than the exact string "CSTA_CONNECTED" counts as failure.
                    if (pw.CheckPbxConnection(managerUI.settings.SrvIP, managerUI.settings.SrvPort) != "CSTA_CONNECTED")
                    {
                        return false;
                    }
                }

                /////////////////////////////
                // CARMONA                 //
                /////////////////////////////
                if (managerUI.settings.IsCarmonaUsed)
                {

                    // Array order must stay IP, port, login, password, because
                    // SetupGeneralDataAndMessProcessors reads the entries by index.
                    SetupGeneralDataAndMessProcessors(managerUI.settings, new String[] { managerUI.settings.SrvIP, managerUI.settings.SrvPort.ToString(), "OCM", "<password>" });

                    StartConnection();

                    if (!cController.Connect(false))
                    {
                        return false;
                    }

                    // When Carmona is used, its connect result alone decides the outcome after the
                    // PBX probe has passed.
                    return true;
                }

                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Replaces gd on every call and copies the login entries by fixed index, so fewer than
        /// four entries throws IndexOutOfRangeException.
        /// </summary>
        public void SetupGeneralDataAndMessProcessors(GlobalTypes.Configurations.AppSettings.Settings settings, String[] loginData)
        {
            gd = new GeneralData();
            gd.serverIP = loginData[0];
            gd.serverPort = loginData[1];
            gd.login = loginData[2];
            gd.psw = loginData[3];
            gd.clientType = settings.AppVersion;
        }

        /// <summary>
        /// Builds and connects the controller only when none exists yet. An existing controller
        /// returns true without reconnecting, and a failed first connect returns false but leaves
        /// cController set.
        /// </summary>
        public bool StartConnection()
        {
            bool result = true;

            if (cController == null)
            {
                cController = new ConnectionController(null, gd);
                cController.ConnectionStateChangedEvent += CController_ConnectionStateChangedEvent;
                if (!cController.Connect(false))
                {
                    return false;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes every connection state change to the TCP console for diagnostics.
        /// </summary>
        private void CController_ConnectionStateChangedEvent(LaNet.TCP.ConnectionStates status)
        {
            TcpConsole.WriteLine("ConnectionController.ConnectionChangedEvent: " + status.ToString());
        }
        #endregion
    }

    #region Converters
    /// <summary>
    /// REGISTER maps to the registration icon and every other value to the unregister icon; a null
    /// or non-enum value throws on the cast.
    /// </summary>
    public class StatusToActionImage : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((AvailableRegisterAction)value == AvailableRegisterAction.REGISTER)
                return new Uri("/OCM Manager;component/Resources/Registration.png", UriKind.Relative);
            else
                return new Uri("/OCM Manager;component/Resources/Unregister.png", UriKind.Relative);
        }

        /// <summary>
        /// One-way binding only; converting back throws.
        /// </summary>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Only REGISTERED gets the registered icon and IN_PROGRESS the registration icon;
    /// UNREGISTERED, UNDEFINED, FAILED and any unknown value all show the unregister icon.
    /// </summary>
    public class RegistraionStateToStatusImage : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            RegisterStates registerState = (RegisterStates)value;

            switch (registerState)
            {
                case RegisterStates.REGISTERED:
                    return new Uri("/OCM Manager;component/Resources/Registered.png", UriKind.Relative);
                case RegisterStates.IN_PROGRESS:
                    return new Uri("/OCM Manager;component/Resources/Registration.png", UriKind.Relative);
                case RegisterStates.UNREGISTERED:
                    return new Uri("/OCM Manager;component/Resources/Unregister.png", UriKind.Relative);
                case RegisterStates.UNDEFINED:
                    return new Uri("/OCM Manager;component/Resources/Unregister.png", UriKind.Relative);
                case RegisterStates.FAILED:
                    return new Uri("/OCM Manager;component/Resources/Unregister.png", UriKind.Relative);
                default:
                    return new Uri("/OCM Manager;component/Resources/Unregister.png", UriKind.Relative);
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// UNDEFINED shows the call icon and any pending action shows the hang icon, matching the
    /// toggle rule in btnCallAction_Click.
    /// </summary>
    public class CallActionToImage : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((CallControlAction)value == CallControlAction.UNDEFINED) return new Uri("/OCM Manager;component/Resources/call.png", UriKind.Relative);
            else return new Uri("/OCM Manager;component/Resources/hang.png", UriKind.Relative);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Sorts call states into three icons: on-hook for idle states and unknown values, ringing for
    /// TRYING, ALERTING and RINGING, and talking for CONFIRMED, IN_PROGRESS, IVR, INITIALIZED and
    /// TERMINATED.
    /// </summary>
    public class CallStateToStatusImage : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CallStates callState = (CallStates)value;

            switch (callState)
            {
                case CallStates.UNDEFINED:
                    return new Uri("/OCM Manager;component/Resources/onhook.png", UriKind.Relative);
                case CallStates.UNREGISTERED:
                    return new Uri("/OCM Manager;component/Resources/onhook.png", UriKind.Relative);
                case CallStates.RELESED:
                    return new Uri("/OCM Manager;component/Resources/onhook.png", UriKind.Relative);
                case CallStates.FREE:
                    return new Uri("/OCM Manager;component/Resources/onhook.png", UriKind.Relative);
                case CallStates.HANGED_UP:
                    return new Uri("/OCM Manager;component/Resources/onhook.png", UriKind.Relative);
                case CallStates.TRYING:
                    return new Uri("/OCM Manager;component/Resources/ringing.png", UriKind.Relative);
                case CallStates.ALERTING:
                    return new Uri("/OCM Manager;component/Resources/ringing.png", UriKind.Relative);
                case CallStates.RINGING:
                    return new Uri("/OCM Manager;component/Resources/ringing.png", UriKind.Relative);
                case CallStates.CONFIRMED:
                    return new Uri("/OCM Manager;component/Resources/talking.png", UriKind.Relative);
                case CallStates.IN_PROGRESS:
                    return new Uri("/OCM Manager;component/Resources/talking.png", UriKind.Relative);
                case CallStates.IVR:
                    return new Uri("/OCM Manager;component/Resources/talking.png", UriKind.Relative);
                case CallStates.INITIALIZED:
                    return new Uri("/OCM Manager;component/Resources/talking.png", UriKind.Relative);
                case CallStates.TERMINATED:
                    return new Uri("/OCM Manager;component/Resources/talking.png", UriKind.Relative);
                default:
                    return new Uri("/OCM Manager;component/Resources/onhook.png", UriKind.Relative);
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Returns color names as strings, not brushes. ERROR is red, START light blue, SUCCESS and
    /// BUSY both Chartreuse, and anything else transparent.
    /// </summary>
    public class CallResultToBackground : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((CallResults)value == CallResults.UNDEFINED) return "Transparent";
            else if ((CallResults)value == CallResults.ERROR) return "Red";
            else if ((CallResults)value == CallResults.START) return "LightBlue";
            else if ((CallResults)value == CallResults.SUCCESS) return "Chartreuse";
            else if ((CallResults)value == CallResults.BUSY) return "Chartreuse";
            else return "Transparent";
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    #endregion
}
