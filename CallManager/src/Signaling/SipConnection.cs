using SIPSorcery.SIP;
using SIPSorcery.SIP.App;
using CallManager.Media;

namespace CallManager.Signaling
{
    /// <summary>
    /// One outgoing leg kept in SIPClient.sipConnections under its Call-ID: its user agent, its
    /// media and the transport it was placed on.
    /// </summary>
    public class SipConnection
    {
        public SIPClientUserAgent uac;
        public MediaManager mediaManager;
        public SIPTransport sipTransport;

        /// <summary>
        /// Set from the Allow header of a 2xx to an INVITE on this leg.
        /// </summary>
        public bool IsReferAvailable;

        /// <summary>
        /// Set once the REFER of an attended transfer is notified; a BYE on the leg then only
        /// closes it locally.
        /// </summary>
        public bool AttendedXferInProgress;

        /// <summary>
        /// On a transfer target leg, the Call-ID of the caller leg it was placed for.
        /// </summary>
        public string TransferConnectionCallID;

        public SipConnection()
        {
        }

        public SipConnection(SIPClientUserAgent uac, MediaManager mediaManager, SIPTransport sipTransport)
        {
            this.uac = uac;
            this.mediaManager = mediaManager;
            this.sipTransport = sipTransport;
        }
    }
}
