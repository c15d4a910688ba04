using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// This service starts a CDR Transmission Session.
    /// </summary>
    public class StartCDRTransmission : Invoke
    {
        #region variables
        /// <summary>
        /// An identifier returned by the server that identifies the requested CDR Transmission session
        /// </summary>
        public OctetString cdrCrossRefID;
        private byte[] encodedMessage;//encoded message to be sent across
        #endregion

        /// <summary>
        /// constructor for the message
        /// </summary>
        /// <param name="ch"></param>
        public StartCDRTransmission(ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;

            // Sends a single enumerated value of 0 as the only argument.
            List<byte[]> encodedMessages = new List<byte[]>() { UniversalTypes.EncodeEnum(0) };
            encodedMessage = UniversalTypes.EncodeSequence(encodedMessages);
            //encode the whole thing again as an invoke
            encodedMessage = EncodeInvoke(encodedMessage, 363);
        }
        /// <summary>
        /// send the message and get the results back.
        /// </summary>
        /// <returns></returns>
        public OctetString MakeStartCDRTransmission()
        {
            Reply(encodedMessage, ch, false);
            // Returns null when no matching result arrived. The ID is needed to stop the session
            // later.
            return cdrCrossRefID;
        }
        /// <summary>
        /// checks if the result obtained is for the correct invokeid.
        /// </summary>
        /// <param name="message"></param>
        internal override void getResult(Message message)
        {
            // Unlike the other services, this one calls the base class only for a validated
            // message of the matching type. Every other message skips the base handling.
            if (Validates(message))
            {
                if (message is StartCDRTransmissionResult)
                {
                    cdrCrossRefID = (message as StartCDRTransmissionResult).cdrCrossRefID;
                    base.getResult(message);
                }
            }
        }
    }
    /// <summary>
    /// Class which holds the response received from the Start CDR Transmission
    /// </summary>
    public class StartCDRTransmissionResult : Result
    {
        #region variables
        public OctetString cdrCrossRefID;
        #endregion

        #region internal constructor
        /// <summary>
        /// internal constructor of this message
        /// </summary>
        /// <param name="tlvList"></param>
        internal StartCDRTransmissionResult(List<TLV> tlvList)
        {
            this.Populate(tlvList);
            // The ID is the first element of the argument list, and an empty list throws here.
            cdrCrossRefID = new OctetString(argument.TLVList[0].Value);
        }
        #endregion
        /// <summary>
        /// returns a description about the information contained in the message
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            // The ID is shown as hex, because its bytes may not be printable.
            return string.Format(base.GetMessageDescription() + "\n Start CDR Transmission Succeeded\n CDR Cross Ref ID:" + cdrCrossRefID.HexChars);
        }
    }
}
