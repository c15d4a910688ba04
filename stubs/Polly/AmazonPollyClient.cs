// Stand-in for the Amazon Polly client (AWSSDK.Polly, not available as a package; a cloud service): the members GlobalTypes calls.
// Voices are the espeak-ng voices of this machine (stable order); speech is synthesised locally by espeak-ng.
// Pcm output is headerless signed 16-bit little-endian mono at the requested SampleRate (16000 when unset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Polly.Model;
using Amazon.Runtime;
using EspeakNgStandIn;

namespace Amazon.Polly
{
    public class AmazonPollyClient : IDisposable
    {
        private const int WordsPerMinute = 175;
        private readonly RegionEndpoint region;
        private bool disposed;

        /// <summary>
        /// Credentials are ignored and region is only stored; the SDK client signs each request
        /// with them and sends it to that region.
        /// </summary>
        public AmazonPollyClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
            this.region = region;
        }

        public DescribeVoicesResponse DescribeVoices(DescribeVoicesRequest request)
        {
            CheckOpen();
            var response = new DescribeVoicesResponse();
            foreach (EspeakVoice v in EspeakNg.ListVoices())
            {
                // Id holds the espeak-ng language code, not a Polly voice name.
                response.Voices.Add(new Voice
                {
                    Id = v.Language,
                    Name = v.Name,
                    LanguageName = v.Name,
                    LanguageCode = v.Language,
                    Gender = v.Female ? Gender.Female : Gender.Male
                });
            }
            return response;
        }

        public SynthesizeSpeechResponse SynthesizeSpeech(SynthesizeSpeechRequest request)
        {
            CheckOpen();
            if (request.VoiceId == null)
                throw new AmazonServiceException("VoiceId is required.");
            // Only pcm is produced here; Polly also returns mp3.
            if (request.OutputFormat != OutputFormat.Pcm)
                throw new AmazonServiceException("Output format " + request.OutputFormat + " is not synthesised here; only pcm.");
            int rate = string.IsNullOrEmpty(request.SampleRate) ? 16000 : int.Parse(request.SampleRate);
            byte[] pcm = EspeakNg.Synthesize(request.Text, request.VoiceId.Value, WordsPerMinute, rate);
            return new SynthesizeSpeechResponse { AudioStream = new MemoryStream(pcm)};
        }

        public Task<SynthesizeSpeechResponse> SynthesizeSpeechAsync(SynthesizeSpeechRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The token only stops synthesis that has not started; the SDK also aborts a running
            // request.
            return Task.Run(() => SynthesizeSpeech(request), cancellationToken);
        }

        private void CheckOpen()
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(AmazonPollyClient));
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public class Gender : ConstantClass
    {
        public static readonly Gender Female = new Gender("Female");
        public static readonly Gender Male = new Gender("Male");
        public Gender(string value) : base(value) { }
    }

    public class OutputFormat : ConstantClass
    {
        public static readonly OutputFormat Mp3 = new OutputFormat("mp3");
        public static readonly OutputFormat Pcm = new OutputFormat("pcm");
        public OutputFormat(string value) : base(value) { }
    }

    public class VoiceId : ConstantClass
    {
        public VoiceId(string value) : base(value) { }
        public static implicit operator VoiceId(string value) { return value == null ? null : new VoiceId(value); }
    }

    public class LanguageCode : ConstantClass
    {
        public LanguageCode(string value) : base(value) { }
        public static implicit operator LanguageCode(string value) { return value == null ? null : new LanguageCode(value); }
    }
}
