// Stand-in for SIPSorcery (not available as a package): the small Sys helpers CallManager calls.
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace SIPSorcery.Sys
{
    public static class StringExtensions
    {
        public static bool IsNullOrBlank(this string s)
        {
            return s == null || s.Trim().Length == 0;
        }
    }

    public static class Crypto
    {
        private static readonly RNGCryptoServiceProvider m_rng = new RNGCryptoServiceProvider();

        /// <summary>A non-negative random number with at most the given count of decimal digits.</summary>
        public static int GetRandomInt(int digits)
        {
            int max = (int)Math.Min(int.MaxValue, Math.Pow(10, Math.Max(1, digits)));
            return (int)(GetRandomUInt() % (uint)max);
        }

        internal static uint GetRandomUInt()
        {
            byte[] b = new byte[4];
            lock (m_rng) m_rng.GetBytes(b);
            return BitConverter.ToUInt32(b, 0);
        }

        internal static string GetRandomHex(int bytes)
        {
            byte[] b = new byte[bytes];
            lock (m_rng) m_rng.GetBytes(b);
            return BitConverter.ToString(b).Replace("-", "").ToLowerInvariant();
        }

        internal static string MD5Hex(string s)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLowerInvariant();
            }
        }
    }

    public static class IPSocket
    {
        /// <summary>The host part of "host:port" (an IPv6 literal in brackets keeps its address only).</summary>
        public static string ParseHostFromSocket(string socket)
        {
            if (socket == null) return null;
            string s = socket.Trim();
            if (s.StartsWith("["))
            {
                int end = s.IndexOf(']');
                return end > 0 ? s.Substring(1, end - 1) : s;
            }
            int colon = s.IndexOf(':');
            if (colon != -1 && s.IndexOf(':', colon + 1) == -1) return s.Substring(0, colon);
            return s;
        }

        internal static int ParsePortFromSocket(string socket)
        {
            if (socket == null) return 0;
            string s = socket.Trim();
            int colon = s.StartsWith("[") ? s.IndexOf("]:") + 1 : s.IndexOf(':');
            if (colon <= 0 || (!s.StartsWith("[") && s.IndexOf(':', colon + 1) != -1)) return 0;
            int port;
            return int.TryParse(s.Substring(colon + 1), out port) ? port : 0;
        }

        public static bool IsIPAddress(string socket)
        {
            IPAddress address;
            string host = ParseHostFromSocket(socket);
            return host != null && IPAddress.TryParse(host, out address);
        }

        /// <summary>True for the RFC 1918 ranges and loopback, so a peer on this machine counts as local.</summary>
        public static bool IsPrivateAddress(string socket)
        {
            IPAddress address;
            if (!IPAddress.TryParse(ParseHostFromSocket(socket) ?? "", out address)) return false;
            if (IPAddress.IsLoopback(address)) return true;
            if (address.AddressFamily != AddressFamily.InterNetwork) return false;
            byte[] b = address.GetAddressBytes();
            return b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168);
        }
    }

    public static class LocalIPConfig
    {
        /// <summary>The first IPv4 address of an interface that is up and not loopback; loopback when there is none.</summary>
        public static IPAddress GetDefaultIPv4Address()
        {
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                    foreach (UnicastIPAddressInformation ua in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (ua.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ua.Address)) return ua.Address;
                    }
                }
            }
            catch (NetworkInformationException) { }
            return IPAddress.Loopback;
        }
    }
}
