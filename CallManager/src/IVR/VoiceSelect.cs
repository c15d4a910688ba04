/*
 * Picks a text-to-speech voice for a language, from either the AWS Polly voices or the installed
 * Windows voices. It only accepts voices listed in the configured language-voice maps. Each method
 * walks the configured entries in order, returns the first voice whose id matches and whose
 * language fits, and otherwise falls back to a default.
 */
using GlobalTypes.Configurations;
using GlobalTypes.TTS;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Speech.Synthesis;
using Amazon.Polly.Model;
using GlobalTypes;
using GlobalTypes.Log;
using LaNet.TCP.TcpConsole;

namespace CallManager.IVR
{
    public class VoiceSelect
    {
        public static int GetAwsVoiceID(AwsPolly awsPolly, string language, GlobalTypes.Configurations.AppSettings.Settings settings)
        {
            //AWS
            if (settings.UseAwsTTS == true)
            {
                foreach (KeyValuePair<string, VoiceProperties> entry in settings.AwsLangVoice)
                {
                    foreach (Voice voice in awsPolly.voices)
                    {
                        if (voice.Id.Value == entry.Key)
                        {
                            // The match is a substring test against the lowercased name, so
                            // language must itself be lowercase. For example, "english" matches
                            // "US English".
                            if (voice.LanguageName.ToLower().Contains(language))
                            {
                                return awsPolly.voices.IndexOf(voice);
                            }
                        }
                        else
                        continue;
                    }
                }
            }
            // Returned when AWS TTS is off or nothing matches, in place of a real match index.
            return 33;
        }

        public static InstalledVoice GetWinVoiceID(string language, GlobalTypes.Configurations.AppSettings.Settings settings)
        {
            //WIN
            ReadOnlyCollection<InstalledVoice> voices;
            // The installed voices are read even when UseWinTTS is false, because the fallback
            // below needs them.
            using (var synth = new SpeechSynthesizer())
            {
                voices = synth.GetInstalledVoices();
            }

            if (settings.UseWinTTS == true)
            {

                foreach (KeyValuePair<string, VoiceProperties> entry in settings.WinLangVoice)
                {
                    foreach (InstalledVoice voice in voices)
                    {
                        if (voice.VoiceInfo.Id == entry.Key)
                        {
                            // For language "en", this accepts ids containing "EN-" or "enEN".
                            if (voice.VoiceInfo.Id.Contains(language.ToUpper() + "-") || voice.VoiceInfo.Id.Contains(language.ToLower() + language.ToUpper()))
                                return voice;
                            else
                                continue;
                        }
                        else
                            continue;
                    }
                }
            }

            // Falls back to the first installed voice.
            return voices[0];
        }
    }
}
