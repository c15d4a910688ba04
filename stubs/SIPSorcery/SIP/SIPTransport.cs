// Stand-in for SIPSorcery (not available as a package): UDP channels, the transport that matches messages to transactions, and host resolution.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using SIPSorcery.Sys;
using SIPSorcery.Sys.Net;

namespace SIPSorcery.SIP
{
    /// <summary>
    /// Carries SIP over UDP sockets. Each channel reads datagrams on its own background thread and
    /// hands them to the transport. The transport parses each message and matches it to a
    /// transaction by branch and method, with an ACK also matched to a server INVITE by Call-ID and
    /// CSeq. Anything it cannot match is raised as an unmatched-request or unmatched-response
    /// event. Outgoing messages use the channel bound to the given local end point, or else the
    /// first channel of the destination's protocol. Event subscribers run on a single queue thread
    /// until Shutdown.
    /// </summary>
    public delegate void SIPTransportRequestDelegate(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPRequest sipRequest);
    public delegate void SIPTransportResponseDelegate(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPResponse sipResponse);
    public delegate SIPDNSLookupResult ResolveSIPServiceDelegate(SIPURI uri, bool async);

    public abstract class SIPChannel
    {
        internal SIPEndPoint SIPChannelEndPoint { get; set; }
        internal Action<SIPChannel, SIPEndPoint, byte[], int> MessageReceived;
        internal abstract void Send(IPEndPoint destination, byte[] buffer);
        internal abstract void Close();
    }

    public class SIPUDPChannel : SIPChannel
    {
        private readonly Socket m_socket;
        private volatile bool m_closed;

        /// <summary>Binds the socket at once and reads datagrams on a background thread.</summary>
        public SIPUDPChannel(IPEndPoint endPoint)
        {
            m_socket = new Socket(endPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            m_socket.Bind(endPoint);
            SIPChannelEndPoint = new SIPEndPoint(SIPProtocolsEnum.udp, (IPEndPoint)m_socket.LocalEndPoint);
            new Thread(Listen) { IsBackground = true, Name = "sipudp-" + SIPChannelEndPoint.Port }.Start();
        }

        private void Listen()
        {
            byte[] buffer = new byte[65535];
            while (!m_closed)
            {
                try
                {
                    EndPoint remote = new IPEndPoint(m_socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                    int read = m_socket.ReceiveFrom(buffer, ref remote);
                    if (read > 0 && MessageReceived != null) MessageReceived(this, new SIPEndPoint(SIPProtocolsEnum.udp, (IPEndPoint)remote), buffer, read);
                }
                catch (SocketException) { /* e.g. ICMP port unreachable from an earlier send; closing ends the loop */ }
                catch (ObjectDisposedException) { return; }
            }
        }

        internal override void Send(IPEndPoint destination, byte[] buffer)
        {
            if (!m_closed) m_socket.SendTo(buffer, destination);
        }

        internal override void Close()
        {
            m_closed = true;
            m_socket.Close();
        }
    }

    public static class SIPTransportConfig
    {
        /// <summary>Each child of the sipsockets node names one socket, e.g. "udp:10.0.0.1:5060"; one without a port takes
        /// the given port (5060 when that is 0).</summary>
        public static List<SIPChannel> ParseSIPChannelsNode(XmlNode sipSocketsNode, int port)
        {
            var channels = new List<SIPChannel>();
            foreach (XmlNode node in sipSocketsNode.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element || node.InnerText.IsNullOrBlank()) continue;
                string text = node.InnerText.Trim();
                SIPEndPoint ep = SIPEndPoint.ParseSIPEndPoint(text);
                string socket = text.Contains(":") && !char.IsDigit(text[0]) ? text.Substring(text.IndexOf(':') + 1) : text;
                int p = IPSocket.ParsePortFromSocket(socket) != 0 ? ep.Port : (port > 0 ? port : SIPConstants.DEFAULT_SIP_PORT);
                // Entries for any protocol other than udp are skipped here, whereas SIPSorcery's
                // own parser also builds TCP and TLS channels from this node.
                if (ep.Protocol == SIPProtocolsEnum.udp) channels.Add(new SIPUDPChannel(new IPEndPoint(ep.Address, p)));
            }
            return channels;
        }
    }

    public class SIPDNSLookupResult
    {
        public string LookupError;
        private readonly SIPEndPoint m_endPoint;

