// Stand-in for SIPSorcery (not available as a package): RFC 3261 client and server transactions over UDP with their retransmission timers.
using System;
using System.Threading;
using SIPSorcery.Sys;

namespace SIPSorcery.SIP
{
    /// <summary>
    /// Runs SIP transactions on System.Threading timers: the base class keeps one retransmit, one
    /// timeout and one removal timer behind a shared lock, and the subclasses start and stop them
    /// as requests and responses arrive. The transport passes incoming messages in through
    /// OnRequest or OnResponse. Subscriber events go out through the transport's Raise queue. A
    /// transaction leaves the engine when its timeout or removal timer fires.
    /// </summary>
    public delegate void UACInviteTransactionFinalResponseDelegate(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPTransaction sipTransaction, SIPResponse sipResponse);

    public class SIPTransaction
    {
        protected readonly SIPTransport m_transport;
        protected readonly object m_lock = new object();
        private Timer m_retransmitTimer;
        private Timer m_timeoutTimer;
        private Timer m_removeTimer;
        private int m_interval;
        private Action m_retransmit;

        internal string TransactionId { get; private set; }
        internal SIPEndPoint RemoteEndPoint;
        internal SIPEndPoint LocalSIPEndPoint;
        internal SIPEndPoint OutboundProxy;
        internal virtual bool IsServerTransaction { get { return false; } }

        public SIPRequest TransactionRequest { get; private set; }
        public SIPResponse TransactionFinalResponse { get; protected set; }
        public SIPCDR CDR { get; set; }

        internal SIPTransaction(SIPTransport transport, SIPRequest request, SIPEndPoint dstEndPoint, SIPEndPoint localSIPEndPoint, SIPEndPoint outboundProxy)
        {
            m_transport = transport;
            TransactionRequest = request;
            RemoteEndPoint = dstEndPoint;
            LocalSIPEndPoint = localSIPEndPoint;
            OutboundProxy = outboundProxy;
            SIPMethodsEnum method = request.Method == SIPMethodsEnum.ACK ? SIPMethodsEnum.INVITE : request.Method;
            TransactionId = GetRequestTransactionId(request.Header.Vias.TopViaHeader.Branch, method);
        }

        public static string GetRequestTransactionId(string branchId, SIPMethodsEnum method)
        {
            return (branchId ?? "") + "|" + (method == SIPMethodsEnum.ACK ? SIPMethodsEnum.INVITE : method);
        }

        /// <summary>Sends a request straight to this transaction's remote end, outside any transaction.</summary>
        public void SendRequest(SIPRequest sipRequest)
        {
            m_transport.SendRequest(LocalSIPEndPoint, RemoteEndPoint, sipRequest);
        }

        internal virtual void OnRequest(SIPRequest request) { }
        internal virtual void OnResponse(SIPResponse response) { }

        /// <summary>Repeats the action at T1, doubling up to the cap, until StopRetransmit.</summary>
        protected void StartRetransmit(Action action, int cap)
        {
            lock (m_lock)
            {
                m_retransmit = action;
                m_interval = SIPConstants.T1;
                DisposeTimer(ref m_retransmitTimer);
                m_retransmitTimer = new Timer(_ =>
                {
                    Action a;
                    lock (m_lock)
                    {
                        a = m_retransmit;
                        if (a == null) return;
                        m_interval = Math.Min(m_interval * 2, cap);
                        m_retransmitTimer?.Change(m_interval, Timeout.Infinite);
                    }
                    try { a(); } catch (Exception) { }
                }, null, m_interval, Timeout.Infinite);
            }
        }

        protected void StopRetransmit()
        {
            lock (m_lock)
            {
                m_retransmit = null;
                DisposeTimer(ref m_retransmitTimer);
            }
        }

        protected void StartTimeout(int ms, Action onTimeout)
        {
            lock (m_lock)
            {
                DisposeTimer(ref m_timeoutTimer);
                m_timeoutTimer = new Timer(_ => { try { onTimeout(); } catch (Exception) { } }, null, ms, Timeout.Infinite);
            }
        }

        protected void StopTimeout()
        {
            lock (m_lock) DisposeTimer(ref m_timeoutTimer);
        }

        /// <summary>Keeps the transaction findable for a while to absorb retransmissions, then forgets it.</summary>
        protected void RemoveAfter(int ms)
        {
            lock (m_lock)
            {
                DisposeTimer(ref m_removeTimer);
                m_removeTimer = new Timer(_ => { StopTimers(); m_transport.Engine.Remove(this); }, null, ms, Timeout.Infinite);
            }
        }

