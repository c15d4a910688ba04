/*
 * Places IVR calls through CallManager.IvrCall with a QueueItem. sipp answers the signalling and
 * an RtpPeer socket takes the media and sends keys. Each test builds a scenario with Env helpers,
 * starts an IvrCall, waits on Ended, then checks the audio the peer received, the fields the item
 * was filled with, and the SIP requests sipp logged. IvrCall ties the parts together: Start must
 * succeed before keys are pressed, and Dispose stops the manager, then RTP, then sipp.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GlobalTypes.Call;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.Helpers;
using GlobalTypes.IVR;
using GlobalTypes.Queue.Item;
using NAudio.Wave;
using Shared;
using Xunit;

namespace CallManagerTests
{
    /// <summary>
    /// IVR calls as the queue manager places them (CallManager.IvrCall with a queue item), the
    /// callee being sipp for the signalling and the test's RTP socket for the media.
    /// </summary>
    public class IvrJobsTests
    {
        public IvrJobsTests()
        {
            // xUnit makes a new instance for each test, so this runs before every test.
            Env.Start();
        }

        private sealed class IvrCall : IDisposable
        {
            public readonly Sipp Sipp;
            public readonly RtpPeer Rtp = new RtpPeer();
            public readonly SipAccount Account;
            public readonly CallManager.CallManager Manager;
            public readonly QueueItem Item = new QueueItem();
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);

            public IvrCall(string scenario, string sippScenario = "uas_ivr.xml", TransferMode transferMode = TransferMode.BlindXfr, int calls = 1)
            {
                // Passes the RTP socket's port to the sipp scenario as the key rtp_sink, so the
                // media sipp negotiates points at the test socket.
                Sipp = new Sipp(sippScenario, "-key rtp_sink " + Rtp.Port, calls);
                Account = Env.Account(Sipp.Port);
                Account.TransferMode = transferMode;
                Manager = Env.Manager(Account);
                // Set from the manager when the call ends; tests wait on it with a time-out.
                Manager.EventCallManagerCallEnd += item => Ended.Set();

                Item.QueueItemOptions.RingTime = 10;
                Item.QueueItemCall.Phone = "200";
                Item.QueueItemCall.ResponseCode = -1;
                Item.QueueItemCall.MinimumPercent = 80;
                Item.QueueItemCall.IvrScenario = scenario;
                Item.QueueItemCall.TransferDestination = "300";
            }

            public void Start()
            {
                // Start waits until at least 10 RTP packets have reached the peer, within 10 s, so
                // the scenario is playing before any key is sent.
                Assert.True(Manager.IvrCall(Item));
                Assert.True(Rtp.WaitForPackets(10, 10000));
            }

            public void Dispose()
            {
                Manager.Dispose();
                Rtp.Dispose();
                Sipp.Dispose();
            }
        }

        /// <summary>
        /// The whole message is heard (80% is enough for the item), and the callee's voice is
        /// recorded.
        /// </summary>
        [Fact]
        public void AnsweredCallHearsTheFirstMessageAndEndsListened()
        {
            string scenario = Env.Scenario(false, Env.Node(0, Env.Tone(1000, 1.5), 500, Env.Exits(-1, ExitInstructions.Disconnect)));
            using (IvrCall call = new IvrCall(scenario))
            {
                call.Item.QueueItemCall.RecordRequired = true;
                call.Start();
                // 697 Hz plus 1209 Hz is the DTMF pair for key 1, played as audio.
                call.Rtp.PlayKeyTone(697, 1209);
                Assert.True(call.Ended.WaitOne(10000));

                // Payload type 0 (PCMU) with 160-byte payloads is 20 ms per packet at 8000
                // samples/s, so the 1.5 s tone is 75 packets, allowed as 70 to 80.
                Assert.InRange(call.Rtp.Packets.Count(p => p.PayloadType == 0 && p.Payload.Length == 160), 70, 80);
                using (WaveFileReader record = new WaveFileReader(call.Item.QueueItemCall.RecordFileName))
                    Assert.True(record.Length >= 10 * 320);
                // Over 90% of what the peer received from its first packet on carries the 1000 Hz
                // tone.
                Assert.True(call.Rtp.ShareOfTone(0, 1000) > 0.9);
                Assert.Equal(CallResults.Successful, call.Item.QueueItemCall.CallResult);
                Assert.NotNull(call.Item.QueueItemCall.CallAnswerTime);
                Assert.True(call.Sipp.Completed(5000));
            }
        }

        /// <summary>
        /// A scenario made from a wav in Sounds, as SCENARIO FROM WAV and the queue's wav items
        /// make it (its message file written as "Sounds\&lt;name&gt;.wav"), plays the wav.
        /// </summary>
        [Fact]
        public void ScenarioMadeFromAWavPlaysTheWav()
        {
            // A unique name keeps this copy from clashing with wav files left in Sounds.
            string wav = "wav-" + Guid.NewGuid().ToString("N") + ".wav";
            Directory.CreateDirectory("Sounds");
            File.Copy(Env.Tone(1000, 1.5), Path.Combine("Sounds", wav));
            IvrConfiguration scenario = new IvrConfiguration().SetWavBased(wav, PhoneKey.None);
            // SetWavBased stores the message as a path relative to the working folder, with a
            // backslash.
            Assert.Equal("Sounds\\" + wav, scenario.steps[0].Nodes[0].MessageFile);
            using (IvrCall call = new IvrCall(scenario.ScenarioName))
            {
                call.Start();
                Assert.True(call.Ended.WaitOne(10000));
                Assert.True(call.Rtp.ShareOfTone(0, 1000) > 0.9);
            }
        }

        /// <summary>
        /// Key 2 leads from the 1 kHz node to the 500 Hz node; its timer exit hangs up.
        /// </summary>
        private static string TwoNodeScenario()
        {
            // The first node plays a 3 s 1 kHz tone. Its CheckSequence action on key 2 exits to
            // node 1, which plays 1 s at 500 Hz and then disconnects.
            return Env.Scenario(true,
                Env.Node(0, Env.Tone(1000, 3), 3000, Env.Exits(-1, ExitInstructions.Disconnect),
                    Env.Action(IvrActions.CheckSequence, Env.Exits(1, ExitInstructions.ContinueIVR), PhoneKey.Two)),
                Env.Node(1, Env.Tone(500, 1), 500, Env.Exits(-1, ExitInstructions.Disconnect)));
        }

        [Fact]
        public void KeyMovesTheScenarioToTheNodeItsActionPointsAt()
        {
            using (IvrCall call = new IvrCall(TwoNodeScenario()))
            {
                call.Start();
                call.Rtp.PressKey(PhoneKey.Two);
                // Measuring starts five packets after the key, so audio still queued from the
                // first node is not counted against the 500 Hz check.
                int afterKey = call.Rtp.Packets.Count + 5;
                Assert.True(call.Ended.WaitOne(10000));

                // Only above 20%, because the key cuts the 3 s tone short.
                Assert.True(call.Rtp.ShareOfTone(0, 1000) > 0.2);
                Assert.True(call.Rtp.ShareOfTone(afterKey, 500) > 0.9);
                Assert.Contains("Keys: 2", call.Item.QueueItemCall.EnteredButtons);
                Assert.True(call.Sipp.Completed(5000));
            }
        }

        [Fact]
        public void InBandKeyMovesTheScenarioToo()
        {
            using (IvrCall call = new IvrCall(TwoNodeScenario(), "uas_ivr_inband.xml"))
            {
                call.Start();
                // This sipp scenario offers no RFC 2833 events, so the key has to be heard in the
                // audio.
                Assert.False(call.Manager.sipClient.IsRFC2833Used);
                // 697 Hz plus 1336 Hz is the DTMF pair for key 2.
                call.Rtp.PlayKeyTone(697, 1336);
                // Measuring starts ten packets after the key, twice the margin of the RFC 2833
                // test.
                int afterKey = call.Rtp.Packets.Count + 10;
                Assert.True(call.Ended.WaitOne(10000));

                Assert.True(call.Rtp.ShareOfTone(afterKey, 500) > 0.9);
                Assert.Contains("Keys: 2", call.Item.QueueItemCall.EnteredButtons);
            }
        }

        [Fact]
        public void CollectedDigitsAreValidatedKeptAndSpokenAsANumber()
        {
            // The file pairs the item's phone 200 with 1234. It is written before the validator is
            // built.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customerKeys.txt"), "200,1234\n");
            CustomerKeysValidator validator = new CustomerKeysValidator();

            // Collects up to 6 keys ended by #, saves them in the variable N101, and exits to node
            // 1. Node 1 then plays N101 back and ends on its timer.
            IvrAction validation = Env.Action(IvrActions.VALIDATION, Env.Exits(1, ExitInstructions.ContinueIVR));
            validation.sequenceEndKey = PhoneKey.Hash;
            validation.MaximumNimerOfCollectedKeys = 6;
            validation.HasToSaveToLocalVariable = true;
            validation.ActionVariable = "N101";
            IvrAction number = Env.Action(IvrActions.PlayVariable, Env.Exits(-1, ExitInstructions.Disconnect));
            number.ActionVariable = "N101";
            string scenario = Env.Scenario(true,
                Env.Node(0, Env.Tone(1000, 1), 3000, Env.Exits(-1, ExitInstructions.Disconnect), validation),
                Env.Node(1, null, 500, Env.Exits(-1, ExitInstructions.ApprovedExit, -1, ExitInstructions.ApprovedExit), number));

            using (IvrCall call = new IvrCall(scenario))
            {
                call.Start();
                // Keys 1, 2, 3, 4 and then # end the sequence.
                foreach (PhoneKey key in new[] { PhoneKey.One, PhoneKey.Two, PhoneKey.Three, PhoneKey.Four, PhoneKey.Hash })
                    call.Rtp.PressKey(key);
                int afterKeys = call.Rtp.Packets.Count;
                Assert.True(call.Ended.WaitOne(10000));

                // The IVR ran the scenario as it read it from the file and keeps it in memory.
                IvrConfiguration ran = InMemoryScenarioCollection.ScenarioCollection[scenario];
                validation = ran.steps[0].Nodes[0].NodeActions[0];
                number = ran.steps[0].Nodes[1].NodeActions[0];
                // The saved value is the collected digits with an N in front.
                Assert.Equal("N1234", validation.ActionVariableValue);
                Assert.True(number.IsVariablePlayed);
                // The spoken number must be longer than a 44-byte header plus 4800 bytes.
                Assert.True(number.VariableMemoryStream.Length > 44 + 1600 * 3);
                // One packet goes out per 320 bytes after the header. For example, 44 + 9600 bytes
                // gives 30 packets, allowed as 25 to 40.
                Assert.InRange(call.Rtp.Packets.Count - afterKeys, (number.VariableMemoryStream.Length - 44) / 320 - 5, (number.VariableMemoryStream.Length - 44) / 320 + 10);
                Assert.Equal(CallResults.Successful, call.Item.QueueItemCall.CallResult);
            }
        }

        [Fact]
        public void TransferActionRefersTheCallBlind()
        {
            // Key 1 triggers the transfer to the item's destination 300. The manager is in its
            // default blind mode.
            IvrAction transfer = Env.Action(IvrActions.Transfer, Env.Exits(-1, ExitInstructions.IvrTransfer), PhoneKey.One);
            string scenario = Env.Scenario(true, Env.Node(0, Env.Tone(1000, 3), 3000, Env.Exits(-1, ExitInstructions.Disconnect), transfer));
            using (IvrCall call = new IvrCall(scenario))
            {
                call.Start();
                call.Rtp.PressKey(PhoneKey.One);
                Assert.True(call.Ended.WaitOne(10000));

                Assert.True(call.Item.QueueItemCall.IsTransfered);
                Assert.Equal(CallResults.Successful, call.Item.QueueItemCall.CallResult);
                // The INVITE with a=sendonly puts the callee on hold before the REFER.
                Assert.Contains(call.Sipp.Received, m => m.Contains("INVITE sip:") && m.Contains("a=sendonly"));
                // The blind transfer ends the call once the REFER is out, so sipp may hear the BYE
                // before its NOTIFY; only the REFER is checked.
                Assert.Contains(call.Sipp.Received, m => m.Contains("REFER sip:") && m.Contains("Refer-To: sip:300@127.0.0.1:" + call.Sipp.Port));
            }
        }

        [Fact]
        public void TransferActionHandsTheCallOverAttended()
        {
            // The transfer action gets three exits: the first goes on with the IVR transfer and
            // the other two disconnect.
            IvrAction transfer = Env.Action(IvrActions.Transfer, Env.Exits(-1, ExitInstructions.IvrTransfer, -1, ExitInstructions.Disconnect, -1, ExitInstructions.Disconnect), PhoneKey.One);
            string scenario = Env.Scenario(true, Env.Node(0, Env.Tone(1000, 3), 8000, Env.Exits(-1, ExitInstructions.Disconnect), transfer));
            // sipp takes two calls, because the attended transfer places a second call to 300
            // before referring the first.
            using (IvrCall call = new IvrCall(scenario, transferMode: TransferMode.AttendedXfr, calls: 2))
            {
                call.Start();
                call.Rtp.PressKey(PhoneKey.One);
                Assert.True(call.Ended.WaitOne(15000));

                Assert.True(call.Item.QueueItemCall.IsTransfered);
                Assert.Equal(CallResults.Successful, call.Item.QueueItemCall.CallResult);
                Assert.Contains(call.Sipp.Received, m => m.Contains("INVITE sip:300@") && m.Contains("Require: Replaces"));
                // The REFER carries a Replaces parameter naming the consultation call, which is
                // how the callee is handed over.
                Assert.Contains(call.Sipp.Received, m => m.Contains("REFER sip:") && m.Contains("?Replaces="));
                Assert.True(call.Sipp.Completed(5000));
            }
        }
    }
}
