/*
 * Lists the voices installed for System.Speech, keeps them in voices and hands them to
 * EventVoicesReceived subscribers. Voices stays null until PopulateVoces runs.
 */
using System.Collections.Generic;
using System.Speech.Synthesis;

namespace GlobalTypes.TTS
{
    public class WinVoices
    {
        public IReadOnlyCollection<InstalledVoice> voices;
        public delegate void WinVoicesReceivedHandler(IReadOnlyCollection<InstalledVoice> voices);
        public event WinVoicesReceivedHandler EventVoicesReceived;

        public WinVoices(Configurations.AppSettings.Settings settings)
        { }

        public void PopulateVoces()
        {
            using (SpeechSynthesizer synth = new SpeechSynthesizer())
            {
                voices = synth.GetInstalledVoices();
                EventVoicesReceived?.Invoke(this.voices);
            }
        }
    }
}
