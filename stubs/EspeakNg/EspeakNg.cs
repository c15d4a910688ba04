// Part of the stand-ins for Amazon Polly and System.Speech (neither can be had here): lists the voices of
// espeak-ng (Debian package espeak-ng) and synthesises text with it as raw signed 16-bit little-endian mono PCM
// at the sample rate the caller asks for. Compiled into both stand-in assemblies.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace EspeakNgStandIn
{
    internal class EspeakVoice
    {
        public string Language;   // e.g. "en-gb"
        public string Name;       // e.g. "English (Great Britain)"
        public bool Female;
    }

    internal static class EspeakNg
    {
        private const string Program = "espeak-ng";

        /// <summary>The voices espeak-ng reports, in its own order (sorted by language).</summary>
        public static List<EspeakVoice> ListVoices()
        {
            string text = Encoding.UTF8.GetString(Run("--voices", null));
            var voices = new List<EspeakVoice>();
            string[] lines = text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Columns: Pty Language Age/Gender VoiceName File [Other languages]
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cols = lines[i].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (cols.Length < 5)
                    continue;
                voices.Add(new EspeakVoice
                {
                    Language = cols[1],
                    Female = cols[2].EndsWith("F"),
                    Name = cols[3].Replace('_', ' ').Trim()
                });
            }
            return voices;
        }

        /// <summary>
        /// Speaks text with the voice at wordsPerMinute and returns raw s16le mono PCM at sampleRate.
        /// </summary>
        public static byte[] Synthesize(string text, string voice, int wordsPerMinute, int sampleRate)
        {
            byte[] wav = Run("-v " + voice + " -s " + wordsPerMinute + " --stdin --stdout", Encoding.UTF8.GetBytes(text ?? string.Empty));
            int srcRate;
            short[] samples = ReadWav(wav, out srcRate);
            short[] outSamples = Resample(samples, srcRate, sampleRate);
            byte[] pcm = new byte[outSamples.Length * 2];
            Buffer.BlockCopy(outSamples, 0, pcm, 0, pcm.Length);
            if (!BitConverter.IsLittleEndian)
                for (int i = 0; i < pcm.Length; i += 2) { byte b = pcm[i]; pcm[i] = pcm[i + 1]; pcm[i + 1] = b; }
            return pcm;
        }

        private static byte[] Run(string arguments, byte[] input)
        {
            var psi = new ProcessStartInfo(Program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = input != null,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            using (Process p = Process.Start(psi))
            {
                var errors = new StringBuilder();
                p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (errors) errors.AppendLine(e.Data); };
                p.BeginErrorReadLine();
                if (input != null)
                {
                    p.StandardInput.BaseStream.Write(input, 0, input.Length);
                    p.StandardInput.BaseStream.WriteByte((byte)'\n');
                    p.StandardInput.Close();
                }
                var output = new MemoryStream();
                p.StandardOutput.BaseStream.CopyTo(output);
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(Program + " " + arguments + " failed (" + p.ExitCode + "): " + errors);
                return output.ToArray();
            }
        }

        // espeak-ng writes a 16-bit mono RIFF/WAVE; when writing to a pipe its size fields are not final,
        // so the data chunk is taken to run to the end of the output.
        private static short[] ReadWav(byte[] wav, out int rate)
        {
            if (wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
                throw new InvalidDataException(Program + " did not return WAVE data.");
            rate = 22050;
            int pos = 12;
            while (pos + 8 <= wav.Length)
            {
                string id = Encoding.ASCII.GetString(wav, pos, 4);
                int size = BitConverter.ToInt32(wav, pos + 4);
                if (id == "fmt ")
                {
                    rate = BitConverter.ToInt32(wav, pos + 12);
                }
                else if (id == "data")
                {
                    int start = pos + 8;
                    int length = size <= 0 || start + size > wav.Length ? wav.Length - start : size;
                    var samples = new short[length / 2];
                    for (int i = 0; i < samples.Length; i++)
                        samples[i] = (short)(wav[start + 2 * i] | (wav[start + 2 * i + 1] << 8));
                    return samples;
                }
                pos += 8 + size;
            }
            return new short[0];
        }

        // Averages the source samples that fall into each output sample's period (a box low-pass), then steps on.
        private static short[] Resample(short[] src, int srcRate, int dstRate)
        {
            if (srcRate == dstRate || src.Length == 0)
                return src;
            double step = (double)srcRate / dstRate;
            int count = (int)(src.Length / step);
            var dst = new short[count];
            for (int i = 0; i < count; i++)
            {
                double centre = i * step;
                int from = Math.Max(0, (int)Math.Floor(centre - step / 2));
                int to = Math.Min(src.Length - 1, (int)Math.Ceiling(centre + step / 2));
                long sum = 0;
                for (int j = from; j <= to; j++)
                    sum += src[j];
                dst[i] = (short)(sum / (to - from + 1));
            }
            return dst;
        }
    }
}
