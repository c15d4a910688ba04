// Stand-in for SIPSorcery (not available as a package): the client user agent that places a call (INVITE, digest, CANCEL) and its call descriptor.
using System;
using System.Collections.Generic;
using System.Net;
using SIPSorcery.Sys;

namespace SIPSorcery.SIP.App
{
    public class SIPMonitorEvent
    {
        public string Message;

        internal SIPMonitorEvent(string message) { Message = message; }
    }

    public delegate void SIPMonitorLogDelegate(SIPMonitorEvent monitorEvent);
    public delegate void SIPCallResponseDelegate(ISIPClientUserAgent uac, SIPResponse sipResponse);
    public delegate void SIPCallFailedDelegate(ISIPClientUserAgent uac, string errorMessage);

    public enum SIPCallDirection { None, In, Out }

    /// <summary>What to call and how: destination, From, credentials, extra headers and the offer.</summary>
    public class SIPCallDescriptor
    {
        public string Username;
        internal string Password;
        public string Uri;
        internal string From;
        internal string To;
        internal string RouteSet;
        internal List<string> CustomHeaders;
        internal string AuthUsername;
        internal SIPCallDirection CallDirection;
        internal string ContentType;
        internal string Content;
        internal IPAddress MangleIPAddress;

        public SIPCallDescriptor(string username, string password, string uri, string from, string to, string routeSet,
            List<string> customHeaders, string authUsername, SIPCallDirection callDirection, string contentType, string content, IPAddress mangleIPAddress)
        {
            Username = username;
            Password = password;
            Uri = uri;
            From = from;
            To = to;
            RouteSet = routeSet;
            CustomHeaders = customHeaders;
            AuthUsername = authUsername;
            CallDirection = callDirection;
            ContentType = contentType;
            Content = content;
            MangleIPAddress = mangleIPAddress;
        }
    }

    public interface ISIPClientUserAgent
    {
        SIPDialogue SIPDialogue { get; }
        UACInviteTransaction ServerTransaction { get; }
    }

    public class SIPClientUserAgent : ISIPClientUserAgent
    {
        private readonly SIPTransport m_transport;
        private readonly SIPEndPoint m_outboundProxy;
        private readonly SIPMonitorLogDelegate m_log;
        private readonly object m_lock = new object();
        private bool m_authenticated;
        private bool m_cancelPending;
        private bool m_cancelled;

        public event SIPCallResponseDelegate CallTrying;
        public event SIPCallResponseDelegate CallRinging;
        public event SIPCallResponseDelegate CallAnswered;
        public event SIPCallFailedDelegate CallFailed;

        public SIPCallDescriptor CallDescriptor { get; private set; }
        public UACInviteTransaction ServerTransaction { get; private set; }
        public SIPDialogue SIPDialogue { get; private set; }
        public bool IsUACAnswered { get; private set; }
        public bool IsHangingup { get; set; }

        /// <summary>owner and ownerGroup only label the log lines.</summary>
        public SIPClientUserAgent(SIPTransport sipTransport, SIPEndPoint outboundProxy, string owner, string ownerGroup, SIPMonitorLogDelegate logDelegate)
        {
            m_transport = sipTransport;
            m_outboundProxy = outboundProxy;
            m_log = logDelegate;
        }

        private void Log(string message)
        {
            if (m_log != null) m_transport.Raise(() => m_log(new SIPMonitorEvent(message)));
        }

        /// <summary>Builds the INVITE and starts its transaction before returning, so ServerTransaction holds the
        /// Call-ID at once; a destination that cannot be resolved raises CallFailed and leaves it null.</summary>
        public void Call(SIPCallDescriptor descriptor)
        {
            CallDescriptor = descriptor;
            SIPURI uri = SIPURI.ParseSIPURIRelaxed(descriptor.Uri);
            SIPEndPoint local = m_transport.GetDefaultSIPEndPoint();

            SIPFromHeader from = descriptor.From.IsNullOrBlank() ? new SIPFromHeader(null, new SIPURI(SIPSchemesEnum.sip, local), null) : SIPFromHeader.ParseFromHeader(descriptor.From);
            if (from.FromTag.IsNullOrBlank()) from.FromTag = CallProperties.CreateNewTag();
            SIPToHeader to = descriptor.To.IsNullOrBlank() ? SIPToHeader.ParseToHeader("<" + uri + ">") : SIPToHeader.ParseToHeader(descriptor.To);

            var invite = new SIPRequest(SIPMethodsEnum.INVITE, uri);
            invite.Header = new SIPHeader(from, to, 1, CallProperties.CreateNewCallId());
            invite.Header.CSeqMethod = SIPMethodsEnum.INVITE;
            invite.Header.Vias.PushViaHeader(new SIPViaHeader(local, CallProperties.CreateBranchId()));
            string user = !descriptor.Username.IsNullOrBlank() ? descriptor.Username : from.FromURI.User;
            invite.Header.Contact = new List<SIPContactHeader> { new SIPContactHeader(new SIPURI(user, local.GetIPEndPoint().ToString(), null)) };
            invite.Header.Allow = SIPConstants.ALLOW;
            if (!descriptor.RouteSet.IsNullOrBlank()) invite.Header.Routes.Routes.AddRange(HeaderText.SplitList(descriptor.RouteSet));
            if (descriptor.CustomHeaders != null) invite.Header.UnknownHeaders.AddRange(descriptor.CustomHeaders);
            invite.Header.ContentType = descriptor.ContentType;
            invite.Body = descriptor.Content;
            if (descriptor.MangleIPAddress != null && invite.Body != null)
            {
                bool mangled;
                invite.Body = SIPPacketMangler.MangleSDP(invite.Body, descriptor.MangleIPAddress.ToString(), out mangled);
            }

            SIPDNSLookupResult lookup = m_transport.GetRequestEndPoint(invite, m_outboundProxy, false);
            if (lookup.LookupError != null || lookup.GetSIPEndPoint() == null)
            {
                string error = "Could not resolve " + uri + ": " + lookup.LookupError;
                Log(error);
                m_transport.Raise(() => CallFailed?.Invoke(this, error));
                return;
            }
            Log("Calling " + uri + " at " + lookup.GetSIPEndPoint() + ".");
            Send(invite, lookup.GetSIPEndPoint());
        }

