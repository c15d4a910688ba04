using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// This service stops a CDR Transmission Session.
    /// </summary>
    public class StopCDRTransmission : Invoke
    {
        #region variables
        /// <summary>
        /// The cross-reference identifier which identifies the CDR Transmission Service Instance that is to be stopped.
        /// </summary>
        public OctetString cdrCrossRefID;
        private byte[] encodedMessage;//encoded message to be sent across
        private bool success;//to check if the submitted message was a success
        #endregion

        /// <summary>
        /// Initializes StopCDRTransmission class
        /// </summary>
        /// <param name="_cdrCrossRefID"></param>
        /// <param name="ch"></param>
        public StopCDRTransmission(OctetString _cdrCrossRefID, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            cdrCrossRefID = _cdrCrossRefID;
            // Takes the ID returned by StartCDRTransmission. A null ID throws here.
            List<byte[]> encodedMessages = new List<byte[]>() { cdrCrossRefID.EncodedByteArray };
            encodedMessage = UniversalTypes.EncodeSequence(encodedMessages);
            //encode the whole thing again as an invoke
            encodedMessage = EncodeInvoke(encodedMessage, 364);
        }
        /// <summary>
        /// sets the message and gets the results back
        /// </summary>
        /// <returns></returns>
        public bool MakeStopCDRTransmission()
        {
            Reply(encodedMessage, ch, false);
            return success;
        }
        /// <summary>
        /// checks if the result obtained is for the InvokeID fired off
        /// </summary>
        /// <param name="message"></param>
        internal override void getResult(Message message)
        {
            // success is set by the type of the result alone.
            if (message is StopCDRTransmissionResult)
            {
                success = true;
            }
            base.getResult(message);
        }
    }
    /// <summary>
    /// Class which holds the response received from the StopCDRTransmission request
    /// </summary>
    public class StopCDRTransmissionResult : Result
    {
        #region internal constructor
        /// <summary>
        /// internal constructor of this message
        /// </summary>
        /// <param name="tlvList"></param>
        internal StopCDRTransmissionResult(List<TLV> tlvList)
        {
            this.Populate(tlvList);
        }
        #endregion
        /// <summary>
        /// returns a description of what the result is about 
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription() + "\n Stop CDR Transmission Succeeded");
             
        }
    }
}
