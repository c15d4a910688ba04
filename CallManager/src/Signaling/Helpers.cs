/*
 * Builds the SDP offer for calls and turns the Reason header of a SIP request into a numeric Q.850
 * cause. It also maps cause and SIP state numbers to localized text, using the per-locale
 * dictionaries in AppData.RegistrationData.CallReasons. When a Reason carries only a SIP text
 * phrase, ParseReason passes that phrase to GetCauseNumber. Replaces holds a dialog's Call-ID and
 * tags and writes them out in two header layouts: one with to-tag/from-tag and one with
 * local-tag/remote-tag.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using CallManager.Media;
using GlobalTypes;
using AppData = GlobalTypes.AppData;
using SIPSorcery.Sys;
using SIPSorcery.Net;

namespace CallManager.Signaling
{
    public class Helpers
    {
        /// <summary>
        /// Builds a single audio media announcement on CallManager.DefaultLocalAddress, which is
        /// used as both the origin address and the connection address; the RTP port is always
        /// RTPManager.DEFAULT_START_RTP_PORT.
        /// </summary>
        public SDP GetSDP(bool usePublicIP)
        {
            IPAddress ipAddress = CallManager.DefaultLocalAddress;

            SDP _sdp = new SDP();
            // The session id is a random number from Crypto.GetRandomInt, converted to a string.
            _sdp.SessionId = Crypto.GetRandomInt(5).ToString();
            _sdp.Address = ipAddress.ToString();
            _sdp.SessionName = "Bralerio OCM";
            // In SDP, a timing of "0 0" means the session has no fixed start or stop time.
            _sdp.Timing = "0 0";
            _sdp.Connection = new SDPConnectionInformation(ipAddress.ToString());
            SDPMediaAnnouncement _audioAnnouncement = new SDPMediaAnnouncement();
            _audioAnnouncement.Media = SDPMediaTypesEnum.audio;
            // The offer lists payload type 0 for PCMU and 8 for PCMA, both G.711 at 8000 Hz, and
            // 101 for telephone-event, which carries RFC-style DTMF digits.
            _audioAnnouncement.MediaFormats = new List<SDPMediaFormat>
            {
                new SDPMediaFormat(0, "PCMU", 8000),
                new SDPMediaFormat(8, "PCMA", 8000),
                new SDPMediaFormat(101, "telephone-event", 8000),
                new SDPMediaFormat("sendrecv")
            };

            _audioAnnouncement.Port = RTPManager.DEFAULT_START_RTP_PORT;
            // The fmtp range 0-15 on payload 101 declares DTMF events 0 through 15: the digits,
            // star, hash and A to D.
            _audioAnnouncement.AddFormatParameterAttribute(101, "0-15");

            _sdp.Media.Add(_audioAnnouncement);
            return _sdp;
        }


        /// <summary>
        /// Returns 0 when the Reason header is blank, uses neither the Q.850 nor the SIP protocol,
        /// or has a cause that cannot be parsed.
        /// </summary>
        public int ParseReason(SIPSorcery.SIP.SIPRequest sipRequest)
        {
            int cause = 0;
            string ResponseText = string.Empty;
            if (!sipRequest.Header.Reason.IsNullOrBlank())
            {
                var reason = sipRequest.Header.Reason;
                if (reason.StartsWith("Q.850"))
                {
                    if (reason.Contains("cause="))
                    {
                        // Trace for "Q.850;cause=16;text=x": cutting through "cause=" leaves
                        // "16;text=x", the first ';' is at index 2, so "16" is parsed and 16 is
                        // returned.
                        var start = reason.IndexOf("cause=") + 6;
                        var sb = reason.Remove(0, start);
                        var end = sb.IndexOf(';');
                        if (end != -1)
                            int.TryParse(sb.Remove(end), out cause);
                        else
                            int.TryParse(sb, out cause);
                    }
                }
                else if (reason.StartsWith("SIP"))
                {
                    // For SIP reasons, only the quoted text is read, and a cause number comes from
                    // it only when text= is the last parameter. For example, text="normal call
                    // clearing" becomes that phrase, and GetCauseNumber turns it into 16.
                    if (reason.Contains("text="))
                    {
                        var start = reason.IndexOf("text=") + 5;
                        var sb = reason.Remove(0, start);
                        if (sb.Contains(";"))
                        {
                            var end = sb.IndexOf(';');
                            if (end != -1)
                                ResponseText = sb.Remove(end).Trim(new char[] {'"'});
                        }
                        else
                        {
                            ResponseText = sb.Trim(new char[] { '"' });
                            cause = GetCauseNumber(ResponseText);
                        }
                        
                    }
                }
            }
            return cause;
        }

        /// <summary>
        /// Unlike the request overload, this one does not check for a Q.850 prefix: it reads the
        /// first "cause=" value in any string, ending at the next ';'. Blank or non-numeric input
        /// gives 0.
        /// </summary>
        public int ParseReason(string reasonstring)
        {
            int cause = 0;
            if (!reasonstring.IsNullOrBlank())
            {
                    if (reasonstring.Contains("cause="))
                    {
                        var start = reasonstring.IndexOf("cause=") + 6;
                        var sb = reasonstring.Remove(0, start);
                        var end = sb.IndexOf(';');
                        if (end != -1)
                            int.TryParse(sb.Remove(end), out cause);
                        else
                            int.TryParse(sb, out cause);
                    }
                }
            return cause;
        }

        /// <summary>
        /// Cause 0, an unsupported locale (anything other than en, ru or ro), a null or empty
        /// dictionary, or a missing key all return an empty string, so callers never get null.
        /// </summary>
        public static string GetCauseText(int cause, string locale="en" )
        {
            if (cause != 0)
            {
                switch (locale)
                {
                    case "en":
                        if(AppData.RegistrationData.CallReasons.enCauses != null && AppData.RegistrationData.CallReasons.enCauses.Count > 0)
                            if (AppData.RegistrationData.CallReasons.enCauses.ContainsKey(cause))
                                return AppData.RegistrationData.CallReasons.enCauses[cause];
                        break;
                    case "ru":
                        if (AppData.RegistrationData.CallReasons.ruCauses != null && AppData.RegistrationData.CallReasons.ruCauses.Count > 0)
                            if (AppData.RegistrationData.CallReasons.ruCauses.ContainsKey(cause))
                                return AppData.RegistrationData.CallReasons.ruCauses[cause];
                        break;
                    case "ro":
                        if (AppData.RegistrationData.CallReasons.roCauses != null && AppData.RegistrationData.CallReasons.roCauses.Count > 0)
                            if (AppData.RegistrationData.CallReasons.roCauses.ContainsKey(cause))
                                return AppData.RegistrationData.CallReasons.roCauses[cause];
                        break;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Works the same way as GetCauseText, but reads from the SipStates dictionaries, so the
        /// same number can map to different text here.
        /// </summary>
        public static string GetSipStateText(int cause, string locale = "en")
        {
            if (cause != 0)
            {
                switch (locale)
                {
                    case "en":
                        if (AppData.RegistrationData.CallReasons.enSipStates != null && AppData.RegistrationData.CallReasons.enSipStates.Count > 0)
                            if (AppData.RegistrationData.CallReasons.enSipStates.ContainsKey(cause))
                                return AppData.RegistrationData.CallReasons.enSipStates[cause];
                        break;
                    case "ru":
                        if (AppData.RegistrationData.CallReasons.ruSipStates != null && AppData.RegistrationData.CallReasons.ruSipStates.Count > 0)
                            if (AppData.RegistrationData.CallReasons.ruSipStates.ContainsKey(cause))
                                return AppData.RegistrationData.CallReasons.ruSipStates[cause];
                        break;
                    case "ro":
                        if (AppData.RegistrationData.CallReasons.roSipStates != null && AppData.RegistrationData.CallReasons.roSipStates.Count > 0)
                            if (AppData.RegistrationData.CallReasons.roSipStates.ContainsKey(cause))
                                return AppData.RegistrationData.CallReasons.roSipStates[cause];
                        break;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Only the exact lowercase phrase "normal call clearing" is recognised, and it maps to
        /// Q.850 cause 16; any other text, including a different case, gives 0.
        /// </summary>
        public static int GetCauseNumber(string causeText)
        {
            switch (causeText)
            {
                case "normal call clearing":
                    return 16;
                default:
                    return 0;
            }
        }

    }

    /// <summary>
    /// Each of the three values is plain settable text, so a null part is written out as an empty
    /// string in the two ToString methods.
    /// </summary>
    public class Replaces
    {
        public string ReplacesID
        {
            get;
            set;
        }
        public string ReplacesToTag
        {
            get;
            set;
        }
        public string ReplacesFromTag
        {
            get;
            set;
        }

        /// <summary>
        /// Produces "id;to-tag=T;from-tag=F", the layout of a Replaces header value.
        /// </summary>
        public string ReplacesToString ()
        {
            return ReplacesID + ";to-tag=" + ReplacesToTag + ";from-tag=" + ReplacesFromTag;
        }

        /// <summary>
        /// Uses the same stored tags, in the same order, for local-tag and remote-tag, giving
        /// "id;local-tag=T;remote-tag=F".
        /// </summary>
        public string TargetDialogToString ()
        {
            return ReplacesID+";local-tag="+ReplacesToTag+";remote-tag="+ReplacesFromTag;
        }
    }
}
