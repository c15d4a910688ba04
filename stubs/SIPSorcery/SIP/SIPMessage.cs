// Stand-in for SIPSorcery (not available as a package): SIP requests and responses, parsed from and written to text.
using System;
using System.Text;
using SIPSorcery.Sys;

namespace SIPSorcery.SIP
{
    public class SIPRequest
    {
        public SIPMethodsEnum Method;
        internal string MethodName;          // as written, for methods the enum does not name
        internal SIPURI URI;
        public SIPHeader Header;
        public string Body;
        public SIPEndPoint RemoteSIPEndPoint;
        internal SIPEndPoint LocalSIPEndPoint;

        public SIPRequest(SIPMethodsEnum method, SIPURI uri)
        {
            Method = method;
            URI = uri;
            Header = new SIPHeader();
        }

        internal string MethodText { get { return Method == SIPMethodsEnum.UNKNOWN && MethodName != null ? MethodName : Method.ToString(); } }

        public override string ToString()
        {
            byte[] body = Body == null ? new byte[0] : Encoding.UTF8.GetBytes(Body);
            return MethodText + " " + URI + " " + SIPConstants.SIP_VERSION + "\r\n" + Header.ToString(body.Length, true) + "\r\n" + (Body ?? "");
        }
    }

    public class SIPResponse
    {
        public int StatusCode;
        public string ReasonPhrase;
        public SIPHeader Header;
        public string Body;
        internal SIPEndPoint RemoteSIPEndPoint;
        internal SIPEndPoint LocalSIPEndPoint;

        internal SIPResponse(int statusCode, string reasonPhrase)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase.IsNullOrBlank() ? SIPConstants.ReasonPhrase(statusCode) : reasonPhrase;
            Header = new SIPHeader();
        }

        public override string ToString()
        {
            byte[] body = Body == null ? new byte[0] : Encoding.UTF8.GetBytes(Body);
            return SIPConstants.SIP_VERSION + " " + StatusCode + " " + ReasonPhrase + "\r\n" + Header.ToString(body.Length, false) + "\r\n" + (Body ?? "");
        }
    }

    /// <summary>Turns a UDP datagram into a request or a response; anything malformed gives null.</summary>
    internal static class SIPMessageParser
    {
        public static object Parse(byte[] buffer, int length)
        {
            try
            {
                string text = Encoding.UTF8.GetString(buffer, 0, length);
                int headEnd = text.IndexOf("\r\n\r\n");
                int sepLength = 4;
                if (headEnd == -1) { headEnd = text.IndexOf("\n\n"); sepLength = 2; }
                string head = headEnd == -1 ? text : text.Substring(0, headEnd);
                string[] lines = head.Replace("\r\n", "\n").Split('\n');
                if (lines.Length < 2) return null;

                string firstLine = lines[0].Trim();
                SIPHeader header = new SIPHeader();
                string pendingName = null, pendingValue = null;
                for (int i = 1; i < lines.Length; i++)
                {
                    string line = lines[i];
                    if (line.Length > 0 && (line[0] == ' ' || line[0] == '\t'))
                    {
                        if (pendingName == null) return null;
                        pendingValue += " " + line.Trim();
                        continue;
                    }
                    if (pendingName != null) header.ParseHeaderLine(pendingName, pendingValue);
                    int colon = line.IndexOf(':');
                    if (colon <= 0) return null;
                    pendingName = line.Substring(0, colon).Trim();
                    pendingValue = line.Substring(colon + 1);
                }
                if (pendingName != null) header.ParseHeaderLine(pendingName, pendingValue);

                if (header.Vias.TopViaHeader == null || header.From == null || header.To == null || header.CallId.IsNullOrBlank() || header.CSeqMethodName == null) return null;

                string body = null;
                if (headEnd != -1)
                {
                    // Content-Length counts bytes; the datagram holds the rest.
                    byte[] raw = Encoding.UTF8.GetBytes(text.Substring(headEnd + sepLength));
                    int bodyLength = header.ContentLength > 0 ? Math.Min(header.ContentLength, raw.Length) : (header.ContentLength == 0 ? 0 : raw.Length);
                    body = bodyLength > 0 ? Encoding.UTF8.GetString(raw, 0, bodyLength) : null;
                }

                if (firstLine.StartsWith(SIPConstants.SIP_VERSION + " "))
                {
                    string[] parts = firstLine.Split(new[] { ' ' }, 3);
                    int status;
                    if (parts.Length < 2 || !int.TryParse(parts[1], out status) || status < 100 || status > 699) return null;
                    return new SIPResponse(status, parts.Length > 2 ? parts[2] : null) { Header = header, Body = body };
                }
                else
                {
                    string[] parts = firstLine.Split(' ');
                    if (parts.Length != 3 || parts[2] != SIPConstants.SIP_VERSION) return null;
                    var request = new SIPRequest(SIPConstants.ParseMethod(parts[0]), SIPURI.ParseSIPURI(parts[1])) { Header = header, Body = body };
                    request.MethodName = parts[0];
                    return request;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
