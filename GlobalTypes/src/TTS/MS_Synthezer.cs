/*
 * Speaks text with an installed Windows voice through System.Speech, either aloud on the default
 * device, optionally also saved as WAV, or into a memory stream of 8000 Hz 16-bit mono PCM. Each
 * call creates and disposes its own SpeechSynthesizer. GetSpeechStream reads its speaking rate
 * from the settings' WinLangVoice entry for the voice's id, while PlayTextWithVoice takes the rate
 * as a parameter. VoiceProperties holds a rate, pitch and language code.
 */
using NAudio.Wave;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Speech.AudioFormat;
using System.Speech.Synthesis;
using Microsoft.Win32;
using System.IO.Ports;
using GlobalTypes;
using GlobalTypes.Configurations;

namespace GlobalTypes.TTS
{
    public class MS_Synthezer
    {
        private Configurations.AppSettings.Settings settings;
        public MS_Synthezer(Configurations.AppSettings.Settings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Saving speaks the text a second time, silently into memory, since the first Speak went
        /// to the speakers. If the dialog is cancelled, tempFileName stays empty, the write throws
        /// and the exception is swallowed.
        /// </summary>
        public void PlayTextWithVoice(string text, InstalledVoice voice, int rate = 0, bool saveToFile = false, string tempFileName = "")
        {
            try
            {
                using (SpeechSynthesizer synth = new SpeechSynthesizer())
                {
                   
                    synth.SelectVoice(voice.VoiceInfo.Name);
                    synth.SetOutputToDefaultAudioDevice();
                    synth.Rate = rate;
                    synth.Speak(text);

                    if (saveToFile)
                    {
                        if (string.IsNullOrEmpty(tempFileName))
                        {
                            SaveFileDialog saveFile = new SaveFileDialog();
                            saveFile.Filter = "wav files (*.wav)|*.wav|All files (*.*)|*.*";
                            if (saveFile.ShowDialog() == true)
                            {
                                tempFileName = saveFile.FileName;
                            }
                        }
                        using (var memStream = new MemoryStream())
                        {
                            synth.SetOutputToAudioStream(memStream, new SpeechAudioFormatInfo(8000, AudioBitsPerSample.Sixteen, AudioChannel.Mono));
                            synth.Speak(text);
                            memStream.Position = 0;

                            using (RawSourceWaveStream wav = new RawSourceWaveStream(memStream, new WaveFormat(8000, 1)))
                            {
                                try
                                {
                                    WaveFileWriter.CreateWaveFile(tempFileName, wav);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        public MemoryStream GetSpeechStream(string text, InstalledVoice voice)
        {
            using (SpeechSynthesizer synth = new SpeechSynthesizer())
            {
                var vcs = synth.GetInstalledVoices();
                synth.SelectVoice(voice.VoiceInfo.Name);
                // Looks up the rate in settings.WinLangVoice by the voice's id.
                synth.Rate = settings.WinLangVoice[voice.VoiceInfo.Id].Rate;

                var ret = new MemoryStream();
                synth.SetOutputToAudioStream(ret, new SpeechAudioFormatInfo(8000, AudioBitsPerSample.Sixteen, AudioChannel.Mono));
                synth.Speak(text);

                // The stream is not rewound after Speak, so a caller must set Position to 0 before
                // reading it.
                return ret;
            }
        }
    }

    [Serializable]
    public class VoiceProperties
    {
        public int Rate { get; set; }
        public int Pitch { get; set; }
        public string LanguageCode { get; set; }
        public VoiceProperties() { }
        /// <summary>
        /// New VoiceProperties() binds to the parameterless constructor, which also leaves Rate and
        /// Pitch at 0.
        /// </summary>
        public VoiceProperties(int rate = 0, int pitch = 0) 
        {
            Rate = rate;
            Pitch = pitch;
        }
    }

}
