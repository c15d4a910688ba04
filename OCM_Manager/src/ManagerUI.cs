/*
 * Main settings window of the manager. The constructor loads the saved settings into the controls.
 * It also starts a background thread that fetches AWS Polly voices and installed Windows voices,
 * and it loads the SIP account and user lists into static collections from their XML files. The
 * voice callbacks return to the UI thread through Dispatcher.Invoke and build checkable context
 * menus. The Apply handlers copy the controls back into the shared settings object, sync the
 * checked voices into its voice dictionaries, and write everything to XML. The language menu sets
 * settings.locale, saves settings.xml and raises LanguageChangedEvent with the matching
 * CultureInfo.
 */
using Amazon.Polly;
using Amazon.Polly.Model;
using SyroNix;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.Configurations.Users;
using GlobalTypes.DB;
using GlobalTypes.TTS;
using ObjectToXmlSerialization = GlobalTypes.Configurations.XmlObjectSerialization;
using LaNet.Settings.Lic;
using LaNet.Utilits;
using OCM_Manager.Adjust;
using OCM_Manager.Helpers;
using OCM_Manager.Subforms;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using static LaNet.Utilits.EnrMD5;

namespace OCM_Manager
{
    public partial class ManagerUI : Window
    {
        /// <summary>
        /// Shared settings object. Every Apply handler writes into it and saves it to settings.xml,
        /// and the voice menus take their checked state from its AwsLangVoice and WinLangVoice
        /// dictionaries.
        /// </summary>
        public Settings settings;
        /// <summary>
        /// Filled only inside the dispatched AWS callback, so it is read and written on the UI
        /// thread.
        /// </summary>
        List<Voice> voices;
        List<InstalledVoice> wVoices;
        List<string> selectedLanguages;
        /// <summary>
        /// At most one test window of each kind is open at a time: the field is cleared in the
        /// window's Closed handler, and a click while it is non-null does nothing.
        /// </summary>
        AccountsTest accountsTest;
        QueueTest queueTest;
        /// <summary>
        /// Maps a locale code to an index into languages. For example, "ro" gives 2, so
        /// LanguageChanged passes languages[2]. A locale missing from this map makes that lookup
        /// throw KeyNotFoundException.
        /// </summary>
        Dictionary<string, int> locales;
        /// <summary>
        /// Supplied by the caller and indexed through locales, so it needs at least three entries
        /// for every mapped locale to resolve.
        /// </summary>
        List<CultureInfo> languages;
        /// <summary>
        /// Local addresses offered as the choices of both the integration NIC box and the SIP NIC
        /// box.
        /// </summary>
        List<String> AllMyIPs { get; set; }

       /// <summary>
       /// settings is assigned first because PublishSettings and the voice thread both read it.
       /// </summary>
       public ManagerUI(List<CultureInfo> languages, Settings _settings) {
            settings = _settings;
            Ltypes l = new Ltypes();
            // Sets the working directory to the executable's folder so the relative file names
            // used below (settings.xml, ocmsipaccounts.xml, ocmusers.xml) resolve there whatever
            // the launch directory.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            this.languages = languages;
            // Creates the named controls, so every step that touches a control must come after
            // this call.
            InitializeComponent();


            locales = new Dictionary<string, int>();
            locales.Add("en", 0);
            locales.Add("ru", 1);
            locales.Add("ro", 2);
            // When the App raises this event, LanguageChanged sees the App as sender and does not
            // raise LanguageChangedEvent again.
            App.EvtLanguageChanged += LanguageChanged;


            // Voice lookup runs off the UI thread so the AWS call does not block window
            // construction. Anything that touches controls is passed back through
            // Dispatcher.Invoke because the controls belong to the UI thread.
            Thread thW = new Thread(() => {
                AwsVoices awsVoices = new AwsVoices(settings);
                voices = new List<Voice>();
                // A null list from the AWS lookup is treated as a connection failure and shown in
                // txbAwsConnectResult instead of building a menu.
                awsVoices.EventVoicesReceived += delegate (List<Voice> avoices) {
                    Dispatcher.Invoke(() => {
                        if (avoices != null) {
                            foreach (Voice av in avoices) {
                                voices.Add(av);
                            }
                            // The menu exists only after this callback runs. Until then
                            // btnLanguages.ContextMenu may be null, which SetAwsVoicesDictionary
                            // and ExpandButtonMenu check for.
                            PopulateAwsVoicesMenuItems(voices);
                        } else {
                            txbAwsConnectResult.Text = "Couldn't connect to AWS! Check credentials and restart application.";
                            txbAwsConnectResult.Visibility = Visibility.Visible;
                        }
                    });
                    
                };

                // The region is fixed to EU West 1, and the keys come from the saved settings, not
                // from the text boxes.
                awsVoices.PopulateVoices(settings.Akey, settings.Skey, Amazon.RegionEndpoint.EUWest1);

                WinVoices winVoices = new WinVoices(settings);
                wVoices = new List<InstalledVoice>();

                // A Windows voice failure reuses the same text block as the AWS failure message.
                winVoices.EventVoicesReceived += delegate (IReadOnlyCollection<InstalledVoice> installedVoices) {
                    Dispatcher.Invoke(() => {
                        if (installedVoices != null) {
                            foreach (InstalledVoice av in installedVoices) {
                                wVoices.Add(av);
                            }
                            PopulateWinVoicesMenuItems(wVoices);
                        }
                        else {
                            txbAwsConnectResult.Text = "Couldn't get MS Installed Voices!";
                            txbAwsConnectResult.Visibility = Visibility.Visible;
                        }
                    });

                   
                };

                winVoices.PopulateVoces();
                foreach (InstalledVoice av in winVoices.voices) {
                    wVoices.Add(av);
                }
            });
            // Marked as a background thread so it cannot keep the process alive after the window
            // closes.
            thW.IsBackground = true;
            thW.Start();
            
            selectedLanguages = new List<string>();
            SetupDefaultScenarioAndDirectories();
            // Read before PublishSettings because that method binds this list as the ItemsSource
            // of both NIC boxes.
            AllMyIPs = Utilities.GetAllMyIP();
            PublishSettings();
            SetupAccounts();
            SetupUsers();
        }