        internal SIPDNSLookupResult(SIPEndPoint endPoint, string error)
        {
            m_endPoint = endPoint;
            LookupError = error;
        }

        public SIPEndPoint GetSIPEndPoint() { return m_endPoint; }
    }

    public static class SIPDNSManager
    {
        /// <summary>An IP literal as given, otherwise the host's first address (IPv4 preferred); no SRV or NAPTR.</summary>
        public static SIPDNSLookupResult ResolveSIPService(SIPURI uri, bool async)
        {
            try
            {
                IPAddress address;
                if (!IPAddress.TryParse(uri.HostName, out address))
                {
                    address = DNSManager.Lookup(uri.HostName).FirstOrDefault();
                    if (address == null) return new SIPDNSLookupResult(null, "no address for " + uri.HostName);
                }
                return new SIPDNSLookupResult(new SIPEndPoint(SIPProtocolsEnum.udp, new IPEndPoint(address, uri.HostPort)), null);
            }
            catch (Exception excp)
            {
                return new SIPDNSLookupResult(null, excp.Message);
            }
        }
    }

    /// <summary>The live transactions, found by branch and method.</summary>
    public class SIPTransactionEngine
    {
        private readonly Dictionary<string, SIPTransaction> m_transactions = new Dictionary<string, SIPTransaction>();

        internal void Add(SIPTransaction transaction)
        {
            lock (m_transactions) m_transactions[transaction.TransactionId] = transaction;
        }

        internal SIPTransaction Get(string transactionId)
        {
            SIPTransaction transaction;
            lock (m_transactions) return transactionId != null && m_transactions.TryGetValue(transactionId, out transaction) ? transaction : null;
        }

        internal void Remove(SIPTransaction transaction)
        {
            lock (m_transactions)
            {
                SIPTransaction current;
                if (m_transactions.TryGetValue(transaction.TransactionId, out current) && current == transaction) m_transactions.Remove(transaction.TransactionId);
            }
        }

        /// <summary>The server INVITE transaction an ACK to a 2xx belongs to (that ACK has a branch of its own).</summary>
        internal UASInviteTransaction FindUASInvite(string callId, int cseq)
        {
            lock (m_transactions)
                return m_transactions.Values.OfType<UASInviteTransaction>().FirstOrDefault(t => t.TransactionRequest.Header.CallId == callId && t.TransactionRequest.Header.CSeq == cseq);
        }

        internal void Stop()
        {
            List<SIPTransaction> all;
            lock (m_transactions)
            {
                all = m_transactions.Values.ToList();
                m_transactions.Clear();
            }
            foreach (var t in all) t.StopTimers();
        }
    }

    public class SIPTransport
    {
        private readonly ResolveSIPServiceDelegate m_resolver;
        private readonly SIPTransactionEngine m_engine;
        private readonly List<SIPChannel> m_channels = new List<SIPChannel>();

        /// <summary>Requests that match no transaction.</summary>
        public event SIPTransportRequestDelegate SIPTransportRequestReceived;
        /// <summary>Responses that match no transaction.</summary>
        public event SIPTransportResponseDelegate SIPTransportResponseReceived;
        /// <summary>Every response received.</summary>
        public event SIPTransportResponseDelegate SIPResponseInTraceEvent;

        private readonly System.Collections.Concurrent.BlockingCollection<Action> m_events = new System.Collections.Concurrent.BlockingCollection<Action>();

        public SIPTransport(ResolveSIPServiceDelegate resolver, SIPTransactionEngine transactionEngine)
        {
            m_resolver = resolver;
            m_engine = transactionEngine;
            new Thread(RunEvents) { IsBackground = true, Name = "sipevents" }.Start();
        }

        internal SIPTransactionEngine Engine { get { return m_engine; } }

        public void AddSIPChannel(SIPChannel channel)
        {
            channel.MessageReceived = MessageReceived;
            lock (m_channels) m_channels.Add(channel);
        }

        public void AddSIPChannel(List<SIPChannel> channels)
        {
            foreach (SIPChannel channel in channels) AddSIPChannel(channel);
        }

        public SIPEndPoint GetDefaultSIPEndPoint()
        {
            lock (m_channels) return m_channels.Count > 0 ? m_channels[0].SIPChannelEndPoint : null;
        }

        public SIPEndPoint GetDefaultTransportContact(SIPProtocolsEnum protocol)
        {
            lock (m_channels)
            {
                SIPChannel channel = m_channels.FirstOrDefault(c => c.SIPChannelEndPoint.Protocol == protocol) ?? m_channels.FirstOrDefault();
                return channel == null ? null : channel.SIPChannelEndPoint;
            }
        }

