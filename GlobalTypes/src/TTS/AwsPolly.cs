/*
 * Wraps an Amazon Polly client in the EU West 1 region to turn text into speech, play it on the
 * default sound device through NAudio and sometimes save it. The constructor builds the shared
 * client from the settings' keys and fetches the voice list once into voices, which
 * GetSpeechStream indexes. TextToSpeech instead rebuilds the client and refetches the voices on
 * each call. The play methods block the calling thread, polling every 100 ms until playback ends,
 * and the PCM ones request 8000 Hz audio that is then read as 16-bit mono. Close disposes the
 * shared client.
 */
using Amazon;
using Amazon.Polly;
using Amazon.Polly.Model;
using Microsoft.Win32;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace GlobalTypes.TTS
{
    public class AwsPolly
    {
        private string akey;
        private string rkey;
        /// <summary>
        /// Filled once by the constructor; its order defines what vIndex means in GetSpeechStream.
        /// </summary>
        public List<Voice> voices;
        private AmazonPollyClient client;

        /// <summary>
        /// The DescribeVoices call here is synchronous and not wrapped in a try, so construction
        /// blocks on the network and any failure propagates to the caller.
        /// </summary>
        public AwsPolly(Configurations.AppSettings.Settings settings)
        {
            akey = settings.Akey;
            rkey = settings.Skey;

            client = new AmazonPollyClient(akey, rkey, RegionEndpoint.EUWest1);
            DescribeVoicesRequest dvr = new DescribeVoicesRequest();

            DescribeVoicesResponse dvResult = client.DescribeVoices(dvr);
            voices = dvResult.Voices;
        }

        /// <summary>
        /// Synthesizes text as MP3, plays it, then writes the same bytes to Audios\test.mp3 under
        /// the application's base directory, replacing any earlier file. With vIndex -1 it picks
        /// the first male voice whose language name starts with British English; any other vIndex
        /// indexes the freshly fetched list, not the voices field.
        /// </summary>
        public void TextToSpeech(string text, int vIndex = -1)
        {
            string FileName = "";
            try
            {
                // Replaces the shared client, so later calls to the other methods use this new
                // instance.
                client = new AmazonPollyClient(akey, rkey, RegionEndpoint.EUWest1);

                DescribeVoicesRequest dvr = new DescribeVoicesRequest();

                DescribeVoicesResponse dvResult = client.DescribeVoices(dvr);
                List<Voice> avoices = dvResult.Voices;

                SynthesizeSpeechRequest sreq = new SynthesizeSpeechRequest();
                sreq.Text = text;

                // If no voice matches, VoiceId stays unset and the request is sent without one.
                if (vIndex == -1)
                {
                    foreach (Voice voice in avoices)
                    {
                        if (voice.LanguageName.ToLower().StartsWith("british english"))
                        {
                            if (voice.Gender == Gender.Male)
                            {
                                sreq.VoiceId = voice.Id;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // An index outside the list throws ArgumentOutOfRangeException, which the
                    // catch below absorbs.
                    sreq.VoiceId = avoices[vIndex].Id;
                }
                sreq.OutputFormat = OutputFormat.Mp3;

                String dir = AppDomain.CurrentDomain.BaseDirectory;
                FileName = "test.mp3";
                String folder = dir + "\\Audios\\";
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // Waits on the async call so the method stays synchronous.
                SynthesizeSpeechResponse sres = client.SynthesizeSpeechAsync(sreq).GetAwaiter().GetResult();

                // The audio is buffered in memory so it can be read twice: once by the MP3 decoder
                // for playback and again, after rewinding, for the file copy.
                var memStream = new MemoryStream();
                sres.AudioStream.CopyTo(memStream);
                memStream.Position = 0;
                memStream.Flush();
                Console.WriteLine("Got " + sreq.OutputFormat + " stream, lenght: " + memStream.Length);

                // Decodes MP3 to PCM; the block-align stream lets the player read any amount from
                // the converted stream regardless of its block size.
                Mp3FileReader mp3Reader = new Mp3FileReader(memStream);
                WaveStream pcmStream = WaveFormatConversionStream.CreatePcmStream(mp3Reader);
                BlockAlignReductionStream baStream = new BlockAlignReductionStream(pcmStream);

                WaveOut waveOut = new WaveOut();
                Console.Write("Playing stream...");
                waveOut.Init(baStream);
                waveOut.Play();
                // Polls every 100 ms, so the method returns only after playback finishes.
                while (waveOut.PlaybackState == PlaybackState.Playing)
                {
                    System.Threading.Thread.Sleep(100);
                }

                // FileMode.Create overwrites an existing test.mp3.
                FileStream sFile = new FileStream(folder + FileName, FileMode.Create);
                memStream.Position = 0;
                memStream.CopyTo(sFile);
                sFile.Flush();
                sFile.Close();

            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown, so the caller gets no sign of failure.
                FileName = ex.ToString();
            }
        }

        /// <summary>
        /// Requests raw 8000 Hz PCM with the given voice, plays it, and when saveToFile is set
        /// shows a save dialog and writes the same samples as a WAV file.
        /// </summary>
        public void PlayTextWithVoice(string text, Voice voice, bool saveToFile = false)
        {
            try
            {
                SynthesizeSpeechRequest sreq = new SynthesizeSpeechRequest();
                sreq.Text = text;
                sreq.VoiceId = voice.Id;
                sreq.SampleRate = "8000";
                sreq.OutputFormat = OutputFormat.Pcm;

                SynthesizeSpeechResponse sres = client.SynthesizeSpeechAsync(sreq).GetAwaiter().GetResult();

                using (var memStream = new MemoryStream())
                {
                    sres.AudioStream.CopyTo(memStream);
                    memStream.Position = 0;
                    memStream.Flush();
                    Console.WriteLine("Got mp3 stream, lenght: " + memStream.Length);

                    // Polly's PCM has no header, so the bytes are wrapped with an explicit 8000 Hz
                    // mono format; this NAudio constructor assumes 16 bits per sample.
                    RawSourceWaveStream wav = new RawSourceWaveStream(memStream, new WaveFormat(8000, 1));
                    WaveStream pcmStream = WaveFormatConversionStream.CreatePcmStream(wav);
                    BlockAlignReductionStream baStream = new BlockAlignReductionStream(pcmStream);

                    WaveOut waveOut = new WaveOut();
                    Console.Write("Playing stream...");
                    waveOut.Init(baStream);
                    waveOut.Play();
                    while (waveOut.PlaybackState == PlaybackState.Playing)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    if (saveToFile)
                    {
                        SaveFileDialog saveFile = new SaveFileDialog();
                        saveFile.Filter = "wav files (*.wav)|*.wav|All files (*.*)|*.*";
                        // ShowDialog returns a nullable bool, so comparing with true skips saving
                        // both on cancel and on null.
                        if (saveFile.ShowDialog() == true)
                        {
                            // Playback left the buffer at its end; it is rewound so the WAV writer
                            // reads every sample.
                            memStream.Position = 0;

                            using (RawSourceWaveStream rr = new RawSourceWaveStream(memStream, new WaveFormat(8000, 1)))
                            {
                                try
                                {
                                    WaveFileWriter.CreateWaveFile(saveFile.FileName, rr);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Writting " + saveFile.FileName + " wav file error.\r\n" + ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same synthesis and playback as PlayTextWithVoice but the WAV always gets written: with
        /// saveToFile to tempFileName, or to a dialog's choice when that is empty; without it to
        /// Sounds\temp.wav.
        /// </summary>
        public void PcmPlayTextWithVoice(string text, Voice voice, bool saveToFile = false, string tempFileName = "")
        {
            try
            {
                SynthesizeSpeechRequest sreq = new SynthesizeSpeechRequest();
                sreq.Text = text;
                sreq.VoiceId = voice.Id;
                sreq.OutputFormat = OutputFormat.Pcm;
                sreq.SampleRate = "8000";
                SynthesizeSpeechResponse sres = client.SynthesizeSpeechAsync(sreq).GetAwaiter().GetResult();

                using (var memStream = new MemoryStream())
                {
                    sres.AudioStream.CopyTo(memStream);
                    memStream.Position = 0;
                    memStream.Flush();
                    Console.WriteLine("Got pcm stream, lenght: " + memStream.Length);

                    RawSourceWaveStream wav = new RawSourceWaveStream(memStream, new WaveFormat(8000, 1));
                    WaveStream pcmStream = WaveFormatConversionStream.CreatePcmStream(wav);
                    BlockAlignReductionStream baStream = new BlockAlignReductionStream(pcmStream);

                    WaveOut waveOut = new WaveOut();
                    Console.Write("Playing stream...");
                    waveOut.Init(baStream);
                    waveOut.Play();
                    while (waveOut.PlaybackState == PlaybackState.Playing)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    if (saveToFile)
                    {
                        memStream.Position = 0;
                        memStream.Flush();

                        // If the dialog is cancelled, tempFileName stays empty and CreateWaveFile
                        // throws, which is caught and logged below.
                        if(string.IsNullOrEmpty(tempFileName))
                        {
                            SaveFileDialog saveFile = new SaveFileDialog();
                            saveFile.Filter = "wav files (*.wav)|*.wav|All files (*.*)|*.*";
                            if (saveFile.ShowDialog() == true)
                            {
                                tempFileName = saveFile.FileName;
                            }

                        }
                        using (RawSourceWaveStream rr = new RawSourceWaveStream(memStream, new WaveFormat(8000, 1)))
                        {
                            try
                            {
                                WaveFileWriter.CreateWaveFile(tempFileName, rr);
                            }
                            catch (Exception ex) 
                            {
                                Console.WriteLine("Writting " + tempFileName + " wav file error.\r\n" + ex.Message);
                            }
                        }
                    }
                    else
                    {
                        using (RawSourceWaveStream rr = new RawSourceWaveStream(memStream, new WaveFormat(8000, 1)))
                        {
                            try
                            {
                                // The relative path resolves against the current working
                                // directory, and a missing Sounds folder makes the write fail and
                                // be logged.
                                WaveFileWriter.CreateWaveFile(@"Sounds\temp.wav", rr);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Writting Sounds\\temp.wav file error.\r\n" + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns a new stream at position 0 holding raw 8000 Hz PCM; the caller owns and disposes
        /// it. vIndex must be a valid index into voices, since -1 has no special meaning here, and
        /// exceptions are not caught.
        /// </summary>
        public MemoryStream GetSpeechStream(string text, int vIndex = -1)
        {
            SynthesizeSpeechRequest sreq = new SynthesizeSpeechRequest();
            sreq.Text = text;
            sreq.OutputFormat = OutputFormat.Pcm;
            sreq.SampleRate = "8000";
            sreq.VoiceId = voices[vIndex].Id;
            SynthesizeSpeechResponse sres = client.SynthesizeSpeech(sreq);

            var memStream = new MemoryStream();
            sres.AudioStream.CopyTo(memStream);
            memStream.Position = 0;
            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Got " + sreq.OutputFormat + " stream, lenght: " + memStream.Length);
            return memStream;
        }

        /// <summary>
        /// Fetches the voice list with a separate client and returns it, leaving the voices field
        /// and the shared client unchanged.
        /// </summary>
        public List<Voice> PopulateVoces()
        {
            AmazonPollyClient client = new AmazonPollyClient(akey, rkey, RegionEndpoint.EUWest1);
            DescribeVoicesRequest dvr = new DescribeVoicesRequest();

            DescribeVoicesResponse dvResult = client.DescribeVoices(dvr);

            return dvResult.Voices;
        }

        /// <summary>
        /// The null-conditional call does nothing if the client was never set.
        /// </summary>
        public void Close()
        {
            client?.Dispose();
        }
    }
}
