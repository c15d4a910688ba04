/*
 * Runs a login dialog that collects server address, port, login and password, starts a WebSocket
 * client on a background thread and reacts to the server's login answer. ProgramLogin fills the
 * inputs from the shared Settings object. btnApply_Click resolves a host name if needed, swaps the
 * inputs for a progress bar and subscribes to the static login-result and connection-error events.
 * Either handler unsubscribes both events. On approval it saves the used values most-recent-first
 * to settings.xml and closes the window; on a rejection or error it shows a localized message.
 * btnApply.Tag holds the mode: false while the inputs are shown, true while an attempt runs.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Windows.Media;
using ObjectToXmlSerialization = GlobalTypes.Configurations.XmlObjectSerialization;
using LaNet.Utilits;
using PrivoLor.WebSockets.MessageProcessor;
using PrivoLor.WebSockets;
using GlobalTypes.Interaction;
using System.Collections.Generic;
using PrivoLor.Data;
using GlobalTypes.Helpers;
using System.ComponentModel;
using System.Timers;

namespace PrivoLor
{
    public partial class ConnectionWindow : Window
    {
        /// <summary>
        /// Ticks every 500 ms while an attempt runs, to advance pgbConnection. It is started in
        /// HideDataInputUI, stopped when the inputs return or when an error or rejection arrives,
        /// and disposed on closing.
        /// </summary>
        private System.Timers.Timer progressTimer;

        /// <summary>
        /// Shared settings object, read to fill the inputs and written back to settings.xml after a
        /// successful login or when the checkbox is clicked.
        /// </summary>
        private Settings settings;

        /// <summary>
        /// Arguments handed to WS_Client. They are created in ProgramLogin and overwritten with the
        /// entered values on each Apply.
        /// </summary>
        private ConnectionArgs connectionArgs;

        private string serverIP;

        private string serverPort;

        private string selectedLogin;

        private string password;

        private MonitorUI monitorUI;

        /// <summary>
        /// Background thread that constructs the WS_Client. Pressing Apply during an attempt joins
        /// it before the inputs are restored.
        /// </summary>
        System.Threading.Thread wsThread;
        public ConnectionWindow(bool hidden, Settings settings, MonitorUI monitorUI,double pw = 0, double ph = 0, double px = 0, double py = 0)
        {
            p_x_center = -1;
            p_y_center = -1;
            this.hidden = false;
            // A parent center is computed only when all four parent values are nonzero; otherwise
            // the -1 markers leave the window where WPF places it.
            if (pw != 0 && ph != 0 && px != 0 && py != 0)
            {
                // GetCenterOfParent is called twice, taking index 0 as the x and index 1 as the y
                // of the center.
                p_x_center = GlobalTypes.Helpers.Helpers.GetCenterOfParent(pw, ph, px, py)[0];
                p_y_center = GlobalTypes.Helpers.Helpers.GetCenterOfParent(pw, ph, px, py)[1];
            }
            this.monitorUI = monitorUI;
            this.settings = settings;
            this.Loaded += ConnectionWindow_Loaded;
            InitializeComponent();
            // Any client left from an earlier session is closed before the form is filled for a
            // new login.
            monitorUI.wsClient?.Close("Reconnect");
            App.EvtLanguageChanged += LanguageChanged;
            var lng = App.language;
            progressTimer = new System.Timers.Timer(500);
            // AutoReset keeps the timer ticking until it is stopped explicitly.
            progressTimer.AutoReset = true;
            progressTimer.Elapsed += ProgressTimer_Elapsed;
            ProgramLogin();
            btnCancel.IsCancel = true;
            // With hidden set, the window starts minimized and Apply runs at once, so saved values
            // connect without user input. In both branches Tag starts false, which is input mode.
            if (hidden)
            {
                WindowState = WindowState.Minimized;
                btnApply.Tag = false;
                btnApply_Click(null, null);
            }
            else
            {
                btnApply.Tag = false;
            }
        }
        double p_x_center;
        double p_y_center;
        bool hidden;
        private void ConnectionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // -1 marks a dialog that has no parent geometry.
            if (p_x_center != -1 && p_y_center != -1)
            {
                this.Left = p_x_center - this.Width / 2;
                this.Top = p_y_center - this.Height / 2;
            }
        }

        /// <summary>
        /// Fills the IP, port and login combo boxes and the password box from settings, and
        /// preloads connectionArgs with the address and port to use.
        /// </summary>
        private void ProgramLogin()
        {
            connectionArgs = new ConnectionArgs();

            cbxUseNextTime.IsChecked = settings.useLastLogin;
            pswPassword.Password = string.Empty;

            string[] validIps;
            int[] validPorts;
            var port = settings.svrPort;
            connectionArgs.ServerPort = settings.svrPort;
            // An empty list still gets a one-slot array holding an empty string, so validIps[0] is
            // always readable. For example, no saved IPs gives [""], so serverIP becomes empty and
            // the method returns before the logins are touched.
            validIps = new string[settings.validIPs.Count == 0 ? 1 : settings.validIPs.Count];
            validIps[0] = "";
            cmbIP.Items.Clear();
            for (int i = 0; i < settings.validIPs.Count; i++)
            {
                validIps[i] = settings.validIPs[i];
                cmbIP.Items.Add(validIps[i]);
                if (cmbIP.Items.Count > 0)
                    cmbIP.SelectedIndex = 0;
            }
            // Same pattern for ports, but the empty case falls back to port 12001.
            validPorts = new int[settings.validPorts.Count == 0 ? 1 : settings.validPorts.Count];
            validPorts[0] = 12001;
            cmbPort.Items.Clear();
            for (int i = 0; i < settings.validPorts.Count; i++)
            {
                validPorts[i] = settings.validPorts[i];
                cmbPort.Items.Add(validPorts[i]);
                if (cmbPort.Items.Count > 0)
                    cmbPort.SelectedIndex = 0;
            }
            // If there is no last IP, or it is not the first saved entry, the first saved IP and
            // port are used. Otherwise the last IP is kept and serverPort stays unset, so the next
            // block takes it from lastPort.
            if (string.IsNullOrEmpty(settings.lastIp) || settings.lastIp != validIps[0])
            {
                serverIP = validIps[0];
                connectionArgs.ServerIP = validIps[0];
                serverPort = validPorts[0].ToString();
                connectionArgs.ServerPort = validPorts[0].ToString();
            }
            else
            {
                serverIP = settings.lastIp;
                connectionArgs.ServerIP = settings.lastIp;
            }
            if (string.IsNullOrEmpty(serverPort))
            {
                serverPort = settings.lastPort.ToString();
                connectionArgs.ServerPort = settings.lastPort.ToString();
            }
           
            
            // Without an address or port, the login and password fields are left empty.
            if (string.IsNullOrEmpty(serverIP) || string.IsNullOrEmpty(serverPort))
                return;

            string[] logins;
            logins = new string[settings.loginsList.Count == 0 ? 1 : settings.loginsList.Count];
            logins[0] = "";
            for (int i = 0; i < settings.loginsList.Count; i++)
            {
                logins[i] = settings.loginsList[i];
            }
            // The stored password goes through EnrDcr.DcrResult before use; ArrangeLastLoginUsage
            // stores it with EnrDcr.EnrResult.
            password = EnrDcr.DcrResult(settings.lastPsw);
            connectionArgs.Password = EnrDcr.DcrResult(settings.lastPsw);
            // In this branch only the arguments are filled. Otherwise the login list is shown with
            // its first, most recent entry selected and the saved password prefilled.
            if (settings.useLastLogin && hidden)
            {
                if (!string.IsNullOrEmpty(logins[0]) && !string.IsNullOrEmpty(settings.lastPsw))
                {
                    selectedLogin = logins[0];
                    connectionArgs.SelectedLogin = logins[0];
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(logins[0]))
                {
                    cmbLogin.Items.Clear();
                    foreach (var item in logins)
                        cmbLogin.Items.Add(item);
                    if (cmbLogin.Items.Count > 0)
                        cmbLogin.SelectedIndex = 0;

                    pswPassword.Password = password;
                }
            }
        }

        /// <summary>
        /// Moves the used login, address and port to the front of their lists, adding them if new,
        /// so the next ProgramLogin selects them first. For example, logins [a, b, c] become [b, a,
        /// c] after logging in as b. The typed host name is listed in preference to the IP it
        /// resolved to, while svrIP and lastIp get the resolved IP.
        /// </summary>
        private void ArrangeLastLoginUsage(ConnectionArgs connectionArgs)
        {
            if (!settings.loginsList.Contains(connectionArgs.SelectedLogin))
            {
                settings.loginsList.Insert(0, connectionArgs.SelectedLogin);
            }
            else
            {
                settings.loginsList.Remove(connectionArgs.SelectedLogin);
                settings.loginsList.Insert(0, connectionArgs.SelectedLogin);
            }

            if (!string.IsNullOrEmpty(connectionArgs.ServerHostName))
            {
                if (!settings.validIPs.Contains(connectionArgs.ServerHostName))
                {
                    settings.validIPs.Insert(0, connectionArgs.ServerHostName);
                }
                else
                {
                    settings.validIPs.Remove(connectionArgs.ServerHostName);
                    settings.validIPs.Insert(0, connectionArgs.ServerHostName);
                }
            }
            else
            {
                if (!settings.validIPs.Contains(connectionArgs.ServerIP))
                {
                    settings.validIPs.Insert(0, connectionArgs.ServerIP);
                }
                else
                {
                    settings.validIPs.Remove(connectionArgs.ServerIP);
                    settings.validIPs.Insert(0, connectionArgs.ServerIP);
                }
            }
            settings.svrIP = connectionArgs.ServerIP;
            settings.lastIp = connectionArgs.ServerIP;
            settings.lastLogin = connectionArgs.SelectedLogin;
            settings.lastPsw = EnrDcr.EnrResult(connectionArgs.Password);

            // Convert.ToInt32 throws on a non-numeric port, after the login and address lists have
            // changed but before the file is written.
            if (!settings.validPorts.Contains(Convert.ToInt32(connectionArgs.ServerPort))) settings.validPorts.Insert(0, Convert.ToInt32(connectionArgs.ServerPort));
            else
            {
                settings.validPorts.Remove(Convert.ToInt32(connectionArgs.ServerPort));
                settings.validPorts.Insert(0, Convert.ToInt32(connectionArgs.ServerPort));
            }

            settings.svrPort = connectionArgs.ServerPort;
            settings.lastPort = Convert.ToInt32(connectionArgs.ServerPort);

            // Writes the whole settings object, including the reordered lists and the stored
            // password, to settings.xml.
            ObjectToXmlSerialization.SerializeObjSettings("settings.xml", settings);
        }

        /// <summary>
        /// Switches to the connecting view on the UI thread. It hides the inputs, names the target
        /// from cmbIP, resets the bar to 0 in green and starts the progress timer. Setting Tag true
        /// sends the next Apply click to the restore branch.
        /// </summary>
        private void HideDataInputUI()
        {
            this.Dispatcher.Invoke(() => {
                cmbIP.Visibility = System.Windows.Visibility.Hidden;
                cmbPort.Visibility = System.Windows.Visibility.Hidden;
                cmbLogin.Visibility = System.Windows.Visibility.Hidden;
                cbxUseNextTime.Visibility = System.Windows.Visibility.Hidden;
                lblServerIP.Visibility = System.Windows.Visibility.Hidden;
                lblPort_Psw.Visibility = System.Windows.Visibility.Hidden;
                lblPsw.Visibility = System.Windows.Visibility.Hidden;
                labelPort.Visibility = System.Windows.Visibility.Hidden;
                pswPassword.Visibility = System.Windows.Visibility.Hidden;
                lblConnecting.Visibility = System.Windows.Visibility.Visible;
                var connectToText = Application.Current.FindResource("ConnectingTo").ToString();
                lblConnecting.Content = connectToText + " " + cmbIP.Text;
                pgbConnection.Visibility = System.Windows.Visibility.Visible;
                pgbConnection.Value = 0;
                pgbConnection.Foreground = System.Windows.Media.Brushes.Green;
                pgbConnection.Background = System.Windows.Media.Brushes.White;
                progressTimer?.Start();
                btnApply.Tag = true;
                ChangeCancelingProperty(false);
            });
        }

        /// <summary>
        /// Reverses HideDataInputUI on the UI thread. It also restores a minimized window, resets
        /// the bar to its minimum and sets Tag false so Apply starts a new attempt.
        /// </summary>
        private void ShowDataInputUI()
        {
            this.Dispatcher.Invoke(() => {
                this.WindowState = WindowState.Normal;
                cmbIP.Visibility = System.Windows.Visibility.Visible;
                cmbPort.Visibility = System.Windows.Visibility.Visible;
                cmbLogin.Visibility = System.Windows.Visibility.Visible;
                cbxUseNextTime.Visibility = System.Windows.Visibility.Visible;
                lblServerIP.Visibility = System.Windows.Visibility.Visible;
                lblPort_Psw.Visibility = System.Windows.Visibility.Visible;
                lblPsw.Visibility = System.Windows.Visibility.Visible;
                labelPort.Visibility = System.Windows.Visibility.Visible;
                pswPassword.Visibility = System.Windows.Visibility.Visible;
                lblConnecting.Visibility = System.Windows.Visibility.Hidden;
                lblConnecting.Content = String.Empty;
                pgbConnection.Visibility = System.Windows.Visibility.Hidden;
                pgbConnection.Foreground = System.Windows.Media.Brushes.Green;
                pgbConnection.Value = pgbConnection.Minimum;
                progressTimer?.Stop();
                btnApply.Tag = false;
                ChangeCancelingProperty(true);
            });
        }

        /// <summary>
        /// Sets IsCancel, which makes Escape click the Cancel button, 100 ms later on a throwaway
        /// timer. The timer disposes itself in its first Elapsed handler so it fires once. The
        /// change is marshalled through the Dispatcher because Elapsed runs on a thread-pool
        /// thread.
        /// </summary>
        private void ChangeCancelingProperty(bool isCancel)
        {
            System.Timers.Timer delayTimer = new System.Timers.Timer(100);

            delayTimer.Elapsed += delegate (object sender, ElapsedEventArgs e) {
                delayTimer.Dispose();
                this.Dispatcher.Invoke(() => {
                btnCancel.IsCancel = isCancel;
                });
            };
            delayTimer.Start();
        }

        /// <summary>
        /// Adds 1 per tick up to Maximum and recolors the bar past half and past 85 percent. With a
        /// Maximum of 100, orange starts at 51 and red at 86, about 43 seconds after the start.
        /// </summary>
        private void ProgressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(() => {
                if (pgbConnection.Value < pgbConnection.Maximum)
                {
                    pgbConnection.Value += 1;
                }
                if (pgbConnection.Value > pgbConnection.Maximum / 2)
                {
                    pgbConnection.Foreground = System.Windows.Media.Brushes.Orange;
                }
                if (pgbConnection.Value > pgbConnection.Maximum * 0.85)
                {
                    pgbConnection.Foreground = System.Windows.Media.Brushes.Red;
                }
            });
        }

        /// <summary>
        /// Also runs from the constructor with null arguments. In input mode it goes on only when
        /// all four fields are non-empty; otherwise only the log line is added.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            lblConnecting.Foreground = Brushes.Black;
            lblConnecting.FontWeight = FontWeights.Regular;
            lblConnecting.Visibility = Visibility.Collapsed;
            monitorUI.lblErrors.Document.Blocks.Add(new System.Windows.Documents.Paragraph(new Run(Utilities.GetLogMessage("ConnectingToServer"))));

            if (!Convert.ToBoolean(btnApply.Tag))
            {
                serverIP = cmbIP.Text;
                serverPort = cmbPort.Text;
                selectedLogin = cmbLogin.Text;
                password = pswPassword.Password;
                
                if (!string.IsNullOrEmpty(selectedLogin) && !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(serverIP) && !string.IsNullOrEmpty(serverPort))
                {
                    IPAddress serverIPAddress;
                    // Text that is not an IP literal is resolved through DNS. The first IPv4
                    // address outside 169.254 that passes the port probe replaces serverIP, and
                    // the typed name is kept as ServerHostName. If no address passes, serverIP
                    // stays the typed name.
                    if (!IPAddress.TryParse(serverIP, out serverIPAddress))
                    {
                        try
                        {
                            var addresslist = Dns.GetHostEntry(serverIP).AddressList;
                            for (int i = 0; i < addresslist.Length; i++)
                            {
                                if (addresslist[i].AddressFamily == AddressFamily.InterNetwork && !addresslist[i].ToString().StartsWith("169.254."))
                                {
                                    if (CheckIsServerListening(addresslist[i].ToString(), Convert.ToInt32(serverPort)))
                                    {
                                        serverIP = addresslist[i].ToString();
                                        connectionArgs.ServerHostName = cmbIP.Text;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A DNS failure shows its message in red and returns while the inputs
                            // are still visible.
                            lblConnecting.Content = ex.Message;
                            lblConnecting.Visibility = Visibility.Visible;
                            lblConnecting.Foreground = System.Windows.Media.Brushes.Red;
                            lblConnecting.FontWeight = FontWeights.DemiBold;
                            return;
                        }
                    }
                    HideDataInputUI();

                    connectionArgs.Password = password;
                    connectionArgs.SelectedLogin = selectedLogin;
                    connectionArgs.ServerIP = serverIP;
                    connectionArgs.ServerPort = serverPort;
                    // Both handlers are static events. They are removed before being added on
                    // each attempt, in the login-result and connection-error handlers, and on close.
                    MessageHandler.EventLoginResultReceived -= MessageHandler_EventLoginResultReceived;
                    WS_Client.EventConnectionError -= WS_Client_EventConnectionError;
                    MessageHandler.EventLoginResultReceived += MessageHandler_EventLoginResultReceived;
                    WS_Client.EventConnectionError += WS_Client_EventConnectionError;
                    // WS_Client is constructed off the UI thread. Apply is disabled through the
                    // Dispatcher until an error or rejection enables it again. IsBackground keeps
                    // this thread from holding the process open.
                    wsThread =
                        new Thread(new ThreadStart(() =>
                        {
                            this.Dispatcher.Invoke(() => {
                                btnApply.IsEnabled = false;
                            });
                          monitorUI.wsClient = new WS_Client(connectionArgs);
                      }));
                    wsThread.IsBackground = true;
                    wsThread.Start();

                }
            }
            else
            {
                // Tag true means an attempt is running: wait for the client-constructing thread to
                // finish, then restore the inputs.
                wsThread.Join();
                ShowDataInputUI();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes any client and brings back the inputs, without waiting for wsThread as the
            // Apply branch does.
            btnApply.IsEnabled = true;
            monitorUI.wsClient?.Close("Job finished");
            ShowDataInputUI();
        }

        private void cbxUseNextTime_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox choice is saved to settings.xml immediately, independent of any login.
            settings.useLastLogin = Convert.ToBoolean(cbxUseNextTime.IsChecked);
            ObjectToXmlSerialization.SerializeObjSettings("settings.xml", settings);
        }

        private void Connection_Closing(object sender, CancelEventArgs e)
        {
            // Removing the static handlers keeps them from calling into this window after it
            // closes.
            MessageHandler.EventLoginResultReceived -= MessageHandler_EventLoginResultReceived;
            WS_Client.EventConnectionError -= WS_Client_EventConnectionError;
            progressTimer?.Dispose();
        }

        private void LanguageChanged(object sender, EventArgs e)
        {
            var language = App.language;
        }

        /// <summary>
        /// Handles one login answer per attempt: both events are dropped first so later answers or
        /// errors do not reach this attempt.
        /// </summary>
        private void MessageHandler_EventLoginResultReceived(Jlogin loginResult)
        {
            MessageHandler.EventLoginResultReceived -= MessageHandler_EventLoginResultReceived;
            WS_Client.EventConnectionError -= WS_Client_EventConnectionError;
            // On approval, the opened state is raised with the answer, the used values are saved,
            // and the window closes on the UI thread.
            if (loginResult.RESULT.ADICTIONARY.ContainsKey("approved"))
            {
                WS_Client.OnEventConnectionChanged(ConnectionStates.opened, loginResult);
                ArrangeLastLoginUsage(connectionArgs);
                this.Dispatcher.Invoke(() => {
                    Close();
                });

            }
            else
            {
                this.Dispatcher.Invoke(() => {
                    btnApply.IsEnabled = true;
                    // A non-approved answer must hold a "rejected" entry; the dictionary indexer
                    // throws otherwise.
                    string rejectedStr = loginResult.RESULT.ADICTIONARY["rejected"];
                    // Extracts the quoted user name. For "403 User 'bob' x", removing up to the
                    // first apostrophe gives "'bob' x"; cutting at the last apostrophe gives
                    // "'bob"; the trims leave "bob". The message is then rebuilt from two
                    // localized resources.
                    if (rejectedStr.StartsWith("403 User"))
                    {
                        string name = string.Empty;
                        int indexStart = rejectedStr.IndexOf("'");
                        if (indexStart != -1)
                        {
                            name = rejectedStr.Remove(0, indexStart);
                            int indexEnd = name.LastIndexOf("'");
                            if (indexEnd != -1)
                            {
                                name = name.Remove(indexEnd).Trim(new char[] { '\"' }).Trim(new char[] { '\'' });
                            }
                            rejectedStr = Application.Current.FindResource("403 User").ToString() + " '" + name + "' " + Application.Current.FindResource("already controls the system")?.ToString();

                        }
                    }
                    else
                    {
                        // Any other rejection text is itself used as a resource key, and
                        // FindResource throws when no resource has that key.
                        rejectedStr = Application.Current.FindResource(rejectedStr).ToString();
                    }
                    this.WindowState = WindowState.Normal;
                    lblConnecting.Content = rejectedStr;
                    pgbConnection.Background = System.Windows.Media.Brushes.Red;
                    pgbConnection.Foreground = System.Windows.Media.Brushes.Red;
                    pgbConnection.Value = pgbConnection.Maximum;
                    progressTimer?.Stop();
                });


                // The closed state is raised after the UI update, on the thread that delivered the
                // answer.
                WS_Client.OnEventConnectionChanged(ConnectionStates.closed, loginResult);

            }
        }

        /// <summary>
        /// Handles a connection failure. The error code is looked up as a resource key for the
        /// message, and Apply is enabled again so the user can retry.
        /// </summary>
        private void WS_Client_EventConnectionError(string errorCode)
        {
            MessageHandler.EventLoginResultReceived -= MessageHandler_EventLoginResultReceived;
            WS_Client.EventConnectionError -= WS_Client_EventConnectionError;
            this.Dispatcher.Invoke(() => {
                btnApply.IsEnabled = true;
                this.WindowState = WindowState.Normal;
                lblConnecting.Content = Application.Current.FindResource(errorCode).ToString();
                pgbConnection.Foreground = System.Windows.Media.Brushes.Red;
                pgbConnection.Value = pgbConnection.Maximum;
                progressTimer?.Stop();
            });
        }
        
        /// <summary>
        /// Starts an asynchronous connect and waits up to 200 ms for it to signal completion,
        /// returning that wait's result. The socket is closed either way, and any exception yields
        /// false.
        /// </summary>
        private bool CheckIsServerListening(string ipAddress, int port)
        {
            int timeout = 200;
            bool result = false;

            try
            {
                using (var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    var asyncResult = client.BeginConnect(ipAddress, port, null, null);
                    result = asyncResult.AsyncWaitHandle.WaitOne(timeout, true);
                    client.Close();
                }
                return result;
            }
            catch
            {
                return false;
            }
        }
    }
}
