namespace GlobalTypes.Configurations.SIP
{
    using System;
    using System.Net;
    using System.Xml.Serialization;

    /// <summary>
    /// One SIP account as kept in ocmsipaccounts.xml. Server and ProxyServer take "host" or
    /// "host:port"; the call side reads them split into address and port.
    /// </summary>
    public class SipAccount
    {
        public Guid accountID { get; set; }
        public string AccountName { get; set; }
        public bool IsActive { get; set; }
        public string CallerId { get; set; }
        public string Extension { get; set; }
        /// <summary>
        /// The SIP user name, also used as the authentication name.
        /// </summary>
        public string ID { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public string ProxyServer { get; set; }
        /// <summary>
        /// Dialled before every number called through this account.
        /// </summary>
        public string Prefix { get; set; } = string.Empty;
        /// <summary>
        /// The IVR starts when the contact center signals it, not when the call is answered.
        /// </summary>
        public bool IvrStartByCCC { get; set; }
        public bool RegistrationRequired { get; set; }
        public bool RegisterBeforeCall { get; set; }
        public bool MultiChannel { get; set; }
        public int Channels { get; set; } = 1;
        public bool OptionsAllowed { get; set; }
        public int OptionsListenPort { get; set; }
        public TransferMode TransferMode { get; set; }

        /// <summary>
        /// Position of the account in the loaded list; set at start-up.
        /// </summary>
        [XmlIgnore]
        public int AccountIndex { get; set; }

        [XmlIgnore]
        public RegisterStates RegisterState { get; set; } = RegisterStates.UNDEFINED;

        [XmlIgnore]
        public string Id => ID;
        [XmlIgnore]
        public string Ext => Extension;
        [XmlIgnore]
        public bool IsMultichannel => MultiChannel;
        [XmlIgnore]
        public bool IsOptionsAllowed => OptionsAllowed;
        [XmlIgnore]
        public int ListenPort => OptionsListenPort;
        [XmlIgnore]
        public bool WaitSignalToStartIVR => IvrStartByCCC;

        [XmlIgnore]
        public string ServerStrIP => Server;
        [XmlIgnore]
        public IPAddress ServerIP => AddressOf(Server);
        [XmlIgnore]
        public string ProxyStrIP => ProxyServer;
        /// <summary>
        /// Null when no proxy is set or its host cannot be resolved.
        /// </summary>
        [XmlIgnore]
        public IPAddress ProxyIP => AddressOf(ProxyServer);
        [XmlIgnore]
        public int ProxyPort
        {
            get
            {
                string[] parts = (ProxyServer ?? string.Empty).Split(':');
                int port;
                return parts.Length == 2 && int.TryParse(parts[1], out port) ? port : 5060;
            }
        }

        /// <summary>
        /// One line per account for the command line's account list.
        /// </summary>
        [XmlIgnore]
        public string Description =>
            AccountName + " [" + accountID + "] " + ID + (string.IsNullOrEmpty(Extension) ? "" : " ext. " + Extension) + " @ " + Server +
            (string.IsNullOrEmpty(ProxyServer) ? "" : " via " + ProxyServer) + (IsActive ? " active" : " inactive") + " " + RegisterState + "\r\n";

        /// <summary>
        /// An account can be saved when it has a name, a user ID and a server, and its ports and
        /// channel count are in range.
        /// </summary>
        public bool Validate()
        {
            if (string.IsNullOrWhiteSpace(AccountName) || string.IsNullOrWhiteSpace(ID) || string.IsNullOrWhiteSpace(Server))
                return false;
            if (OptionsAllowed && (OptionsListenPort < 0 || OptionsListenPort > 65535))
                return false;
            if (MultiChannel && Channels < 1)
                return false;
            return true;
        }

        private static IPAddress AddressOf(string hostAndPort)
        {
            if (string.IsNullOrWhiteSpace(hostAndPort))
                return null;
            string host = hostAndPort.Split(':')[0].Trim();
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
                return address;
            try
            {
                foreach (IPAddress a in Dns.GetHostAddresses(host))
                    if (a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        return a;
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
