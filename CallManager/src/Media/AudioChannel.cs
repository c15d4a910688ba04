using System;
using NAudio.Wave;

namespace CallManager.Media
{
    /// <summary>
    /// Carries the IVR's audio into one call leg and the leg's decoded audio to the in-band DTMF
    /// detector and the recording.
    /// </summary>
    public class AudioChannel : IDisposable
    {
        private const int TELEPHONE_EVENT_PAYLOAD = 101;

        private readonly RTPManager rtpManager;

        /// <summary>
        /// Set by the IVR when keys are detected in-band; every decoded remote sample is added to
        /// it.
        /// </summary>
        public BufferedWaveProvider dtmf_waveProvider;

        /// <summary>
        /// The call recording (8 kHz 16-bit mono), opened by the call manager on answer.
        /// </summary>
        public WaveFileWriter wfWriter;
        public readonly object recordLocker = new object();

        public AudioChannel(RTPManager rtpManager)
        {
            this.rtpManager = rtpManager;
            rtpManager.OnRemoteAudioSampleReady += RemoteAudioSampleReceived;
        }

        /// <summary>
        /// Handler of MessageSampleReady. Payload type 101 is a 4-byte RFC 2833 event; any other is
        /// 16-bit PCM (one 20 ms packet is 320 bytes), sent as one G.711 packet. Senders pass a
        /// byte count of 0 for a whole buffer.
        /// </summary>
        public void AudioSampleAvailable(object sender, WaveInEventArgs e, int payloadType = -1)
        {
            if (payloadType == TELEPHONE_EVENT_PAYLOAD)
            {
                rtpManager.SendEvent(e.Buffer);
            }
            else
            {
                rtpManager.SendAudio(e.Buffer, e.BytesRecorded > 0 ? e.BytesRecorded : e.Buffer.Length);
            }
        }

        private void RemoteAudioSampleReceived(byte[] sample)
        {
            BufferedWaveProvider provider = dtmf_waveProvider;
            if (provider != null)
            {
                provider.AddSamples(sample, 0, sample.Length);
            }
        }

        /// <summary>
        /// Appends decoded remote audio to the recording while one is open.
        /// </summary>
        public void Record(byte[] sample)
        {
            lock (recordLocker)
            {
                if (wfWriter != null)
                {
                    wfWriter.Write(sample, 0, sample.Length);
                }
            }
        }

        /// <summary>
        /// Finishes the recording, so its header holds the final length.
        /// </summary>
        public void Close()
        {
            rtpManager.OnRemoteAudioSampleReady -= RemoteAudioSampleReceived;
            lock (recordLocker)
            {
                if (wfWriter != null)
                {
                    wfWriter.Dispose();
                    wfWriter = null;
                }
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
