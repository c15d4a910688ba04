// Stand-in for SIPSorcery (not available as a package): SIP header fields and their parsing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SIPSorcery.Sys;

namespace SIPSorcery.SIP
{
    internal static class HeaderText
    {
        /// <summary>Splits a header value on commas that are outside quotes and angle brackets.</summary>
        public static List<string> SplitList(string value)
        {
            var parts = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false;
            int angle = 0;
            foreach (char c in value)
            {
                if (c == '"') quoted = !quoted;
                else if (!quoted && c == '<') angle++;
                else if (!quoted && c == '>') angle--;
                if (c == ',' && !quoted && angle == 0)
                {
                    if (sb.ToString().Trim().Length > 0) parts.Add(sb.ToString().Trim());
                    sb.Clear();
                }
                else sb.Append(c);
            }
            if (sb.ToString().Trim().Length > 0) parts.Add(sb.ToString().Trim());
            return parts;
        }

        /// <summary>Reads ";a=b;c" into ordered pairs (a value of null for a bare name).</summary>
        public static List<KeyValuePair<string, string>> ParseParams(string s)
        {
            var list = new List<KeyValuePair<string, string>>();
            if (s.IsNullOrBlank()) return list;
            foreach (string p in s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = p.IndexOf('=');
                if (eq == -1) list.Add(new KeyValuePair<string, string>(p.Trim(), null));
                else list.Add(new KeyValuePair<string, string>(p.Substring(0, eq).Trim(), p.Substring(eq + 1).Trim()));
            }
            return list;
        }

        public static string WriteParams(List<KeyValuePair<string, string>> ps)
        {
            var sb = new StringBuilder();
            foreach (var p in ps) sb.Append(";" + p.Key + (p.Value == null ? "" : "=" + p.Value));
            return sb.ToString();
        }

        public static string Get(List<KeyValuePair<string, string>> ps, string name)
        {
            foreach (var p in ps) if (string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)) return p.Value ?? "";
            return null;
        }