        /// <summary>Where a request goes: the outbound proxy, else its top Route, else its Request-URI.</summary>
        public SIPDNSLookupResult GetRequestEndPoint(SIPRequest sipRequest, SIPEndPoint outboundProxy, bool async)
        {
            if (outboundProxy != null) return new SIPDNSLookupResult(outboundProxy, null);
            SIPURI target = sipRequest.Header.Routes != null && sipRequest.Header.Routes.Routes.Count > 0 ? sipRequest.Header.Routes.TopRouteURI : sipRequest.URI;
            return m_resolver(target, async);
        }

        /// <summary>Resolves "host", "host:port" or a SIP URI.</summary>
        public SIPDNSLookupResult GetHostEndPoint(string host, bool async)
        {
            SIPURI uri;
            try { uri = SIPURI.ParseSIPURIRelaxed(host); }
            catch (Exception excp) { return new SIPDNSLookupResult(null, excp.Message); }
            if (uri == null) return new SIPDNSLookupResult(null, "no host given");
            return m_resolver(uri, async);
        }

        public UACInviteTransaction CreateUACTransaction(SIPRequest sipRequest, SIPEndPoint dstEndPoint, SIPEndPoint localSIPEndPoint, SIPEndPoint outboundProxy, bool sendOkAckManually)
        {
            var transaction = new UACInviteTransaction(this, sipRequest, dstEndPoint, localSIPEndPoint, outboundProxy, sendOkAckManually);
            m_engine.Add(transaction);
            return transaction;
        }

        public SIPNonInviteTransaction CreateNonInviteTransaction(SIPRequest sipRequest, SIPEndPoint dstEndPoint, SIPEndPoint localSIPEndPoint, SIPEndPoint outboundProxy)
        {
            var transaction = new SIPNonInviteTransaction(this, sipRequest, dstEndPoint, localSIPEndPoint, outboundProxy);
            m_engine.Add(transaction);
            return transaction;
        }

        public SIPCancelTransaction CreateCancelTransaction(SIPRequest sipRequest, SIPEndPoint dstEndPoint, SIPEndPoint localSIPEndPoint, UASInviteTransaction inviteTransaction)
        {
            var transaction = new SIPCancelTransaction(this, sipRequest, dstEndPoint, localSIPEndPoint, inviteTransaction);
            m_engine.Add(transaction);
            return transaction;
        }

        public UASInviteTransaction CreateUASTransaction(SIPRequest sipRequest, SIPEndPoint dstEndPoint, SIPEndPoint localSIPEndPoint)
        {
            var transaction = new UASInviteTransaction(this, sipRequest, dstEndPoint, localSIPEndPoint);
            m_engine.Add(transaction);
            return transaction;
        }

        public SIPTransaction GetTransaction(string transactionId)
        {
            return m_engine.Get(transactionId);
        }

        /// <summary>A response with the request's Via, From, To, Call-ID and CSeq; the caller adds a To tag where it needs one.</summary>
        public static SIPResponse GetResponse(SIPRequest sipRequest, SIPResponseStatusCodesEnum status, string reasonPhrase)
        {
            var response = new SIPResponse((int)status, reasonPhrase);
            SIPHeader rh = sipRequest.Header;
            response.Header = new SIPHeader(SIPFromHeader.ParseFromHeader(rh.From.ToString()), SIPToHeader.ParseToHeader(rh.To.ToString()), rh.CSeq, rh.CallId);
            response.Header.CSeqMethod = rh.CSeqMethod;
            response.Header.CSeqMethodName = rh.CSeqMethodName;
            response.Header.Vias = rh.Vias.Copy();
            response.LocalSIPEndPoint = sipRequest.LocalSIPEndPoint;
            return response;
        }

        /// <summary>Sends a response to its top Via: the received address and rport where the request left them.</summary>
        public void SendResponse(SIPResponse sipResponse)
        {
            SIPViaHeader via = sipResponse.Header.Vias.TopViaHeader;
            if (via == null) throw new ApplicationException("A response without a Via header cannot be sent.");
            string host = via.Received.IsNullOrBlank() ? via.Host : via.Received;
            int port;
            if (!int.TryParse(via.RPort, out port)) port = via.Port > 0 ? via.Port : SIPConstants.DEFAULT_SIP_PORT;
            SIPDNSLookupResult lookup = m_resolver(new SIPURI(null, IPSocket.IsIPAddress(host) && host.Contains(":") ? "[" + host + "]:" + port : host + ":" + port, null), false);
            if (lookup.LookupError != null) throw new ApplicationException("Could not resolve " + host + ": " + lookup.LookupError);
            Send(sipResponse.LocalSIPEndPoint, lookup.GetSIPEndPoint(), sipResponse.ToString());
        }

