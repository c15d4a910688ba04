/*
 * Checks a call manager's SIP and media behaviour against a sipp peer, or against a plain UDP
 * socket standing in for the callee. Managers come from Env.Manager, which returns only once the
 * SIP client is initialized, and are disposed in finally blocks even when an assertion fails.
 * Media tests call NewCall before GetSDP or SetRemoteSDP and EndCall afterwards. The hang-up test
 * counts events from both the call manager and its SIP client to show that each call and each leg
 * ends once.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CallManager.Media;
using GlobalTypes.Call;
using GlobalTypes.Configurations.SIP;
using NAudio.Wave;
using SIPSorcery.Net;
using Shared;
using Xunit;

namespace CallManagerTests
{
    /// <summary>
    /// The SIP and media rules the call jobs rest on: the digest answer to a challenge, the SDP
    /// offer and how an answer is applied, the answer to a BYE.
    /// </summary>
    public class SipRuleTests
    {
        public SipRuleTests()
        {
            Env.Start();
        }

        private static string Register(CallManager.CallManager callManager)
        {
            // Registration results arrive on another thread, so they are queued; the first within
            // 10 s is returned, or null if none comes.
            BlockingCollection<string> results = new BlockingCollection<string>();
            callManager.EventRegistrationResultReceived += (result, id) => results.Add(result);
            callManager.Register(null);
            string first;
            return results.TryTake(out first, 10000) ? first : null;
        }

        [Fact]
        public void WrongPasswordIsRefusedByTheRegistrar()
        {
            using (Sipp sipp = new Sipp("registrar.xml"))
            {
                SipAccount account = Env.Account(sipp.Port);
                // With this password the registrar should refuse; the last assertion checks that a
                // Digest answer for user 100 was still sent, so the failure follows a challenge
                // that was answered.
                account.Password = "wrong";
                CallManager.CallManager callManager = Env.Manager(account);
                try
                {
                    Assert.Equal("Registration Failure", Register(callManager));
                    Assert.Equal(RegisterStates.RegisterFailed, account.RegisterState);
                    Assert.Contains(sipp.Received, m => m.Contains("Authorization: Digest") && m.Contains("username=\"100\""));
                }
                finally
                {
                    callManager.Dispose();
                }
            }
        }

        [Fact]
        public void OfferNamesTheLegsMediaAndTheAnswerDecidesWhereAndHowItIsSent()
        {
            // Port 5999 only names the account's server; this test exchanges no SIP, only SDP and
            // RTP.
            CallManager.CallManager callManager = Env.Manager(Env.Account(5999));
            MediaManager media = new MediaManager(callManager);
            media.NewCall("200", false);
            using (UdpClient callee = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                try
                {
                    // The offer must use Env.Settings' SIP_IP and the RTP manager's own port, and
                    // must list PCMU (0), PCMA (8) and telephone-event (101, events 0-15) first.
                    string offerText = media.GetSDP(false).ToString();
                    SDP offer = SDP.ParseSDPDescription(offerText);
                    Assert.Equal("127.0.0.1", offer.Connection.ConnectionAddress);
                    Assert.Equal(media._rtpManager.LocalPort, offer.Media[0].Port);
                    Assert.Equal(new[] { 0, 8, 101 }, offer.Media[0].MediaFormats.Select(f => f.FormatID).Take(3).ToArray());
                    SDPMediaFormat events = offer.Media[0].MediaFormats.First(f => f.FormatID == 101);
                    Assert.Equal("event", events.Name);
                    Assert.Equal("telephone-event/8000", events.FormatAttribute);
                    Assert.Equal("0-15", events.FormatParameterAttribute);
                    Assert.Contains("a=sendrecv", offerText);

                    int port = ((IPEndPoint)callee.Client.LocalEndPoint).Port;
                    // The answer picks PCMA and moves telephone-event to 96, so outgoing audio
                    // must use type 8 and key events must be renumbered from 101 to 96; both go to
                    // the callee socket's port.
                    media.SetRemoteSDP(SDP.ParseSDPDescription("v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio " + port +
                        " RTP/AVP 8 96\r\na=rtpmap:8 PCMA/8000\r\na=rtpmap:96 telephone-event/8000\r\na=fmtp:96 0-15\r\n"));
                    // 320 bytes are 160 16-bit samples, 20 ms at 8 kHz; PCMA turns these into 160
                    // bytes, so the packet is 12 + 160 bytes.
                    media._audioChannel.AudioSampleAvailable(this, new WaveInEventArgs(new byte[320], 0));
                    // A telephone-event payload: event 5, volume byte 0x0A without the end bit,
                    // and duration 0x00A0, which is 160.
                    media._audioChannel.AudioSampleAvailable(this, new WaveInEventArgs(new byte[] { 5, 0x0A, 0, 0xA0 }, 0), 101);

                    callee.Client.ReceiveTimeout = 2000;
                    IPEndPoint from = null;
                    byte[] audio = callee.Receive(ref from);
                    byte[] key = callee.Receive(ref from);
                    // The payload type is the low 7 bits of the second header byte; for the key
                    // packet the whole byte is compared, so the marker bit must also be set, and
                    // byte 12 is the event.
                    Assert.Equal(8, audio[1] & 0x7F);
                    Assert.Equal(12 + 160, audio.Length);
                    Assert.Equal(0x80 | 96, key[1]);
                    Assert.Equal(5, key[12]);
                }
                finally
                {
                    media.EndCall();
                    callManager.Dispose();
                }
            }
        }

        /// <summary>
        /// Two calls at once, on two call managers as a queue runs them, each offer a port of
        /// their own, though both start looking at the same configured port.
        /// </summary>
        [Fact]
        public void SimultaneousCallsOfferDifferentRtpPorts()
        {
            // Both managers get RtpStartPort 42000 from Env.Settings, so different offered ports
            // show that the second call moved past the port the first one took.
            CallManager.CallManager first = Env.Manager(Env.Account(5999)), second = Env.Manager(Env.Account(5999));
            MediaManager one = new MediaManager(first), other = new MediaManager(second);
            try
            {
                one.NewCall("200", false);
                other.NewCall("201", false);
                Assert.NotEqual(one.GetSDP(false).Media[0].Port, other.GetSDP(false).Media[0].Port);
            }
            finally
            {
                one.EndCall();
                other.EndCall();
                first.Dispose();
                second.Dispose();
            }
        }

        /// <summary>
        /// A leg hung up here is finished once, by the hang-up: the callee's answer to the BYE,
        /// however soon it comes, neither ends the leg or the call again nor takes the hang-up's
        /// place.
        /// </summary>
        [Fact]
        public void CallHungUpHereEndsOnceHoweverSoonTheByeIsAnswered()
        {
            // sipp answers three calls in turn; each round waits for the answer, hangs up here,
            // and waits until the call-end count reaches the round number before the next call.
            using (Sipp sipp = new Sipp("uas_answer.xml", calls: 3))
            {
                CallManager.CallManager callManager = Env.Manager(Env.Account(sipp.Port));
                BlockingCollection<CallStates> answered = new BlockingCollection<CallStates>();
                ConcurrentQueue<string> legsEnded = new ConcurrentQueue<string>();
                int hungUp = 0, callsEnded = 0;
                callManager.EventCallStateChanged += (state, account, item, code) =>
                {
                    if (state == CallStates.DestinationAnswer)
                        answered.Add(state);
                    if (state == CallStates.Hangup)
                        Interlocked.Increment(ref hungUp);
                };
                callManager.sipClient.EventSipCallEnded += id => legsEnded.Enqueue(id);
                callManager.EventCallManagerCallEnd += item => Interlocked.Increment(ref callsEnded);
                try
                {
                    for (int call = 1; call <= 3; call++)
                    {
                        callManager.Call("200");
                        CallStates state;
                        Assert.True(answered.TryTake(out state, 10000));
                        callManager.Bye(null);
                        Assert.True(Env.WaitFor(() => callsEnded >= call, 5000));
                    }
                    // sipp has answered every BYE and waited 2 s more.
                    Assert.True(sipp.Completed(10000));

                    // Three of each means no call, hang-up or leg ended twice; three distinct
                    // non-empty leg IDs out of three events mean each event names a different leg.
                    Assert.Equal(3, callsEnded);
                    Assert.Equal(3, hungUp);
                    Assert.Equal(3, legsEnded.Distinct().Count(id => !string.IsNullOrEmpty(id)));
                    Assert.Equal(3, legsEnded.Count);
                }
                finally
                {
                    callManager.Dispose();
                }
            }
        }
    }
}
