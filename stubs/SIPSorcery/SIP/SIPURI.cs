// Stand-in for SIPSorcery (not available as a package): SIP end points and URIs.
using System;
using System.Net;
using SIPSorcery.Sys;

namespace SIPSorcery.SIP
{
    /// <summary>A transport address; ToString gives "udp:IP:port".</summary>
    public class SIPEndPoint
    {
        public SIPProtocolsEnum Protocol { get; private set; }
        public IPAddress Address { get; private set; }
        internal int Port { get; private set; }

        public SIPEndPoint(IPEndPoint endPoint) : this(SIPProtocolsEnum.udp, endPoint) { }

        public SIPEndPoint(SIPProtocolsEnum protocol, IPEndPoint endPoint)
        {
            Protocol = protocol;
            Address = endPoint.Address;
            Port = endPoint.Port;
        }

        /// <summary>Reads "udp:1.2.3.4:5060", "1.2.3.4:5060" or "1.2.3.4" (port 5060).</summary>
        public static SIPEndPoint ParseSIPEndPoint(string s)
        {
            if (s.IsNullOrBlank()) return null;
            string text = s.Trim();
            SIPProtocolsEnum protocol = SIPProtocolsEnum.udp;
            int colon = text.IndexOf(':');
            if (colon > 0)
            {
                SIPProtocolsEnum parsed;
                if (Enum.TryParse(text.Substring(0, colon).ToLowerInvariant(), out parsed) && !char.IsDigit(text[0]))
                {
                    protocol = parsed;
                    text = text.Substring(colon + 1);
                }
            }
            int port = IPSocket.ParsePortFromSocket(text);
            IPAddress address = IPAddress.Parse(IPSocket.ParseHostFromSocket(text));
            return new SIPEndPoint(protocol, new IPEndPoint(address, port == 0 ? SIPConstants.DEFAULT_SIP_PORT : port));
        }

        public IPEndPoint GetIPEndPoint()
        {
            return new IPEndPoint(Address, Port);
        }

        public override string ToString()
        {
            return Protocol + ":" + GetIPEndPoint();
        }

        public override bool Equals(object obj)
        {
            var other = obj as SIPEndPoint;
            return other != null && other.Protocol == Protocol && other.Address.Equals(Address) && other.Port == Port;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    /// <summary>scheme:user@host[:port];params?headers. Host keeps its port.</summary>
    public class SIPURI
    {
        public SIPSchemesEnum Scheme { get; set; }
        internal string User;
        public string Host { get; set; }
        internal string Parameters = "";   // ";a=b;c" as written
        internal string Headers = "";      // "?a=b&c=d" as written

        public string CanonicalAddress
        {
            get { return Scheme + ":" + (User.IsNullOrBlank() ? "" : User + "@") + Host; }
        }

        private SIPURI() { }

        public SIPURI(string user, string host, string paramsAndHeaders)
        {
            Scheme = SIPSchemesEnum.sip;
            User = user;
            Host = host;
            SplitParamsAndHeaders(paramsAndHeaders);
        }

        public SIPURI(string user, string host, string paramsAndHeaders, SIPSchemesEnum scheme, SIPProtocolsEnum protocol)
            : this(user, host, paramsAndHeaders)
        {
            Scheme = scheme;
            if (protocol != SIPProtocolsEnum.udp && GetParameter("transport") == null) Parameters += ";transport=" + protocol;
        }

        public SIPURI(SIPSchemesEnum scheme, SIPEndPoint sipEndPoint)
        {
            Scheme = scheme;
            Host = sipEndPoint.GetIPEndPoint().ToString();
            if (sipEndPoint.Protocol != SIPProtocolsEnum.udp) Parameters = ";transport=" + sipEndPoint.Protocol;
        }

        private void SplitParamsAndHeaders(string paramsAndHeaders)
        {
            if (paramsAndHeaders.IsNullOrBlank()) return;
            string s = paramsAndHeaders.Trim();
            int q = s.IndexOf('?');
            if (q != -1)
            {
                Headers = s.Substring(q);
                s = s.Substring(0, q);
            }
            Parameters = s.Length == 0 || s.StartsWith(";") ? s : ";" + s;
        }

        internal string GetParameter(string name)
        {
            foreach (string p in Parameters.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = p.IndexOf('=');
                string key = eq == -1 ? p : p.Substring(0, eq);
                if (string.Equals(key.Trim(), name, StringComparison.OrdinalIgnoreCase)) return eq == -1 ? "" : p.Substring(eq + 1).Trim();
            }
            return null;
        }

        public static SIPURI ParseSIPURI(string uri)
        {
            // This stub throws FormatException for an empty, scheme-less, non-SIP or host-less
            // URI, whereas SIPSorcery reports an invalid URI with its own SIPValidationException.
            if (uri.IsNullOrBlank()) throw new FormatException("Empty SIP URI.");
            string s = uri.Trim();
            if (s.StartsWith("<") && s.EndsWith(">")) s = s.Substring(1, s.Length - 2);
            var result = new SIPURI();
            int colon = s.IndexOf(':');
            if (colon == -1) throw new FormatException("SIP URI without a scheme: " + uri);
            string scheme = s.Substring(0, colon).ToLowerInvariant();
            if (scheme == "sip") result.Scheme = SIPSchemesEnum.sip;
            else if (scheme == "sips") result.Scheme = SIPSchemesEnum.sips;
            else throw new FormatException("Not a SIP URI: " + uri);
            s = s.Substring(colon + 1);

            int at = s.LastIndexOf('@');
            int q = s.IndexOf('?');
            if (at != -1 && (q == -1 || at < q))
            {
                result.User = s.Substring(0, at);
                s = s.Substring(at + 1);
            }
            int cut = s.IndexOfAny(new[] { ';', '?' });
            result.Host = cut == -1 ? s : s.Substring(0, cut);
            if (cut != -1) result.SplitParamsAndHeaders(s.Substring(cut));
            if (result.Host.Length == 0) throw new FormatException("SIP URI without a host: " + uri);
            return result;
        }

        /// <summary>Also takes "100@host" or "host" without the scheme.</summary>
        public static SIPURI ParseSIPURIRelaxed(string uri)
        {
            if (uri.IsNullOrBlank()) return null;
            string s = uri.Trim();
            if (!s.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) && !s.StartsWith("sips:", StringComparison.OrdinalIgnoreCase)) s = "sip:" + s;
            return ParseSIPURI(s);
        }

        /// <summary>Host and port to send to: the URI's host (its port, or 5060).</summary>
        internal string HostName { get { return IPSocket.ParseHostFromSocket(Host); } }
        internal int HostPort { get { int p = IPSocket.ParsePortFromSocket(Host); return p == 0 ? SIPConstants.DEFAULT_SIP_PORT : p; } }

        public override string ToString()
        {
            return Scheme + ":" + (User.IsNullOrBlank() ? "" : User + "@") + Host + Parameters + Headers;
        }
    }
}
