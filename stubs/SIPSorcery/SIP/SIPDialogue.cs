// Stand-in for SIPSorcery (not available as a package): the dialogue of an answered call, SDP address mangling and digest answers.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SIPSorcery.Sys;

namespace SIPSorcery.SIP
{
    /// <summary>
    /// The library's SIPDialogue carries more state, such as an id and a direction; this stub keeps
    /// only these fields.
    /// </summary>
    public class SIPDialogue
    {
        public string CallId { get; set; }
        /// <summary>The local CSeq: the last one this side used in the dialogue.</summary>
        public int CSeq { get; set; }
        public SIPUserField LocalUserField { get; set; }
        public SIPUserField RemoteUserField { get; set; }
        public SIPURI RemoteTarget { get; set; }
        public SIPRouteSet RouteSet { get; set; }
        public string SDP { get; set; }
        public string RemoteSDP { get; set; }
        public string ProxySendFrom { get; set; }
        public SIPDialogueTransferModesEnum TransferMode { get; set; }

        public SIPDialogue() { }

        /// <summary>The dialogue of a call this side placed, from the INVITE and its 2xx.</summary>
        internal static SIPDialogue FromUAC(SIPRequest invite, SIPResponse ok)
        {
            return new SIPDialogue
            {
                CallId = invite.Header.CallId,
                CSeq = invite.Header.CSeq,
                LocalUserField = SIPUserField.Parse(invite.Header.From.ToString()),
                RemoteUserField = SIPUserField.Parse(ok.Header.To.ToString()),
                RemoteTarget = ok.Header.Contact.Count > 0 ? ok.Header.Contact[0].ContactURI : invite.URI,
                RouteSet = ok.Header.RecordRoutes.Reversed(),
                SDP = invite.Body,
                RemoteSDP = ok.Body,
            };
        }

        /// <summary>Sends BYE in the dialogue (retransmitted until answered); its response ends that transaction and is not
        /// passed on to the transport's SIPTransportResponseReceived.</summary>
        public void Hangup(SIPTransport sipTransport, SIPEndPoint outboundProxy)
        {
            CSeq = CSeq + 1;
            SIPEndPoint local = sipTransport.GetDefaultSIPEndPoint();
            var bye = new SIPRequest(SIPMethodsEnum.BYE, RemoteTarget);
            bye.Header = new SIPHeader(SIPFromHeader.ParseFromHeader(LocalUserField.ToString()), SIPToHeader.ParseToHeader(RemoteUserField.ToString()), CSeq, CallId);
            bye.Header.CSeqMethod = SIPMethodsEnum.BYE;
            bye.Header.Routes = RouteSet;
            bye.Header.Vias.PushViaHeader(new SIPViaHeader(local, CallProperties.CreateBranchId()));
            if (!ProxySendFrom.IsNullOrBlank()) bye.Header.ProxySendFrom = ProxySendFrom;

            SIPDNSLookupResult lookup = sipTransport.GetRequestEndPoint(bye, outboundProxy, false);
            if (lookup.LookupError != null) throw new ApplicationException("Could not resolve the BYE destination: " + lookup.LookupError);
            SIPNonInviteTransaction byeTransaction = sipTransport.CreateNonInviteTransaction(bye, lookup.GetSIPEndPoint(), local, outboundProxy);
            byeTransaction.SendReliableRequest();
        }
    }

    public static class SIPPacketMangler
    {
        private static readonly Regex m_connection = new Regex(@"c=IN IP4 (?<address>\S+)");

        /// <summary>Puts publicAddress in place of each private address on a c= line.</summary>
        public static string MangleSDP(string sdpBody, string publicAddress, out bool wasMangled)
        {
            bool mangled = false;
            string result = sdpBody == null ? null : m_connection.Replace(sdpBody, m =>
            {
                string address = m.Groups["address"].Value;
                if (address == publicAddress || !IPSocket.IsPrivateAddress(address)) return m.Value;
                mangled = true;
                return "c=IN IP4 " + publicAddress;
            });
            wasMangled = mangled;
            return result;
        }
    }

