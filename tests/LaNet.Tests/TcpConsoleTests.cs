/*
 * Drives the TcpConsole remote console over real sockets, through a TcpConsoleClient.exe started
 * under mono and through a ProtocolDriver for lower-level cases. The tests cover discovery and
 * connecting, a command line travelling to the server, console output travelling back, heartbeats
 * keeping or dropping a session, the UDP goodbye that ends one, and two consoles in one process.
 * Each test takes its ports from FreePortPair and calls Stop in finally, so the ports are released
 * even when an assertion fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Shared;
using Xunit;
using LaNet.TCP.TcpConsole;

namespace LaNet.Tests
{
    /// <summary>
    /// TcpConsole is one console per process, so its tests run one after another in this class.
    /// </summary>
    public class TcpConsoleTests
    {
        /// <summary>
        /// Upper bound for each poll or wait in this class; the SpinUntil calls return as soon as
        /// their condition holds.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        [Fact]
        public void RealClientFindsServerSendsCommandAndGetsReply()
        {
            NetworkInterface[] cards = NetworkInterface.GetAllNetworkInterfaces();
            // The index found here is sent to the client as its NIC choice, so it counts cards in
            // the same NetworkInterface array; -1 means no card qualifies.
            int nicNumber = Array.FindIndex(cards, n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork));
            // The IPv4 address of that card is the address the client is told to connect to with
            // "cnct".
            IPAddress nic = nicNumber < 0 ? null : cards[nicNumber].GetIPProperties().UnicastAddresses
                .Select(a => a.Address)
                .First(a => a.AddressFamily == AddressFamily.InterNetwork);
            Assert.True(nic != null, "the client lists only non-loopback IPv4 addresses; this host has none");

            // FreePortPair makes sure that both this port and the port 50 above it are free when
            // the console starts.
            TcpConsole tc = new TcpConsole("LaNetTest", false, 30000, FreePortPair(), 500);
            ClientProcess client = null;
            try
            {
                client = new ClientProcess();
                // Each Send follows a WaitFor on the prompt it answers, so input never reaches the
                // client before it asks; the first two prompts get an empty line.
                client.WaitFor("Enter code page identifier");
                client.Send("");
                client.WaitFor("Select color");
                client.Send("");
                client.WaitFor("Select NIC to start");
                // The answer is the NIC number printed next to the card.
                client.Send(nicNumber.ToString());
                // The client shows the first server that answers (others on this host may answer
                // first); ours has opened its port on the discovery either way.
                client.WaitFor("Available server: ");
                // The connect command joins the card's address with TcpPort, the port this console
                // listens on.
                client.WaitFor("cnct[or -c]");
                client.Send("cnct " + nic + " " + tc.TcpPort);
                Assert.True(SpinWait.SpinUntil(() => tc.RemoteConnected, Wait), "no session. Client:\r\n" + client.Output);

                client.Send("help");
                // ReadLine runs on a worker task, so a line that never arrives times out after
                // Wait instead of blocking the test.
                Task<string> line = Task.Run(() => TcpConsole.ReadLine());
                Assert.True(line.Wait(Wait), "no command line arrived. Client:\r\n" + client.Output);
                Assert.Equal("help", line.Result);

                TcpConsole.WriteLine("reply one");
                TcpConsole.WriteLine("reply two");
                // ClientProcess appends "\r\n" after each line it receives, so this passes only if
                // the two replies arrive as consecutive lines with nothing between them.
                client.WaitFor("reply one\r\nreply two");

                // Output keeps flowing across several heartbeats; a heartbeat mixed into it would be
                // printed and left unanswered, and the server would drop the session.
                for (int i = 0; i < 60; i++)
                {
                    // 60 lines sent 50 ms apart keep output flowing for about three seconds.
                    TcpConsole.WriteLine("tick " + i);
                    Thread.Sleep(50);
                }
                client.WaitFor("tick 59");
                Assert.True(tc.RemoteConnected, "the session was dropped: heartbeats not answered");
                Assert.DoesNotContain("__HEARTBEAT", client.Output);

                // "close" typed in the client ends the session from the client's side; the console
                // is expected to notice and set RemoteConnected to false.
                client.Send("close");
                Assert.True(SpinWait.SpinUntil(() => !tc.RemoteConnected, Wait), "close did not end the session");
            }
            finally
            {
                client?.Dispose();
                tc.Stop();
            }
        }

        [Fact]
        public void SessionWithoutHeartbeatAnswerIsDropped()
        {
            // ProtocolDriver connects but answers nothing, so the first output it reads is
            // expected to be a heartbeat, and the unanswered session is expected to be dropped
            // within Wait.
            TcpConsole tc = new TcpConsole("LaNetTest", false, 5000, FreePortPair(), 300);
            try
            {
                using (ProtocolDriver driver = ProtocolDriver.Connect(tc))
                {
                    Assert.True(SpinWait.SpinUntil(() => tc.RemoteConnected, Wait));
                    Assert.Equal("__HEARTBEAT", driver.ReadOutput());
                    Assert.True(SpinWait.SpinUntil(() => !tc.RemoteConnected, Wait), "an unanswered session stayed open");
                }
            }
            finally
            {
                tc.Stop();
            }
        }

        [Fact]
        public void GoodbyeBroadcastForOurPortEndsSession()
        {
            TcpConsole tc = new TcpConsole("LaNetTest", false, 5000, FreePortPair(), 10000);
            try
            {
                using (ProtocolDriver driver = ProtocolDriver.Connect(tc))
                {
                    Assert.True(SpinWait.SpinUntil(() => tc.RemoteConnected, Wait));
                    // TcpPort + 1 plays another server's port. The goodbye names a port, and only
                    // a goodbye naming this console's own port may end the session.
                    driver.SendUdp("Remote Console Closed:" + (tc.TcpPort + 1));
                    // A fixed pause is used because the check here is that nothing happens:
                    // RemoteConnected must still be true after 300 ms.
                    Thread.Sleep(300);
                    Assert.True(tc.RemoteConnected, "a goodbye for another server ended the session");
                    driver.SendUdp("Remote Console Closed:" + tc.TcpPort);
                    Assert.True(SpinWait.SpinUntil(() => !tc.RemoteConnected, Wait), "the goodbye did not end the session");
                }
            }
            finally
            {
                tc.Stop();
            }
        }

        [Fact]
        public void TwoServersOnOneHostAnswerDiscoveryOnTheirOwnPorts()
        {
            // Two consoles in one process must bind different UDP ports for discovery, which the
            // first assertion checks.
            TcpConsole first = new TcpConsole("LaNetTest", false, 5000, FreePortPair(), 10000);
            TcpConsole second = new TcpConsole("LaNetTest", false, 5000, FreePortPair(), 10000);
            try
            {
                Assert.NotEqual(first.UdpPort, second.UdpPort);
                using (ProtocolDriver toFirst = ProtocolDriver.Connect(first))
                using (ProtocolDriver toSecond = ProtocolDriver.Connect(second))
                {
                    Assert.Equal(new[] { "LaNetTest", "127.0.0.1", first.TcpPort.ToString(), "5000" }, toFirst.Answer);
                    Assert.Equal(new[] { "LaNetTest", "127.0.0.1", second.TcpPort.ToString(), "5000" }, toSecond.Answer);
                    Assert.True(SpinWait.SpinUntil(() => first.RemoteConnected && second.RemoteConnected, Wait));
                    // The second one made is the one the static methods use.
                    toSecond.Send("GET LIC");
                    Task<string> line = Task.Run(() => TcpConsole.ReadLine());
                    Assert.True(line.Wait(Wait), "no command line arrived");
                    Assert.Equal("GET LIC", line.Result);
                }
            }
            finally
            {
                // The consoles are stopped in the reverse order of creation.
                second.Stop();
                first.Stop();
            }
        }

        /// <summary>
        /// A TCP port p with p and p + 50 (the client's back-channel) free on this host.
        /// </summary>
        private static int FreePortPair()
        {
            // An OS-chosen port is tried up to 50 times before giving up.
            for (int attempt = 0; attempt < 50; attempt++)
            {
                // Port 0 lets the OS pick a free port; the listener is stopped at once, and only
                // the number is kept.
                TcpListener probe = new TcpListener(IPAddress.Any, 0);
                probe.Start();
                int p = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // If port + 50 would pass 65535 there is no room for the back-channel port, so
                // another port is drawn.
                if (p + 50 > 65535) continue;
                try
                {
                    // Binding port + 50 and releasing it shows that this port is free as well; a
                    // SocketException means it is taken, and the loop draws again.
                    TcpListener back = new TcpListener(IPAddress.Any, p + 50);
                    back.Start();
                    back.Stop();
                    return p;
                }
                catch (SocketException)
                {
                }
            }
            // Reached only when all 50 draws have failed.
            throw new InvalidOperationException("no free port pair");
        }

        /// <summary>
        /// TcpConsoleClient under mono, in its own working folder, with stdin/stdout redirected.
        /// </summary>
        private sealed class ClientProcess : IDisposable
        {
            private readonly Process process;
            /// <summary>
            /// Collects both stdout and stderr of the client. The Process events fill it on other
            /// threads, so every read and write takes the lock on it.
            /// </summary>
            private readonly StringBuilder output = new StringBuilder();
            private readonly string folder;

            public ClientProcess()
            {
                // Each client gets a fresh temporary folder as its working directory, so the files
                // it writes stay apart from other runs and are deleted in Dispose.
                folder = Path.Combine(Path.GetTempPath(), "lanet-tcpconsole-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                // The executable is taken from the test's base directory and quoted, so a path
                // with spaces stays one argument to mono.
                ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TcpConsoleClient.exe") + "\"")
                {
                    WorkingDirectory = folder,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8
                };
                process = new Process { StartInfo = psi };
                // e.Data is null when the stream closes; that case adds nothing.
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Append(e.Data).Append("\r\n"); };
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Append(e.Data).Append("\r\n"); };
                process.Start();
                // Asynchronous reading has to begin after Start; without these calls the handlers
                // above never fire.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            public string Output
            {
                // Returns a snapshot taken under the same lock the handlers use.
                get { lock (output) return output.ToString(); }
            }

            public void Send(string line)
            {
                process.StandardInput.WriteLine(line);
                // Flush sends the line to the client at once instead of leaving it in the writer's
                // buffer.
                process.StandardInput.Flush();
            }

            public void WaitFor(string text)
            {
                // The failure message carries the whole client output, so a timeout shows what the
                // client printed instead.
                Assert.True(SpinWait.SpinUntil(() => Output.Contains(text), Wait), "client did not show \"" + text + "\". Output:\r\n" + Output);
            }

            public void Dispose()
            {
                // The client gets 3 s to exit and is then killed; errors here are ignored so that
                // cleanup goes on.
                try { if (!process.WaitForExit(3000)) process.Kill(); } catch { }
                process.Dispose();
                // Errors while deleting the folder are ignored as well.
                try { Directory.Delete(folder, true); } catch { }
            }
        }
    }
}
