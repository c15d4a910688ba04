/*
 * Checks that both text-to-speech back ends, an Amazon Polly wrapper and the Windows voices,
 * return raw speech that can be saved as an 8 kHz, 16-bit mono wave. AssertSpeech does the shared
 * work: it checks the size, wraps the PCM in a WAV through NAudio, reads the file back and looks
 * for a sample that is not silence.
 */
using System.IO;
using System.Linq;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.TTS;
using NAudio.Wave;
using Xunit;

namespace GlobalTypes.Tests
{
    public class TtsTests
    {
        private static void AssertSpeech(MemoryStream pcm, string wavFile)
        {
            // At 8000 samples per second and 2 bytes per sample, 8000 bytes is half a second; an
            // even length means no half sample is left over.
            Assert.True(pcm.Length > 8000, "less than half a second of speech");
            Assert.Equal(0, pcm.Length % 2);
            pcm.Position = 0;
            // WaveFormat(8000, 1) means 16-bit PCM, so the bytes are taken as 16-bit mono samples
            // without conversion.
            using (var raw = new RawSourceWaveStream(pcm, new WaveFormat(8000, 1)))
                WaveFileWriter.CreateWaveFile(wavFile, raw);
            using (var reader = new WaveFileReader(wavFile))
            {
                Assert.Equal(8000, reader.WaveFormat.SampleRate);
                Assert.Equal(16, reader.WaveFormat.BitsPerSample);
                byte[] data = new byte[reader.Length];
                reader.Read(data, 0, data.Length);
                // At least one sample must exceed 1000 in magnitude, which rules out a stream that
                // is only silence.
                Assert.Contains(Enumerable.Range(0, data.Length / 2), i => System.Math.Abs(System.BitConverter.ToInt16(data, 2 * i)) > 1000);
            }
        }

        [Fact]
        public void PollyVoiceSpeaksTextToWave()
        {
            using (var dir = new WorkDir())
            {
                var polly = new AwsPolly(new Settings { Akey = "key", Skey = "secret" });
                Assert.True(polly.voices.Count > 33);
                // The voice list filled at construction is expected to equal, in the same order,
                // what PopulateVoces returns.
                Assert.Equal(polly.voices.Select(v => v.Id.Value), polly.PopulateVoces().Select(v => v.Id.Value));
                // GetSpeechStream takes the voice as an index into voices; FindIndex gives -1 if
                // no voice has "english" in its language name.
                int english = polly.voices.FindIndex(v => v.LanguageName.ToLower().Contains("english"));
                using (MemoryStream pcm = polly.GetSpeechStream("Your order number twelve is ready", english))
                    AssertSpeech(pcm, dir.File("polly.wav"));
                polly.Close();
            }
        }

        [Fact]
        public void WindowsVoiceSpeaksTextToWave()
        {
            using (var dir = new WorkDir())
            {
                var voices = new WinVoices(null);
                voices.PopulateVoces();
                // First throws if no installed voice has "RU-" in its Id, so the test fails on a
                // host without a Russian voice.
                var russian = voices.voices.First(v => v.VoiceInfo.Id.Contains("RU-"));
                var settings = new Settings();
                settings.WinLangVoice.Add(russian.VoiceInfo.Id, new VoiceProperties(2) { LanguageCode = "ru" });
                using (MemoryStream pcm = new MS_Synthezer(settings).GetSpeechStream("Добрый день", russian))
                    AssertSpeech(pcm, dir.File("win.wav"));
            }
        }
    }
}
