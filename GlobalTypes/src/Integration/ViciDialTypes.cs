/*
 * Carries call-synchronization data and exposes two event hubs whose On methods raise the matching
 * events. Each On method uses a null-conditional invoke, so raising an event with no subscribers
 * does nothing. Handlers run synchronously on the calling thread, in subscription order.
 */
using GlobalTypes.IVR;
using LaNet.Integration;
using System;

namespace GlobalTypes.Integration
{
    /// <summary>
    /// Per-call record holding the call id, both parties, the dialling prefix, the account, the
    /// origination time and a deletion flag.
    /// </summary>
    public class CstaSynchroData
    {
        public long CallID { get; set; }
        public string Originator { get; set; }
        public string Destination { get; set; }
        public String Prefix { get; set; }
        public Guid AccountID { get; set; }
        public string OcmConnectionName { get; set; }
        public DateTime OriginatedTimestamp { get; set; }
        public bool MarkedToDelete { get; set; }

        public CstaSynchroData()
        {

        }

        /// <summary>
        /// OcmConnectionName is not set here and stays null, and MarkedToDelete starts false.
        /// </summary>
        public CstaSynchroData(long callID, string originator, string destination, Guid accountID, DateTime originatedTimestamp, String prefix)
        {
            this.CallID = callID;
            this.Originator = originator;
            this.Destination = destination;
            this.AccountID = accountID;
            this.OriginatedTimestamp = originatedTimestamp;
            this.Prefix = prefix;
            this.MarkedToDelete = false;
        }
    }

    /// <summary>
    /// Hub for events that carry CstaSynchroData.
    /// </summary>
    public class CstaSynchroDataProvider
    {

        #region Privitra CSTA events
        // EventOriginated
        public delegate void CstaCallDataOriginatedtHandler(CstaSynchroData synchroData);
        public event CstaCallDataOriginatedtHandler EventOriginated;
        public void OnEventOriginated(CstaSynchroData synchroData)
        {
            // An exception thrown by a handler propagates to the caller of OnEventOriginated and
            // stops later handlers from running.
            EventOriginated?.Invoke(synchroData);
        }

        // EventEstablished
        public delegate void CstaEstablishedEventHandler();
        /// <summary>
        /// Unlike the other events in this class, this one passes no arguments to its handlers.
        /// </summary>
        public event CstaEstablishedEventHandler EventEstablished;
        public void OnEventEstablished()
        {
            EventEstablished?.Invoke();
        }

        // EventCallDataRequestAck
        public delegate void CstaCallDataRequesAcktHandler(CstaSynchroData callDataRequestAck);
        public event CstaCallDataRequesAcktHandler EventCallDataRequestAck;
        public void OnEventCallDataRequestAck(CstaSynchroData callDataRequestAck)
        {
            EventCallDataRequestAck?.Invoke(callDataRequestAck);
        }
        #endregion

    }

    /// <summary>
    /// Hub for the same kinds of events carrying SynchroData. It adds a call data request event
    /// that the CSTA hub lacks.
    /// </summary>
    public class SynchroDataProvider
    {


        #region Bralerio CSTA events
        // EventOriginated
        public delegate void BralerioCallDataOriginatedtHandler(SynchroData synchroData);
        public event BralerioCallDataOriginatedtHandler EventOriginated;
        public void OnEventOriginated(SynchroData synchroData)
        {
            EventOriginated?.Invoke(synchroData);
        }

        // EventEstablished
        public delegate void BralerioEstablishedEventHandler(SynchroData synchroData);
        /// <summary>
        /// Here the established event passes the call data along to its handlers.
        /// </summary>
        public event BralerioEstablishedEventHandler EventEstablished;
        public void OnEventEstablished(SynchroData synchroData)
        {
            EventEstablished?.Invoke(synchroData);
        }

        // EventCallDataRequest
        public delegate void BralerioCallDataRequestHandler(SynchroData callDataRequest);
        public event BralerioCallDataRequestHandler EventCallDataRequest;
        public void OnEventCallDataRequest(SynchroData callDataRequest)
        {
            EventCallDataRequest?.Invoke(callDataRequest);
        }

        // EventCallDataRequestAck
        public delegate void BralerioCallDataRequesAcktHandler(SynchroData callDataRequestAck);
        public event BralerioCallDataRequesAcktHandler EventCallDataRequestAck;
        /// <summary>
        /// Request and acknowledgement are separate events, so a request raised through
        /// OnEventCallDataRequest does not reach acknowledgement subscribers.
        /// </summary>
        public void OnEventCallDataRequestAck(SynchroData callDataRequestAck)
        {
            EventCallDataRequestAck?.Invoke(callDataRequestAck);
        }
        #endregion
    }
}
