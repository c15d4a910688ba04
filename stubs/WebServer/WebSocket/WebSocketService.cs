// Stand-in for the WebSockets.Server web framework (not available as a package): one RFC 6455 web socket connection. The constructor
// answers the upgrade handshake; Respond reads frames and hands text, binary and pong frames to the virtual On...
// methods, answers pings and closes; Send writes unmasked frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using SimHttpServer;
using WebSockets.Common;
using WebSockets.Events;

namespace WebSockets.Server.WebSocket
{
    public class WebSocketService : IService
    {
        private const string HandshakeGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private readonly Stream _stream;
        private readonly TcpClient _tcpClient;
        private readonly IWebSocketLogger _logger;
        private readonly object _sendLock = new object();
        private readonly string _remoteEndPoint;
        private readonly DateTime _openedAt;
        private bool _isOpen;
        private bool _isClosed;

        public event EventHandler<ConnectionCloseEventArgs> ConnectionClose;

        public WebSocketService(Stream stream, TcpClient tcpClient, Dictionary<string, string> headers, bool noDelay, IWebSocketLogger logger)
        {
            _stream = stream;
            _tcpClient = tcpClient;
            _logger = logger;
            _tcpClient.NoDelay = noDelay;
            _remoteEndPoint = tcpClient.Client.RemoteEndPoint.ToString();
            _openedAt = DateTime.Now;

            string accept;
            using (SHA1 sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(headers["Sec-WebSocket-Key"] + HandshakeGuid)));
            }
            byte[] handshake = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            _stream.Write(handshake, 0, handshake.Length);
            _stream.Flush();
            _isOpen = true;
        }

        /// <summary>
        /// Reads frames until the peer closes or the connection drops. A fragmented message goes to the ...MultiFrame
        /// methods piece by piece; an error in a handler is logged and the connection goes on.
        /// </summary>
        public void Respond()
        {
            WebSocketOpCode messageOpCode = WebSocketOpCode.ContinuationFrame;
            Decoder textDecoder = null;
            try
            {
                while (_isOpen)
                {
                    bool isFinal;
                    WebSocketOpCode opCode;
                    byte[] payload = ReadFrame(out isFinal, out opCode);
                    switch (opCode)
                    {
                        case WebSocketOpCode.ConnectionClose:
                            // Leaves the open list before the close answer, so the peer sees it gone once closed.
                            WebServer.RemoveConnection(this);
                            Send(WebSocketOpCode.ConnectionClose, payload.Length >= 2 ? new[] { payload[0], payload[1] } : new byte[0]);
                            return;
                        case WebSocketOpCode.Ping:
                            Send(WebSocketOpCode.Pong, payload);
                            break;
                        case WebSocketOpCode.Pong:
                            Dispatch(() => OnPong(payload));
                            break;
                        case WebSocketOpCode.TextFrame:
                            if (isFinal)
                            {
                                Dispatch(() => OnTextFrame(Encoding.UTF8.GetString(payload)));
                            }
                            else
                            {
                                messageOpCode = WebSocketOpCode.TextFrame;
                                textDecoder = Encoding.UTF8.GetDecoder();
                                string text = Decode(textDecoder, payload, false);
                                Dispatch(() => OnTextMultiFrame(text, false));
                            }
                            break;
                        case WebSocketOpCode.BinaryFrame:
                            if (isFinal)
                            {
                                Dispatch(() => OnBinaryFrame(payload));
                            }
                            else
                            {
                                messageOpCode = WebSocketOpCode.BinaryFrame;
                                Dispatch(() => OnBinaryMultiFrame(payload, false));
                            }
                            break;
                        case WebSocketOpCode.ContinuationFrame:
                            if (messageOpCode == WebSocketOpCode.TextFrame)
                            {
                                string text = Decode(textDecoder, payload, isFinal);
                                Dispatch(() => OnTextMultiFrame(text, isFinal));
                            }
                            else
                            {
                                Dispatch(() => OnBinaryMultiFrame(payload, isFinal));
                            }
                            break;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                Close();
            }
        }

        public void Send(string text)
        {
            Send(WebSocketOpCode.TextFrame, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Writes one final frame. Once the connection is closed nothing is written; a failed write closes it.
        /// </summary>
        public void Send(WebSocketOpCode opCode, byte[] payload)
        {
            using (MemoryStream frame = new MemoryStream())
            {
                frame.WriteByte((byte)(0x80 | (int)opCode));
                if (payload.Length < 126)
                {
                    frame.WriteByte((byte)payload.Length);
                }
                else if (payload.Length <= ushort.MaxValue)
                {
                    frame.WriteByte(126);
                    frame.WriteByte((byte)(payload.Length >> 8));
                    frame.WriteByte((byte)payload.Length);
                }
                else
                {
                    frame.WriteByte(127);
                    long length = payload.LongLength;
                    for (int shift = 56; shift >= 0; shift -= 8)
                    {
                        frame.WriteByte((byte)(length >> shift));
                    }
                }
                frame.Write(payload, 0, payload.Length);

                lock (_sendLock)
                {
                    if (!_isOpen)
                    {
                        return;
                    }
                    try
                    {
                        frame.WriteTo(_stream);
                        _stream.Flush();
                    }
                    catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                    {
                        _isOpen = false;
                        _tcpClient.Close();
                    }
                }
            }
        }

        protected virtual void OnTextFrame(string text)
        {
        }

        protected virtual void OnTextMultiFrame(string text, bool isLastFrame)
        {
        }

        protected virtual void OnBinaryFrame(byte[] payload)
        {
        }

        protected virtual void OnBinaryMultiFrame(byte[] payload, bool isLastFrame)
        {
        }

        protected virtual void OnPong(byte[] payload)
        {
        }

        /// <summary>
        /// Closes with 1001 (going away) when still open.
        /// </summary>
        public void Dispose()
        {
            Send(WebSocketOpCode.ConnectionClose, new byte[] { 0x03, 0xE9 });
            Close();
        }

        public override string ToString()
        {
            return _remoteEndPoint + " open since " + _openedAt;
        }

        private void Close()
        {
            lock (_sendLock)
            {
                if (_isClosed)
                {
                    return;
                }
                _isClosed = true;
                _isOpen = false;
            }
            WebServer.RemoveConnection(this);
            _tcpClient.Close();
            ConnectionClose?.Invoke(this, new ConnectionCloseEventArgs());
        }

        private byte[] ReadFrame(out bool isFinal, out WebSocketOpCode opCode)
        {
            byte[] head = new byte[2];
            HttpProcessor.ReadExactly(_stream, head, 2);
            isFinal = (head[0] & 0x80) != 0;
            opCode = (WebSocketOpCode)(head[0] & 0x0F);
            bool isMasked = (head[1] & 0x80) != 0;
            long length = head[1] & 0x7F;
            if (length >= 126)
            {
                byte[] extended = new byte[length == 126 ? 2 : 8];
                HttpProcessor.ReadExactly(_stream, extended, extended.Length);
                length = 0;
                foreach (byte b in extended)
                {
                    length = (length << 8) | b;
                }
            }
            byte[] mask = new byte[4];
            if (isMasked)
            {
                HttpProcessor.ReadExactly(_stream, mask, 4);
            }
            byte[] payload = new byte[length];
            HttpProcessor.ReadExactly(_stream, payload, payload.Length);
            if (isMasked)
            {
                for (int i = 0; i < payload.Length; i++)
                {
                    payload[i] ^= mask[i % 4];
                }
            }
            return payload;
        }

        private static string Decode(Decoder decoder, byte[] payload, bool flush)
        {
            char[] chars = new char[decoder.GetCharCount(payload, 0, payload.Length, flush)];
            decoder.GetChars(payload, 0, payload.Length, chars, 0, flush);
            return new string(chars);
        }

        private void Dispatch(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                _logger.Error(GetType(), ex);
            }
        }
    }
}