        /// <summary>
        /// One-way copy from settings into the controls. The reverse direction is handled by
        /// btnIntegrationApply_Click and btnAccountsApply_Click.
        /// </summary>
        private void PublishSettings() {
            rbtCarmona.IsChecked = settings.IsCarmonaUsed;
            rbtPBX.IsChecked = settings.IsPbxUsed;

            tbxServIP.Text = settings.SrvIP;
            tbxServPort.Text = settings.SrvPort.ToString();           
            tbxWSPort.Text = settings.Port.ToString();
            cmbxMyIP.ItemsSource = AllMyIPs;
            cmbxSIP_NICS.ItemsSource = AllMyIPs;
            // Selection is set after ItemsSource. If the saved address is not among the current
            // local IPs, nothing is selected, and Apply then stops with the SetMyIP message.
            cmbxMyIP.SelectedItem = settings.MyIP;
            txbxRtpStartPort.Text = settings.RtpStartPort.ToString();
            cmbxSIP_NICS.SelectedItem = settings.SIP_IP;

            
            tbxAkey.Text = settings.Akey;
            tbxSkey.Text = settings.Skey;
            chbxAws.IsChecked = settings.UseAwsTTS;
            chbxWin.IsChecked = settings.UseWinTTS;

            tbxPGDBIP.Text = settings.PG_IP;
            tbxPGDBPort.Text = settings.PG_Port.ToString();
            tbxPGDBLogin.Text = settings.PG_Login;
            tbxPGDBPsw.Text = settings.PG_Psw;

            tbxMSDBIP.Text = settings.MS_IP;
            tbxMSDBPort.Text = settings.MS_Port.ToString();
            tbxMSDBLogin.Text = settings.MS_Login;
            tbxMSDBPsw.Text = settings.MS_Psw;
            // The saved MS_Auth string is selected only if it equals one of these two entries
            // exactly.
            cmbxMSMSAuth.ItemsSource = new List<string>() { "Windows Aunthentication", "SQL Server Aunthentication" };
            cmbxMSMSAuth.SelectedItem = settings.MS_Auth;

            rbtUseMS.IsChecked = settings.UseMS_DB;
            rbtUsePG.IsChecked = !settings.UseMS_DB;

            // The name and table boxes are shared by both engines, so they show the pair belonging
            // to the saved choice. The radio handlers swap the pair when the engine changes.
            if (settings.UseMS_DB) {
                txbDbNameValue.Text = settings.MS_BaseName;
                txbDbTableValue.Text = settings.MS_TableName;
            } else {
                txbDbNameValue.Text = settings.PG_BaseName;
                txbDbTableValue.Text = settings.PG_TableName;
            }
            chbxStartOnDownload.IsChecked = settings.StartOnDownload;
            chbxUseDB.IsChecked = settings.UseDB;
            upDownUpdateIntervalValue.Value = settings.UpdateInterval;
            tbxReportsPath.Text = settings.FullLogFile;
        }



