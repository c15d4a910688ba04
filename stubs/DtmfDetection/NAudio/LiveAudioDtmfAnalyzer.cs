// Stand-in for DtmfDetection (not available as a package): watches live audio (a BufferedWaveProvider or an IWaveIn) for DTMF tones.
using System;
using System.Threading;
using NAudio.Wave;

namespace DtmfDetection.NAudio
{
    public class LiveAudioDtmfAnalyzer
    {
        private readonly BufferedWaveProvider m_source;
        private readonly IWaveIn m_waveIn;
        private readonly bool m_forceMono;
        private readonly object m_lock = new object();
        private Thread m_reader;
        private volatile bool m_stop;

        /// <summary>Raised on the reader thread when a tone ends.</summary>
        public event Action<DtmfToneEnd> DtmfToneStopped;

        /// <summary>Reads 16-bit PCM from the buffer; forceMono mixes the channels down.</summary>
        public LiveAudioDtmfAnalyzer(BufferedWaveProvider source, bool forceMono)
        {
            m_source = source;
            m_forceMono = forceMono;
        }

        /// <summary>Captures from the device into a buffer of its own.</summary>
        public LiveAudioDtmfAnalyzer(IWaveIn waveIn, bool forceMono)
        {
            m_waveIn = waveIn;
            m_forceMono = forceMono;
            m_source = new BufferedWaveProvider(waveIn.WaveFormat) { DiscardOnBufferOverflow = true };
            m_waveIn.DataAvailable += (s, e) => m_source.AddSamples(e.Buffer, 0, e.BytesRecorded);
        }

        public void StartCapturing()
        {
            m_waveIn.StartRecording();
            StartBufferReading();
        }

        public void StartBufferReading()
        {
            lock (m_lock)
            {
                if (m_reader != null && m_reader.IsAlive) return;
                m_stop = false;
                m_reader = new Thread(ReadBuffer) { IsBackground = true, Name = "dtmf" };
                m_reader.Start();
            }
        }

        public void StopBufferReading()
        {
            Thread reader;
            lock (m_lock)
            {
                m_stop = true;
                reader = m_reader;
                m_reader = null;
            }
            if (reader != null && reader != Thread.CurrentThread) reader.Join(1000);
        }

        private void ReadBuffer()
        {
            WaveFormat format = m_source.WaveFormat;
            if (format.BitsPerSample != 16) throw new NotSupportedException("Only 16-bit PCM is read, not " + format.BitsPerSample + "-bit.");
            int channels = format.Channels;
            var detector = new GoertzelBlockDetector(format.SampleRate);
            var tracker = new DtmfToneTracker();
            tracker.ToneStopped += tone => DtmfToneStopped?.Invoke(tone);

            int frameBytes = 2 * channels;
            byte[] bytes = new byte[detector.BlockSize * frameBytes];
            float[] block = new float[detector.BlockSize];
            while (!m_stop)
            {
                if (m_source.BufferedBytes < bytes.Length)
                {
                    Thread.Sleep(10);
                    continue;
                }
                int read = m_source.Read(bytes, 0, bytes.Length);
                if (read < bytes.Length) continue;
                for (int i = 0; i < block.Length; i++)
                {
                    // forceMono mixes all channels; otherwise the first channel is analysed.
                    int used = m_forceMono ? channels : 1;
                    float sum = 0;
                    for (int c = 0; c < used; c++) sum += BitConverter.ToInt16(bytes, i * frameBytes + 2 * c) / 32768f;
                    block[i] = sum / used;
                }
                tracker.Next(detector.Detect(block));
            }
        }
    }
}