        public static void Set(List<KeyValuePair<string, string>> ps, string name, string value)
        {
            ps.RemoveAll(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));
            if (value != null) ps.Add(new KeyValuePair<string, string>(name, value));
        }
    }

    /// <summary>A name-addr or addr-spec with its header parameters: "name" &lt;uri&gt;;tag=x.</summary>
    public class SIPUserField
    {
        internal string Name;
        internal SIPURI URI;
        internal List<KeyValuePair<string, string>> Params = new List<KeyValuePair<string, string>>();

        internal SIPUserField(string name, SIPURI uri)
        {
            Name = name;
            URI = uri;
        }

        internal static SIPUserField Parse(string value)
        {
            string s = value.Trim();
            string name = null;
            string uriText;
            string rest;
            int lt = s.IndexOf('<');
            if (lt != -1)
            {
                int gt = s.IndexOf('>', lt);
                if (gt == -1) throw new FormatException("Unclosed '<' in " + value);
                name = s.Substring(0, lt).Trim().Trim('"');
                uriText = s.Substring(lt + 1, gt - lt - 1);
                rest = s.Substring(gt + 1);
            }
            else
            {
                // Without brackets the parameters after the URI belong to the header.
                int semi = s.IndexOf(';');
                uriText = semi == -1 ? s : s.Substring(0, semi);
                rest = semi == -1 ? "" : s.Substring(semi);
            }
            var field = new SIPUserField(name.IsNullOrBlank() ? null : name, SIPURI.ParseSIPURI(uriText));
            field.Params = HeaderText.ParseParams(rest);
            return field;
        }

        internal SIPUserField Copy()
        {
            return new SIPUserField(Name, SIPURI.ParseSIPURI(URI.ToString())) { Params = new List<KeyValuePair<string, string>>(Params) };
        }

        public override string ToString()
        {
            return (Name.IsNullOrBlank() ? "" : "\"" + Name + "\" ") + "<" + URI + ">" + HeaderText.WriteParams(Params);
        }
    }

    public class SIPFromHeader
    {
        internal SIPUserField UserField;

        public SIPFromHeader(string fromName, SIPURI fromURI, string fromTag)
        {
            UserField = new SIPUserField(fromName, fromURI);
            FromTag = fromTag;
        }

        private SIPFromHeader(SIPUserField field) { UserField = field; }

        public static SIPFromHeader ParseFromHeader(string fromHeader)
        {
            return new SIPFromHeader(SIPUserField.Parse(fromHeader));
        }

        public SIPURI FromURI { get { return UserField.URI; } set { UserField.URI = value; } }

        public string FromTag
        {
            get { return HeaderText.Get(UserField.Params, "tag"); }
            set { HeaderText.Set(UserField.Params, "tag", value.IsNullOrBlank() ? null : value); }
        }

        public override string ToString() { return UserField.ToString(); }
    }

    public class SIPToHeader
    {
        internal SIPUserField UserField;

        internal SIPToHeader(string toName, SIPURI toURI, string toTag)
        {
            UserField = new SIPUserField(toName, toURI);
            ToTag = toTag;
        }

        private SIPToHeader(SIPUserField field) { UserField = field; }

        public static SIPToHeader ParseToHeader(string toHeader)
        {
            return new SIPToHeader(SIPUserField.Parse(toHeader));
        }

        public string ToTag
        {
            get { return HeaderText.Get(UserField.Params, "tag"); }
            set { HeaderText.Set(UserField.Params, "tag", value.IsNullOrBlank() ? null : value); }
        }

        public override string ToString() { return UserField.ToString(); }
    }

    public class SIPContactHeader
    {
        internal SIPUserField UserField;

        private SIPContactHeader(SIPUserField field) { UserField = field; }

        internal SIPContactHeader(SIPURI uri) { UserField = new SIPUserField(null, uri); }

        /// <summary>Each entry of a Contact value; "*" gives an empty list.</summary>
        public static List<SIPContactHeader> ParseContactHeader(string contactHeaderStr)
        {
            var contacts = new List<SIPContactHeader>();
            if (contactHeaderStr.IsNullOrBlank() || contactHeaderStr.Trim() == "*") return contacts;
            foreach (string part in HeaderText.SplitList(contactHeaderStr)) contacts.Add(new SIPContactHeader(SIPUserField.Parse(part)));
            return contacts;
        }

        internal SIPURI ContactURI { get { return UserField.URI; } }

        /// <summary>The expires parameter, or -1 when absent.</summary>
        internal int Expires
        {
            get { int e; return int.TryParse(HeaderText.Get(UserField.Params, "expires"), out e) ? e : -1; }
            set { HeaderText.Set(UserField.Params, "expires", value < 0 ? null : value.ToString()); }
        }

        public override string ToString() { return UserField.ToString(); }
    }

    public class SIPViaHeader
    {
        internal string Transport = "UDP";
        internal string Host;           // sent-by host
        internal int Port;              // sent-by port, 0 when absent
        internal List<KeyValuePair<string, string>> Params = new List<KeyValuePair<string, string>>();

        private SIPViaHeader() { }

        public SIPViaHeader(SIPEndPoint localEndPoint, string branch)
        {
            Transport = localEndPoint.Protocol.ToString().ToUpperInvariant();
            Host = localEndPoint.Address.ToString();
            Port = localEndPoint.Port;
            Branch = branch;
            Params.Add(new KeyValuePair<string, string>("rport", null));   // ask for the response at the source port
        }

        public string Branch
        {
            get { return HeaderText.Get(Params, "branch"); }
            set { HeaderText.Set(Params, "branch", value); }
        }

        internal string Received
        {
            get { return HeaderText.Get(Params, "received"); }
            set { HeaderText.Set(Params, "received", value); }
        }

        internal string RPort
        {
            get { return HeaderText.Get(Params, "rport"); }
            set { HeaderText.Set(Params, "rport", value); }
        }

        internal static SIPViaHeader Parse(string value)
        {
            // SIP/2.0/UDP host:port;params
            string s = value.Trim();
            int space = s.IndexOfAny(new[] { ' ', '\t' });
            if (space == -1) throw new FormatException("Bad Via: " + value);
            string[] proto = s.Substring(0, space).Split('/');
            if (proto.Length != 3) throw new FormatException("Bad Via: " + value);
            string rest = s.Substring(space).Trim();
            int semi = rest.IndexOf(';');
            string sentBy = (semi == -1 ? rest : rest.Substring(0, semi)).Replace(" ", "");
            var via = new SIPViaHeader { Transport = proto[2].Trim().ToUpperInvariant() };
            via.Host = IPSocket.ParseHostFromSocket(sentBy);
            via.Port = IPSocket.ParsePortFromSocket(sentBy);
            via.Params = HeaderText.ParseParams(semi == -1 ? "" : rest.Substring(semi));
            if (via.Host.IsNullOrBlank()) throw new FormatException("Bad Via: " + value);
            return via;
        }

        internal SIPViaHeader Copy()
        {
            return new SIPViaHeader { Transport = Transport, Host = Host, Port = Port, Params = new List<KeyValuePair<string, string>>(Params) };
        }

        public override string ToString()
        {
            return SIPConstants.SIP_VERSION + "/" + Transport + " " + Host + (Port > 0 ? ":" + Port : "") + HeaderText.WriteParams(Params);
        }
    }

    public class SIPViaSet
    {
        internal List<SIPViaHeader> Vias = new List<SIPViaHeader>();

        public SIPViaHeader TopViaHeader { get { return Vias.Count > 0 ? Vias[0] : null; } }

        public void PushViaHeader(SIPViaHeader viaHeader)
        {
            Vias.Insert(0, viaHeader);
        }

        internal SIPViaSet Copy()
        {
            return new SIPViaSet { Vias = Vias.Select(v => v.Copy()).ToList() };
        }
    }

    /// <summary>Route or Record-Route entries in the order they are written.</summary>
    public class SIPRouteSet
    {
        /// <summary>
        /// Route and Record-Route entries stay as raw text here and are parsed only when
        /// TopRouteURI reads the first one, unlike SIPSorcery, whose route sets hold parsed
        /// SIPRoute objects.
        /// </summary>
        internal List<string> Routes = new List<string>();   // each "<uri;lr>" with any parameters

        internal SIPRouteSet Reversed()
        {
            var set = new SIPRouteSet { Routes = new List<string>(Routes) };
            set.Routes.Reverse();
            return set;
        }

        internal SIPURI TopRouteURI
        {
            get { return Routes.Count == 0 ? null : SIPUserField.Parse(Routes[0]).URI; }
        }
    }

    public class SIPHeader
    {
        public string CallId;
        public SIPToHeader To;
        public SIPFromHeader From;
        public int CSeq;
        public SIPMethodsEnum CSeqMethod;
        internal string CSeqMethodName;              // as written, for methods the enum does not name
        public List<SIPContactHeader> Contact = new List<SIPContactHeader>();
        public SIPRouteSet Routes = new SIPRouteSet();
        internal SIPRouteSet RecordRoutes = new SIPRouteSet();
        public SIPViaSet Vias = new SIPViaSet();
        public int ContentLength;
        public string ContentType;
        public string ReferTo;
        public string ReferredBy;
        public string Event;
        public int Expires = -1;                     // -1: no Expires header
        public string Allow;
        public string Reason;
        public string Accept;
        public string UserAgent;
        public string ProxySendFrom;
        internal int MaxForwards = -1;
        internal string WWWAuthenticate;
        internal string ProxyAuthenticate;
        internal string Authorization;
        internal string ProxyAuthorization;
        internal List<string> UnknownHeaders = new List<string>();   // whole "Name: value" lines

        internal SIPHeader() { }

        public SIPHeader(SIPFromHeader from, SIPToHeader to, int cseq, string callId)
        {
            From = from;
            To = to;
            CSeq = cseq;
            CallId = callId;
        }

        internal string CSeqMethodText
        {
            get { return CSeqMethod == SIPMethodsEnum.UNKNOWN && CSeqMethodName != null ? CSeqMethodName : CSeqMethod.ToString(); }
        }

        /// <summary>Reads one header line (already unfolded).</summary>
        internal void ParseHeaderLine(string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "v": case "via":
                    foreach (string v in HeaderText.SplitList(value)) Vias.Vias.Add(SIPViaHeader.Parse(v));
                    break;
                case "f": case "from": From = SIPFromHeader.ParseFromHeader(value); break;
                case "t": case "to": To = SIPToHeader.ParseToHeader(value); break;
                case "i": case "call-id": CallId = value.Trim(); break;
                case "cseq":
                    string[] cs = value.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (cs.Length != 2) throw new FormatException("Bad CSeq: " + value);
                    CSeq = int.Parse(cs[0]);
                    CSeqMethodName = cs[1];
                    CSeqMethod = SIPConstants.ParseMethod(cs[1]);
                    break;
                case "m": case "contact": Contact.AddRange(SIPContactHeader.ParseContactHeader(value)); break;
                case "route": Routes.Routes.AddRange(HeaderText.SplitList(value)); break;
                case "record-route": RecordRoutes.Routes.AddRange(HeaderText.SplitList(value)); break;
                case "l": case "content-length": ContentLength = int.Parse(value.Trim()); break;
                case "c": case "content-type": ContentType = value.Trim(); break;
                case "r": case "refer-to": ReferTo = value.Trim(); break;
                case "b": case "referred-by": ReferredBy = value.Trim(); break;
                case "o": case "event": Event = value.Trim(); break;
                case "expires": int e; Expires = int.TryParse(value.Trim(), out e) ? e : -1; break;
                case "allow": Allow = Allow == null ? value.Trim() : Allow + ", " + value.Trim(); break;
                case "reason": Reason = value.Trim(); break;
                case "accept": Accept = value.Trim(); break;
                case "user-agent": UserAgent = value.Trim(); break;
                case "proxy-sendfrom": ProxySendFrom = value.Trim(); break;
                case "max-forwards": int mf; MaxForwards = int.TryParse(value.Trim(), out mf) ? mf : -1; break;
                case "www-authenticate": WWWAuthenticate = value.Trim(); break;
                case "proxy-authenticate": ProxyAuthenticate = value.Trim(); break;
                case "authorization": Authorization = value.Trim(); break;
                case "proxy-authorization": ProxyAuthorization = value.Trim(); break;
                // Headers that have no case above, such as Supported, Require, Server or Subject,
                // are kept here only as raw "Name: value" lines and are written back unchanged,
                // whereas SIPSorcery's SIPHeader gives those headers their own properties.
                default: UnknownHeaders.Add(name + ": " + value.Trim()); break;
            }
        }

        internal string ToString(int bodyLength, bool isRequest)
        {
            var sb = new StringBuilder();
            foreach (SIPViaHeader via in Vias.Vias) sb.Append("Via: " + via + "\r\n");
            if (Routes != null) foreach (string r in Routes.Routes) sb.Append("Route: " + r + "\r\n");
            foreach (string r in RecordRoutes.Routes) sb.Append("Record-Route: " + r + "\r\n");
            sb.Append("From: " + From + "\r\n");
            sb.Append("To: " + To + "\r\n");
            sb.Append("Call-ID: " + CallId + "\r\n");
            sb.Append("CSeq: " + CSeq + " " + CSeqMethodText + "\r\n");
            if (Contact != null && Contact.Count > 0) sb.Append("Contact: " + string.Join(", ", Contact.Select(c => c.ToString())) + "\r\n");
            if (MaxForwards >= 0 || isRequest) sb.Append("Max-Forwards: " + (MaxForwards >= 0 ? MaxForwards : 70) + "\r\n");
            if (Expires >= 0) sb.Append("Expires: " + Expires + "\r\n");
            if (Allow != null) sb.Append("Allow: " + Allow + "\r\n");
            if (Event != null) sb.Append("Event: " + Event + "\r\n");
            if (ReferTo != null) sb.Append("Refer-To: " + ReferTo + "\r\n");
            if (ReferredBy != null) sb.Append("Referred-By: " + ReferredBy + "\r\n");
            if (Reason != null) sb.Append("Reason: " + Reason + "\r\n");
            if (Accept != null) sb.Append("Accept: " + Accept + "\r\n");
            if (UserAgent != null) sb.Append("User-Agent: " + UserAgent + "\r\n");
            if (ProxySendFrom != null) sb.Append("Proxy-SendFrom: " + ProxySendFrom + "\r\n");
            if (WWWAuthenticate != null) sb.Append("WWW-Authenticate: " + WWWAuthenticate + "\r\n");
            if (ProxyAuthenticate != null) sb.Append("Proxy-Authenticate: " + ProxyAuthenticate + "\r\n");
            if (Authorization != null) sb.Append("Authorization: " + Authorization + "\r\n");
            if (ProxyAuthorization != null) sb.Append("Proxy-Authorization: " + ProxyAuthorization + "\r\n");
            foreach (string h in UnknownHeaders) sb.Append(h + "\r\n");
            if (ContentType != null) sb.Append("Content-Type: " + ContentType + "\r\n");
            sb.Append("Content-Length: " + bodyLength + "\r\n");
            return sb.ToString();
        }
    }
}
