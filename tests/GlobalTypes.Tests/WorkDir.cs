using System;
using System.IO;
using NAudio.Wave;
using Xunit;

// The jobs read and write relative folders (Scenarios, Sounds, Reports) in the working directory,
// so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GlobalTypes.Tests
{
    /// <summary>A fresh working directory for one test, removed afterwards.</summary>
    public sealed class WorkDir : IDisposable
    {
        private readonly string previous;
        public string Path { get; }

        public WorkDir()
        {
            previous = Environment.CurrentDirectory;
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gt-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
        }

        public string File(string relative) => System.IO.Path.Combine(Path, relative);

        /// <summary>Writes a tone as a WAV file (16-bit mono PCM) under the working directory.</summary>
        public string Wav(string relative, int sampleRate = 8000, double seconds = 0.2)
        {
            string full = File(relative);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            using (var w = new WaveFileWriter(full, new WaveFormat(sampleRate, 16, 1)))
            {
                int n = (int)(sampleRate * seconds);
                for (int i = 0; i < n; i++)
                    w.WriteSample((float)(0.3 * Math.Sin(2 * Math.PI * 440 * i / sampleRate)));
            }
            return full;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            try { Directory.Delete(Path, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
