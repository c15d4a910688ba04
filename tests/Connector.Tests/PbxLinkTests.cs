using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CSTAHandler;
using GlobalTypes.AppData;
using GlobalTypes.Call;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.IVR;
using GlobalTypes.Integration;
using NAudio.Wave;
using Shared;
using SyroNix;
using Xunit;

namespace Connector.Tests
{
    /// <summary>
    /// SyroNix's PBX worker, started by the core from the settings, against the PBX stand-in
    /// (devices 100-199).
    /// </summary>
    public class PbxLinkTests
    {
        public PbxLinkTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Monitors of the cores of earlier tests.
            PBXWorker.MOList.Clear();
        }

        private static bool Monitored(string device)
        {
            // Enumeration walks a snapshot; ToList read the count and copied apart, racing the monitors being added.
            return PBXWorker.MOList.Any(m => m.DirectoryNumber == device);
        }

        /// <summary>
        /// Waits for the link, grants one channel behind the licence check and waits until the
        /// call manager's extension 101 is monitored.
        /// </summary>
        private static void ActivateOneCallManagerOnTheLink(Core core, ConsoleCapture console)
        {
            Assert.True(Wait.Until(() => core.PbxWorker.pbxHandler != null && core.PbxWorker.pbxHandler.IsConnected, 40000), console.Text);
            core.settings.ocm = 1;
            core.SetActiveCallManagers(1);
            Assert.True(Wait.Until(() => Monitored("101"), 40000), console.Text);
        }

        [Fact]
        public void WorkerMonitorsTheCallManagersExtensionAndMatchesItsCall()
        {
            PbxStandIn.PbxStandIn pbx = new PbxStandIn.PbxStandIn(100, 199, 60, null);
            int port = pbx.Start(0);
            using (new LinkFolder(false, port))
            using (ConsoleCapture console = new ConsoleCapture())
            {
                RegistrationData.timeDelta = TimeSpan.FromHours(5);
                Core core = new Core("", false, false);
                try
                {
                    // Connected: the delta to the PBX's clock is taken. The PBX sends its time in whole
                    // seconds, so the delta holds the dropped fraction plus the round trip: 0 to under 2 s.
                    Assert.True(Wait.Until(() => RegistrationData.timeDelta >= TimeSpan.Zero && RegistrationData.timeDelta < TimeSpan.FromSeconds(2), 40000), console.Text);
                    Assert.True(core.PbxWorker.pbxHandler.IsConnected);

                    // Behind the licence check: the test grants one channel itself.
                    core.settings.ocm = 1;
                    Assert.Equal(1, core.SetActiveCallManagers(1));
                    Assert.True(Wait.Until(() => Monitored("101"), 40000), console.Text);

                    // What the call manager records when its call to 102 starts; the PBX then
                    // reports the call originated at 101.
                    CallManager.CallManager cm = core.ActiveCallManagers[0];
                    cm.cstaSynchroData = new CstaSynchroData(-1, "101", "102", cm.AccountID, DateTime.Now, string.Empty);
                    ConnectionID call = new MakeCall(new DeviceObject("101"), new DeviceObject("102"), core.PbxWorker.pbxHandler.ch).MakeMakeCall();
                    Assert.NotNull(call);
                    Assert.True(Wait.Until(() => cm.cstaSynchroData.CallID == call.CallID.CallId, 20000), console.Text);

                    console.Type("GET SYNCHRO REQUESTS");
                    console.Type("GET TIME DELTA");
                    Assert.True(console.WaitFor("Time delta between this machine and PBX is: " + RegistrationData.timeDelta, 20000), console.Text);
                    Assert.Contains("Request:\n\t101\n\t102\n\t" + call.CallID.CallId + "\n\tActive: True", console.Text.Replace("\r\n", "\n"));
                }
                finally
                {
                    core.Dispose();
                    pbx.Stop();
                }
            }
        }

        [Fact]
        public void EstablishedCallReachesTheMatchingCallManagersSynchroDataProvider()
        {
            // The called device answers 300 ms after ringing.
            PbxStandIn.PbxStandIn pbx = new PbxStandIn.PbxStandIn(100, 199, 60, null, 300);
            int port = pbx.Start(0);
            using (new LinkFolder(false, port))
            using (ConsoleCapture console = new ConsoleCapture())
            {
                Core core = new Core("", false, false);
                try
                {
                    ActivateOneCallManagerOnTheLink(core, console);

                    // The call manager's own handler goes on to its running queue item and IVR, which
                    // this test has none of, so the test listens on the provider in its place.
                    CallManager.CallManager cm = core.ActiveCallManagers[0];
                    bool established = false;
                    cm.cstaSynchroDataProvider = new CstaSynchroDataProvider();
                    cm.cstaSynchroDataProvider.EventEstablished += () => established = true;
                    cm.cstaSynchroData = new CstaSynchroData(-1, "101", "102", cm.AccountID, DateTime.Now, string.Empty);
                    ConnectionID call = new MakeCall(new DeviceObject("101"), new DeviceObject("102"), core.PbxWorker.pbxHandler.ch).MakeMakeCall();

                    // Matched by the call id the originated event gave it, then deactivated.
                    Assert.True(Wait.Until(() => established && cm.cstaSynchroData.MarkedToDelete, 40000), console.Text);
                    Assert.Equal(call.CallID.CallId, cm.cstaSynchroData.CallID);
                }
                finally
                {
                    core.Dispose();
                    pbx.Stop();
                }
            }
        }

