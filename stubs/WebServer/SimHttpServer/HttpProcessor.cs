// Stand-in for the SimHttpServer routing API (not available as a package): reads an HTTP/1.1 request from a stream, finds its route
// and writes the response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using SimHttpServer.Models;

namespace SimHttpServer
{
    internal static class HttpProcessor
    {
        /// <summary>
        /// Reads the request line, the headers and a Content-Length body. Returns null when the peer closed before
        /// sending anything. The header is read byte by byte so nothing past it (web socket frames) is consumed.
        /// </summary>
        public static HttpRequest ReadRequest(Stream stream)
        {
            string requestLine = ReadLine(stream, true);
            if (requestLine == null)
            {
                return null;
            }
            string[] parts = requestLine.Split(' ');
            if (parts.Length != 3 || !parts[2].StartsWith("HTTP/"))
            {
                throw new InvalidDataException("Bad request line: " + requestLine);
            }
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string line;
            while ((line = ReadLine(stream, false)).Length > 0)
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    throw new InvalidDataException("Bad header line: " + line);
                }
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                string earlier;
                headers[name] = headers.TryGetValue(name, out earlier) ? earlier + ", " + value : value;
            }
            string target = parts[1];
            int query = target.IndexOf('?');
            HttpRequest request = new HttpRequest
            {
                Method = parts[0],
                Path = query < 0 ? target : target.Substring(0, query),
                Headers = headers
            };
            string length;
            if (headers.TryGetValue("Content-Length", out length))
            {
                int count = int.Parse(length);
                string expect;
                if (headers.TryGetValue("Expect", out expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                {
                    byte[] interim = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    stream.Write(interim, 0, interim.Length);
                }
                byte[] body = new byte[count];
                ReadExactly(stream, body, count);
                request.Content = Encoding.UTF8.GetString(body);
            }
            return request;
        }

        /// <summary>
        /// The first route whose method equals the request's and whose regex matches its path.
        /// </summary>
        public static Route FindRoute(IEnumerable<Route> routes, HttpRequest request)
        {
            foreach (Route route in routes)
            {
                if (route.Method == request.Method && Regex.IsMatch(request.Path, route.UrlRegex))
                {
                    return route;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the status line, the route's headers, a Content-Type (HTML when the route set none), the length
        /// and the body (a 204 has none); the connection closes after it.
        /// </summary>
        public static void WriteResponse(Stream stream, HttpResponse response)
        {
            byte[] content = response.Content ?? new byte[0];
            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(response.StatusCode).Append(' ').Append(response.ReasonPhrase).Append("\r\n");
            if (!response.Headers.ContainsKey("Content-Type"))
            {
                head.Append("Content-Type: text/html; charset=utf-8\r\n");
            }
            foreach (KeyValuePair<string, string> header in response.Headers)
            {
                head.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            }
            if (response.StatusCode != "204")
            {
                head.Append("Content-Length: ").Append(content.Length).Append("\r\n");
            }
            head.Append("Connection: close\r\n\r\n");
            byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(content, 0, content.Length);
            stream.Flush();
        }

        public static void ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }
                offset += read;
            }
        }

        private static string ReadLine(Stream stream, bool nullAtEnd)
        {
            List<byte> bytes = new List<byte>();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    if (nullAtEnd && bytes.Count == 0)
                    {
                        return null;
                    }
                    throw new EndOfStreamException();
                }
                if (b == '\n')
                {
                    break;
                }
                bytes.Add((byte)b);
            }
            if (bytes.Count > 0 && bytes[bytes.Count - 1] == '\r')
            {
                bytes.RemoveAt(bytes.Count - 1);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
