/*
 * Exercises the service core. The built program runs in console mode, the remote TCP console quits
 * while the local console reads on, numbers become Romanian words, timer commands drive the packet
 * timer, an edited settings file is reloaded, and Dispose stops the core. Each test that builds a
 * Core opens a ProgramFolder and a ConsoleCapture, and disposes the core before those go.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using GlobalTypes.Extensions;
using Shared;
using SyroNix.CLI;
using Xunit;

namespace SyroNix.Tests
{
    public class CoreTests
    {
        public CoreTests()
        {
            // Fixes the thread's culture so that numbers formatted during a test do not follow the
            // machine's regional settings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void ConsoleModeStartsUnlicensedRunsTypedCommandsAndQuits()
        {
            using (new ProgramFolder())
            {
                // Runs the built SyroNix.exe under mono with the console argument; the path is
                // quoted so a space in the output folder does not split it.
                ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyroNix.exe") + "\" console")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    StandardOutputEncoding = Encoding.UTF8
                };
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                StringBuilder output = new StringBuilder();
                using (Process program = Process.Start(start))
                {
                    // OutputDataReceived runs on another thread, so the appends and the snapshots
                    // taken by text() share a lock on the builder.
                    program.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                    program.BeginOutputReadLine();
                    Func<string> text = () => { lock (output) return output.ToString(); };
                    try
                    {
                        // Typing starts only after Ready. appears, within 30 seconds; each failed
                        // wait shows the output gathered so far.
                        Assert.True(Wait.Until(() => text().Contains("Ready."), 30000), text());
                        program.StandardInput.Write("HELP\nTEST ROM\n21\nn\nGET LIC\nNO SUCH COMMAND\n");
                        program.StandardInput.Flush();
                        Assert.True(Wait.Until(() => text().Contains("Unknown command: NO SUCH COMMAND"), 20000), text());
                        program.StandardInput.Write("QUIT\n");
                        program.StandardInput.Flush();
                        Assert.True(program.WaitForExit(20000), text());
                        Assert.Equal(0, program.ExitCode);
                    }
                    finally
                    {
                        // Killing it here keeps a failed assertion from leaving the program
                        // running.
                        if (!program.HasExited) program.Kill();
                    }

                    string all = text();
                    // The output must also show the words for 21 and LNF.
                    Assert.Contains("License Not Found", all);
                    Assert.Contains("QUEUE OPEN", all);
                    Assert.Contains("douăzeci și unu", all);
                    Assert.Contains("LNF", all);
                    Assert.Contains("Stopping...", all);
                }
            }
        }

        [Fact]
        public void RemoteQuitEndsTheRemoteSessionAndTheLocalConsoleReadsOn()
        {
            using (new ProgramFolder())
            using (ConsoleCapture console = new ConsoleCapture())
            {
                Core core = new Core("", false, false);
                try
                {
                    // ProtocolDriver connects to the core's static TCP console, and the test waits
                    // until that console reports the remote session before sending QUIT.
                    using (ProtocolDriver remote = ProtocolDriver.Connect(Starter.tcpConsole))
                    {
                        Assert.True(Wait.Until(() => Starter.tcpConsole.RemoteConnected, 10000));
                        remote.Send("QUIT");
                        Assert.True(Wait.Until(() => !Starter.tcpConsole.RemoteConnected, 10000), console.Text);
                    }
                    // Only output after this point is searched, so LNF must come from the GET LIC
                    // typed next.
                    int from = console.Length;
                    console.Type("GET LIC");
                    Assert.True(Wait.Until(() => console.Text.Substring(from).Contains("LNF"), 10000), console.Text);
                }
                finally
                {
                    core.Dispose();
                }
            }
        }

        [Fact]
        public void RomanianWordsFollowGenderAndDeRules()
        {
            // Checks feminine forms before mii and milioane, de after twenty and above, singular
            // leu and ban, and digit-by-digit decimals after virgulă; true adds lei and bani.
            Assert.Equal("zero", Conversie.ConversieNumarDouble(0, false));
            Assert.Equal("douăsprezece mii", Conversie.ConversieNumarIntreg(12000));
            Assert.Equal("douăzeci și una de mii trei sute doi", Conversie.ConversieNumarIntreg(21302));
            Assert.Equal("două milioane", Conversie.ConversieNumarIntreg(2000000));
            Assert.Equal("o sută de lei", Conversie.ConversieNumarDouble(100, true));
            Assert.Equal("un leu și un ban", Conversie.ConversieNumarDouble(1.01, true));
            Assert.Equal("o mie unu lei și cincizeci de bani", Conversie.ConversieNumarDouble(1001.5, true));
            Assert.Equal("minus cinci virgulă zero cinci", Conversie.ConversieNumarDouble(-5.05, false));
        }

        [Fact]
        public void PacketTimerTicksWhileStartedFromTheCommandLine()
        {
            using (new ProgramFolder())
            using (ConsoleCapture console = new ConsoleCapture(""))
            {
                Core core = new Core("", true, false);
                int ticks = 0;
                // The event is static, so the handler is removed in finally; Count uses
                // Interlocked because ticks may arrive on another thread.
                GlobalEvents.EventPacketTimerTick += Count;
                try
                {
                    Assert.True(Commander.Command("HR TIMER START", core));
                    Assert.True(Commander.Command("HR TIMER GET STATE", core));
                    Assert.Contains("Packet timer is running", console.Text);
                    Assert.True(Wait.Until(() => ticks >= 5, 2000));

                    Assert.True(Commander.Command("HR TIMER STOP", core));
                    // No tick may arrive in the 200 ms after STOP.
                    int stoppedAt = ticks;
                    Thread.Sleep(200);
                    Assert.Equal(stoppedAt, ticks);
                    Assert.False(core.queueManager.highResolutionTimer.IsRunning);
                }
                finally
                {
                    GlobalEvents.EventPacketTimerTick -= Count;
                    core.Dispose();
                }

                void Count(object sender, HighResolutionTimerElapsedEventArgs e)
                {
                    Interlocked.Increment(ref ticks);
                }
            }
        }

        [Fact]
        public void ChangedSettingsFileIsReloadedWithTheLicensedLimits()
        {
            using (ProgramFolder folder = new ProgramFolder())
            using (new ConsoleCapture(""))
            {
                Core core = new Core("", true, false);
                try
                {
                    Assert.Equal(1, core.settings.LogLevel);
                    // The watcher must pick up the edited file within 10 seconds.
                    folder.EditSettings("<LogLevel>1</LogLevel>", "<LogLevel>3</LogLevel>");
                    Assert.True(Wait.Until(() => core.settings.LogLevel == 3, 10000));
                    // The file holds no licensed values: the reloaded settings get the licence's again.
                    Assert.Equal(0, core.settings.ocm);
                }
                finally
                {
                    core.Dispose();
                }
            }
        }

        [Fact]
        public void DisposeStopsConsoleWebServerAndWatchers()
        {
            using (ProgramFolder folder = new ProgramFolder())
            using (ConsoleCapture console = new ConsoleCapture(""))
            {
                Core core = new Core("", false, false);
                // Connecting proves the web server listens on the folder's port before Dispose.
                using (new TcpClient("127.0.0.1", folder.WebPort))
                {
                }

                core.Dispose();

                Assert.Null(Starter.tcpConsole);
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", folder.WebPort));
                // After Dispose an edit to the settings file must not be reloaded; with nothing to
                // poll for, the test sleeps 1.5 seconds and checks that LogLevel stayed 1.
                folder.EditSettings("<LogLevel>1</LogLevel>", "<LogLevel>3</LogLevel>");
                Thread.Sleep(1500);
                Assert.Equal(1, core.settings.LogLevel);
            }
        }
    }
}