    /// <summary>RFC 2617 MD5 digest answers to WWW-Authenticate and Proxy-Authenticate challenges.</summary>
    internal static class SIPAuthorisationDigest
    {
        private static readonly Regex m_param = new Regex(@"(?<name>[\w-]+)\s*=\s*(?:""(?<value>[^""]*)""|(?<value>[^\s,]+))");

        internal static Dictionary<string, string> ParseChallenge(string challenge)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string s = challenge.Trim();
            if (s.StartsWith("Digest", StringComparison.OrdinalIgnoreCase)) s = s.Substring(6);
            foreach (Match m in m_param.Matches(s)) values[m.Groups["name"].Value] = m.Groups["value"].Value;
            return values;
        }

        /// <summary>The Authorization value for the challenge, or null when it is not an MD5 digest one.</summary>
        internal static string Answer(string challenge, string method, string uri, string username, string password)
        {
            if (challenge == null || !challenge.Trim().StartsWith("Digest", StringComparison.OrdinalIgnoreCase)) return null;
            Dictionary<string, string> c = ParseChallenge(challenge);
            string realm, nonce, opaque, algorithm, qopOptions;
            c.TryGetValue("realm", out realm);
            c.TryGetValue("nonce", out nonce);
            c.TryGetValue("opaque", out opaque);
            c.TryGetValue("algorithm", out algorithm);
            c.TryGetValue("qop", out qopOptions);
            if (nonce == null || (algorithm != null && !algorithm.Equals("MD5", StringComparison.OrdinalIgnoreCase))) return null;

            string ha1 = Crypto.MD5Hex(username + ":" + realm + ":" + password);
            string ha2 = Crypto.MD5Hex(method + ":" + uri);
            bool qopAuth = qopOptions != null && Array.Exists(qopOptions.Split(','), q => q.Trim().Equals("auth", StringComparison.OrdinalIgnoreCase));
            string cnonce = Crypto.GetRandomHex(8);
            const string nc = "00000001";
            string response = qopAuth
                ? Crypto.MD5Hex(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":auth:" + ha2)
                : Crypto.MD5Hex(ha1 + ":" + nonce + ":" + ha2);

            string answer = "Digest username=\"" + username + "\",realm=\"" + realm + "\",nonce=\"" + nonce + "\",uri=\"" + uri +
                "\",response=\"" + response + "\",algorithm=MD5";
            if (qopAuth) answer += ",cnonce=\"" + cnonce + "\",nc=" + nc + ",qop=auth";
            if (opaque != null) answer += ",opaque=\"" + opaque + "\"";
            return answer;
        }

        /// <summary>Copies the request with a new branch, the next CSeq and the answer to the challenge in the response.
        /// Null when the response carries no challenge this side can answer.</summary>
        internal static SIPRequest Authenticate(SIPRequest request, SIPResponse challengeResponse, string username, string password, SIPEndPoint localSIPEndPoint)
        {
            bool proxy = challengeResponse.StatusCode == 407;
            string challenge = proxy ? challengeResponse.Header.ProxyAuthenticate : challengeResponse.Header.WWWAuthenticate;
            string answer = Answer(challenge, request.MethodText, request.URI.ToString(), username, password);
            if (answer == null) return null;

            SIPHeader h = request.Header;
            var copy = new SIPRequest(request.Method, request.URI) { Body = request.Body };
            copy.Header = new SIPHeader(SIPFromHeader.ParseFromHeader(h.From.ToString()), SIPToHeader.ParseToHeader(h.To.ToString()), h.CSeq + 1, h.CallId)
            {
                CSeqMethod = h.CSeqMethod, Contact = h.Contact, Routes = h.Routes, ContentType = h.ContentType, Expires = h.Expires,
                Allow = h.Allow, UserAgent = h.UserAgent, Event = h.Event, ReferTo = h.ReferTo, ReferredBy = h.ReferredBy,
                UnknownHeaders = new List<string>(h.UnknownHeaders),
            };
            copy.Header.Vias.PushViaHeader(new SIPViaHeader(localSIPEndPoint, CallProperties.CreateBranchId()));
            if (proxy) copy.Header.ProxyAuthorization = answer; else copy.Header.Authorization = answer;
            return copy;
        }
    }
}
