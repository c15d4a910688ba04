/*
 * Streams a loaded audio buffer out in 320-byte frames, one frame per tick of the shared packet
 * timer. PlayMessageStream fills data and read from text-to-speech or from a WAV file under the
 * application base directory. PlayMessageStreamFromMemory fills them from a raw memory stream.
 * Each method then subscribes PacketTimer_Elapsed, which advances position through data and raises
 * EventMessageSampleReady for each full frame. When position reaches read, Complete raises
 * EventMessagePlayComplete and unsubscribes. Silence mode uses the same handler but sends a
 * constant frame until StopPlaySilence.
 */
using LaNet.TCP.TcpConsole;
using NAudio.Dsp;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CallManager.IVR
{
    public class PlayMessage : IDisposable
    {
        private bool useTTS;
        private byte[] data;
        private int read;
        private GlobalTypes.TTS.AwsPolly awsPolly;
        private GlobalTypes.TTS.MS_Synthezer mS_Synthezer;

        public GlobalTypes.Configurations.AppSettings.Settings settings;
                
        public bool IsPlaying { get; set; }
        public bool IsPlayingSilence { get; set; }
        public bool IsPlayVar { get; set; }
        public string VariableFileName { get; set; }
        public bool IsPlayingTTS { get; set; }

        /// <summary>
        /// position is the next unread byte in data and y is how far sample is filled. sample is
        /// reused across frames, so handlers receive the same array each time and its contents are
        /// overwritten by the next frame.
        /// </summary>
        long position = 0;
        byte[] sample = new byte[320];
        byte[] sample2 = new byte[160];
        int y = 0;

        public event MessageSampleReady EventMessageSampleReady;
        public event MessageTimeCalculatedHandler EventMessageTimeCalculated;
        public event MessagePlayComplete EventMessagePlayComplete;

        #region Constructors
        public PlayMessage()
        {
        }
        /// <summary>
        /// An engine is created only when useTTS is on, and only for each setting flag that is
        /// enabled; PlayMessageStream later checks the same flags before calling it.
        /// </summary>
        public PlayMessage(bool useTTS, GlobalTypes.Configurations.AppSettings.Settings settings)
        {
            this.settings = settings;
            this.useTTS = useTTS;
            this.IsPlayingTTS = useTTS;
            IsPlayVar = false;
            VariableFileName = string.Empty;

            if (useTTS)
            {
                if (settings.UseAwsTTS)
                {
                    awsPolly = new GlobalTypes.TTS.AwsPolly(settings);
                }
                if (settings.UseWinTTS)
                {
                    mS_Synthezer = new GlobalTypes.TTS.MS_Synthezer(settings);
                }
            }
        }
        #endregion

        #region Timer
        private void PacketTimer_Elapsed(object sender, GlobalTypes.Extensions.HighResolutionTimerElapsedEventArgs e)
        {
            // Silence takes precedence over a loaded message: while IsPlayingSilence is set, data
            // and position are left untouched.
            if (this.IsPlayingSilence)
            {
                // silence
                byte silence = 0;
                silence = 1;
                
                // Each silence tick allocates a new 320-byte array and assigns it to sample, so
                // later message frames are written into that new array.
                sample = Enumerable.Repeat(silence, 320).ToArray();
                EventMessageSampleReady?.Invoke(this, new WaveInEventArgs(sample, 0), -1);

            }
            else
            {
                // Copies two bytes per step from position; after 160 steps y reaches 320, one
                // frame is sent, and the loop breaks, so at most one frame goes out per tick. A
                // tail shorter than 320 bytes is never sent. Example: read = 1000 sends three
                // frames (960 bytes) on three ticks; the fourth tick copies the last 40 bytes,
                // sends nothing and completes.
                for (long x = position; x < read; x += 2)
                {
                    sample[y] = data[x];
                    sample[y + 1] = data[x + 1];
                    // position is updated inside the loop so that after the break it points at the
                    // first byte of the next frame.
                    position = x + 2;

                    y += 2;
                    if (y == 320)
                    {
                        EventMessageSampleReady?.Invoke(this, new WaveInEventArgs(sample, 0), -1);
                        y = 0;
                        break;
                    }
                }

                // Completion is checked once all data has been consumed. The handler then
                // unsubscribes itself, so no later tick reads past read.
                if (position >= read)
                {
                    y = 0;
                    Complete();
                }
            }
        }
        #endregion

        /// <summary>
        /// Reports the message played and stops taking timer ticks.
        /// </summary>
        private void Complete()
        {
            // The event fires before the unsubscribe, so if a handler starts a new play on this
            // instance, the subscription it adds is removed by the next line and IsPlaying ends
            // false.
            EventMessagePlayComplete?.Invoke(this);
            GlobalEvents.EventPacketTimerTick -= PacketTimer_Elapsed;
            IsPlaying = false;
        }

        public void PlayMessageStream(string fileName, string ttsText, string language, bool isPlayVar = false, int awsVoceIndex = 33)
        {
            VariableFileName = fileName;
            IsPlayVar = isPlayVar;
            // Resetting position and y before loading makes a new message start at its first byte,
            // with no leftover partial frame.
            position = 0;
            y = 0;
            if (useTTS && !string.IsNullOrEmpty(ttsText))
            {
                if (settings.UseAwsTTS)
                {
                    using (MemoryStream memoryStream = awsPolly.GetSpeechStream(GetPhrase(ttsText, language), VoiceSelect.GetAwsVoiceID(awsPolly, GetFullLangugeName(language), settings)))
                    {
                        data = new byte[memoryStream.Length];
                        data = memoryStream.ToArray();
                        read = Convert.ToInt32(memoryStream.Length);
                        // The duration passed is read / 320 / 50 in integer division. For example,
                        // 48000 bytes gives 150 frames and then 3; 47999 bytes gives 149 and then
                        // 2.
                        EventMessageTimeCalculated?.Invoke(read / 320 / 50);
                    }
                }
                // If both flags are on, this block runs after the AWS block, and its bytes replace
                // data and read.
                if (settings.UseWinTTS)
                {
                    using (MemoryStream memoryStream = mS_Synthezer.GetSpeechStream(GetPhrase(ttsText, language), VoiceSelect.GetWinVoiceID(language, settings)))
                    {
                        data = new byte[memoryStream.Length];
                        data = memoryStream.ToArray();
                        read = Convert.ToInt32(memoryStream.Length);
                        EventMessageTimeCalculated?.Invoke(read / 320 / 50);
                    }
                }
            }
            else if (useTTS && string.IsNullOrEmpty(ttsText))
            {
                // In TTS mode, empty text finishes at once: the done event fires with no frames
                // and no timer subscription. fileName is not used for audio in this mode.
                Complete();
                return;
            }
            else if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    using (WaveFileReader wav = new WaveFileReader(AppDomain.CurrentDomain.BaseDirectory + fileName))
                    {
                        data = new byte[wav.Length];
                        // WaveFileReader.Read returns sample bytes only, without the header; read
                        // keeps the count actually returned, and that count bounds the tick loop.
                        read = wav.Read(data, 0, data.Length);
                        EventMessageTimeCalculated?.Invoke(wav.TotalTime.TotalSeconds);
                    }
                }
                catch (Exception exx)
                {
                    TcpConsole.WriteLine($"Play Message. Wav File Reasing Error.\r\n{exx.Message}");
                    // A load failure is reported as completion so that listeners are not left
                    // waiting for frames.
                    Complete();
                    return;
                }
            }
            else
            {
                Complete();
                return;
            }

            // Subscribing only after data and read are set means the first tick always sees the
            // fully loaded buffer.
            GlobalEvents.EventPacketTimerTick += PacketTimer_Elapsed;
            IsPlaying = true;
        }

        public void PlayMessageStreamFromMemory(MemoryStream ms, string ttsText, string language, bool isPlayVar = false, int awsVoceIndex = 33)
        {
            MemoryStream mss = ms;
            IsPlayVar = isPlayVar;

            if (mss != null)
            {
                try
                {
                    mss.Flush();
                    // The stream is rewound to 0 so the raw wrapper reads from its start; the
                    // format is 8000 Hz mono.
                    mss.Position = 0;
                    using (RawSourceWaveStream wav = new RawSourceWaveStream(mss, new WaveFormat(8000, 1)))
                    {

                        data = new byte[wav.Length];
                        read = wav.Read(data, 44, data.Length - 44);
                        EventMessageTimeCalculated?.Invoke(wav.TotalTime.TotalSeconds);
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is only logged. The method still subscribes and marks playing
                    // with whatever data and read already hold, which also happens when ms is
                    // null.
                    TcpConsole.WriteLine($"PlayMessageFromMemory Error {ex.Message}");
                }
            }
            GlobalEvents.EventPacketTimerTick += PacketTimer_Elapsed;
            IsPlaying = true;
        }

        /// <summary>
        /// IsPlaying is not changed here. Frames keep going out until StopPlaySilence, which
        /// removes the shared handler, so a message on this instance also stops getting ticks.
        /// </summary>
        public void PlaySilence()
        {
            GlobalEvents.EventPacketTimerTick += PacketTimer_Elapsed;
            IsPlayingSilence = true;
        }

        public void StopPlaySilence()
        {
            // stop play Silence
            GlobalEvents.EventPacketTimerTick -= PacketTimer_Elapsed;
            IsPlayingSilence = false;
        }

        public static string GetPhrase(string ttsText, string language)
        {
            // Trailing characters are trimmed in the order newline, carriage return, space. For
            // example, "abc \r\n" becomes "abc", but "abc\n " becomes "abc\n".
            if (!ttsText.StartsWith("!"))
            {
                // trim trailing line breaks and spaces
                return ttsText.TrimEnd('\n').TrimEnd('\r').TrimEnd(' ');
                
            }
            else
            {
                // language select
                if (!File.Exists($"tts{language}.txt"))
                {
                    language = "en";
                }

                using (StreamReader sr = new StreamReader($"tts{language}.txt"))
                {
                    while (!sr.EndOfStream)
                    {
                        string str = sr.ReadLine();
                        // Each line is split on "~"; the text before the first "~" is compared,
                        // ignoring case, with ttsText minus its leading "!". A match returns the
                        // text after the first "~"; no match returns ttsText unchanged, "!"
                        // included.
                        if (str.Split('~')[0].ToLower() == ttsText.ToLower().Remove(0, 1))
                        {
                            return str.Split('~')[1];
                        }
                    }
                    return ttsText;
                }
            }
        }

        public static string GetPhraseFromVariable(string variableValue)
        {

            return string.Empty;

        }

        /// <summary>
        /// Any code not listed here, including null, maps to "english".
        /// </summary>
        public static string GetFullLangugeName(string language)
        {
            if (language == "ru")
            {
                return "russian";
            }
            else if (language == "en")
            {
                return "english";
            }
            else if (language == "ro")
            {
                return "romanian";
            }
            else if (language == "nl")
            {
                return "dutch";
            }
            else if (language == "de")
            {
                return "german";
            }

            return "english";
        }

        public void Close()
        {
            Dispose();
        }
        /// <summary>
        /// The null check means Polly is closed at most once, even though both Close and the
        /// finalizer also call Dispose.
        /// </summary>
        public void Dispose()
        {
            GlobalEvents.EventPacketTimerTick -= PacketTimer_Elapsed;
            if(awsPolly != null)
            {
                awsPolly.Close();
                awsPolly = null;
            }

        }
        ~PlayMessage()
        {
            Dispose();
        }
    }
}
