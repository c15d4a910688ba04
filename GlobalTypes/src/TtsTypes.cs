/*
 * Voice-list callbacks: one takes installed System.Speech voices as a read-only collection, the
 * other a list of Amazon Polly voices.
 */
using Amazon.Polly.Model;
using System.Collections.Generic;
using System.Speech.Synthesis;


namespace GlobalTypes
{
    namespace TTS
    {
        public delegate void WinVoicesReceivedHandler(System.Collections.Generic.IReadOnlyCollection<InstalledVoice> voices);
        public delegate void VoicesReceivedHandler(List<Voice> voices);
    }

}
