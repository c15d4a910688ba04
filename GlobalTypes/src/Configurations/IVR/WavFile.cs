using NAudio.Wave;
using System;

namespace GlobalTypes.Configurations.IVR
{
    /// <summary>
    /// Reads a WAV file and tells whether it is in the format the calls play: PCM, 16-bit, mono,
    /// 8000 Hz.
    /// </summary>
    public class WavFile
    {
        private readonly string fileName;

        public WavFile(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// Fills audio with the samples scaled to -1..1 and samples with the raw 16-bit values, and
        /// returns true, when the file is 8 kHz 16-bit mono PCM; otherwise (also when it cannot be
        /// read as WAV) returns false and leaves both arrays as they were.
        /// </summary>
        public bool readData(ref double[] audio, ref double[] samples)
        {
            try
            {
                using (var reader = new WaveFileReader(fileName))
                {
                    WaveFormat f = reader.WaveFormat;
                    if (f.Encoding != WaveFormatEncoding.Pcm || f.BitsPerSample != 16 || f.Channels != 1 || f.SampleRate != 8000)
                        return false;

                    byte[] data = new byte[reader.Length];
                    int read = reader.Read(data, 0, data.Length);
                    int count = read / 2;
                    audio = new double[count];
                    samples = new double[count];
                    for (int i = 0; i < count; i++)
                    {
                        short s = BitConverter.ToInt16(data, 2 * i);
                        samples[i] = s;
                        audio[i] = s / 32768.0;
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