        [Fact]
        public void CallMadeByAnotherPbxClientStartsTheWaitingIvr()
        {
            // The called device answers 300 ms after ringing.
            PbxStandIn.PbxStandIn pbx = new PbxStandIn.PbxStandIn(100, 199, 60, null, 300);
            int port = pbx.Start(0);
            using (Sipp sipp = new Sipp("uas_answer.xml"))
            using (new LinkFolder(false, port, sipServer: "127.0.0.1:" + sipp.Port))
            using (ConsoleCapture console = new ConsoleCapture())
            {
                Core core = new Core("", false, false);
                PBXHandler phone = new PBXHandler("127.0.0.1", port);
                try
                {
                    ActivateOneCallManagerOnTheLink(core, console);
                    Assert.Equal(ConnectionResult.CSTA_CONNECTED, phone.Connect());

                    // The IVR call to 102 (its scenario plays half a second of a wav; hearing 80 % of
                    // it makes the call successful) is answered and waits for the PBX's signal.
                    Directory.CreateDirectory("Sounds");
                    using (WaveFileWriter wav = new WaveFileWriter(Path.Combine("Sounds", "pbxsignal.wav"), new WaveFormat(8000, 16, 1)))
                        wav.Write(new byte[8000], 0, 8000);
                    string scenario = new IvrConfiguration().SetWavBased("pbxsignal.wav", PhoneKey.None).ScenarioName;
                    CallManager.CallManager cm = core.ActiveCallManagers[0];
                    foreach (string line in new[] { "IVR CALL", "0", "102", scenario })
                        console.Type(line);
                    Assert.True(Wait.Until(() => cm.callState == CallStates.answered, 20000), console.Text);
                    Assert.Null(cm.ivr.CurrentNode);

                    // The phone of extension 101 calls 102, as another client of the PBX sees it.
                    Assert.NotNull(new MakeCall(new DeviceObject("101"), new DeviceObject("102"), phone.ch).MakeMakeCall());
                    Assert.True(console.WaitFor("Synchro Datas match at Established Event.", 20000), console.Text);
                    Assert.True(Wait.Until(() => cm.RunningItem.QueueItemCall.CallResult == CallResults.Successful, 20000), console.Text);
                }
                finally
                {
                    phone.Close();
                    core.Dispose();
                    pbx.Stop();
                }
            }
        }

        [Fact]
        public void CallClearedBeforeTheAnswerDeactivatesTheCallManagersRequest()
        {
            // Never answered: the caller hangs up 300 ms after ringing.
            PbxStandIn.PbxStandIn pbx = new PbxStandIn.PbxStandIn(100, 199, 60, null, Timeout.Infinite, 300);
            int port = pbx.Start(0);
            using (new LinkFolder(false, port))
            using (ConsoleCapture console = new ConsoleCapture())
            {
                Core core = new Core("", false, false);
                PBXHandler phone = new PBXHandler("127.0.0.1", port);
                try
                {
                    ActivateOneCallManagerOnTheLink(core, console);
                    Assert.Equal(ConnectionResult.CSTA_CONNECTED, phone.Connect());

                    // What the call manager records when its call to 102 starts; the phone of 101
                    // then calls 102 through another client's link.
                    CallManager.CallManager cm = core.ActiveCallManagers[0];
                    cm.cstaSynchroData = new CstaSynchroData(-1, "101", "102", cm.AccountID, DateTime.Now, string.Empty);
                    ConnectionID call = new MakeCall(new DeviceObject("101"), new DeviceObject("102"), phone.ch).MakeMakeCall();

                    Assert.True(console.WaitFor("On ConnectionCleared Event. SDR deactivated for call: caller: 101 to callee: 102", 20000), console.Text);
                    Assert.Equal(call.CallID.CallId, cm.cstaSynchroData.CallID);
                    Assert.True(cm.cstaSynchroData.MarkedToDelete);
                }
                finally
                {
                    phone.Close();
                    core.Dispose();
                    pbx.Stop();
                }
            }
        }

        [Fact]
        public void LostPbxLinkRestartsTheWorkerAndItsMonitors()
        {
            // System status every second; the worker's watchdog waits 1 s + 3 s.
            PbxStandIn.PbxStandIn pbx = new PbxStandIn.PbxStandIn(100, 199, 1, null);
            int port = pbx.Start(0);
            using (new LinkFolder(false, port, 1000))
            using (ConsoleCapture console = new ConsoleCapture())
            {
                Core core = new Core("", false, false);
                try
                {
                    ActivateOneCallManagerOnTheLink(core, console);
                    PBXWorker first = core.PbxWorker;

                    pbx.Stop();
                    string monitorStarted = null;
                    pbx = new PbxStandIn.PbxStandIn(100, 199, 1, s => { if (s.EndsWith("started on 101")) monitorStarted = s; });
                    pbx.Start(port);

                    Assert.True(Wait.Until(() => core.PbxWorker != first, 40000), console.Text);
                    Assert.Contains("PBX link problem: systemStatusExpired", console.Text);
                    // The new link monitors the extension again.
                    Assert.True(Wait.Until(() => monitorStarted != null && Monitored("101"), 40000), console.Text);
                    Assert.True(core.PbxWorker.pbxHandler.IsConnected);
                }
                finally
                {
                    core.Dispose();
                    pbx.Stop();
                }
            }
        }
    }
}
