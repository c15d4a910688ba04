using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// The program keeps its state in statics (console, licence checker, accounts) and in its own
// folder, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyroNix.Tests
{
    /// <summary>
    /// The test output folder is the program folder: it holds the shipped settings.xml,
    /// ocmusers.xml and ocmsipaccounts.xml. The web server is moved to a free port, and
    /// settings.xml is put back afterwards.
    /// </summary>
    internal sealed class ProgramFolder : IDisposable
    {
        private readonly string settingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml");
        private readonly string original;

        public int WebPort { get; }

        public ProgramFolder()
        {
            original = File.ReadAllText(settingsPath);
            WebPort = FreeTcpPort();
            File.WriteAllText(settingsPath, original.Replace("<Port>8022</Port>", "<Port>" + WebPort + "</Port>"));
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        public void EditSettings(string oldText, string newText)
        {
            File.WriteAllText(settingsPath, File.ReadAllText(settingsPath).Replace(oldText, newText));
        }

        public void Dispose()
        {
            File.WriteAllText(settingsPath, original);
        }

        private static int FreeTcpPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// Typed input for the console and everything the program writes to it.
    /// </summary>
    internal sealed class ConsoleCapture : IDisposable
    {
        private readonly TextWriter oldOut = Console.Out;
        private readonly TextReader oldIn = Console.In;
        private readonly LockedWriter writer = new LockedWriter();

        public ConsoleCapture(string input)
        {
            Console.SetIn(new StringReader(input));
            Console.SetOut(writer);
        }

        public string Text => writer.Text;

        public bool WaitFor(string text, int timeoutMs)
        {
            return Wait.Until(() => Text.Contains(text), timeoutMs);
        }

        public void Dispose()
        {
            Console.SetOut(oldOut);
            Console.SetIn(oldIn);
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
        public static bool Until(Func<bool> condition, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
