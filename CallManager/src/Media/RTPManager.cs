using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NAudio.Codecs;
using SIPSorcery.Sys;
using SIPSorcery.Sys.Net;
using LaNet.TCP.TcpConsole;

namespace CallManager.Media
{
    /// <summary>
    /// The RTP session of one call leg over UDP (RFC 3550): sends G.711 frames and RFC 2833
    /// events to the remote media end point, and passes what arrives on as decoded 8 kHz 16-bit
    /// PCM (payload types 0 and 8) or as raw telephone-event payloads.
    /// </summary>
    public class RTPManager : IDisposable
    {
        public const int DEFAULT_START_RTP_PORT = 40000;

        private const int RTP_HEADER_LENGTH = 12;
        private const int RTP_VERSION = 2;
        private const int PCMU_PAYLOAD_TYPE = 0;
        private const int PCMA_PAYLOAD_TYPE = 8;
        private const int DEFAULT_EVENT_PAYLOAD_TYPE = 101;

        /// <summary>
        /// Decoded remote audio, 2 bytes per sample, one event per received packet.
        /// </summary>
        public event Action<byte[]> OnRemoteAudioSampleReady;

        /// <summary>
        /// The payload (event, flags, volume, duration) of each received telephone-event packet.
        /// </summary>
        public event Action<byte[]> OnRemoteTelephoneEvent;

        private Socket m_rtpSocket;
        private Thread m_receiveThread;
        private volatile bool m_isClosed;
        private readonly object m_sendLock = new object();

        private IPEndPoint m_remoteEndPoint;

        public int LocalPort { get; private set; }

        /// <summary>
        /// The G.711 law used for sending, taken from the answer; PCMU until an answer is known.
        /// </summary>
        public int AudioPayloadType { get; set; } = PCMU_PAYLOAD_TYPE;
        public int EventPayloadType { get; set; } = DEFAULT_EVENT_PAYLOAD_TYPE;

        private ushort m_sequenceNumber;
        private uint m_timestamp;
        private readonly uint m_syncSource;

        // An event keeps the timestamp of its first packet until a packet with the end bit is
        // followed by a new one.
        private bool m_eventInProgress;
        private bool m_lastEventEnded;
        private uint m_eventTimestamp;

        /// <summary>
        /// Binds the first free even UDP port from startPort upwards on the given address and starts
        /// listening.
        /// </summary>
        public RTPManager(IPAddress localAddress, int startPort)
        {
            m_syncSource = (uint)Crypto.GetRandomInt(9);
            m_sequenceNumber = (ushort)Crypto.GetRandomInt(4);
            m_timestamp = (uint)Crypto.GetRandomInt(9);

            int port = startPort;
            while (m_rtpSocket == null)
            {
                port = FreePort.FindNextAvailableUDPPort(port);
                if (port % 2 != 0)
                {
                    port++;
                    continue;
                }
                try
                {
                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    socket.ExclusiveAddressUse = true;
                    socket.Bind(new IPEndPoint(localAddress, port));
                    m_rtpSocket = socket;
                }
                catch (SocketException)
                {
                    port += 2;
                }
            }
            LocalPort = port;

            m_receiveThread = new Thread(Receive);
            m_receiveThread.Name = "RTP " + localAddress + ":" + port;
            m_receiveThread.IsBackground = true;
            m_receiveThread.Start();
        }

        public void SetRemoteEndPoint(IPEndPoint remoteEndPoint)
        {
            m_remoteEndPoint = remoteEndPoint;
        }

        /// <summary>
        /// Encodes 16-bit PCM with the negotiated law and sends it as one packet; the timestamp
        /// moves on by the number of samples.
        /// </summary>
        public void SendAudio(byte[] pcm, int count)
        {
            int samples = count / 2;
            byte[] payload = new byte[samples];
            for (int i = 0; i < samples; i++)
            {
                short sample = (short)(pcm[2 * i] | (pcm[2 * i + 1] << 8));
                payload[i] = AudioPayloadType == PCMA_PAYLOAD_TYPE ? ALawEncoder.LinearToALawSample(sample) : MuLawEncoder.LinearToMuLawSample(sample);
            }

            lock (m_sendLock)
            {
                m_eventInProgress = false;
                Send(AudioPayloadType, false, m_timestamp, payload);
                m_timestamp += (uint)samples;
            }
        }