        internal void SendRequest(SIPEndPoint localSIPEndPoint, SIPEndPoint dstEndPoint, SIPRequest sipRequest)
        {
            Send(localSIPEndPoint, dstEndPoint, sipRequest.ToString());
        }

        private void Send(SIPEndPoint localSIPEndPoint, SIPEndPoint dstEndPoint, string message)
        {
            SIPChannel channel;
            lock (m_channels)
                channel = m_channels.FirstOrDefault(c => localSIPEndPoint != null && c.SIPChannelEndPoint.Equals(localSIPEndPoint))
                       ?? m_channels.FirstOrDefault(c => c.SIPChannelEndPoint.Protocol == dstEndPoint.Protocol);
            if (channel == null) throw new ApplicationException("No SIP channel to send to " + dstEndPoint + ".");
            channel.Send(dstEndPoint.GetIPEndPoint(), Encoding.UTF8.GetBytes(message));
        }

        private void MessageReceived(SIPChannel channel, SIPEndPoint remoteEndPoint, byte[] buffer, int length)
        {
            object message = SIPMessageParser.Parse(buffer, length);
            SIPEndPoint localEndPoint = channel.SIPChannelEndPoint;

            var request = message as SIPRequest;
            if (request != null)
            {
                request.RemoteSIPEndPoint = remoteEndPoint;
                request.LocalSIPEndPoint = localEndPoint;
                SIPViaHeader via = request.Header.Vias.TopViaHeader;
                if (via.Host != remoteEndPoint.Address.ToString()) via.Received = remoteEndPoint.Address.ToString();
                if (via.RPort == "") via.RPort = remoteEndPoint.Port.ToString();

                SIPMethodsEnum method = request.Method == SIPMethodsEnum.ACK ? SIPMethodsEnum.INVITE : request.Method;
                SIPTransaction transaction = m_engine.Get(SIPTransaction.GetRequestTransactionId(via.Branch, method));
                if (transaction == null && request.Method == SIPMethodsEnum.ACK) transaction = m_engine.FindUASInvite(request.Header.CallId, request.Header.CSeq);
                if (transaction != null && transaction.IsServerTransaction)
                {
                    transaction.OnRequest(request);
                }
                else
                {
                    Raise(() => SIPTransportRequestReceived?.Invoke(localEndPoint, remoteEndPoint, request));
                }
                return;
            }

            var response = message as SIPResponse;
            if (response != null)
            {
                response.RemoteSIPEndPoint = remoteEndPoint;
                response.LocalSIPEndPoint = localEndPoint;
                Raise(() => SIPResponseInTraceEvent?.Invoke(localEndPoint, remoteEndPoint, response));
                SIPTransaction transaction = m_engine.Get(SIPTransaction.GetRequestTransactionId(response.Header.Vias.TopViaHeader.Branch, response.Header.CSeqMethod));
                if (transaction != null && !transaction.IsServerTransaction && transaction.TransactionRequest.Header.CallId == response.Header.CallId)
                {
                    transaction.OnResponse(response);
                }
                else
                {
                    Raise(() => SIPTransportResponseReceived?.Invoke(localEndPoint, remoteEndPoint, response));
                }
            }
            // Anything else (malformed, keep-alives) is dropped.
        }

        /// <summary>Subscribers run one at a time, in arrival order, on the transport's own thread and inside try/catch, so
        /// neither a throwing nor a slow subscriber stops the receive loop or the transaction timers.</summary>
        internal void Raise(Action action)
        {
            try { m_events.Add(action); }
            catch (InvalidOperationException) { }   // shut down
        }

        private void RunEvents()
        {
            foreach (Action action in m_events.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception) { }
            }
        }

        public void Shutdown()
        {
            m_engine.Stop();
            m_events.CompleteAdding();
            lock (m_channels)
            {
                foreach (SIPChannel channel in m_channels)
                {
                    try { channel.Close(); } catch (Exception) { }
                }
                m_channels.Clear();
            }
        }
    }
}
