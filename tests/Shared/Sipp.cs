using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace Shared
{
    /// <summary>
    /// The sipp peer (Debian sip-tester) on 127.0.0.1 running one of the scenarios in stubs/sipp,
    /// with its messages traced to a file.
    /// </summary>
    internal sealed class Sipp : IDisposable
    {
        private static int nextPort = 20000 + Process.GetCurrentProcess().Id % 1000 * 10;
        private readonly Process process;
        private readonly string log;
        public readonly int Port;

        /// <param name="arguments">more sipp arguments, e.g. "-key rtp_sink 5000"</param>
        /// <param name="calls">the calls sipp takes before it ends</param>
        public Sipp(string scenario, string arguments = "", int calls = 1)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "SyroNix.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            Port = FreeUdpPort();
            int mediaPort = FreeUdpPort();
            log = Path.Combine(Path.GetTempPath(), "sipp-" + Path.GetFileNameWithoutExtension(scenario) + "-" + Port + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".log");
            ProcessStartInfo start = new ProcessStartInfo("sipp",
                "-sf " + Path.Combine(root, "stubs", "sipp", scenario) + " -i 127.0.0.1 -p " + Port + " -mp " + mediaPort +
                " -m " + calls + " -nostdin -timeout 60s -trace_msg -message_file " + log + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) File.AppendAllText(log + ".err", e.Data + "\n"); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Wait.Until(() => process.HasExited || IsBound(Port), 3000);
        }

        /// <summary>
        /// A free UDP port below the ephemeral range, so that no socket bound to port 0 takes it
        /// before sipp binds it.
        /// </summary>
        private static int FreeUdpPort()
        {
            while (true)
            {
                int port = Interlocked.Increment(ref nextPort);
                try
                {
                    using (new UdpClient(new IPEndPoint(IPAddress.Loopback, port)))
                        return port;
                }
                catch (SocketException)
                {
                }
            }
        }

        /// <summary>
        /// Whether a UDP socket is bound to the port on 127.0.0.1, read from /proc/net/udp so that
        /// looking does not take the port itself.
        /// </summary>
        private static bool IsBound(int port)
        {
            string local = "0100007F:" + port.ToString("X4");
            return File.ReadAllLines("/proc/net/udp").Any(line => line.Contains(" " + local + " "));
        }

        /// <summary>
        /// True when sipp ran its scenario through for every call.
        /// </summary>
        public bool Completed(int milliseconds)
        {
            return process.WaitForExit(milliseconds) && process.ExitCode == 0;
        }

        public string Messages
        {
            get
            {
                if (!File.Exists(log))
                    return string.Empty;
                using (FileStream stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The messages sipp received, in order.
        /// </summary>
        public string[] Received
        {
            get { return Regex.Split(Messages, "-{20,}").Where(m => m.Contains("message received")).ToArray(); }
        }

        /// <summary>
        /// The numbers dialled, in the order the INVITEs came.
        /// </summary>
        public List<string> Dialled => Sent("INVITE");

        /// <summary>
        /// The numbers that requests of this method went to, in the order they came.
        /// </summary>
        public List<string> Sent(string method)
        {
            return Regex.Matches(Messages, "^" + method + " sip:([^@]+)@", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit(2000);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
