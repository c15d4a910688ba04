// Stand-in for the Amazon Polly client (AWSSDK.Polly, not available as a package): the request, response and voice types GlobalTypes uses.
using System.Collections.Generic;
using System.IO;

namespace Amazon.Polly.Model
{
    public class Voice
    {
        public VoiceId Id { get; set; }
        public string Name { get; set; }
        public Gender Gender { get; set; }
        public LanguageCode LanguageCode { get; set; }
        public string LanguageName { get; set; }
    }

    public class DescribeVoicesRequest
    {
    }

    public class DescribeVoicesResponse
    {
        public List<Voice> Voices { get; set; } = new List<Voice>();
    }

    public class SynthesizeSpeechRequest
    {
        public string Text { get; set; }
        public VoiceId VoiceId { get; set; }
        public OutputFormat OutputFormat { get; set; }
        public string SampleRate { get; set; }
    }

    public class SynthesizeSpeechResponse
    {
        public Stream AudioStream { get; set; }
    }
}