        /// <summary>
        /// Loads the shared account list. When the deserializer returns null, an empty list is put
        /// in its place so later Add and Count calls work. In that case the list view is left
        /// unpopulated.
        /// </summary>
        private void SetupAccounts() {
            OCM_SIP_Accounts.OcmSipAccounts = (List<SipAccount>)XmlObjectSerialization.DeserializeObjSettings("ocmsipaccounts.xml", typeof(List<SipAccount>));
            if (OCM_SIP_Accounts.OcmSipAccounts == null) {
                OCM_SIP_Accounts.OcmSipAccounts = new List<SipAccount>();
            } else {
                Popupulator.PopulateAccounts(this);
            }
        }
        /// <summary>
        /// Calling LanguageChanged with a null sender on load sets the menu checks, saves
        /// settings.xml and raises LanguageChangedEvent for the saved locale.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            LanguageChanged(null, null);
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            EventFormClosed?.Invoke(this);
        }
        /// <summary>
        /// The account password box shows ten asterisks as a mask. If the text still equals the
        /// mask on leaving, the user typed nothing and the stored password is kept. Otherwise the
        /// typed text goes into both the Tag and the selected account. Either way the box is masked
        /// again, so a password of exactly ten asterisks cannot be entered.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e) {


            if (lvAccounts.SelectedItem != null) {
                if (((TextBox)sender).Text != new string('*', 10)) {
                    ((TextBox)sender).Tag = ((TextBox)sender).Text;
                    ((SipAccount)lvAccounts.SelectedItem).Password = ((TextBox)sender).Text;
                }
            }