        internal void StopTimers()
        {
            lock (m_lock)
            {
                m_retransmit = null;
                DisposeTimer(ref m_retransmitTimer);
                DisposeTimer(ref m_timeoutTimer);
                DisposeTimer(ref m_removeTimer);
            }
        }

        private static void DisposeTimer(ref Timer timer)
        {
            if (timer != null) { timer.Dispose(); timer = null; }
        }

        protected void Send(SIPRequest request, SIPEndPoint destination)
        {
            try { m_transport.SendRequest(LocalSIPEndPoint, destination, request); }
            catch (Exception) { /* a failed send is retried by the timers or ends in a timeout */ }
        }
    }

    /// <summary>Client INVITE transaction: retransmits until a response, ACKs non-2xx finals (and 2xx unless told not to).</summary>
    public class UACInviteTransaction : SIPTransaction
    {
        private readonly bool m_sendOkAckManually;
        private SIPRequest m_ack;
        private SIPEndPoint m_ackDestination;
        private bool m_timedOut;

        public event UACInviteTransactionFinalResponseDelegate UACInviteTransactionFinalResponseReceived;
        internal event Action<UACInviteTransaction, SIPResponse> UACInviteTransactionInformationResponseReceived;
        internal event Action<UACInviteTransaction> UACInviteTransactionTimedOut;

        internal bool HasProvisional { get; private set; }

        internal UACInviteTransaction(SIPTransport transport, SIPRequest request, SIPEndPoint dstEndPoint, SIPEndPoint localSIPEndPoint, SIPEndPoint outboundProxy, bool sendOkAckManually)
            : base(transport, request, dstEndPoint, localSIPEndPoint, outboundProxy)
        {
            m_sendOkAckManually = sendOkAckManually;
            CDR = new SIPCDR { CallId = request.Header.CallId };
        }

        public void SendInviteRequest(SIPEndPoint dstEndPoint, SIPRequest inviteRequest)
        {
            RemoteEndPoint = dstEndPoint;
            Send(inviteRequest, dstEndPoint);
            StartRetransmit(() => Send(inviteRequest, dstEndPoint), int.MaxValue);   // timer A
            StartTimeout(SIPConstants.TIMEOUT, TimedOut);                             // timer B
        }

        /// <summary>After a CANCEL the INVITE must end: without a final response in 64*T1 it times out.</summary>
        internal void CancelSent()
        {
            StartTimeout(SIPConstants.TIMEOUT, TimedOut);
        }

        private void TimedOut()
        {
            lock (m_lock)
            {
                if (TransactionFinalResponse != null || m_timedOut) return;
                m_timedOut = true;
            }
            StopTimers();
            m_transport.Engine.Remove(this);
            m_transport.Raise(() => UACInviteTransactionTimedOut?.Invoke(this));
        }

        internal override void OnResponse(SIPResponse response)
        {
            SIPRequest ack;
            SIPEndPoint ackDestination;
            lock (m_lock)
            {
                if (m_timedOut) return;
                if (response.StatusCode < 200)
                {
                    if (TransactionFinalResponse != null) return;
                    HasProvisional = true;
                    StopRetransmit();
                    StopTimeout();
                    m_transport.Raise(() => UACInviteTransactionInformationResponseReceived?.Invoke(this, response));
                    return;
                }
                if (TransactionFinalResponse != null)
                {
                    // A retransmitted final: ACK it again.
                    ack = m_ack;
                    ackDestination = m_ackDestination;
                }
                else
                {
                    TransactionFinalResponse = response;
                    ack = null;
                    ackDestination = null;
                }
            }

            if (ack != null)
            {
                Send(ack, ackDestination);
                return;
            }

            StopRetransmit();
            StopTimeout();
            if (response.StatusCode >= 300) BuildAck(GetNon2xxAck(response), RemoteEndPoint);
            else if (!m_sendOkAckManually) BuildAck(Get2xxAck(response), null);
            RemoveAfter(SIPConstants.TIMEOUT);   // timer D; also re-ACKs 2xx retransmissions
            m_transport.Raise(() => UACInviteTransactionFinalResponseReceived?.Invoke(response.LocalSIPEndPoint, response.RemoteSIPEndPoint, this, response));
        }