        private void Send(SIPRequest invite, SIPEndPoint destination)
        {
            UACInviteTransaction transaction = m_transport.CreateUACTransaction(invite, destination, m_transport.GetDefaultSIPEndPoint(), m_outboundProxy, false);
            transaction.UACInviteTransactionInformationResponseReceived += InformationResponseReceived;
            transaction.UACInviteTransactionFinalResponseReceived += FinalResponseReceived;
            transaction.UACInviteTransactionTimedOut += TimedOut;
            ServerTransaction = transaction;
            transaction.SendInviteRequest(destination, invite);
        }

        private void InformationResponseReceived(UACInviteTransaction transaction, SIPResponse response)
        {
            if (transaction != ServerTransaction) return;
            bool sendCancel;
            lock (m_lock)
            {
                sendCancel = m_cancelPending && !m_cancelled;
                if (sendCancel) m_cancelled = true;
            }
            if (sendCancel) SendCancel(transaction);

            if (response.StatusCode == 100) CallTrying?.Invoke(this, response);
            else CallRinging?.Invoke(this, response);
        }

        private void FinalResponseReceived(SIPEndPoint local, SIPEndPoint remote, SIPTransaction sipTransaction, SIPResponse response)
        {
            var transaction = (UACInviteTransaction)sipTransaction;
            if (transaction != ServerTransaction) return;

            if ((response.StatusCode == 401 || response.StatusCode == 407) && !m_authenticated && !m_cancelPending)
            {
                m_authenticated = true;
                string authUser = !CallDescriptor.AuthUsername.IsNullOrBlank() ? CallDescriptor.AuthUsername : CallDescriptor.Username;
                SIPRequest authInvite = SIPAuthorisationDigest.Authenticate(transaction.TransactionRequest, response, authUser, CallDescriptor.Password, m_transport.GetDefaultSIPEndPoint());
                if (authInvite != null)
                {
                    Log("Answering the " + response.StatusCode + " challenge for " + CallDescriptor.Uri + ".");
                    Send(authInvite, transaction.RemoteEndPoint);
                    return;
                }
            }

            if (response.StatusCode >= 200 && response.StatusCode < 300)
            {
                SIPDialogue = SIPDialogue.FromUAC(transaction.TransactionRequest, response);
                IsUACAnswered = true;
            }
            CallAnswered?.Invoke(this, response);
        }

        private void TimedOut(UACInviteTransaction transaction)
        {
            if (transaction != ServerTransaction) return;
            CallFailed?.Invoke(this, "Timeout, no final response to the INVITE to " + CallDescriptor.Uri);
        }

        /// <summary>CANCELs the INVITE: at once after a provisional response, otherwise as soon as one arrives.</summary>
        public void Cancel()
        {
            UACInviteTransaction transaction = ServerTransaction;
            if (transaction == null || transaction.TransactionFinalResponse != null) return;
            bool sendNow;
            lock (m_lock)
            {
                if (m_cancelPending) return;
                m_cancelPending = true;
                sendNow = transaction.HasProvisional;
                if (sendNow) m_cancelled = true;
            }
            if (sendNow) SendCancel(transaction);
            transaction.CancelSent();
        }

        private void SendCancel(UACInviteTransaction transaction)
        {
            SIPRequest invite = transaction.TransactionRequest;
            var cancel = new SIPRequest(SIPMethodsEnum.CANCEL, invite.URI);
            cancel.Header = new SIPHeader(SIPFromHeader.ParseFromHeader(invite.Header.From.ToString()), SIPToHeader.ParseToHeader(invite.Header.To.ToString()), invite.Header.CSeq, invite.Header.CallId);
            cancel.Header.CSeqMethod = SIPMethodsEnum.CANCEL;
            cancel.Header.Vias.PushViaHeader(invite.Header.Vias.TopViaHeader.Copy());
            cancel.Header.Routes = invite.Header.Routes;
            Log("Cancelling the call to " + CallDescriptor.Uri + ".");
            SIPNonInviteTransaction cancelTransaction = m_transport.CreateNonInviteTransaction(cancel, transaction.RemoteEndPoint, transaction.LocalSIPEndPoint, m_outboundProxy);
            cancelTransaction.SendReliableRequest();
        }
    }
}