            ((TextBox)sender).Text = new string('*', 10);
        }
        /// <summary>
        /// Same mask rule as the account box, except that what is stored in the Tag and in the
        /// user's Password is the value returned by EnrMD5.Result, not the typed text.
        /// </summary>
        private void UserTextBox_LostFocus(object sender, RoutedEventArgs e) {


            if (lvUsers.SelectedItem != null) {
                if (((TextBox)sender).Text != new string('*', 10)) {
                    ((TextBox)sender).Tag = EnrMD5.Result(((TextBox)sender).Text);
                    ((User)lvUsers.SelectedItem).Password = ((TextBox)sender).Tag.ToString();
                }
            }

            ((TextBox)sender).Text = new string('*', 10);
        }

        /// <summary>
        /// Selecting a row shows only the mask, so a stored password is never written into the box.
        /// </summary>
        private void lvAccounts_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (lvAccounts.SelectedItem != null) {
                txbPsw.Text = new string('*', 10);
            }
        }
        private void lvUsers_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (lvUsers.SelectedItem != null) {
                txbUserPsw.Text = new string('*', 10);
            }
        }

        /// <summary>
        /// The check box Tag carries the account Guid, and a linear search finds the matching row.
        /// Convert.ToBoolean turns a null IsChecked into false. Selecting the row makes the
        /// follow-up edits target the same account.
        /// </summary>
        private void ActiveCheckBox_Click(object sender, RoutedEventArgs e) {
            Guid ID = (Guid)((CheckBox)sender).Tag;
            foreach (object ob in lvAccounts.Items) {
                if (((SipAccount)ob).accountID == ID) {
                    ((SipAccount)ob).IsActive = Convert.ToBoolean(((CheckBox)sender).IsChecked);
                    lvAccounts.SelectedItem = ob;
                    break;
                }
            }
        }
        /// <summary>
        /// Same Guid lookup as ActiveCheckBox_Click, applied to the user list.
        /// </summary>
        private void UserCheckBox_Click(object sender, RoutedEventArgs e) {
            Guid ID = (Guid)((CheckBox)sender).Tag;
            foreach (object ob in lvUsers.Items) {
                if (((User)ob).UserGuid == ID) {
                    ((User)ob).IsActive = Convert.ToBoolean(((CheckBox)sender).IsChecked);
                    lvUsers.SelectedItem = ob;
                    break;
                }
            }
        }

        /// <summary>
        /// Checking one TTS engine clears the other. Unchecking does not check the other, so both
        /// may end up off.
        /// </summary>
        private void chbxWin_Checked(object sender, RoutedEventArgs e) {
            chbxAws.IsChecked = false;
        }

        private void chbxAws_Checked(object sender, RoutedEventArgs e) {
            chbxWin.IsChecked = false;
        }

        /// <summary>
        /// Changes UseMS_DB at once, before any Apply, and BtnCheckDbConnection reads that flag.
        /// Unsaved edits in the shared name and table boxes are overwritten by the saved values.
        /// </summary>
        private void RbtUsePG_Click(object sender, RoutedEventArgs e) {
            txbDbNameValue.Text = settings.PG_BaseName;
            txbDbTableValue.Text = settings.PG_TableName;
            settings.UseMS_DB = false;
        }

        private void RbtUseMS_Click(object sender, RoutedEventArgs e) {
            txbDbNameValue.Text = settings.MS_BaseName;
            txbDbTableValue.Text = settings.MS_TableName;
            settings.UseMS_DB = true;
        }

        private void rbtPBX_Click(object sender, RoutedEventArgs e) {

        }


        /// <summary>
        /// Carries the CultureInfo chosen through locales, and is raised only for changes that did
        /// not come from the App.
        /// </summary>
        public event LanguageChangedHandler LanguageChangedEvent;

        /// <summary>
        /// The new account starts inactive with a fresh Guid. It goes straight into the shared list
        /// but is written to disk only by Apply.
        /// </summary>
        private void miAddAccount_Click(object sender, RoutedEventArgs e) {
            SipAccount ob = new SipAccount();
            ob.IsActive = false; ob.accountID = Guid.NewGuid(); ob.AccountName = "NEW ACCOUNT";
            OCM_SIP_Accounts.OcmSipAccounts.Add(ob);
            Popupulator.PopulateAccounts(this);
            lvAccounts.SelectedItem = ob;
        }

        /// <summary>
        /// Deletion requires the account to be in the shared list. Unlike adding, it saves the file
        /// immediately once confirmed.
        /// </summary>
        private void miDeleteAccount_Click(object sender, RoutedEventArgs e) {
            if (lvAccounts.SelectedItem != null) {
                if (OCM_SIP_Accounts.CheckAccountExisits(((SipAccount)lvAccounts.SelectedItem).accountID)) {
                    if (MessageBox.Show("Are you sure to delete this item?","ACCOUNTS", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) {
                        return;
                    }

                    OCM_SIP_Accounts.OcmSipAccounts.Remove((SipAccount)lvAccounts.SelectedItem);
                    XmlObjectSerialization.SerializeObjSettings("ocmsipaccounts.xml", OCM_SIP_Accounts.OcmSipAccounts);
                    Popupulator.PopulateAccounts(this);
                }
            }
        }

        /// <summary>
        /// Refuses while the service is running or when there are no accounts. Otherwise it opens
        /// the account test window, unless one is already open.
        /// </summary>
        private void miRunSelectedAccounts_Click(object sender, RoutedEventArgs e) {
            if (RuntimeCheck.IsServiceRun()) {
                MessageBox.Show(Application.Current.FindResource("serviceIsRunning").ToString(), Application.Current.FindResource("serviceCheck").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            } else {
                if (OCM_SIP_Accounts.OcmSipAccounts.Count == 0) {
                    MessageBox.Show(Application.Current.FindResource("NoAccounts").ToString(), Application.Current.FindResource("accountsCheck").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                    Mouse.OverrideCursor = null;
                } else {
                    if (accountsTest == null) {
                        accountsTest = new AccountsTest(this, OCM_SIP_Accounts.OcmSipAccounts);
                        accountsTest.Show();
                        accountsTest.Closed += (object form, EventArgs closedE) => { accountsTest = null; };
                    }
                }

            }
        }

        /// <summary>
        /// Same checks as the account test. Every branch that shows a message resets the wait
        /// cursor before returning.
        /// </summary>
        private void miRunQueueTest_Click(object sender, RoutedEventArgs e) {
            Mouse.OverrideCursor = Cursors.Wait;
            if (RuntimeCheck.IsServiceRun()) {
                MessageBox.Show(Application.Current.FindResource("serviceIsRunning").ToString(), Application.Current.FindResource("serviceCheck").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Mouse.OverrideCursor = null;
            } else {
                if (OCM_SIP_Accounts.OcmSipAccounts.Count == 0) {
                    MessageBox.Show(Application.Current.FindResource("NoAccounts").ToString(), Application.Current.FindResource("accountsCheck").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                    Mouse.OverrideCursor = null;
                } else {
                    if (queueTest == null) {
                        Mouse.OverrideCursor = Cursors.Wait;
                        queueTest = new QueueTest(this, OCM_SIP_Accounts.OcmSipAccounts);
                        // When the test window reports it has finished loading, its state is
                        // restored to Normal.
                        queueTest.EventWindowCompletelyLoaded += delegate () {
                            queueTest.WindowState = WindowState.Normal;
                        };
                        Mouse.OverrideCursor = null;
                        queueTest.Show();
                        queueTest.Closed += (object form, EventArgs closedE) => { queueTest = null; };
                    }
                }
            }
        }


        private void miExit_Click(object sender, RoutedEventArgs e) {
            Close();
        }
        /// <summary>
        /// Opens a button's context menu below it on a normal click. The default null argument lets
        /// it be called directly. It does nothing for a non-button sender or a button whose menu is
        /// not built yet, such as the voice buttons before voices arrive.
        /// </summary>
        private void ExpandButtonMenu(object sender, RoutedEventArgs e = null) {
            if (sender is Button) {
                if (((Button)sender).ContextMenu != null) {
                    ((Button)sender).ContextMenu.IsEnabled = true;
                    ((Button)sender).ContextMenu.PlacementTarget = (Button)sender;
                    ((Button)sender).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    ((Button)sender).ContextMenu.StaysOpen = true;
                    ((Button)sender).ContextMenu.IsOpen = true;
                }
            }

        }

        /// <summary>
        /// Same pattern as adding an account: inactive, fresh Guid, kept in memory until Apply.
        /// </summary>
        private void miAddUser_Click(object sender, RoutedEventArgs e) {
            User ob = new User();
            ob.IsActive = false; ob.UserGuid = Guid.NewGuid(); ob.Name = "NEW USER";
            OCM_Users.OcmUsers.Add(ob);
            Popupulator.PopulateUsers(this);
            lvUsers.SelectedItem = ob;
        }

        /// <summary>
        /// Same pattern as deleting an account: confirm, remove from the shared list, save
        /// ocmusers.xml and refill the view.
        /// </summary>
        private void miDeleteUser_Click(object sender, RoutedEventArgs e) {
            if (lvUsers.SelectedItem != null) {
                if (OCM_Users.CheckUserExisits(((User)lvUsers.SelectedItem).UserGuid)) {
                    if (MessageBox.Show("Are you sure to delete this item?","USERS", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) {
                        return;
                    }

                    OCM_Users.OcmUsers.Remove((User)lvUsers.SelectedItem);
                    XmlObjectSerialization.SerializeObjSettings("ocmusers.xml", OCM_Users.OcmUsers);
                    Popupulator.PopulateUsers(this);
                }
            }
        }

        /// <summary>
        /// Accounts are checked in list order, and the first one whose Validate fails stops the
        /// handler with a message. Accounts before it may already have been appended to the shared
        /// list, but the return comes before the file is written.
        /// </summary>
        private void btnAccountsApply_Click(object sender, RoutedEventArgs e) {
            for (int i = 0; i < lvAccounts.Items.Count; i++) {
                SipAccount ob = (SipAccount)lvAccounts.Items[i];
                Guid oldGuid = ob.accountID;
                if (!ob.Validate()) {
                    MessageBox.Show(Application.Current.FindResource("IncorrectParams").ToString(), Application.Current.FindResource("CHECK").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                } else {
                    // Rows whose Guid is not yet in the shared list are appended.
                    if (!OCM_SIP_Accounts.CheckAccountExisits(ob.accountID)) {
                        OCM_SIP_Accounts.OcmSipAccounts.Add(ob);
                    } else {
                        SipAccount oID = OCM_SIP_Accounts.GetAccountByID(oldGuid);
                        oID = ob;
                    }
                }
            }

            XmlObjectSerialization.SerializeObjSettings("ocmsipaccounts.xml", OCM_SIP_Accounts.OcmSipAccounts);
            
            // Accepted range is 1 to 64999: 10000 is stored, while 0 or 65000 only raise a
            // warning. An invalid value does not stop the NIC step below.
            int port = 0;
            if (int.TryParse(txbxRtpStartPort.Text, out port)) {
                if (port > 0 && port < 65000) {
                    settings.RtpStartPort = port;
                } else {
                    MessageBox.Show(Application.Current.FindResource("IncorrectRTP").ToString(), Application.Current.FindResource("CHECK").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            } else {
                MessageBox.Show(Application.Current.FindResource("WrongRTPEntry").ToString(), Application.Current.FindResource("CHECK").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // settings.xml is written only in this branch, so a valid RTP port is persisted only
            // when a SIP NIC is selected.
            if (cmbxSIP_NICS.SelectedItem != null) {
                settings.SIP_IP = cmbxSIP_NICS.SelectedItem.ToString();
                XmlObjectSerialization.SerializeObjSettings("settings.xml", settings);
            } else {
                MessageBox.Show(Application.Current.FindResource("SetNIC").ToString(), Application.Current.FindResource("CHECK").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Reached only when a NIC is selected; the confirmation goes through
            // ApplyImageAnimation on the accounts image.
            GlobalTypes.Helpers.ApplyImageAnimation anim = new GlobalTypes.Helpers.ApplyImageAnimation(imgConfirmationAccounts);
        }

        /// <summary>
        /// The confirmation image is animated only when StopService reports success. The cursor is
        /// reset in both cases.
        /// </summary>
        private void btnStopService_Click(object sender, RoutedEventArgs e) {
            Mouse.OverrideCursor = Cursors.Wait;
            StopRunService sr = new StopRunService();
            if (sr.StopService()) {
                GlobalTypes.Helpers.ApplyImageAnimation anim = new GlobalTypes.Helpers.ApplyImageAnimation(imgConfirmationAccounts);
            }
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// On a successful restart the confirmation is shown on both the integration image and the
        /// accounts image.
        /// </summary>
        private void btnRestartService_Click(object sender, RoutedEventArgs e) {
            Mouse.OverrideCursor = Cursors.Wait;
            StopRunService sr = new StopRunService();
            if (sr.RestartService()) {
                GlobalTypes.Helpers.ApplyImageAnimation anim = new GlobalTypes.Helpers.ApplyImageAnimation(imgConfirmation);
                GlobalTypes.Helpers.ApplyImageAnimation anim1 = new GlobalTypes.Helpers.ApplyImageAnimation(imgConfirmationAccounts);
            }
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// A local IP must be selected before anything is copied. After that, every control is
        /// written into settings, and settings.xml is saved once at the end.
        /// </summary>
        private void btnIntegrationApply_Click(object sender, RoutedEventArgs e) {
            if (cmbxMyIP.SelectedItem == null) {
                MessageBox.Show(Application.Current.FindResource("SetMyIP").ToString(), Application.Current.FindResource("CHECK").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            } else {
                settings.SrvIP = tbxServIP.Text;
                int srvPort;
                // An unparsable server port or WebSocket port leaves the previous value in
                // settings.
                if (int.TryParse(tbxServPort.Text, out srvPort)) {
                    settings.SrvPort = srvPort;
                }
                if (cmbxMyIP.SelectedItem != null) {
                    settings.MyIP = cmbxMyIP.SelectedItem.ToString();
                }
                int wsPort;
                if (int.TryParse(tbxWSPort.Text, out wsPort)) {
                    settings.Port = wsPort;
                }
                settings.IsCarmonaUsed = (bool)rbtCarmona.IsChecked;
                settings.Akey = tbxAkey.Text;
                settings.Skey = tbxSkey.Text;
                settings.PG_IP = tbxPGDBIP.Text;
                int ms_port = 5432;
                if (int.TryParse(tbxPGDBPort.Text, out ms_port)) {
                    settings.PG_Port = ms_port;
                }
                settings.PG_Login = tbxPGDBLogin.Text;
                settings.PG_Psw = tbxPGDBPsw.Text;

                settings.MS_IP = tbxMSDBIP.Text;
                int pg_port = 0;
                // Unlike the PostgreSQL port, an unparsable MS SQL port stores 0. For example,
                // "abc" here gives MS_Port 0, while "abc" in the PostgreSQL box leaves PG_Port
                // unchanged.
                if (int.TryParse(tbxMSDBPort.Text, out pg_port)) {
                    settings.MS_Port = pg_port;
                } else {
                    settings.MS_Port = 0;
                }
                settings.MS_Login = tbxMSDBLogin.Text;
                settings.MS_Psw = tbxMSDBPsw.Text;
                if (cmbxMSMSAuth.SelectedItem != null) {
                    settings.MS_Auth = cmbxMSMSAuth.SelectedItem.ToString();
                }                

                // The checked radio decides which engine's name and table receive the shared box
                // values. The other engine's pair keeps its saved values.
                if (Convert.ToBoolean(rbtUseMS.IsChecked)) {
                    settings.MS_BaseName = txbDbNameValue.Text;
                    settings.MS_TableName = txbDbTableValue.Text;
                    settings.UseMS_DB = true;
                }

                if (Convert.ToBoolean(rbtUsePG.IsChecked)) {
                    settings.PG_BaseName = txbDbNameValue.Text;
                    settings.PG_TableName = txbDbTableValue.Text;
                    settings.UseMS_DB = false;
                }
                settings.UseAwsTTS = Convert.ToBoolean(chbxAws.IsChecked);
                settings.UseWinTTS = Convert.ToBoolean(chbxWin.IsChecked);
                settings.StartOnDownload = Convert.ToBoolean(chbxStartOnDownload.IsChecked);
                settings.UseDB = Convert.ToBoolean(chbxUseDB.IsChecked);
                settings.UpdateInterval = Convert.ToDouble(upDownUpdateIntervalValue.Value);
                settings.FullLogFile = tbxReportsPath.Text;
                // Syncs the checked voices into the settings dictionaries before saving, so the
                // voice choices are written with the rest.
                SetAwsVoicesDictionary();
                SetWinVoicesDictionary();
                XmlObjectSerialization.SerializeObjSettings("settings.xml", settings);
                GlobalTypes.Helpers.ApplyImageAnimation anim = new GlobalTypes.Helpers.ApplyImageAnimation(imgConfirmation);
            }
        }

        /// <summary>
        /// Two passes over the AWS menu. Checked voices not yet in AwsLangVoice are added, keyed by
        /// Voice.Id with their language code. Unchecked voices are then removed. Entries that
        /// already exist for checked voices are left as they are, so properties set in the
        /// adjustment dialog survive. A null menu, meaning voices have not arrived, leaves the
        /// dictionary unchanged.
        /// </summary>
        private void SetAwsVoicesDictionary() {
            if (btnLanguages.ContextMenu != null) {
                foreach (MenuItem mi in btnLanguages.ContextMenu.Items) {
                    if (Convert.ToBoolean(mi.IsChecked)) {
                        if (!settings.AwsLangVoice.ContainsKey(((Voice)mi.Tag).Id)) {
                            settings.AwsLangVoice.Add(((Voice)mi.Tag).Id, new VoiceProperties() { LanguageCode = ((Voice)mi.Tag).LanguageCode.Value });
                        }
                    }
                }

                foreach (MenuItem mi in btnLanguages.ContextMenu.Items) {
                    if (!Convert.ToBoolean(mi.IsChecked)) {
                        if (settings.AwsLangVoice.ContainsKey(((Voice)mi.Tag).Id)) {
                            settings.AwsLangVoice.Remove(((Voice)mi.Tag).Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same two-pass sync for Windows voices, keyed by VoiceInfo.Id with the culture's IETF tag
        /// as the language code.
        /// </summary>
        private void SetWinVoicesDictionary() {
            if (btnWinLanguages.ContextMenu != null) {
                foreach (MenuItem mi in btnWinLanguages.ContextMenu.Items) {
                    if (Convert.ToBoolean(mi.IsChecked)) {
                        if (!settings.WinLangVoice.ContainsKey(((InstalledVoice)mi.Tag).VoiceInfo.Id)) {
                            settings.WinLangVoice.Add(((InstalledVoice)mi.Tag).VoiceInfo.Id, 
                                new VoiceProperties() { LanguageCode = ((InstalledVoice)mi.Tag).VoiceInfo.Culture.IetfLanguageTag });
                        }
                    }
                }

                foreach (MenuItem mi in btnWinLanguages.ContextMenu.Items) {
                    if (!Convert.ToBoolean(mi.IsChecked)) {
                        if (settings.WinLangVoice.ContainsKey(((InstalledVoice)mi.Tag).VoiceInfo.Id)) {
                            settings.WinLangVoice.Remove(((InstalledVoice)mi.Tag).VoiceInfo.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new menu on each call and replaces the old one. Items whose Voice.Id is already
        /// in AwsLangVoice start checked, which restores the saved selection. StaysOpen and
        /// StaysOpenOnClick let several voices be toggled in one opening.
        /// </summary>
        private void PopulateAwsVoicesMenuItems(List<Voice> voices) {
            ContextMenu cm = new ContextMenu();
            cm.StaysOpen = true;
            foreach (Voice v in voices) {
                MenuItem mi = new MenuItem();
                mi.IsCheckable = true;
                mi.StaysOpenOnClick = true;
                mi.Header = v.LanguageName + " " + v.Name;
                mi.Tag = v;
                cm.Items.Add(mi);
                if (settings.AwsLangVoice.ContainsKey(v.Id)) {
                    mi.IsChecked = true;
                }
            }
            btnLanguages.ContextMenu = cm;
        }

        /// <summary>
        /// Windows counterpart of PopulateAwsVoicesMenuItems, labelling items with the voice
        /// description and name and checking those already in WinLangVoice.
        /// </summary>
        private void PopulateWinVoicesMenuItems(List<InstalledVoice> voices) {
            ContextMenu cm = new ContextMenu();
            cm.StaysOpen = true;
            foreach (InstalledVoice v in voices) {
                MenuItem mi = new MenuItem();
                mi.IsCheckable = true;
                mi.StaysOpenOnClick = true;
                mi.Header = v.VoiceInfo.Description + " " + v.VoiceInfo.Name;
                mi.Tag = v;
                cm.Items.Add(mi);
                if (settings.WinLangVoice.ContainsKey(v.VoiceInfo.Id)) {
                    mi.IsChecked = true;
                }
            }
            btnWinLanguages.ContextMenu = cm;
        }

        /// <summary>
        /// The dictionary is synced first so the modal dialog sees the current checks. It is saved
        /// to disk only by the integration Apply.
        /// </summary>
        private void btnAwsAdvanced_Click(object sender, RoutedEventArgs e) {
            SetAwsVoicesDictionary();
            AWS_Voices_Adjustment item = new AWS_Voices_Adjustment(this);
            item.ShowDialog();
        }

        /// <summary>
        /// Syncs the Windows dictionary, then opens the same adjustment dialog as the AWS button.
        /// </summary>
        private void btnWinAdvanced_Click(object sender, RoutedEventArgs e) {
            SetWinVoicesDictionary();
            AWS_Voices_Adjustment item = new AWS_Voices_Adjustment(this);
            item.ShowDialog();
        }

        /// <summary>
        /// No validation is done here. Users whose Guid is not in the shared list are appended, and
        /// existing ones are replaced at the index of the entry with the same Guid. The whole list
        /// is then written to ocmusers.xml.
        /// </summary>
        private void btnUserApply_Click(object sender, RoutedEventArgs e) {
            Mouse.OverrideCursor = Cursors.Wait;
            StopRunService sr = new StopRunService();

            foreach (object ob in lvUsers.Items) {
                Guid oldGuid = ((User)ob).UserGuid;
                if (!OCM_Users.CheckUserExisits(((User)ob).UserGuid)) {
                    OCM_Users.OcmUsers.Add((User)ob);
                } else {
                    User oID = OCM_Users.GetUserByID(oldGuid);
                    OCM_Users.OcmUsers[OCM_Users.OcmUsers.IndexOf(oID)] = (User)ob;
                }
            }

            XmlObjectSerialization.SerializeObjSettings("ocmusers.xml", OCM_Users.OcmUsers);


            GlobalTypes.Helpers.ApplyImageAnimation anim = new GlobalTypes.Helpers.ApplyImageAnimation(imgConfirmationUsers);
            Mouse.OverrideCursor = null;
        }

        private void btnUserCancel_Click(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Refuses while the service runs. The check uses the server IP and port typed in the
        /// boxes, not the saved settings. A port that does not parse shows its message without any
        /// connection attempt.
        /// </summary>
        private void btnCheckPBX_Click(object sender, RoutedEventArgs e) {
            Mouse.OverrideCursor = Cursors.Wait;
            if (RuntimeCheck.IsServiceRun()) {
                MessageBox.Show(Application.Current.FindResource("serviceIsRunning").ToString(), Application.Current.FindResource("serviceCheck").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Mouse.OverrideCursor = null;
            } else {
                string res = "No valid port provided.";
                int port = -1;
                if (int.TryParse(tbxServPort.Text, out port))
                {
                    PBXWorker pbx = new PBXWorker(settings, null, false);
                    res = pbx.CheckPbxConnection(tbxServIP.Text, port);
                }
                Mouse.OverrideCursor = null;
                MessageBox.Show(res);
            }

        }

        /// <summary>
        /// The engine comes from settings.UseMS_DB, which the radio handlers set without Apply.
        /// Only the table name is read from the form here. A null result from GetDataBaseFields is
        /// reported as a failed connection.
        /// </summary>
        private void BtnCheckDbConnection_Click(object sender, RoutedEventArgs e) {
            DataBaseJob dbJob = new DataBaseJob(settings);
            if (settings.UseMS_DB) {
                DataBaseJob.SetupMS_DataBaseConnectionString();
                if (DataBaseJob.GetDataBaseFields(txbDbTableValue.Text) == null) {
                    MessageBox.Show("Couldn't connect to MS SQL Server!!!");
                } else {
                    MessageBox.Show("Connected to MS SQL DataBase(" + settings.MS_BaseName + ")!!!");
                }
            } else {
                DataBaseJob.SetupPG_DataBaseConnectionString();
                if (DataBaseJob.GetDataBaseFields(txbDbTableValue.Text) == null) {
                    MessageBox.Show("Couldn't connect to Postgre SQL Server!!!");
                } else {
                    MessageBox.Show("Connected to Postgre SQL DataBase(" + settings.PG_BaseName + ")!!!");
                }
            }
        }

        /// <summary>
        /// The chosen folder only goes into the text box. It reaches settings.FullLogFile when the
        /// integration Apply runs.
        /// </summary>
        private void BtnReportsFolder_Click(object sender, RoutedEventArgs e) {
            VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog();
            dialog.Description = "Select Reports folder.";
            dialog.UseDescriptionForTitle = true;
            if ((bool)dialog.ShowDialog(this).Value) {
                tbxReportsPath.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Same load pattern as SetupAccounts, for ocmusers.xml: a null result becomes an empty
        /// list and the view is left unfilled.
        /// </summary>
        public void SetupUsers() {
            OCM_Users.OcmUsers = (List<User>)XmlObjectSerialization.DeserializeObjSettings("ocmusers.xml", typeof(List<User>));
            if (OCM_Users.OcmUsers == null) {
                OCM_Users.OcmUsers = new List<User>();
            } else {
                Popupulator.PopulateUsers(this);
            }
        }

        /// <summary>
        /// The work is done by constructing DefaultScenarioBuilder; the instance is not used
        /// afterwards.
        /// </summary>
        public void SetupDefaultScenarioAndDirectories() {
            DefaultScenarioBuilder db = new DefaultScenarioBuilder();
        }

        /// <summary>
        /// The manager has no scenario editor: the default scenario is written again when Scenarios has none.
        /// </summary>
        public void IvrConfigManage() {
            SetupDefaultScenarioAndDirectories();
        }

        /// <summary>
        /// Stops the manager; its windows close through their Closing handlers.
        /// </summary>
        public static void StopApp() {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Each language item sets the locale and calls LanguageChanged with a null sender, which
        /// saves the choice and raises LanguageChangedEvent.
        /// </summary>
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
        /// Clears all three checks and then checks the one for the current locale. An unknown
        /// locale leaves all three unchecked. settings.xml is saved on every call.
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
            // When the App raised the change it already knows the new language, so the event is
            // raised only for calls from this window. For example, "ro" resolves through locales
            // to 2 and sends languages[2].
            if (!(sender is App)) {
                    LanguageChangedEvent?.Invoke(languages[locales[settings.locale]]);
            }
        }



        /// <summary>
        /// Raised from Window_Closing with this window as the argument.
        /// </summary>
        public event FormClosedHandler EventFormClosed;

    }
}