        private void BuildAck(SIPRequest ack, SIPEndPoint destination)
        {
            if (destination == null)
            {
                SIPDNSLookupResult lookup = m_transport.GetRequestEndPoint(ack, OutboundProxy, false);
                destination = lookup.LookupError == null ? lookup.GetSIPEndPoint() : RemoteEndPoint;
            }
            lock (m_lock)
            {
                m_ack = ack;
                m_ackDestination = destination;
            }
            Send(ack, destination);
        }

        /// <summary>ACK for a non-2xx final: part of this transaction (same branch, Request-URI and Route).</summary>
        private SIPRequest GetNon2xxAck(SIPResponse response)
        {
            SIPHeader ih = TransactionRequest.Header;
            var ack = new SIPRequest(SIPMethodsEnum.ACK, TransactionRequest.URI);
            ack.Header = new SIPHeader(SIPFromHeader.ParseFromHeader(ih.From.ToString()), SIPToHeader.ParseToHeader(response.Header.To.ToString()), ih.CSeq, ih.CallId);
            ack.Header.CSeqMethod = SIPMethodsEnum.ACK;
            ack.Header.Vias.PushViaHeader(ih.Vias.TopViaHeader.Copy());
            ack.Header.Routes = ih.Routes;
            ack.Header.Authorization = ih.Authorization;
            ack.Header.ProxyAuthorization = ih.ProxyAuthorization;
            return ack;
        }

        /// <summary>ACK for a 2xx: a request of the new dialogue sent to the answer's Contact along its Record-Route.</summary>
        private SIPRequest Get2xxAck(SIPResponse response)
        {
            SIPHeader ih = TransactionRequest.Header;
            SIPURI target = response.Header.Contact.Count > 0 ? response.Header.Contact[0].ContactURI : TransactionRequest.URI;
            var ack = new SIPRequest(SIPMethodsEnum.ACK, target);
            ack.Header = new SIPHeader(SIPFromHeader.ParseFromHeader(ih.From.ToString()), SIPToHeader.ParseToHeader(response.Header.To.ToString()), ih.CSeq, ih.CallId);
            ack.Header.CSeqMethod = SIPMethodsEnum.ACK;
            ack.Header.Vias.PushViaHeader(new SIPViaHeader(LocalSIPEndPoint ?? m_transport.GetDefaultSIPEndPoint(), CallProperties.CreateBranchId()));
            ack.Header.Routes = response.Header.RecordRoutes.Reversed();
            return ack;
        }
    }

    /// <summary>Non-INVITE transaction. Client side: retransmits the request until a final response (timers E and F).
    /// Server side: SendFinalResponse, and the same response again for each retransmitted request.</summary>
    public class SIPNonInviteTransaction : SIPTransaction
    {
        private readonly bool m_isServer;
        private bool m_done;

        internal event Action<SIPNonInviteTransaction, SIPResponse> NonInviteTransactionFinalResponseReceived;
        internal event Action<SIPNonInviteTransaction> NonInviteTransactionTimedOut;

        internal override bool IsServerTransaction { get { return m_isServer; } }

        internal SIPNonInviteTransaction(SIPTransport transport, SIPRequest request, SIPEndPoint dstEndPoint, SIPEndPoint localSIPEndPoint, SIPEndPoint outboundProxy)
            : base(transport, request, dstEndPoint, localSIPEndPoint, outboundProxy)
        {
            // A request that arrived here (it has a remote end) is served; one built here is sent.
            m_isServer = request.RemoteSIPEndPoint != null;
        }

        public void SendFinalResponse(SIPResponse finalResponse)
        {
            lock (m_lock) TransactionFinalResponse = finalResponse;
            m_transport.SendResponse(finalResponse);
            RemoveAfter(SIPConstants.TIMEOUT);   // timer J
        }

        internal override void OnRequest(SIPRequest request)
        {
            SIPResponse response;
            lock (m_lock) response = TransactionFinalResponse;
            if (response != null) m_transport.SendResponse(response);
        }

        internal void SendReliableRequest()
        {
            Send(TransactionRequest, RemoteEndPoint);
            StartRetransmit(() => Send(TransactionRequest, RemoteEndPoint), SIPConstants.T2);   // timer E
            StartTimeout(SIPConstants.TIMEOUT, () =>                                             // timer F
            {
                lock (m_lock)
                {
                    if (m_done) return;
                    m_done = true;
                }
                StopTimers();
                m_transport.Engine.Remove(this);
                m_transport.Raise(() => NonInviteTransactionTimedOut?.Invoke(this));
            });
        }

