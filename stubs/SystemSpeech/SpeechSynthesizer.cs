// Stand-in for System.Speech (absent from Mono): the synthesizer members the projects call. The installed voices
// are the espeak-ng voices of this machine; speech is synthesised by espeak-ng. Output to the default audio device
// is not played here (there is no sound card): the speech is made and dropped.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Speech.AudioFormat;
using EspeakNgStandIn;

namespace System.Speech.Synthesis
{
    public class SpeechSynthesizer : IDisposable
    {
        private const int NormalWordsPerMinute = 175;
        private InstalledVoice voice;
        private Stream output;
        private SpeechAudioFormatInfo outputFormat;
        private int rate;

        /// <summary>Speaking rate from -10 (slowest) to 10 (fastest).</summary>
        public int Rate
        {
            get { return rate; }
            set
            {
                if (value < -10 || value > 10)
                    throw new ArgumentOutOfRangeException(nameof(Rate));
                rate = value;
            }
        }

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            var list = new List<InstalledVoice>();
            foreach (EspeakVoice v in EspeakNg.ListVoices())
                list.Add(new InstalledVoice(new VoiceInfo(v)));
            return list.AsReadOnly();
        }

        public void SelectVoice(string name)
        {
            foreach (InstalledVoice v in GetInstalledVoices())
            {
                if (v.VoiceInfo.Name == name)
                {
                    voice = v;
                    return;
                }
            }
            throw new ArgumentException("Cannot set voice. No matching voice is installed or the voice was disabled.", nameof(name));
        }

        public void SetOutputToDefaultAudioDevice()
        {
            output = null;
            outputFormat = null;
        }

        public void SetOutputToAudioStream(Stream audioDestination, SpeechAudioFormatInfo formatInfo)
        {
            // System.Speech also accepts 8-bit and stereo formats here, but this stub throws
            // NotSupportedException for anything other than 16-bit mono.
            if (formatInfo.BitsPerSample != AudioBitsPerSample.Sixteen || formatInfo.ChannelCount != AudioChannel.Mono)
                throw new NotSupportedException("Only 16-bit mono output is synthesised here.");
            output = audioDestination ?? throw new ArgumentNullException(nameof(audioDestination));
            outputFormat = formatInfo;
        }

        /// <summary>Writes the speech at the output stream's current position (its end for a fresh stream).</summary>
        public void Speak(string textToSpeak)
        {
            string espeakVoice = voice?.VoiceInfo.Language ?? GetInstalledVoices()[0].VoiceInfo.Language;
            int wpm = (int)(NormalWordsPerMinute * Math.Pow(2, rate / 10.0));
            int sampleRate = outputFormat?.SamplesPerSecond ?? 22050;
            byte[] pcm = EspeakNg.Synthesize(textToSpeak, espeakVoice, wpm, sampleRate);
            if (output != null)
                output.Write(pcm, 0, pcm.Length);
        }

        public void Dispose()
        {
            output = null;
        }
    }

    public class InstalledVoice
    {
        internal InstalledVoice(VoiceInfo voiceInfo)
        {
            VoiceInfo = voiceInfo;
        }

        public VoiceInfo VoiceInfo { get; }
    }

    public class VoiceInfo
    {
        internal VoiceInfo(EspeakVoice v)
        {
            Language = v.Language;
            Name = v.Name;
            Culture = CultureOf(v.Language);
            // The Id carries the culture as "LL-RR" in capitals, e.g. ESPEAK_EN-GB_EN-GB or ESPEAK_RU-RU_RU.
            string cultureName = Culture.Name.Length > 0 ? Culture.Name : v.Language;
            Id = "ESPEAK_" + cultureName.ToUpperInvariant() + "_" + v.Language.ToUpperInvariant();
            Description = "espeak-ng " + v.Name;
        }

        internal string Language { get; }
        public string Name { get; }
        public string Id { get; }
        public string Description { get; }
        public CultureInfo Culture { get; }

        private static CultureInfo CultureOf(string language)
        {
            string[] parts = language.Split('-');
            for (int n = Math.Min(parts.Length, 2); n > 0; n--)
            {
                CultureInfo c;
                try
                {
                    c = CultureInfo.GetCultureInfo(string.Join("-", parts, 0, n));
                }
                catch (ArgumentException) { continue; }
                if (!c.IsNeutralCulture)
                    return c;
                try
                {
                    return CultureInfo.CreateSpecificCulture(c.Name);
                }
                catch (Exception) { return c; }   // Mono has no specific culture for some languages
            }
            return CultureInfo.InvariantCulture;
        }
    }
}

namespace System.Speech.AudioFormat
{
    public enum AudioBitsPerSample { Eight = 8, Sixteen = 16 }
    public enum AudioChannel { Mono = 1, Stereo = 2 }

    public class SpeechAudioFormatInfo
    {
        public SpeechAudioFormatInfo(int samplesPerSecond, AudioBitsPerSample bitsPerSample, AudioChannel channel)
        {
            SamplesPerSecond = samplesPerSecond;
            BitsPerSample = bitsPerSample;
            ChannelCount = channel;
        }

        public int SamplesPerSecond { get; }
        /// <summary>
        /// In this stub, BitsPerSample and ChannelCount are the enum types, unlike System.Speech,
        /// where both properties are int.
        /// </summary>
        public AudioBitsPerSample BitsPerSample { get; }
        public AudioChannel ChannelCount { get; }
    }
}