        /// <summary>
        /// Sends one RFC 2833 packet. The first packet of an event carries the marker bit, and all
        /// packets of one event share its start timestamp.
        /// </summary>
        public void SendEvent(byte[] eventPayload)
        {
            bool isEnd = eventPayload.Length > 1 && (eventPayload[1] & 0x80) == 0x80;
            lock (m_sendLock)
            {
                bool isNewEvent = !m_eventInProgress || (m_lastEventEnded && !isEnd);
                if (isNewEvent)
                {
                    m_eventTimestamp = m_timestamp;
                    m_eventInProgress = true;
                }
                m_lastEventEnded = isEnd;
                Send(EventPayloadType, isNewEvent, m_eventTimestamp, eventPayload);
                m_timestamp += 160;
            }
        }

        private void Send(int payloadType, bool marker, uint timestamp, byte[] payload)
        {
            IPEndPoint remote = m_remoteEndPoint;
            if (remote == null || m_isClosed)
                return;

            byte[] packet = new byte[RTP_HEADER_LENGTH + payload.Length];
            packet[0] = RTP_VERSION << 6;
            packet[1] = (byte)((marker ? 0x80 : 0) | (payloadType & 0x7F));
            packet[2] = (byte)(m_sequenceNumber >> 8);
            packet[3] = (byte)m_sequenceNumber;
            packet[4] = (byte)(timestamp >> 24);
            packet[5] = (byte)(timestamp >> 16);
            packet[6] = (byte)(timestamp >> 8);
            packet[7] = (byte)timestamp;
            packet[8] = (byte)(m_syncSource >> 24);
            packet[9] = (byte)(m_syncSource >> 16);
            packet[10] = (byte)(m_syncSource >> 8);
            packet[11] = (byte)m_syncSource;
            Buffer.BlockCopy(payload, 0, packet, RTP_HEADER_LENGTH, payload.Length);
            m_sequenceNumber++;

            try
            {
                m_rtpSocket.SendTo(packet, remote);
            }
            catch (Exception excp)
            {
                if (!m_isClosed)
                    TcpConsole.WriteLine("RTP send to " + remote + " failed: " + excp.Message);
            }
        }

        private void Receive()
        {
            byte[] buffer = new byte[2048];
            while (!m_isClosed)
            {
                int length;
                try
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    length = m_rtpSocket.ReceiveFrom(buffer, ref from);
                }
                catch (Exception)
                {
                    if (m_isClosed)
                        break;
                    continue;
                }

                try
                {
                    ProcessPacket(buffer, length);
                }
                catch (Exception excp)
                {
                    TcpConsole.WriteLine("RTP packet handling error: " + excp.Message);
                }
            }
        }

        /// <summary>
        /// Packets that are not RTP version 2 or are shorter than their headers are dropped.
        /// </summary>
        private void ProcessPacket(byte[] packet, int length)
        {
            if (length < RTP_HEADER_LENGTH || (packet[0] >> 6) != RTP_VERSION)
                return;

            int offset = RTP_HEADER_LENGTH + 4 * (packet[0] & 0x0F);
            if ((packet[0] & 0x10) != 0)
            {
                if (length < offset + 4)
                    return;
                offset += 4 + 4 * ((packet[offset + 2] << 8) | packet[offset + 3]);
            }
            int end = length;
            if ((packet[0] & 0x20) != 0)
                end -= packet[length - 1];
            if (end <= offset)
                return;

            int payloadType = packet[1] & 0x7F;
            byte[] payload = new byte[end - offset];
            Buffer.BlockCopy(packet, offset, payload, 0, payload.Length);

            if (payloadType == PCMU_PAYLOAD_TYPE || payloadType == PCMA_PAYLOAD_TYPE)
            {
                byte[] pcm = new byte[payload.Length * 2];
                for (int i = 0; i < payload.Length; i++)
                {
                    short sample = payloadType == PCMA_PAYLOAD_TYPE ? ALawDecoder.ALawToLinearSample(payload[i]) : MuLawDecoder.MuLawToLinearSample(payload[i]);
                    pcm[2 * i] = (byte)sample;
                    pcm[2 * i + 1] = (byte)(sample >> 8);
                }
                OnRemoteAudioSampleReady?.Invoke(pcm);
            }
            else if (payloadType == EventPayloadType)
            {
                OnRemoteTelephoneEvent?.Invoke(payload);
            }
        }

        /// <summary>
        /// Closes the socket, which also ends the receive thread. Safe to call more than once, and
        /// from a handler running on the receive thread.
        /// </summary>
        public void Close()
        {
            if (m_isClosed)
                return;
            m_isClosed = true;
            try
            {
                m_rtpSocket.Close();
            }
            catch (Exception)
            {
            }
            if (m_receiveThread != null && m_receiveThread != Thread.CurrentThread)
            {
                m_receiveThread.Join(500);
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
