/*
 * Plays the PBX side by hand over a loopback TcpListener. The test reads PBXHandler's association
 * request, answers it, sends a system status invoke, then checks both the reply on the wire and
 * the raised event. Frames on this link are a two-byte big-endian length followed by the PDU, and
 * the helpers below read and write that framing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ASN1;
using Xunit;

namespace CSTAHandler.Tests
{
    /// <summary>
    /// The automatic answer to a PBX's system status request, seen on the wire by a scripted PBX.
    /// </summary>
    public class SystemStatusReplyTests
    {
        private static byte[] ReadFrame(NetworkStream stream)
        {
            // A header of 0x00 0x14 gives a 20-byte PDU.
            byte[] header = ReadExactly(stream, 2);
            return ReadExactly(stream, (header[0] << 8) | header[1]);
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            // Read may return fewer bytes than asked for, so this loops. A return of 0 means the
            // peer closed, and it is raised as IOException so the test fails instead of spinning.
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    throw new System.IO.IOException("closed");
                read += n;
            }
            return buffer;
        }

        private static void WriteFrame(NetworkStream stream, byte[] pdu)
        {
            // The two-byte prefix only holds lengths up to 65535.
            stream.Write(new[] { (byte)(pdu.Length >> 8), (byte)pdu.Length }, 0, 2);
            stream.Write(pdu, 0, pdu.Length);
        }

        [Fact]
        public void ReplyCarriesTheInvokeIdOfTheRequest()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var handler = new PBXHandler("127.0.0.1", port);
            SystemStatus? status = null;
            handler.Events.AllEvents += m => { if (m is SystemStatusArg) status = (m as SystemStatusArg).Status; };
            try
            {
                // Connect blocks until the association answer arrives, so it runs on a background
                // thread while this thread plays the PBX.
                var connecting = new Thread(() => handler.Connect()) { IsBackground = true };
                connecting.Start();
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    // A 5 s read time-out keeps a missing frame from hanging the test.
                    client.ReceiveTimeout = 5000;
                    NetworkStream stream = client.GetStream();
                    // 0x60 is the first byte expected of the association request.
                    Assert.Equal(0x60, ReadFrame(stream)[0]);
                    // association response with result 0 in its third element
                    WriteFrame(stream, new byte[] { 0x61, 0x12, 0x80, 0x02, 0x07, 0x80, 0xA1, 0x07, 0x06, 0x05, 0x2B, 0x0C, 0x00, 0x81, 0x5A, 0xA2, 0x03, 0x02, 0x01, 0x00 });
                    // Connect must have returned before the invoke is sent.
                    Assert.True(connecting.Join(5000));

                    // invoke 105, operation 211 (system status), argument { ENUMERATED Ready }
                    WriteFrame(stream, new byte[] { 0xA1, 0x0C, 0x02, 0x01, 105, 0x02, 0x02, 0x00, 0xD3, 0x30, 0x03, 0x0A, 0x01, (byte)SystemStatus.Ready });
                    TLV reply = new TLV(ReadFrame(stream));

                    // Tag 2 is the result. Its first element echoes invoke ID 105, and its second
                    // element starts with operation 211.
                    Assert.Equal(2, reply.Tag.TagValue);
                    Assert.Equal(105, UniversalTypes.FromByteArrayToInt(reply.TLVList[0].Value));
                    Assert.Equal(211, UniversalTypes.FromByteArrayToInt(reply.TLVList[1].TLVList[0].Value));
                    // The status event may arrive after the reply, so the test polls for up to 5
                    // s.
                    for (int i = 0; i < 100 && status == null; i++)
                        Thread.Sleep(50);
                    Assert.Equal(SystemStatus.Ready, status);
                }
            }
            finally
            {
                handler.Close();
                listener.Stop();
            }
        }
    }
}
