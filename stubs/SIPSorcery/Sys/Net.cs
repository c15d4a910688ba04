// Stand-in for SIPSorcery (not available as a package): host look-ups and free UDP ports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SIPSorcery.Sys.Net
{
    /// <summary>Resolves host names to addresses and remembers the answers until Stop.</summary>
    public static class DNSManager
    {
        private static readonly Dictionary<string, IPAddress[]> m_cache = new Dictionary<string, IPAddress[]>(StringComparer.OrdinalIgnoreCase);

        internal static IPAddress[] Lookup(string host)
        {
            lock (m_cache)
            {
                IPAddress[] cached;
                if (m_cache.TryGetValue(host, out cached)) return cached;
            }
            IPAddress[] addresses = Dns.GetHostAddresses(host)
                .OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1).ToArray();
            lock (m_cache) m_cache[host] = addresses;
            return addresses;
        }

        public static void Stop()
        {
            lock (m_cache) m_cache.Clear();
        }
    }

    public static class FreePort
    {
        /// <summary>The first port from start upwards that a UDP socket can bind.</summary>
        public static int FindNextAvailableUDPPort(int start)
        {
            for (int port = start; port <= IPEndPoint.MaxPort; port++)
            {
                try
                {
                    using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                    {
                        probe.ExclusiveAddressUse = true;
                        probe.Bind(new IPEndPoint(IPAddress.Any, port));
                        return port;
                    }
                }
                catch (SocketException) { }
            }
            throw new ApplicationException("No free UDP port from " + start + ".");
        }
    }
}
