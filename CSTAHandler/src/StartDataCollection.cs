using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    //initiates collection of data for a call at a device
    /// <summary>
    /// This service starts data collections passively, i.e., at a monitored device or call.
    /// </summary>
    public class StartDataCollection : Invoke
    {
        #region variables
        private byte[] encodedMessage;//encoded message to be sent across
        /// <summary>
        /// Stays null unless a StartDataCollectionResult arrives. That ID is what
        /// StopDataCollection needs later.
        /// </summary>
        private OctetString dcollCrossRefID = null;//An identifier assigned by the server that identifies the requested data collection(returned result)
        #endregion

        /// <summary>
        /// public properties
        /// </summary>
        #region public properties
        public ConnectionID connection { get; private set; }//the call about which information is to be collected
        public DigitsReportingCriteria digitsReportingCriteria { get; private set; }//The items which are to be collected for reporting purposes.
        #endregion 

        /// <summary>
        /// Constructor of the start data collection class
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="digitsReportingCriteria"></param>
        /// <param name="ch"></param>
        public StartDataCollection(ConnectionID connection, DigitsReportingCriteria digitsReportingCriteria, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            this.connection = connection;
            this.digitsReportingCriteria = digitsReportingCriteria;
            // The connection is followed by the reporting criteria, which are encoded by their own
            // class.
            List<byte[]> encodedMessages = new List<byte[]>() { connection.encodedByteArray, digitsReportingCriteria.Encode() };
            encodedMessage = UniversalTypes.EncodeSequence(encodedMessages);
            //encode the whole thing again as an invoke
            encodedMessage = EncodeInvoke(encodedMessage, 347);
        }
        /// <summary>
        /// Method to make the StartDataCollection call and to get the results back
        /// </summary>
        /// <returns></returns>
        public OctetString MakeStartDataCollection()
        {
            Reply(encodedMessage, ch, false);
            // Returns null if no matching result arrived. Keep a non-null value so that the
            // collection can be stopped.
            return dcollCrossRefID;
        }
        /// <summary>
        /// checks if the result is in response to the invokeID and updates the result fields.
        /// </summary>
        /// <param name="message"></param>
        internal override void getResult(Message message)
        {
            if (message is StartDataCollectionResult)
            {
                dcollCrossRefID = (message as StartDataCollectionResult).dcollCrossRefID;
            }
            base.getResult(message);
        }
    }
    /// <summary>
    /// Class which holds the response received from the start data collection
    /// </summary>
    public class StartDataCollectionResult : Result
    {
        public OctetString dcollCrossRefID { get; set; }//The cross reference identifier which identifies the data collection request.
        
        #region internal constructor
        /// <summary>
        /// internal constructor of this message
        /// </summary>
        /// <param name="tlvList"></param>
        internal StartDataCollectionResult(List<TLV> tlvList)
        {
            this.Populate(tlvList);
            // Takes the first element of the argument list as the ID. An empty result would throw
            // here.
            dcollCrossRefID = new OctetString(argument.TLVList[0].Value);
        }
        #endregion

        /// <summary>
        /// returns a description about the information contained in the message
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            // Shows the ID as characters. StartCDRTransmissionResult shows its own ID as hex.
            return string.Format("{0}\n Start Data Collection Succeeded\n Data Collection Cross Ref ID:{1}", base.GetMessageDescription(), dcollCrossRefID.Chars);
             
        }
    }
}