        internal override void OnResponse(SIPResponse response)
        {
            lock (m_lock)
            {
                if (m_done || response.StatusCode < 200) return;
                m_done = true;
                TransactionFinalResponse = response;
            }
            StopTimers();
            RemoveAfter(SIPConstants.T2);   // timer K
            m_transport.Raise(() => NonInviteTransactionFinalResponseReceived?.Invoke(this, response));
        }
    }

    /// <summary>Server INVITE transaction: repeats its final response until the ACK comes.</summary>
    public class UASInviteTransaction : SIPTransaction
    {
        private SIPResponse m_lastResponse;
        private bool m_confirmed;

        internal event Action<UASInviteTransaction> UASInviteTransactionCancelled;

        internal override bool IsServerTransaction { get { return true; } }

        internal UASInviteTransaction(SIPTransport transport, SIPRequest request, SIPEndPoint dstEndPoint, SIPEndPoint localSIPEndPoint)
            : base(transport, request, dstEndPoint, localSIPEndPoint, null) { }

        internal void SendProvisionalResponse(SIPResponse response)
        {
            lock (m_lock)
            {
                if (TransactionFinalResponse != null) return;
                m_lastResponse = response;
            }
            m_transport.SendResponse(response);
        }

        public void SendFinalResponse(SIPResponse response)
        {
            lock (m_lock)
            {
                if (TransactionFinalResponse != null) return;
                TransactionFinalResponse = response;
                m_lastResponse = response;
            }
            m_transport.SendResponse(response);
            StartRetransmit(() => m_transport.SendResponse(response), SIPConstants.T2);   // timer G (and 2xx retransmission)
            StartTimeout(SIPConstants.TIMEOUT, () => { StopTimers(); m_transport.Engine.Remove(this); });   // timer H
        }

        /// <summary>A CANCEL arrived: 487 unless a final response went already.</summary>
        internal void CancelCall()
        {
            lock (m_lock) if (TransactionFinalResponse != null) return;
            SIPResponse terminated = SIPTransport.GetResponse(TransactionRequest, SIPResponseStatusCodesEnum.RequestTerminated, null);
            if (terminated.Header.To.ToTag.IsNullOrBlank()) terminated.Header.To.ToTag = CallProperties.CreateNewTag();
            SendFinalResponse(terminated);
            m_transport.Raise(() => UASInviteTransactionCancelled?.Invoke(this));
        }

        internal override void OnRequest(SIPRequest request)
        {
            SIPResponse last;
            lock (m_lock)
            {
                if (request.Method == SIPMethodsEnum.ACK)
                {
                    if (m_confirmed) return;
                    m_confirmed = true;
                    last = null;
                }
                else last = m_lastResponse;
            }
            if (request.Method == SIPMethodsEnum.ACK)
            {
                StopTimers();
                RemoveAfter(SIPConstants.T2);   // timer I
            }
            else if (last != null) m_transport.SendResponse(last);
        }
    }

    /// <summary>Server side of an incoming CANCEL: 200 to the CANCEL, then 487 to the INVITE it names.</summary>
    public class SIPCancelTransaction : SIPTransaction
    {
        private readonly UASInviteTransaction m_inviteTransaction;

        internal override bool IsServerTransaction { get { return true; } }

        internal SIPCancelTransaction(SIPTransport transport, SIPRequest request, SIPEndPoint dstEndPoint, SIPEndPoint localSIPEndPoint, UASInviteTransaction inviteTransaction)
            : base(transport, request, dstEndPoint, localSIPEndPoint, null)
        {
            m_inviteTransaction = inviteTransaction;
        }

        public void GotRequest(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPRequest sipRequest)
        {
            SIPResponse ok = SIPTransport.GetResponse(sipRequest, SIPResponseStatusCodesEnum.Ok, null);
            lock (m_lock) TransactionFinalResponse = ok;
            m_transport.SendResponse(ok);
            RemoveAfter(SIPConstants.TIMEOUT);
            m_inviteTransaction.CancelCall();
        }

        internal override void OnRequest(SIPRequest request)
        {
            SIPResponse response;
            lock (m_lock) response = TransactionFinalResponse;
            if (response != null) m_transport.SendResponse(response);
        }
    }
}
