/*
 * Drives PBXHandler over TCP against a local PbxStandIn server and checks monitors, placed and
 * answered calls, device-state and time queries, long requests, rejects, error results and
 * relinking. xUnit builds a new instance for each test, so each test gets its own server on a
 * fresh port and a handler that is already connected, and Dispose closes both. Events come from
 * the handler, so subscribers append to their lists under a lock and WaitFor polls those lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CSTAHandler;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData;
using Xunit;

namespace CSTAHandler.Tests
{
    /// <summary>
    /// The library against the PBX stand-in on 127.0.0.1, as the example and SyroNix use it.
    /// </summary>
    public class PbxLinkTests : IDisposable
    {
        // Called devices answer 200 ms after ringing.
        private readonly PbxStandIn.PbxStandIn pbx = new PbxStandIn.PbxStandIn(100, 199, 60, null, 200);
        private readonly int port;
        private readonly PBXHandler handler;

        public PbxLinkTests()
        {
            // Start(0) lets the system choose a free port and returns it. The port is kept so the
            // link-loss test can restart the server on the same one.
            port = pbx.Start(0);
            handler = new PBXHandler("127.0.0.1", port);
            Assert.Equal(ConnectionResult.CSTA_CONNECTED, handler.Connect());
        }

        public void Dispose()
        {
            handler.Close();
            pbx.Stop();
        }

        /// <summary>
        /// Polls up to 100 times with 50 ms sleeps, about 5 s in all, and returns null on time-out,
        /// which callers turn into a failed Assert.NotNull. It takes the same lock the event
        /// subscribers take when adding.
        /// </summary>
        private static T WaitFor<T>(List<T> seen, Func<T, bool> match) where T : class
        {
            for (int i = 0; i < 100; i++)
            {
                lock (seen)
                {
                    T found = seen.FirstOrDefault(match);
                    if (found != null)
                        return found;
                }
                Thread.Sleep(50);
            }
            return null;
        }

        [Fact]
        public void MonitoredDeviceReportsTheCallItMakes()
        {
            var delivered = new List<DeliveredEvent>();
            handler.Events.CallControl.DeliveredEvent += e => { lock (delivered) delivered.Add(e); };

            MonitorCrossRefID monitor = handler.MonitorStart(new DeviceObject("101"));
            ConnectionID call = new MakeCall(new DeviceObject("101"), new DeviceObject("102"), handler.ch).MakeMakeCall();

            Assert.Equal("1 17 0 1", monitor.MonitorCrossRefString);
            Assert.Equal("101", call.LocalDeviceID.Number);
            // Matches on the call ID that MakeMakeCall returned, so an event for a different call
            // is not taken.
            DeliveredEvent evt = WaitFor(delivered, e => e.Connection.CallID.CallIDString == call.CallID.CallIDString);
            Assert.NotNull(evt);
            Assert.Equal(monitor.MonitorCrossRefString, evt.MonitorCrossRefID.MonitorCrossRefString);
            Assert.Equal("102", evt.alertingDevice.Number);
        }

        [Fact]
        public void AnsweredCallIsReportedEstablished()
        {
            var established = new List<EstablishedEvent>();
            handler.Events.CallControl.EstablishedEvent += e => { lock (established) established.Add(e); };

            handler.MonitorStart(new DeviceObject("111"));
            ConnectionID call = new MakeCall(new DeviceObject("111"), new DeviceObject("112"), handler.ch).MakeMakeCall();

            EstablishedEvent evt = WaitFor(established, e => e.Connection.CallID.CallIDString == call.CallID.CallIDString);
            Assert.NotNull(evt);
            Assert.Equal("111", evt.CallingDevice.Number);
            Assert.Equal("112", evt.CalledDevice.Number);
            Assert.Contains("Answering device: 112", evt.GetMessageDescription());
        }

        [Fact]
        public void StopMonitorReportsTheConfirmedStop()
        {
            MonitorCrossRefID monitor = handler.MonitorStart(new DeviceObject("103"));

            Assert.True(handler.StopMonitor(monitor));
        }

        [Fact]
        public void DeviceStatesOfEveryDeviceArriveInTheLinkedReply()
        {
            // 100 entries make a reply of about 2 KB under the response tag 40 (high-tag-number form).
            List<SolbetorDeviceStateEntry> all = handler.SolbetorGetSystemDataDeviceStates(SolbetorOtherDevice.Undefined);
            List<SolbetorDeviceStateEntry> one = handler.SolbetorGetSystemDataDeviceStates(new DeviceObject("150"));

            // Every device from 100 through 199, in order. Passing one device narrows the reply to
            // a single entry.
            Assert.Equal(Enumerable.Range(100, 100).Select(n => n.ToString()), all.Select(d => d.Number));
            Assert.Equal("150", one.Single().deviceID.Number);
            Assert.Equal(1, one.Single().LocationId);
        }

        [Fact]
        public void SystemTimeArrivesInTheLinkedReply()
        {
            DateTime pbxTime = handler.SolbetorGetSystemDataSystemTime();

            // Within one minute of this machine's clock on either side.
            Assert.InRange(pbxTime, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void RequestOver255BytesIsFramedWhole()
        {
            ConnectionID call = new MakeCall(new DeviceObject("104"), new DeviceObject("105"), handler.ch).MakeMakeCall();

            // 300 digits push the request past 255 bytes, so its length field needs more than one
            // byte.
            Assert.True(new GenerateDigits(call, new string('5', 300), handler.ch).MakeGenerateDigits());
        }

        [Fact]
        public void RejectReachesTheCallerAtOnce()
        {
            var seen = new List<Message>();
            handler.Events.AllEvents += m => { lock (seen) seen.Add(m); };
            ConnectionID call = new MakeCall(new DeviceObject("106"), new DeviceObject("107"), handler.ch).MakeMakeCall();
            ParkCall park = new ParkCall(call, new DeviceObject("108"), handler.ch);

            Stopwatch watch = Stopwatch.StartNew();
            Assert.False(park.MakeParkCall());

            // The reject must end MakeParkCall within 5 s.
            Assert.True(watch.ElapsedMilliseconds < 5000);
            Reject reject = (Reject)WaitFor(seen, m => m is Reject);
            // The reject carries the invoke ID of the park request it answers.
            Assert.Equal(park.InvokeID, reject.InvokeID);
            Assert.Equal(1, (int)reject.rejectProblem);
        }

        [Fact]
        public void ErrorResultReachesTheCallerAsAnError()
        {
            var errors = new List<ErrorArgs>();
            handler.Events.ErrorEvents += (sender, e) => { lock (errors) errors.Add(e); };

            // No monitor was started with this cross-reference, so the PBX answers with an
            // operation error named invalidMonitorCrossRefID.
            Assert.False(handler.StopMonitor(new MonitorCrossRefID("1 17 9 9")));

            ErrorArgs error = WaitFor(errors, e => true);
            Assert.Equal(UniversalFailure.OperationErrors, error.ErrorType);
            Assert.Equal("invalidMonitorCrossRefID", error.ErrorMessage);
        }

        [Fact]
        public void LinkLossIsReportedAndTheLinkCanBeMadeAgain()
        {
            var errors = new List<ErrorArgs>();
            handler.Events.ErrorEvents += (sender, e) => { lock (errors) errors.Add(e); };

            pbx.Stop();

            // Stopping the server drops the link. The handler then reports an error whose message
            // starts with Disconnected and clears IsConnected.
            Assert.NotNull(WaitFor(errors, e => e.ErrorMessage.StartsWith("Disconnected")));
            Assert.False(handler.IsConnected);
            // Restarting on the same port lets the handler, which was built with that address and
            // port, connect again. Dispose later stops this second server.
            pbx.Start(port);
            Assert.Equal(ConnectionResult.CSTA_CONNECTED, handler.Connect());
            Assert.NotNull(handler.MonitorStart(new DeviceObject("110")));
        }
    }
}
