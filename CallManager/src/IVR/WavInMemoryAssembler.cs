/*
 * Joins WAV files, named in a space-separated list and found in one folder, into a single WAV
 * image held in memory. A first pass reads each file's header to add up the data lengths, and
 * WaveHeaderOUT then writes a 44-byte RIFF header at the start of the stream. A second pass
 * appends each file's bytes from offset 44 onward. Channels, sample rate and bits per sample all
 * come from the last file read.
 */
using CallManager.Media;
using CallManager.Signaling;
using GlobalTypes;
using GlobalTypes.IVR;
using System;
using System.IO;

namespace CallManager.IVR
{
  public class WavInMemoryAssembler : IDisposable
  {
    public MemoryStream ms;
    BinaryWriter writer;
    string path;
    string files;

    public int length = 0;
    public Int16 channels;
    public int samplerate;
    public int DataLength;
    public Int16 BitsPerSample;
    long currentPosition = 0;

    public WavInMemoryAssembler(string files, string path = "WavNumbers\\ru")
    {
      this.path = path;
      this.files = files;
      ms = new MemoryStream();
      MakeMemoryStream();
    }

    private void MakeMemoryStream()
    {
      writer = new BinaryWriter(ms);
      int totalDataLength = 0;
      // WaveHeaderIN overwrites DataLength for each file, so the total is added up here.
      foreach (String file in files.Split(' '))
      {
        WaveHeaderIN(Path.Combine(path, file));
        totalDataLength += DataLength;
      }
      DataLength = totalDataLength;
      // RIFF size is the data plus the 36 header bytes after the size field, so 1000 data bytes
      // give 1036.
      length = DataLength + 36;

      currentPosition = WaveHeaderOUT(writer);

      foreach (String file in files.Split(' '))
      {
        FileStream fs = new FileStream(Path.Combine(path, file), FileMode.Open, FileAccess.Read);
        BinaryReader br = new BinaryReader(fs);
        // Each file is assumed to have a 44-byte header, and everything after it is copied as
        // audio data.
        byte[] bt = new byte[fs.Length - 44];
        fs.Position = 44;
        fs.Read(bt, 0, bt.Length);
        writer.Write(bt);
        fs.Close();
      }
    }

    private void WaveHeaderIN(String spath)
    {
      using (FileStream fs = new FileStream(spath, FileMode.Open, FileAccess.Read))
      {
        BinaryReader br = new BinaryReader(fs);

        length = (int)fs.Length - 8;
        // Fixed offsets for channels (22), sample rate (24) and bits per sample (34) in a 44-byte
        // PCM header.
        fs.Position = 22;
        channels = br.ReadInt16();
        fs.Position = 24;
        samplerate = br.ReadInt32();
        fs.Position = 34;
        BitsPerSample = br.ReadInt16();
        DataLength = (int)fs.Length - 44;
        br.Close();
      }
    }
    long WaveHeaderOUT(BinaryWriter bw)
    {
      ms.Flush();
      ms.Position = 0;
      bw.Write(new char[4] { 'R', 'I', 'F', 'F' });
      bw.Write(length);
      bw.Write(new char[8] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
      bw.Write(16);
      bw.Write((short)1);
      bw.Write(channels);
      bw.Write(samplerate);
      // Byte rate is the sample rate times the block align, so 8000 Hz, 16-bit mono gives 16000.
      bw.Write(samplerate * (BitsPerSample * channels / 8));
      bw.Write((Int16)(BitsPerSample * channels / 8));
      bw.Write(BitsPerSample);
      bw.Write(new char[4] { 'd', 'a', 't', 'a' });
      bw.Write(DataLength);
      // Returns 44, where the audio data begins.
      return ms.Position;
    }
    public void Close()
    {
      Dispose();
    }
    public void Dispose()
    {
      if (ms != null)
        ms.Close();
      if (writer != null)
        writer.Close();
    }
    ~WavInMemoryAssembler()
    {
      Dispose();
    }
  }
}
