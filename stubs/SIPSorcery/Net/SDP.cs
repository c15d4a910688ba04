// Stand-in for SIPSorcery (not available as a package): SDP session descriptions, parsed and written (RFC 4566), audio only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace SIPSorcery.Net
{
    public enum SDPMediaTypesEnum { audio, video, application, data, control, text, message, image }

    /// <summary>
    /// Only PCMU and PCMA are named here, whereas the library's enum names more static payload
    /// types, such as GSM and G722; so in this stub a parsed format with any other number gets no
    /// name until an rtpmap line gives one.
    /// </summary>
    public enum SDPMediaFormatsEnum { PCMU = 0, PCMA = 8 }

    public class SDPConnectionInformation
    {
        public string ConnectionAddress;

        public SDPConnectionInformation(string connectionAddress)
        {
            ConnectionAddress = connectionAddress;
        }

        internal static SDPConnectionInformation Parse(string value)
        {
            // "IN IP4 10.0.0.1"
            string[] fields = value.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return new SDPConnectionInformation(fields.Length == 3 ? fields[2].Split('/')[0] : value.Trim());
        }

        public override string ToString()
        {
            return "c=IN IP4 " + ConnectionAddress + "\r\n";
        }
    }

    public class SDPMediaFormat
    {
        // The name is the last word before "/clock" in the rtpmap value, so "telephone-event/8000" names "event".
        private static readonly Regex m_rtpmapName = new Regex(@"(?<name>\w+)/(?<clock>\d+)");

        public int FormatID;
        public string Name;
        /// <summary>The rtpmap value, e.g. "PCMU/8000" or "telephone-event/8000".</summary>
        public string FormatAttribute;
        /// <summary>The fmtp value, e.g. "0-15".</summary>
        public string FormatParameterAttribute;
        /// <summary>True for a format that is an attribute line only, such as "sendrecv".</summary>
        internal bool IsAttributeOnly;

        public SDPMediaFormat(int formatID, string name, int clockRate)
        {
            FormatID = formatID;
            Name = name;
            FormatAttribute = name + "/" + clockRate;
        }

        /// <summary>A bare attribute: new SDPMediaFormat("sendrecv") is written as "a=sendrecv", not in the m= list.</summary>
        public SDPMediaFormat(string attribute)
        {
            Name = attribute;
            IsAttributeOnly = true;
        }

        internal SDPMediaFormat(int formatID)
        {
            FormatID = formatID;
            if (Enum.IsDefined(typeof(SDPMediaFormatsEnum), formatID)) Name = ((SDPMediaFormatsEnum)formatID).ToString();
        }

        internal void SetFormatAttribute(string rtpmap)
        {
            FormatAttribute = rtpmap;
            Match m = m_rtpmapName.Match(rtpmap);
            if (m.Success) Name = m.Groups["name"].Value;
        }
    }

    public class SDPMediaAnnouncement
    {
        public SDPMediaTypesEnum Media = SDPMediaTypesEnum.audio;
        public int Port;
        internal string Transport = "RTP/AVP";
        internal SDPConnectionInformation Connection;
        public List<SDPMediaFormat> MediaFormats = new List<SDPMediaFormat>();
        /// <summary>Other attribute lines of this media, whole, e.g. "a=nortpproxy:yes" or "a=sendonly".</summary>
        public List<string> ExtraAttributes = new List<string>();

        public void AddFormatParameterAttribute(int formatID, string formatAttribute)
        {
            SDPMediaFormat format = MediaFormats.FirstOrDefault(f => !f.IsAttributeOnly && f.FormatID == formatID);
            if (format != null) format.FormatParameterAttribute = formatAttribute;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            List<SDPMediaFormat> payloads = MediaFormats.Where(f => !f.IsAttributeOnly).ToList();
            sb.Append("m=" + Media + " " + Port + " " + Transport + " " + string.Join(" ", payloads.Select(f => f.FormatID.ToString())) + "\r\n");
            if (Connection != null) sb.Append(Connection);
            foreach (SDPMediaFormat f in payloads.Where(f => f.FormatAttribute != null)) sb.Append("a=rtpmap:" + f.FormatID + " " + f.FormatAttribute + "\r\n");
            foreach (SDPMediaFormat f in payloads.Where(f => f.FormatParameterAttribute != null)) sb.Append("a=fmtp:" + f.FormatID + " " + f.FormatParameterAttribute + "\r\n");
            foreach (SDPMediaFormat f in MediaFormats.Where(f => f.IsAttributeOnly)) sb.Append("a=" + f.Name + "\r\n");
            foreach (string extra in ExtraAttributes) sb.Append(extra + "\r\n");
            return sb.ToString();
        }
    }

    public class SDP
    {
        internal string Username = "-";
        public string SessionId = "0";
        /// <summary>The o= version; raise it when the offer changes.</summary>
        public long AnnouncementVersion;
        /// <summary>The o= address.</summary>
        public string Address;
        public string SessionName = "-";
        public string Timing = "0 0";
        public SDPConnectionInformation Connection;
        public List<SDPMediaAnnouncement> Media = new List<SDPMediaAnnouncement>();
        internal List<string> ExtraAttributes = new List<string>();   // session-level lines kept as written

        /// <summary>Null for an empty body.</summary>
        public static SDP ParseSDPDescription(string sdpDescription)
        {
            if (sdpDescription == null || sdpDescription.Trim().Length == 0) return null;
            var sdp = new SDP();
            SDPMediaAnnouncement media = null;
            foreach (string rawLine in sdpDescription.Replace("\r\n", "\n").Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.Length < 2 || line[1] != '=') continue;
                string value = line.Substring(2);
                switch (line[0])
                {
                    case 'v': break;
                    case 'o':
                        string[] o = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (o.Length >= 6)
                        {
                            sdp.Username = o[0];
                            sdp.SessionId = o[1];
                            long.TryParse(o[2], out sdp.AnnouncementVersion);
                            sdp.Address = o[5];
                        }
                        break;
                    case 's': if (media == null) sdp.SessionName = value; break;
                    case 't': sdp.Timing = value; break;
                    case 'c':
                        if (media == null) sdp.Connection = SDPConnectionInformation.Parse(value);
                        else media.Connection = SDPConnectionInformation.Parse(value);
                        break;
                    case 'm':
                        string[] m = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        media = new SDPMediaAnnouncement();
                        SDPMediaTypesEnum type;
                        if (m.Length > 0 && Enum.TryParse(m[0], out type)) media.Media = type;
                        if (m.Length > 1) int.TryParse(m[1].Split('/')[0], out media.Port);
                        if (m.Length > 2) media.Transport = m[2];
                        for (int i = 3; i < m.Length; i++)
                        {
                            int id;
                            if (int.TryParse(m[i], out id)) media.MediaFormats.Add(new SDPMediaFormat(id));
                        }
                        sdp.Media.Add(media);
                        break;
                    case 'a':
                        if (media == null) { sdp.ExtraAttributes.Add(line); break; }
                        if (value.StartsWith("rtpmap:") || value.StartsWith("fmtp:"))
                        {
                            int colon = value.IndexOf(':'), space = value.IndexOf(' ');
                            int id;
                            SDPMediaFormat format = space > colon && int.TryParse(value.Substring(colon + 1, space - colon - 1), out id)
                                ? media.MediaFormats.FirstOrDefault(f => f.FormatID == id) : null;
                            if (format == null) { media.ExtraAttributes.Add(line); break; }
                            if (value.StartsWith("rtpmap:")) format.SetFormatAttribute(value.Substring(space + 1).Trim());
                            else format.FormatParameterAttribute = value.Substring(space + 1).Trim();
                        }
                        else media.ExtraAttributes.Add(line);
                        break;
                    default:
                        if (media == null) sdp.ExtraAttributes.Add(line); else media.ExtraAttributes.Add(line);
                        break;
                }
            }
            return sdp;
        }

        /// <summary>The address and port the first audio stream is sent to (its c= line, or the session's).</summary>
        public static IPEndPoint GetSDPRTPEndPoint(string sdpMessage)
        {
            SDP sdp = ParseSDPDescription(sdpMessage);
            if (sdp == null) return null;
            SDPMediaAnnouncement audio = sdp.Media.FirstOrDefault(m => m.Media == SDPMediaTypesEnum.audio) ?? sdp.Media.FirstOrDefault();
            SDPConnectionInformation c = audio != null && audio.Connection != null ? audio.Connection : sdp.Connection;
            if (c == null) return null;
            return new IPEndPoint(IPAddress.Parse(c.ConnectionAddress), audio == null ? 0 : audio.Port);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("v=0\r\n");
            sb.Append("o=" + Username + " " + SessionId + " " + AnnouncementVersion + " IN IP4 " + (Address ?? (Connection != null ? Connection.ConnectionAddress : "0.0.0.0")) + "\r\n");
            sb.Append("s=" + SessionName + "\r\n");
            if (Connection != null) sb.Append(Connection);
            sb.Append("t=" + Timing + "\r\n");
            foreach (string extra in ExtraAttributes) sb.Append(extra + "\r\n");
            foreach (SDPMediaAnnouncement m in Media) sb.Append(m);
            return sb.ToString();
        }
    }
}
