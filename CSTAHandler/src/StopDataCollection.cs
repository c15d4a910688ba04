using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// This service stops data collections passively.
    /// </summary>
    public class StopDataCollection : Invoke
    {
        #region variables
        private byte[] encodedMessage;//encoded message to be sent across
        private bool success;//returns the results of the stopDataCollection service
        #endregion

        /// <summary>
        /// Public properties
        /// </summary>
        #region public properties
        public OctetString dcollCrossRefID { get; private set; }//The cross-reference identifier which identifies the data collection request.
        #endregion

        /// <summary>
        /// constructor of the Stop data collection message
        /// </summary>
        /// <param name="dcollCrossRefID"></param>
        /// <param name="ch"></param>
        public StopDataCollection(OctetString dcollCrossRefID, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            this.dcollCrossRefID = dcollCrossRefID;
            // The only argument is the ID from StartDataCollection. A null ID throws here.
            List<byte[]> encodedMessages = new List<byte[]>() { dcollCrossRefID.EncodedByteArray };
            encodedMessage = UniversalTypes.EncodeSequence(encodedMessages);
            //encode the whole thing again as an invoke
            encodedMessage = EncodeInvoke(encodedMessage, 348);
        }
        /// <summary>
        /// method to make the StopDataCollection call and to get the results back
        /// </summary>
        /// <returns></returns>
        public bool MakeStopDataCollection()
        {
            Reply(encodedMessage, ch, false);
            return success;
        }
        /// <summary>
        /// checks if the result obtained is in response to the first Invoke ID.
        /// </summary>
        /// <param name="message"></param>
        internal override void getResult(Message message)
        {
            // Confirmation is by result type alone, with no payload to check.
            if (message is StopDataCollectionResult)
            {
                success = true;
            }
            base.getResult(message);
        }
    }
    /// <summary>
    /// Class which holds the response received from the StopDataCollectionResult
    /// </summary>
    public class StopDataCollectionResult : Result
    {
        #region internal constructor
        /// <summary>
        /// internal constructor of this message
        /// </summary>
        /// <param name="tlvList"></param>
        internal StopDataCollectionResult(List<TLV> tlvList)
        {
            this.Populate(tlvList);
        }
        #endregion

        /// <summary>
        /// returns a description about the information contained in the message
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription() + "\n Stop Data Collection Succeeded");
        }
    }
}
