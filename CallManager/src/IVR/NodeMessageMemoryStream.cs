/*
 * Loads the audio for one IVR node message into a memory stream, either from a WAV file or from
 * text-to-speech. It also derives a MessageTime value from the stream length. Dispose releases the
 * stream and the Polly client.
 */
using System.IO;
using System;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.TTS;

namespace CallManager.IVR
{
    public class NodeMessageMemoryStream : IDisposable
    {
        public MemoryStream ms { get; set; }
        public double MessageTime { get; set; }
        AwsPolly awsPolly;
        MS_Synthezer mS_Synthezer;

        /// <summary>
        /// A file stream of 44 bytes or fewer is not copied, leaving ms empty. When both UseAwsTTS
        /// and UseWinTTS are set, the Windows result replaces the AWS one.
        /// </summary>
        public NodeMessageMemoryStream(string file, string ttsMessage,bool useTts, string language ,Settings settings)
        {
            
            ms = new MemoryStream();
            if (!useTts)
            {
                // Backslashes are turned into the platform's separator before the path is opened.
                using (GlobalTypes.IVR.WavInMemoryAssembler wavAssembler = new GlobalTypes.IVR.WavInMemoryAssembler(file.Replace('\\', Path.DirectorySeparatorChar), ""))
                {
                    if (wavAssembler.ms != null && wavAssembler.ms.Length > 44)
                    {
                        wavAssembler.ms.Flush();
                        // Rewinds before CopyTo, because CopyTo reads from the current position.
                        wavAssembler.ms.Position = 0;
                        wavAssembler.ms.CopyTo(ms);
                    }
                }
            }
            else
            {
                if (settings.UseAwsTTS)
                {
                    awsPolly = new AwsPolly(settings);
                    ms = awsPolly.GetSpeechStream(PlayMessage.GetPhrase(ttsMessage, language),
                        VoiceSelect.GetAwsVoiceID(awsPolly, PlayMessage.GetFullLangugeName(language), settings));
                }
                if (settings.UseWinTTS)
                {
                    mS_Synthezer = new MS_Synthezer(settings);
                    ms = mS_Synthezer.GetSpeechStream(PlayMessage.GetPhrase(ttsMessage, language),
                        VoiceSelect.GetWinVoiceID(language, settings));
                }
            }
            // Integer arithmetic on the byte length; for example 160000 bytes gives 160000 / 320 =
            // 500, then 500 / 50 = 10. Remainders are dropped, so any stream under 16000 bytes
            // gives 0.
            MessageTime = Convert.ToInt32(ms.Length) / 320 / 50;
        }
        public void Dispose()
        {
            if (ms != null)
                ms.Dispose();

            if (awsPolly != null)
                awsPolly.Close();
        }
    }
}
