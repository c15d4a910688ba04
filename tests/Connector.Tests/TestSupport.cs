using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations.SIP;
using Xunit;

// The program keeps its state in statics (console, accounts, monitors, time delta) and in its
// own folder, so these tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Connector.Tests
{
    /// <summary>
    /// The test output folder is the program folder. settings.xml is pointed at a link on this
    /// machine, and ocmsipaccounts.xml holds one account with extension 101 whose IVR waits for the
    /// link's signal; both files are put back afterwards.
    /// </summary>
    internal sealed class ProgramFolder : IDisposable
    {
        private readonly string settingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml");
        private readonly string accountsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ocmsipaccounts.xml");
        private readonly string originalSettings;
        private readonly string originalAccounts;

        public ProgramFolder(bool integrationServer, int linkPort, int cstaStatusTickTime = 120000)
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            originalSettings = File.ReadAllText(settingsPath);
            originalAccounts = File.Exists(accountsPath) ? File.ReadAllText(accountsPath) : null;

            Settings settings = (Settings)XmlObjectSerialization.DeserializeObjSettings("settings.xml", typeof(Settings));
            settings.IsBralerioUsed = integrationServer;
            settings.SrvIP = "127.0.0.1";
            settings.SrvPort = linkPort;
            settings.Port = FreeTcpPort();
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
                Server = "127.0.0.1",
                IvrStartByCCC = true
            };
            XmlObjectSerialization.SerializeObjSettings("ocmsipaccounts.xml", new List<SipAccount> { account });
        }

        public void Dispose()
        {
            File.WriteAllText(settingsPath, originalSettings);
            if (originalAccounts != null)
                File.WriteAllText(accountsPath, originalAccounts);
            else
                File.Delete(accountsPath);
        }

        public static int FreeTcpPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// The program's local console: lines typed by the test and everything the program writes.
    /// </summary>
    internal sealed class ConsoleCapture : IDisposable
    {
        private readonly TextWriter oldOut = Console.Out;
        private readonly TextReader oldIn = Console.In;
        private readonly LockedWriter writer = new LockedWriter();
        private readonly TypedInput input = new TypedInput();

        public ConsoleCapture()
        {
            Console.SetIn(input);
            Console.SetOut(writer);
        }

        public string Text => writer.Text;

        public void Type(string line)
        {
            input.Lines.Add(line);
        }

        public bool WaitFor(string text, int timeoutMs)
        {
            return Wait.Until(() => Text.Contains(text), timeoutMs);
        }

        public void Dispose()
        {
            input.Lines.CompleteAdding();
            Console.SetOut(oldOut);
            Console.SetIn(oldIn);
        }

        private sealed class TypedInput : TextReader
        {
            public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();

            public override string ReadLine()
            {
                string line;
                return Lines.TryTake(out line, Timeout.Infinite) ? line : null;
            }
        }

        private sealed class LockedWriter : TextWriter
        {
            private readonly StringBuilder sb = new StringBuilder();

            public override Encoding Encoding => Encoding.UTF8;

            public string Text
            {
                get { lock (sb) return sb.ToString(); }
            }

            public override void Write(char value)
            {
                lock (sb) sb.Append(value);
            }

            public override void Write(string value)
            {
                lock (sb) sb.Append(value);
            }
        }
    }

    internal static class Wait
    {
        // The links run on timers and threads: a loaded or 2-core machine may take a few times the nominal wait.
        public static bool Until(Func<bool> condition, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs * 4);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
