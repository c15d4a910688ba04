using System;
using System.Collections.Generic;
using System.IO;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations.SIP;
using Shared;

namespace Connector.Tests
{
    /// <summary>
    /// The program folder with settings.xml pointed at a link on this machine, and ocmsipaccounts.xml
    /// holding one account with extension 101 whose IVR waits for the link's signal; both files are
    /// put back afterwards. The links run on timers and threads: a loaded or 2-core machine may take a
    /// few times the nominal wait, so the tests wait four times it.
    /// </summary>
    internal sealed class LinkFolder : ProgramFolder
    {
        private readonly string accountsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ocmsipaccounts.xml");
        private readonly string originalAccounts;

        /// <param name="sipServer">the account's SIP server, e.g. a sipp peer's "127.0.0.1:port"</param>
        public LinkFolder(bool integrationServer, int linkPort, int cstaStatusTickTime = 120000, string sipServer = "127.0.0.1")
        {
            originalAccounts = File.Exists(accountsPath) ? File.ReadAllText(accountsPath) : null;

            Settings settings = (Settings)XmlObjectSerialization.DeserializeObjSettings("settings.xml", typeof(Settings));
            settings.IsBralerioUsed = integrationServer;
            settings.SrvIP = "127.0.0.1";
            settings.SrvPort = linkPort;
            settings.LogLevel = 3;
            settings.CstaStatusTickTime = cstaStatusTickTime;
            XmlObjectSerialization.SerializeObjSettings("settings.xml", settings);

            SipAccount account = new SipAccount
            {
                accountID = Guid.NewGuid(),
                AccountName = "cm101",
                IsActive = true,
                Extension = "101",
                ID = "101",
                Password = "101",
                Server = sipServer,
                IvrStartByCCC = true
            };
            XmlObjectSerialization.SerializeObjSettings("ocmsipaccounts.xml", new List<SipAccount> { account });
        }

        public override void Dispose()
        {
            base.Dispose();
            if (originalAccounts != null)
                File.WriteAllText(accountsPath, originalAccounts);
            else
                File.Delete(accountsPath);
        }
    }
}
