// Stand-in for SIPSorcery (not available as a package): the server user agent that answers, redirects or rejects an incoming INVITE.
using System.Collections.Generic;
using SIPSorcery.Sys;

namespace SIPSorcery.SIP.App
{
    public interface ISIPServerUserAgent
    {
        SIPRequest CallRequest { get; }
        SIPDialogue SIPDialogue { get; }
    }

    public class SIPServerUserAgent : ISIPServerUserAgent
    {
        private readonly SIPTransport m_transport;
        private readonly UASInviteTransaction m_transaction;

        public SIPRequest CallRequest { get; private set; }
        public SIPDialogue SIPDialogue { get; private set; }

        /// <summary>Takes an incoming INVITE into a server transaction and tells the caller it is being tried.</summary>
        public SIPServerUserAgent(SIPTransport sipTransport, SIPRequest inviteRequest)
        {
            m_transport = sipTransport;
            CallRequest = inviteRequest;
            m_transaction = sipTransport.CreateUASTransaction(inviteRequest, inviteRequest.RemoteSIPEndPoint, inviteRequest.LocalSIPEndPoint);
            m_transaction.SendProvisionalResponse(SIPTransport.GetResponse(inviteRequest, SIPResponseStatusCodesEnum.Trying, null));
        }

        private SIPResponse GetFinal(SIPResponseStatusCodesEnum status, string reason, string toTag)
        {
            SIPResponse response = SIPTransport.GetResponse(CallRequest, status, reason);
            if (response.Header.To.ToTag.IsNullOrBlank()) response.Header.To.ToTag = toTag.IsNullOrBlank() ? CallProperties.CreateNewTag() : toTag;
            return response;
        }

        public void Answer(string contentType, string body, string toTag, SIPDialogueTransferModesEnum transferMode)
        {
            SIPResponse ok = GetFinal(SIPResponseStatusCodesEnum.Ok, null, toTag);
            SIPEndPoint local = m_transport.GetDefaultSIPEndPoint();
            ok.Header.Contact = new List<SIPContactHeader> { new SIPContactHeader(new SIPURI(CallRequest.URI.User, local.GetIPEndPoint().ToString(), null)) };
            ok.Header.RecordRoutes = CallRequest.Header.RecordRoutes;
            ok.Header.Allow = SIPConstants.ALLOW;
            ok.Header.ContentType = contentType;
            ok.Body = body;

            SIPDialogue = new SIPDialogue
            {
                CallId = CallRequest.Header.CallId,
                CSeq = 1,
                LocalUserField = SIPUserField.Parse(ok.Header.To.ToString()),
                RemoteUserField = SIPUserField.Parse(CallRequest.Header.From.ToString()),
                RemoteTarget = CallRequest.Header.Contact.Count > 0 ? CallRequest.Header.Contact[0].ContactURI : CallRequest.RemoteSIPEndPoint == null ? null : new SIPURI(SIPSchemesEnum.sip, CallRequest.RemoteSIPEndPoint),
                RouteSet = CallRequest.Header.RecordRoutes,
                SDP = body,
                RemoteSDP = CallRequest.Body,
                TransferMode = transferMode,
            };
            m_transaction.SendFinalResponse(ok);
        }

        public void Redirect(SIPResponseStatusCodesEnum redirectCode, SIPURI redirectURI)
        {
            SIPResponse redirect = GetFinal(redirectCode, null, null);
            redirect.Header.Contact = new List<SIPContactHeader> { new SIPContactHeader(redirectURI) };
            m_transaction.SendFinalResponse(redirect);
        }

        public void Reject(SIPResponseStatusCodesEnum failureStatus, string reasonPhrase, string[] customHeaders)
        {
            SIPResponse reject = GetFinal(failureStatus, reasonPhrase, null);
            if (customHeaders != null) reject.Header.UnknownHeaders.AddRange(customHeaders);
            m_transaction.SendFinalResponse(reject);
        }
    }
}
