/*
 * Drives the call manager against sipp, with one scenario file per test, and checks both the
 * events the manager raises and the SIP messages sipp saw. Each test builds a manager for an
 * account aimed at the Sipp instance's port and starts a job: register, call, or IVR call of a
 * queue item. It then waits on events through a BlockingCollection or a ManualResetEvent and
 * inspects the queue item or sipp's received messages. Managers are disposed in a finally block
 * nested inside the using of Sipp, so a manager is released before its sipp instance even when an
 * assertion throws.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CallManager.Signaling;
using GlobalTypes.Call;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.IVR;
using GlobalTypes.Queue.Item;
using Shared;
using Xunit;

namespace CallManagerTests
{
    /// <summary>
    /// The call manager's SIP jobs as the service and the CLI drive them, against sipp.
    /// </summary>
    public class CallJobsTests
    {
        public CallJobsTests()
        {
            // xUnit creates a new instance of the class for each test method, so Env.Start runs
            // before every test here.
            Env.Start();
        }

        /// <summary>
        /// Reads states in arrival order and drops each one that is not the wanted one, so states
        /// consumed here are gone for any later wait on the same collection. The timeout applies to
        /// each TryTake, not to the whole loop: with unwanted states arriving every 900 ms and a
        /// 1000 ms limit, the loop keeps running past 1000 ms. It returns false only once no state
        /// at all comes within one window.
        /// </summary>
        private static bool WaitForState(BlockingCollection<CallStates> states, CallStates wanted, int milliseconds)
        {
            CallStates state;
            while (states.TryTake(out state, milliseconds))
            {
                if (state == wanted)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The handler is attached only after Env.Manager returns, so any state raised before that
        /// never reaches the collection. Only the state is kept; the account, item and code passed
        /// with it are dropped.
        /// </summary>
        private static CallManager.CallManager Manager(Sipp sipp, BlockingCollection<CallStates> states)
        {
            CallManager.CallManager callManager = Env.Manager(Env.Account(sipp.Port));
            callManager.EventCallStateChanged += (state, account, item, code) => states.Add(state);
            return callManager;
        }

        /// <summary>
        /// A queue item as the queue manager hands it over: one phone, a scenario that only plays
        /// a tone, the ring time of its options.
        /// </summary>
        private static QueueItem Item(string phone, int ringTime)
        {
            QueueItem item = new QueueItem();
            // Going by UnansweredCallEndsWhenTheRingTimeIsOver, RingTime is in seconds: a value of
            // 2 ends the call after 1.5 s and within 6.5 s.
            item.QueueItemOptions.RingTime = ringTime;
            item.QueueItemCall.Phone = phone;
            // ResponseCode starts at -1, the value the unanswered-call test expects to find
            // untouched when no final response arrives.
            item.QueueItemCall.ResponseCode = -1;
            item.QueueItemCall.MinimumPercent = 80;
            item.QueueItemCall.IvrScenario = Env.Scenario(false, Env.Node(0, Env.Tone(1000, 3), 1000, Env.Exits(-1, ExitInstructions.Disconnect)));
            return item;
        }

        [Fact]
        public void AccountRegistersAndUnregisters()
        {
            using (Sipp sipp = new Sipp("registrar.xml"))
            {
                SipAccount account = Env.Account(sipp.Port);
                account.RegistrationRequired = true;
                BlockingCollection<string> results = new BlockingCollection<string>();
                // The test expects the first registration result without calling any register
                // method, so setting RegistrationRequired before construction is what starts it.
                CallManager.CallManager callManager = new CallManager.CallManager(Env.Settings(), account);
                callManager.EventRegistrationResultReceived += (result, id) => results.Add(result);
                try
                {
                    string result;
                    // TryTake waits up to 10 s for the asynchronous result, and a false return
                    // fails the test instead of blocking forever.
                    Assert.True(results.TryTake(out result, 10000));
                    Assert.Equal("Registered", result);
                    Assert.True(callManager.IsRegistered());
                    Assert.Equal(RegisterStates.Registered, account.RegisterState);

                    // Unregister is called with null and must produce the second result. Completed
                    // then checks that the registrar scenario ran to its end.
                    callManager.Unregister(null);
                    Assert.True(results.TryTake(out result, 10000));
                    Assert.Equal("Registration Removed", result);
                    Assert.True(sipp.Completed(5000));
                }
                finally
                {
                    callManager.Dispose();
                }
            }
        }

        [Fact]
        public void CallIsAnsweredAndHungUp()
        {
            using (Sipp sipp = new Sipp("uas_answer.xml"))
            {
                BlockingCollection<CallStates> states = new BlockingCollection<CallStates>();
                CallManager.CallManager callManager = Manager(sipp, states);
                // A ManualResetEvent stays set once signalled, so a call end raised before WaitOne
                // is not lost.
                ManualResetEvent ended = new ManualResetEvent(false);
                callManager.EventCallManagerCallEnd += item => ended.Set();
                try
                {
                    callManager.Call("200");
                    Assert.True(WaitForState(states, CallStates.DestinationAnswer, 10000));
                    // RFC 2833 use is polled rather than asserted at once, because the test allows
                    // it up to 2 s after DestinationAnswer is seen.
                    Assert.True(Env.WaitFor(() => callManager.sipClient.IsRFC2833Used, 2000));

                    callManager.Bye(null);
                    Assert.True(ended.WaitOne(5000));
                    Assert.True(sipp.Completed(5000));
                    Assert.Contains("BYE sip:", sipp.Messages);
                }
                finally
                {
                    callManager.Dispose();
                }
            }
        }

        [Fact]
        public void RingingCallIsCancelled()
        {
            using (Sipp sipp = new Sipp("uas_noanswer.xml"))
            {
                BlockingCollection<CallStates> states = new BlockingCollection<CallStates>();
                CallManager.CallManager callManager = Manager(sipp, states);
                ManualResetEvent ended = new ManualResetEvent(false);
                callManager.EventCallManagerCallEnd += item => ended.Set();
                try
                {
                    callManager.Call("200");
                    Assert.True(WaitForState(states, CallStates.DestinationRinging, 10000));

                    // Under SIP, the INVITE still gets a final response after a CANCEL, and the
                    // ACK checked below is the manager's reply to that response. Both requests
                    // must therefore reach sipp.
                    callManager.CancelCall(null);
                    Assert.True(ended.WaitOne(5000));
                    Assert.Contains(sipp.Received, m => m.Contains("CANCEL sip:200@"));
                    Assert.Contains(sipp.Received, m => m.Contains("ACK sip:200@"));
                }
                finally
                {
                    callManager.Dispose();
                }
            }
        }

        [Fact]
        public void BusyCalleeEndsTheItemWithTheBusyText()
        {
            using (Sipp sipp = new Sipp("uas_busy.xml"))
            {
                CallManager.CallManager callManager = Env.Manager(Env.Account(sipp.Port));
                QueueItem item = Item("200", 20);
                ManualResetEvent ended = new ManualResetEvent(false);
                callManager.EventCallManagerCallEnd += i => ended.Set();
                try
                {
                    Assert.True(callManager.IvrCall(item));
                    Assert.True(ended.WaitOne(10000));

                    // 486 is the final response from the busy scenario. The item keeps that code,
                    // gets no answer time and is not Successful.
                    Assert.Equal(486, item.QueueItemCall.ResponseCode);
                    Assert.Equal("Busy", Helpers.GetSipStateText(item.QueueItemCall.ResponseCode, "en"));
                    Assert.Null(item.QueueItemCall.CallAnswerTime);
                    Assert.NotEqual(CallResults.Successful, item.QueueItemCall.CallResult);
                    // The manager is free once the end event has been handled.
                    Assert.True(SpinWait.SpinUntil(() => callManager.IsFree, 2000));

                    // An item with no phone ends at once and frees the manager too.
                    ended.Reset();
                    // IvrCall returns true here as well, so the outcome of this item is only
                    // visible through its end event.
                    Assert.True(callManager.IvrCall(Item("", 20)));
                    Assert.True(ended.WaitOne(5000));
                    Assert.True(SpinWait.SpinUntil(() => callManager.IsFree, 2000));
                }
                finally
                {
                    callManager.Dispose();
                }
            }
        }

        [Fact]
        public void UnansweredCallEndsWhenTheRingTimeIsOver()
        {
            using (Sipp sipp = new Sipp("uas_noanswer.xml"))
            {
                CallManager.CallManager callManager = Env.Manager(Env.Account(sipp.Port));
                QueueItem item = Item("200", 2);
                ManualResetEvent ended = new ManualResetEvent(false);
                callManager.EventCallManagerCallEnd += i => ended.Set();
                try
                {
                    Assert.True(callManager.IvrCall(item));
                    // The two waits bracket the ring time of 2: no end within the first 1.5 s,
                    // then an end within the next 5 s. The call therefore ends between 1.5 s and
                    // 6.5 s after IvrCall.
                    Assert.False(ended.WaitOne(1500));
                    Assert.True(ended.WaitOne(5000));

                    Assert.Null(item.QueueItemCall.CallAnswerTime);
                    // With no final response, the -1 set by Item stays, and the Q.850 cause stays
                    // 0.
                    Assert.Equal(-1, item.QueueItemCall.ResponseCode);
                    Assert.Equal(0, item.QueueItemCall.Q850cause);
                    Assert.NotEqual(CallResults.Successful, item.QueueItemCall.CallResult);
                }
                finally
                {
                    callManager.Dispose();
                }
            }
        }

        [Fact]
        public void RemoteHangUpLeavesItsCauseOnTheItem()
        {
            using (Sipp sipp = new Sipp("uas_hangup.xml"))
            {
                CallManager.CallManager callManager = Env.Manager(Env.Account(sipp.Port));
                QueueItem item = Item("200", 20);
                ManualResetEvent ended = new ManualResetEvent(false);
                callManager.EventCallManagerCallEnd += i => ended.Set();
                try
                {
                    Assert.True(callManager.IvrCall(item));
                    Assert.True(ended.WaitOne(10000));

                    Assert.NotNull(item.QueueItemCall.CallAnswerTime);
                    // 16 is the Q.850 cause for normal clearing, which GetCauseText turns into
                    // English text. An answered call ended this way still does not count as
                    // Successful.
                    Assert.Equal(16, item.QueueItemCall.Q850cause);
                    Assert.Equal("Normal call clearing", Helpers.GetCauseText(item.QueueItemCall.Q850cause, "en"));
                    Assert.NotEqual(CallResults.Successful, item.QueueItemCall.CallResult);
                    Assert.True(sipp.Completed(5000));
                    // The callee's hold before the hang-up was answered with the call's SDP.
                    Assert.Contains(sipp.Received, m => m.Contains("SIP/2.0 200") && m.Contains("CSeq: 1 INVITE") && m.Contains("m=audio"));
                }
                finally
                {
                    callManager.Dispose();
                }
            }
        }

        [Fact]
        public void CallIsHeldAndRetrieved()
        {
            using (Sipp sipp = new Sipp("uas_answer.xml"))
            {
                BlockingCollection<CallStates> states = new BlockingCollection<CallStates>();
                CallManager.CallManager callManager = Manager(sipp, states);
                try
                {
                    callManager.Call("200");
                    Assert.True(WaitForState(states, CallStates.DestinationAnswer, 10000));

                    // HoldCall and UnholdCall run back to back. The 500 ms pause gives the
                    // re-INVITE exchanges time to finish before the BYE.
                    callManager.HoldCall();
                    callManager.UnholdCall();
                    Thread.Sleep(500);
                    callManager.Bye(null);
                    Assert.True(sipp.Completed(5000));

                    // invites[0] is the first INVITE, invites[1] the hold re-INVITE with a
                    // sendonly SDP, and the last one the retrieve with sendrecv. At least three
                    // are needed for those indexes to mean this.
                    string[] invites = sipp.Received.Where(m => m.Contains("INVITE sip:")).ToArray();
                    Assert.True(invites.Length >= 3);
                    Assert.Contains("a=sendonly", invites[1]);
                    Assert.Contains("a=sendrecv", invites.Last());
                }
                finally
                {
                    callManager.Dispose();
                }
            }
        }

        [Fact]
        public void CallIsReferredToAnotherNumber()
        {
            using (Sipp sipp = new Sipp("uas_answer.xml"))
            {
                BlockingCollection<CallStates> states = new BlockingCollection<CallStates>();
                CallManager.CallManager callManager = Manager(sipp, states);
                try
                {
                    callManager.Call("200");
                    Assert.True(WaitForState(states, CallStates.DestinationAnswer, 10000));

                    callManager.Refer("300");
                    // Waits for sipp to receive a 200 OK to a NOTIFY, which means the manager
                    // answered sipp's notification about the transfer. The regex accepts any CSeq
                    // number and spacing.
                    Assert.True(Env.WaitFor(() => sipp.Received.Any(m => m.Contains("SIP/2.0 200 OK") && Regex.IsMatch(m, @"CSeq: *\d+ NOTIFY")), 5000));
                    Assert.Contains("Refer-To: sip:300@127.0.0.1:" + sipp.Port, sipp.Messages);

                    callManager.Bye(null);
                    Assert.True(sipp.Completed(5000));
                }
                finally
                {
                    callManager.Dispose();
                }
            }
        }
    }
}
