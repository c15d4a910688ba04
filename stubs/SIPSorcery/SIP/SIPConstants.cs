// Stand-in for SIPSorcery (not available as a package): SIP enums, timer values, tags and branches.
using System;
using System.Collections.Generic;
using SIPSorcery.Sys;

namespace SIPSorcery.SIP
{
    public enum SIPSchemesEnum { sip, sips }

    public enum SIPProtocolsEnum { udp, tcp, tls }

    /// <summary>UNKNOWN stands for any other method; its name is kept as written.</summary>
    public enum SIPMethodsEnum { UNKNOWN, REGISTER, INVITE, ACK, BYE, CANCEL, OPTIONS, NOTIFY, REFER }

    /// <summary>
    /// Only eight codes are named here, while the library's enum names most standard status codes.
    /// </summary>
    public enum SIPResponseStatusCodesEnum
    {
        Trying = 100,
        Ok = 200,
        MovedTemporarily = 302,
        MethodNotAllowed = 405,
        CallLegTransactionDoesNotExist = 481,
        BusyHere = 486,
        RequestTerminated = 487,
        Decline = 603,
    }

    public enum SIPDialogueTransferModesEnum { NotAllowed, BlindPlaceCall }

    internal static class SIPConstants
    {
        public const string SIP_VERSION = "SIP/2.0";
        public const string BRANCH_MAGIC_COOKIE = "z9hG4bK";
        public const int DEFAULT_SIP_PORT = 5060;
        public const int T1 = 500;                  // RTT estimate, ms
        public const int T2 = 4000;                 // longest non-INVITE retransmit interval, ms
        public const int TIMEOUT = 64 * T1;         // timers B and F, ms
        public const string ALLOW = "INVITE, ACK, CANCEL, BYE, OPTIONS, NOTIFY, REFER";

        private static readonly Dictionary<int, string> m_reasons = new Dictionary<int, string>
        {
            { 100, "Trying" }, { 180, "Ringing" }, { 183, "Session Progress" }, { 200, "OK" }, { 202, "Accepted" },
            { 302, "Moved Temporarily" }, { 400, "Bad Request" }, { 401, "Unauthorized" }, { 403, "Forbidden" },
            { 404, "Not Found" }, { 405, "Method Not Allowed" }, { 407, "Proxy Authentication Required" },
            { 408, "Request Timeout" }, { 480, "Temporarily Unavailable" }, { 481, "Call/Transaction Does Not Exist" },
            { 486, "Busy Here" }, { 487, "Request Terminated" }, { 500, "Server Internal Error" }, { 503, "Service Unavailable" },
            { 603, "Decline" },
        };

        public static string ReasonPhrase(int status)
        {
            string reason;
            return m_reasons.TryGetValue(status, out reason) ? reason : "Unknown";
        }

        /// <summary>
        /// Methods the library names but this stub does not, such as SUBSCRIBE, INFO or MESSAGE,
        /// parse to UNKNOWN here.
        /// </summary>
        public static SIPMethodsEnum ParseMethod(string method)
        {
            SIPMethodsEnum m;
            return method.Length > 0 && char.IsLetter(method[0]) && Enum.TryParse(method, false, out m) ? m : SIPMethodsEnum.UNKNOWN;
        }
    }

    public static class CallProperties
    {
        public static string CreateBranchId()
        {
            return SIPConstants.BRANCH_MAGIC_COOKIE + Crypto.GetRandomHex(8);
        }

        public static string CreateNewTag()
        {
            return Crypto.GetRandomUInt().ToString();
        }

        internal static string CreateNewCallId()
        {
            return Crypto.GetRandomHex(16);
        }
    }

    /// <summary>The Call-ID of a call as its INVITE transaction records it.</summary>
    public class SIPCDR
    {
        /// <summary>
        /// The library's SIPCDR holds much more of a call; this stub keeps only the Call-ID.
        /// </summary>
        public string CallId;
    }
}
