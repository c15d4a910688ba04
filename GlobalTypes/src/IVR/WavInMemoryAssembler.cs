namespace GlobalTypes.IVR
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Security.Cryptography;
    using System.Text;

    using System.IO;
    using System.Linq;

    /// <summary>
    /// Makes WAV file from bytestream. 
    /// In-memory object.
    /// </summary>
    public class WavInMemoryAssembler : IDisposable
    {
        // Class-level member variable for scratchwork
        public MemoryStream ms;
        private BinaryWriter writer;

        private string path;
        private string files;

        /// <summary>
        /// WAV chunk sizes and sample rate
        /// </summary>
        public int length, samplerate, DataLength;

        public short channels, BitsPerSample;

        private List<WavData> wavDatas { get; set; }

        private long currentPosition = 0;

        /// <summary>
        /// Makes WAV file from bytestream. 
        /// In-memory object.
        /// </summary>
        /// <param name="files">
        /// List of files, delimited by ".wav" and " " (whitespace). 
        /// Example: 4 821 номера ответные 4 821.wav 065 получение связи 065.wav
        /// </param>
        /// <param name="path">
        /// Path to filder with WAV files
        /// </param>
        public WavInMemoryAssembler(string files, string path = @"WavNumbers\en")
        {
            this.path = path;
            this.files = files;
            this.wavDatas = new List<WavData>(); // Init empty list 

            // Create a new stream
            ms = new MemoryStream();

            // Assembling byte array
            this.MakeMemoryStream();
        }


        /// <summary>
        /// The header needs totals summed over all files. So every file is parsed and buffered
        /// first, then the header is written at the start and the data chunks appended after it in
        /// input order.
        /// </summary>
        private void MakeMemoryStream()
        {
            writer = new BinaryWriter(ms);

            // Names are split on ".wav", so each piece keeps the space after the previous
            // extension; hence TrimStart. Empty pieces are skipped without logging. Example: "4
            // 821.wav 065.wav" gives "4 821", " 065" and "".
            System.Console.WriteLine("WAS. Files string: " + files);

            // Parsing input string of files to find each file
            // and concatenate WAV data chunk 
            foreach (string i in files.Split(new[] {".wav"}, StringSplitOptions.None).ToList())
            {
                // Sample file format .\WavNumbers\atz_operators\4 821.wav 065.wav 911.wav 103.wav 11595.wav
                if (!string.IsNullOrEmpty(i) && File.Exists(Path.Combine(path, i.TrimStart(' ') + ".wav")))
                {
                    System.Console.WriteLine(@"WAS. Calculating WaveHeader for file " + Path.Combine(path, i + ".wav") + @"...");
                    // Parse WAV header & collect data chunk
                    this.ParseWavHeader(Path.Combine(path, i.TrimStart(' ') + ".wav"));
                }
                else
                {
                    if (!string.IsNullOrEmpty(i))
                    {
                        // A missing file is only logged, and its fragment is left out of the
                        // output.
                        System.Console.WriteLine(@"WAS. File not exists: " + Path.Combine(path, i + ".wav"));
                    }
                }
            }
            // RIFF size: the 36 header bytes after it plus the data.
            length = DataLength + 36;
            // The returned position is where sample data begins, 44 for this fixed header.
            currentPosition = WaveHeaderOUT(writer);

            foreach (var wavData in wavDatas)
            {
                System.Console.WriteLine(@"Memory Stream positon before data chunk writing: " + ms.Position);
                // Chunks go out in the order the files were listed; a file rejected during parsing
                // adds nothing.
                writer.Write(wavData.Data);
                System.Console.WriteLine(@"Memory Stream positon after data chunk writing: " + ms.Position);
            }
        }

        /// <summary>
        /// Reads the wav file in the system and determines sample rate, channels and  
        /// length of the sound file. Not in use.
        /// </summary>
        /// <param name="spath">
        /// a string with the file path
        /// </param>
        private void WaveHeaderIN(string spath)
        {
                using (FileStream FS = new FileStream(spath, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader wavread = new BinaryReader(FS);

                    // Determine the length of the wav data
                    this.length = ((int)FS.Length) - 8;

                    // Determine the number of channels
                    FS.Position = 0x16;
                    this.channels = wavread.ReadInt16();

                    // Determine the sample rate
                    FS.Position = 0x18;
                    this.samplerate = wavread.ReadInt32();

                    FS.Position = 0x22;
                    this.BitsPerSample = wavread.ReadInt16();

                    this.DataLength = ((int)FS.Length) - 44;
                    wavread.Close();
                }
        }

        /// <summary>
        /// WaveHeaderIN44 new! ))) 
        /// </summary>
        /// <param name="spath">
        /// a string with the file path
        /// </param>
        private void WaveHeaderIN44(string spath)
        {
            // Adds this file's size and data size to the running totals and buffers its data
            // chunk; "data" is looked for within the 32 bytes from offset 0x24.
            using (FileStream FS = new FileStream(spath, FileMode.Open, FileAccess.Read))
            {
                BinaryReader wavread = new BinaryReader(FS);

                // Determine the length of the wav data
                int fileLength = ((int)FS.Length) - 8;
                this.length += fileLength;

                // Determine the number of channels
                FS.Position = 0x16;
                this.channels = wavread.ReadInt16();

                // Determine the sample rate
                FS.Position = 0x18;
                this.samplerate = wavread.ReadInt32();

                FS.Position = 0x22;
                this.BitsPerSample = wavread.ReadInt16();


                // Searching "data" chunk ID sequence 
                FS.Position = 0x24;
                var data = Encoding.ASCII.GetString(wavread.ReadBytes(32));
                var index = data.IndexOf("data");
                FS.Position = 0x24 + index + 4;

                // Determine length of the data chunk
                var dataChunkLength = wavread.ReadInt32();

                System.Console.WriteLine("File: " + spath + " length: " + fileLength);
                System.Console.WriteLine("File: " + spath + " data length: " + dataChunkLength);

                this.DataLength += dataChunkLength;
                System.Console.WriteLine(@"Summary data length: " + this.DataLength);
                System.Console.WriteLine(@"Stream Position before data copy: " + FS.Position);
                // Read the rest of the stream (Data chunk) & put it into the List 
                WavData wd = new WavData { DataLength = dataChunkLength };
                wd.Data = new byte[dataChunkLength];
                FS.Read(wd.Data, 0, wd.Data.Length);
                this.wavDatas.Add(wd);
                wavread.Close();
            }
        }

        /// <summary>
        /// Try to parse WAV file. Logs an error if not a supported WAVE format. Used for injecting WAV chunks into IVR engine messages.
        /// </summary>
        /// <param name="wavFilename"></param>
        private void ParseWavHeader(string wavFilename)
        {
            // All scalar quantities are in Intel "little-endian" throughout
            // Reference http://www.microsoft.com/whdc/system/platform/firmware/RIFF.mspx
            try
            {
                using (FileStream FS = new FileStream(wavFilename, FileMode.Open, FileAccess.Read))
                {
                    var br = new BinaryReader(FS);

                    // Determine the length of the wav data
                    var fileLength = ((int)FS.Length) - 8;

                    // RIFF header: "RIFF", size, "WAVE". Only the form type is checked.
                    byte[] chunkID = br.ReadBytes(4);    // 4
                    Int32 chunkSize = br.ReadInt32();    // 8
                    byte[] format = br.ReadBytes(4);     // 12

                    // Check chunk name 
                    StringBuilder chunkFormat = new StringBuilder();
                    chunkFormat.Append((char)format[0]);
                    chunkFormat.Append((char)format[1]);
                    chunkFormat.Append((char)format[2]);
                    chunkFormat.Append((char)format[3]);
                    if (chunkFormat.ToString() != "WAVE")
                        throw new Exception("NOT A WAVE FILE!");


                    // Now we're in the sub chunks
                    byte[] chunkMarker = br.ReadBytes(4);
                    // This is the fmt chunk size: 16 for plain PCM, 18 when an extension length
                    // follows the 16 bytes of fields.
                    Int32 subchunkID = br.ReadInt32();    // 16
                    // Format tag 1 stored little-endian is the bytes 01 00, meaning PCM.
                    byte[] audioFormat = br.ReadBytes(2);      // 20 
                    Int16 numChannels = br.ReadInt16(); // 22 
                    Int32 sampleRate = br.ReadInt32(); // 24 
                    Int32 byteRate = br.ReadInt32();  // 28 
                    Int16 blockAlign = br.ReadInt16();   // 30 
                    Int16 bitsPerSample = br.ReadInt16();// 32 

                    // Make sure file if 16bit, 8000Hz, mono, uncompressed (PCM=1)
                    if (audioFormat[0] != 01 || audioFormat[1] != 00)
                        throw new Exception("NOT PCM FORMAT!");

                    if (numChannels != 1)
                        throw new Exception("NOT MONO!");

                    if (bitsPerSample != 16) throw new Exception("NOT 16-bit!");
                    if (sampleRate != 8000) throw new Exception("NOT 8000!");
                    this.channels = numChannels;
                    this.samplerate = sampleRate;
                    this.BitsPerSample = bitsPerSample;

                    // For an 18-byte fmt chunk the extra Int16 says how many extension bytes to
                    // skip before the next chunk.
                    if (subchunkID == 18)
                    {

                        Int16 subchunkSize = br.ReadInt16();
                        br.ReadBytes(subchunkSize);

                    }

                    // Whatever chunk follows fmt goes to GetChunk, which skips non-data chunks
                    // such as LIST and leaves the reader at the first sample.
                    byte[] datachunkMarker = br.ReadBytes(4);

                    int offsetBytes = 0;
                    Int32 dataSize = GetChunk(br, datachunkMarker, ref offsetBytes);

                    // RIFF pads odd-sized chunks to even length. For example, 4001 data bytes
                    // become 4002, taking the pad byte, so each appended block keeps 2-byte sample
                    // alignment.
                    if (offsetBytes % 2 != 0) // Если получился не четный размер члека, увеличиваем размер на 1 байт
                    {
                        offsetBytes++;
                    }
                    
                    // DataLength accumulates over all files and becomes the data size in the
                    // output header.
                    this.DataLength += offsetBytes;

                    System.Console.WriteLine("File: " + wavFilename + " length: " + fileLength);
                    System.Console.WriteLine("File: " + wavFilename + " data length: " + offsetBytes);

                    System.Console.WriteLine(@"Summary data length: " + this.DataLength);
                    System.Console.WriteLine(@"Stream Position before data copy: " + FS.Position);
                    // Read the rest of the stream (Data chunk) & put it into the List 
                    WavData wd = new WavData { DataLength = offsetBytes };
                    wd.Data = new byte[offsetBytes];
                    // ReadBytes replaces the preallocated array and may return fewer than
                    // offsetBytes bytes if the file ends early.
                    wd.Data = br.ReadBytes(offsetBytes);
                    this.wavDatas.Add(wd);
                    return  ;
                }

            }
            catch (Exception ex)
            {
                // Format rejections and reads past the end land here; this file is skipped and
                // assembly goes on with the rest.
                System.Console.WriteLine(ex.Message);
            }
            return;
        }

        /// <summary>
        /// Recursive search of chunks in c sharp
        /// </summary>
        static int GetChunk(BinaryReader reader, byte[] chunkId, ref int dataSize)
        {
            // For "data" the reader stops at the first sample. Any other chunk is skipped and the
            // next id read, recursing once per chunk. Running off the end throws
            // EndOfStreamException, which the caller catches.
            int chunkSize = reader.ReadInt32();

            switch (Encoding.ASCII.GetString(chunkId))
            {
                case "data":
                    Console.WriteLine("Chunk is data. Chunk size " + chunkSize);
                    dataSize = chunkSize;
                    break;

                default:
                    Console.WriteLine("Chunk is " + Encoding.ASCII.GetString(chunkId) + ". Chunk size "
                        + chunkSize);
                    byte[] data = reader.ReadBytes(chunkSize);
                    byte[] nextChunkId = reader.ReadBytes(4);
                    GetChunk(reader, nextChunkId, ref dataSize);
                    break;
            }
            // Returns the size of the chunk it was called with, not necessarily the data chunk;
            // the data size comes back through dataSize.
            return chunkSize;
        }

        /// <summary>
        /// Writes a 44-byte PCM header from the accumulated fields. For 16-bit mono at 8000 Hz the
        /// byte rate is 8000 * 2 = 16000 and block align is 2.
        /// </summary>
        private long WaveHeaderOUT(BinaryWriter bw)
        {
            // Двигаемся в начало потока 
            ms.Flush();
            ms.Position = 0;

            // Char arrays go through the writer's default UTF-8 encoding; these ASCII tags take
            // one byte each, keeping the header at 44 bytes.
            bw.Write(new[] { 'R', 'I', 'F', 'F' });
            bw.Write(length);
            bw.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            // fmt chunk size 16 and format tag 1: plain PCM with no extension.
            bw.Write(16);
            bw.Write((short)1);
            bw.Write(channels);
            bw.Write(samplerate);
            bw.Write(samplerate * ((BitsPerSample * channels) / 8));
            bw.Write((short)((BitsPerSample * channels) / 8));
            bw.Write(BitsPerSample);
            bw.Write(new[] { 'd', 'a', 't', 'a' });
            bw.Write(DataLength);

            return ms.Position;
        }

        public void Close()
        {
            this.Dispose();
        }

        /// <summary>
        /// Also closes the public ms, so callers must finish reading it first. Closing writer
        /// closes the stream it wraps as well.
        /// </summary>
        public void Dispose()
        {
            if (ms != null)
            {
                ms.Close();
            }
            if (this.writer != null)
            {
                this.writer.Close();
            }
        }

        ~WavInMemoryAssembler()
        {
            this.Dispose();
        }
    }
}
