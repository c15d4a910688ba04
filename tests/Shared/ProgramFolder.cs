using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

// The programs keep their state in statics (console, licence checker, accounts, web connections, events)
// and in their own folder, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shared
{
    /// <summary>
    /// The test output folder is the program folder: it holds the shipped settings.xml,
    /// ocmusers.xml and ocmsipaccounts.xml. The web server is moved to a free port, and
    /// settings.xml is put back afterwards.
    /// </summary>
    internal class ProgramFolder : IDisposable
    {
        public static readonly string SettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml");
        private readonly string original;

        public int WebPort { get; }

        public ProgramFolder()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            original = File.ReadAllText(SettingsPath);
            WebPort = FreeTcpPort();
            EditSettings("<Port>8022</Port>", "<Port>" + WebPort + "</Port>");
        }

        public void EditSettings(string oldText, string newText)
        {
            File.WriteAllText(SettingsPath, File.ReadAllText(SettingsPath).Replace(oldText, newText));
        }

        public virtual void Dispose()
        {
            File.WriteAllText(SettingsPath, original);
        }

        public static int FreeTcpPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A program's own folder (AppDomain.BaseDirectory) ends with a separator, and its code adds names straight
        /// to it (BaseDirectory + "Scenarios"); the test runner's domain names the same folder without one, so it is
        /// given the program's form (Mono keeps the setup behind SetupInformationNoCopy). Call it before the test
        /// method is compiled (compiling it may already set the core's statics, such as Core.WebRoot).
        /// </summary>
        public static void Use()
        {
            AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain)
                .GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(AppDomain.CurrentDomain);
            if (!setup.ApplicationBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                setup.ApplicationBase += Path.DirectorySeparatorChar;
            }
        }
    }
}
