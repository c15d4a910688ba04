/*
 * Shared setup and helpers for the tests. Env starts, once per process, the timers and folders
 * that the call manager and IVR code use, and builds settings, accounts, managers, scenarios,
 * nodes and exits. RtpPeer acts as the callee's media end over a loopback UDP socket; it learns
 * where to send from the first packet it receives, so it must hear the IVR before it can press
 * keys. The assembly attribute runs the tests one at a time, so no two use the process-wide
 * timers, current directory and Scenarios folder at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GlobalTypes.AppData;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.Extensions;
using GlobalTypes.IVR;
using NAudio.Codecs;
using NAudio.Wave;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CallManagerTests
{
    /// <summary>
    /// What the service sets up before it runs call managers: its three timers (20 ms packets,
    /// 100 ms key wait, 1 s ring), the working folder, the cause texts and the number combiners.
    /// </summary>
    internal static class Env
    {
        /// <summary>
        /// Guards started, so test constructors that run at the same moment still perform the setup
        /// only once.
        /// </summary>
        private static readonly object locker = new object();
        private static bool started;
        private static System.Timers.Timer keyWaitTimer;
        private static System.Timers.Timer repeatTimer;
        /// <summary>
        /// Starts at 100, so the first account gets index 101 and each later Account call takes the
        /// next number.
        /// </summary>
        private static int accountIndex = 100;

        public static string Root;
        public static string Work;

        public static void Start()
        {
            lock (locker)
            {
                if (started)
                    return;
                started = true;

                // The current directory becomes the test binaries' folder, so the relative
                // Scenarios folder created below, which Scenario writes into, lies there.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                Root = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up the parent folders until one holds the marker file, so Root is that
                // folder whatever the build output path.
                while (!File.Exists(Path.Combine(Root, "SyroNix.slnx")))
                    Root = Path.GetDirectoryName(Root.TrimEnd(Path.DirectorySeparatorChar));
                // The process ID in the name gives each test run its own working folder.
                Work = Path.Combine(Path.GetTempPath(), "callmanager-tests-" + Process.GetCurrentProcess().Id);
                Directory.CreateDirectory(Work);
                Directory.CreateDirectory("Scenarios");

                // The 20 ms packet tick runs on its own background thread rather than a timer;
                // being a background thread, it does not keep the process alive.
                Thread packetTimer = new Thread(PacketTimer) { IsBackground = true, Name = "packet timer" };
                packetTimer.Start();
                keyWaitTimer = new System.Timers.Timer(100) { AutoReset = true };
                keyWaitTimer.Elapsed += GlobalEvents.On_EventKeyWaitTimerTick;
                keyWaitTimer.Start();
                repeatTimer = new System.Timers.Timer(1000) { AutoReset = true };
                repeatTimer.Elapsed += GlobalEvents.On_EventRepeatTimerTick;
                repeatTimer.Start();

                // Texts for SIP responses 408 and 486 and for causes 16 and 17.
                RegistrationData.CallReasons.enSipStates[408] = "No answer";
                RegistrationData.CallReasons.enSipStates[486] = "Busy";
                RegistrationData.CallReasons.enCauses[16] = "Normal call clearing";
                RegistrationData.CallReasons.enCauses[17] = "User busy";

                new AssemblyLoader();
            }
        }

        private static void PacketTimer()
        {
            // Ticks are due at fixed times of 20, 40, 60 ms and so on from the start, so a late
            // tick does not delay later ones and the rate stays at 50 per second. The argument
            // says how late the tick fired: 2 if the 60 ms tick fired at 62 ms.
            Stopwatch clock = Stopwatch.StartNew();
            long next = 0;
            while (true)
            {
                next += 20;
                while (clock.ElapsedMilliseconds < next)
                    Thread.Sleep(1);
                GlobalEvents.On_EventPacketTimerTick(null, new HighResolutionTimerElapsedEventArgs(clock.ElapsedMilliseconds - next));
            }
        }

        /// <summary>
        /// Checks the condition before the first sleep, so a condition that already holds returns
        /// at once; otherwise polls every 20 ms and returns false once the time has passed.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public static Settings Settings()
        {
            // Every manager gets the same RTP start port, 42000, and keeps its recordings under
            // the per-process working folder.
            return new Settings { SIP_IP = "127.0.0.1", RecordsPath = Path.Combine(Work, "Records"), RtpStartPort = 42000 };
        }

        /// <summary>
        /// A call manager whose SIP client is up: it raises EventSipClientInitialized once its
        /// transport listens, a moment after construction.
        /// </summary>
        public static CallManager.CallManager Manager(SipAccount account)
        {
            // The handler is attached after construction; if the event has not come within 3 s,
            // the assertion fails the test.
            CallManager.CallManager callManager = new CallManager.CallManager(Settings(), account);
            ManualResetEvent ready = new ManualResetEvent(false);
            callManager.sipClient.EventSipClientInitialized += id => ready.Set();
            Xunit.Assert.True(ready.WaitOne(3000));
            return callManager;
        }

        public static SipAccount Account(int serverPort)
        {
            return new SipAccount
            {
                accountID = Guid.NewGuid(),
                AccountName = "test",
                ID = "100",
                Password = "secret",
                Extension = "100",
                Server = "127.0.0.1:" + serverPort,
                AccountIndex = Interlocked.Increment(ref accountIndex)
            };
        }

        /// <summary>
        /// An 8 kHz 16-bit mono tone, as the scenarios' prompts are recorded.
        /// </summary>
        public static string Tone(double frequency, double seconds)
        {
            // The name holds the frequency and the length, so each tone is written once per
            // process and reused after that.
            string file = Path.Combine(Work, "tone" + frequency + "-" + seconds + ".wav");
            if (!File.Exists(file))
            {
                using (WaveFileWriter writer = new WaveFileWriter(file, new WaveFormat(8000, 16, 1)))
                {
                    // Writes seconds * 8000 samples at half of full scale: 0.5 s of 440 Hz is 4000
                    // samples.
                    for (int i = 0; i < seconds * 8000; i++)
                        writer.WriteSample((float)(0.5 * Math.Sin(2 * Math.PI * frequency * i / 8000)));
                }
            }
            return file;
        }

        /// <summary>
        /// Saves a one-step scenario under Scenarios/, where the IVR reads it; its first node
        /// is where it starts.
        /// </summary>
        public static string Scenario(bool dtmfRequired, params IvrNodeBase[] nodes)
        {
            // A GUID in "N" form gives each scenario a unique name and file, so tests never read
            // each other's scenarios.
            string name = "test-" + Guid.NewGuid().ToString("N");
            IvrStepBase step = new IvrStepBase("test", 5000, 0, nodes.ToList()) { StepStartNodePoint = nodes[0].NodePoint };
            IvrConfiguration configuration = new IvrConfiguration
            {
                ScenarioName = name,
                steps = new List<IvrStepBase> { step },
                startNodePoint = nodes[0].NodePoint,
                IsDtmfRequired = dtmfRequired
            };
            Serializaton.SerializeObjToXml(configuration, Path.Combine("Scenarios", name + ".scn"));
            return name;
        }

        public static IvrNodeBase Node(int number, string messageFile, int keyWaitTime, ExitPointer exits, params IvrAction[] actions)
        {
            return new IvrNodeBase(false, new IvrNodePoint(0, number, PhoneKey.None), messageFile, null, actions.ToList(), "node" + number,
                false, keyWaitTime, null, null, 80, "en", exits, false);
        }

        public static ExitPointer Exits(int successNode, ExitInstructions success, int timerNode = -1, ExitInstructions timer = ExitInstructions.Disconnect, int errorNode = -1, ExitInstructions error = ExitInstructions.Disconnect)
        {
            return new ExitPointer(Point(successNode), Point(timerNode), Point(errorNode), success, timer, error);
        }

        public static IvrNodePoint Point(int node)
        {
            // A negative number gives step and node -1, the point used for exits that lead
            // nowhere; any other number is a node in step 0, where Node places its nodes.
            return node < 0 ? new IvrNodePoint(-1, -1, PhoneKey.None) : new IvrNodePoint(0, node, PhoneKey.None);
        }

        public static IvrAction Action(IvrActions type, ExitPointer exits, params PhoneKey[] keys)
        {
            // The keys become the action's sequence; CheckSequence actions use them, while the
            // collecting actions in the tests are given none.
            return new IvrAction(string.Empty, keys.ToList(), type, exits);
        }
    }

    /// <summary>
    /// The callee's media end: hears the RTP the IVR sends and presses keys, as RFC 2833 events
    /// or as in-band tones.
    /// </summary>
    internal sealed class RtpPeer : IDisposable
    {
        /// <summary>
        /// One received packet: its payload type without the marker bit, and the bytes after the
        /// header.
        /// </summary>
        public sealed class Packet
        {
            public int PayloadType;
            public byte[] Payload;
        }

        private readonly UdpClient socket;
        private readonly List<Packet> packets = new List<Packet>();
        private IPEndPoint remote;
        /// <summary>
        /// Sequence and timestamp of the outgoing RTP; Send advances the sequence, and the key
        /// methods advance the timestamp.
        /// </summary>
        private ushort sequence = 1;
        private uint timestamp = 1000;
        public readonly int Port;

        public RtpPeer()
        {
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            Port = ((IPEndPoint)socket.Client.LocalEndPoint).Port;
            new Thread(Receive) { IsBackground = true, Name = "rtp peer" }.Start();
        }

        private void Receive()
        {
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = socket.Receive(ref from);
                }
                catch (Exception)
                {
                    // Close makes Receive throw, which ends this thread.
                    return;
                }
                // Anything shorter than the 12-byte fixed RTP header is skipped.
                if (data.Length < 12)
                    continue;
                // Skips the fixed header plus four bytes for each CSRC, whose count is the low
                // nibble of the first byte.
                int offset = 12 + 4 * (data[0] & 0x0F);
                lock (packets)
                {
                    // Each packet records its sender, so Send replies to where the IVR last sent
                    // from.
                    remote = from;
                    packets.Add(new Packet { PayloadType = data[1] & 0x7F, Payload = data.Skip(offset).ToArray() });
                }
            }
        }

        public List<Packet> Packets
        {
            // Returns a copy taken under the lock, so callers can read it while receiving goes on.
            get { lock (packets) return packets.ToList(); }
        }

        public bool WaitForPackets(int count, int milliseconds)
        {
            return Env.WaitFor(() => Packets.Count >= count, milliseconds);
        }

        /// <summary>
        /// The share of 20 ms packets, from the given index on, whose audio is mostly the given
        /// tone.
        /// </summary>
        public double ShareOfTone(int from, double frequency)
        {
            // Only 20 ms PCMU packets count: payload type 0 with 160 samples.
            List<Packet> audio = Packets.Skip(from).Where(p => p.PayloadType == 0 && p.Payload.Length == 160).ToList();
            if (audio.Count == 0)
                return 0;
            // A packet counts when its power at the frequency exceeds half its total energy; the
            // +1 in Energy keeps a silent packet, whose level is 0, from counting.
            return audio.Count(p => Level(p.Payload, frequency) > 0.5 * Energy(p.Payload)) / (double)audio.Count;
        }

        private static double[] Decode(byte[] payload)
        {
            return payload.Select(b => (double)MuLawDecoder.MuLawToLinearSample(b)).ToArray();
        }

        private static double Energy(byte[] payload)
        {
            return Decode(payload).Sum(s => s * s) + 1;
        }

        private static double Level(byte[] payload, double frequency)
        {
            double[] samples = Decode(payload);
            // Goertzel recurrence. For a pure sine of amplitude A over N samples, the power scaled
            // by 2/N comes to about A²N/2, which is also the packet's energy, so a pure tone
            // scores about 1.
            double coefficient = 2 * Math.Cos(2 * Math.PI * frequency / 8000), s1 = 0, s2 = 0;
            foreach (double sample in samples)
            {
                double s0 = sample + coefficient * s1 - s2;
                s2 = s1;
                s1 = s0;
            }
            return (s1 * s1 + s2 * s2 - coefficient * s1 * s2) * 2 / samples.Length;
        }

        private void Send(int payloadType, bool marker, uint packetTimestamp, byte[] payload)
        {
            byte[] packet = new byte[12 + payload.Length];
            // 0x80 is RTP version 2 with no padding, extension or CSRC. The marker bit joins the
            // payload type, sequence and timestamp are big-endian, and the SSRC is fixed at 7.
            packet[0] = 0x80;
            packet[1] = (byte)((marker ? 0x80 : 0) | payloadType);
            packet[2] = (byte)(sequence >> 8);
            packet[3] = (byte)sequence++;
            packet[4] = (byte)(packetTimestamp >> 24);
            packet[5] = (byte)(packetTimestamp >> 16);
            packet[6] = (byte)(packetTimestamp >> 8);
            packet[7] = (byte)packetTimestamp;
            packet[11] = 7;
            Buffer.BlockCopy(payload, 0, packet, 12, payload.Length);
            IPEndPoint to;
            lock (packets)
                to = remote;
            socket.Send(packet, packet.Length, to);
        }

        /// <summary>
        /// One key as RFC 2833 telephone-events (payload 101): three packets while it is held,
        /// three with the end bit.
        /// </summary>
        public void PressKey(PhoneKey key)
        {
            // All six packets share the event's start timestamp. The duration grows by 160 per
            // packet, from 160 to 960, and the last three set the end bit (0x8A rather than 0x0A,
            // volume 10). Afterwards the timestamp moves on 960, the event's length.
            uint start = timestamp;
            for (int i = 0; i < 6; i++)
            {
                ushort duration = (ushort)(160 * (i + 1));
                Send(101, i == 0, start, new byte[] { (byte)key, (byte)(i >= 3 ? 0x8A : 0x0A), (byte)(duration >> 8), (byte)duration });
                Thread.Sleep(20);
            }
            timestamp += 960;
        }

        /// <summary>
        /// One key as a DTMF tone in the PCMU audio: 100 ms of the key's two frequencies, then
        /// 100 ms of silence.
        /// </summary>
        public void PlayKeyTone(double low, double high)
        {
            // Five tone packets and five silent ones, 160 samples each, sent 20 ms apart. The
            // sample index runs on across packets so the tones keep their phase, and two sines of
            // amplitude 8000 peak at 16000, which fits a 16-bit sample.
            for (int packet = 0; packet < 10; packet++)
            {
                byte[] payload = new byte[160];
                for (int i = 0; i < 160; i++)
                {
                    int n = packet * 160 + i;
                    double sample = packet < 5 ? 8000 * (Math.Sin(2 * Math.PI * low * n / 8000) + Math.Sin(2 * Math.PI * high * n / 8000)) : 0;
                    payload[i] = MuLawEncoder.LinearToMuLawSample((short)sample);
                }
                Send(0, packet == 0, timestamp, payload);
                timestamp += 160;
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Closing the socket makes the receiving thread's Receive throw, which ends that thread.
        /// </summary>
        public void Dispose()
        {
            socket.Close();
        }
    }
}
