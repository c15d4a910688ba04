using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// This service transfers two calls to create one call.
    /// </summary>
    public class TransferCall : Invoke
    {
        #region variables
        public ConnectionID heldCall { get; private set; }//The call that will be transferred. This will normally be a call that has been put on hold. 
        public ConnectionID activeCall { get; private set; } // The call which is typically active
        private ConnectionID transferredCall;//the resultant call after the transfer has completed.
        private byte[] encodedMessage;//encoded message to be sent across
        #endregion

        /// <summary>
        /// local constructor which initializes all the variables called from outside the library.
        /// </summary>
        /// <param name="heldCall"></param>
        /// <param name="activeCall"></param>
        /// <param name="ch"></param>
        public TransferCall(ConnectionID heldCall, ConnectionID activeCall, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            this.heldCall = heldCall;
            this.activeCall = activeCall;
            
            byte[] held = this.heldCall.encodedByteArray;
            byte[] active = this.activeCall.encodedByteArray;

            // The held call goes first and the active call second. Swapping them changes which
            // call the switch treats as held.
            List<byte[]> list = new List<byte[]>() { held, active };

            encodedMessage = EncodeInvoke(UniversalTypes.EncodeSequence(list), 16);   
        }
        /// <summary>
        /// Method to make the transfercall and to get the results back
        /// </summary>
        /// <returns></returns>
        public ConnectionID MakeTransferCall()
        {
            Reply(encodedMessage, ch, false);
            // Returns null if no TransferCallResult arrived.
            return transferredCall;
        }
        /// <summary>
        /// checks if the result is in response to the invokeID and updates the result fields.
        /// </summary>
        /// <param name="message"></param>
        internal override void getResult(Message message)
        {
            if (message is TransferCallResult)
            {
                transferredCall = (message as TransferCallResult).transferredCall;
            }
            base.getResult(message);
        }

    }
    /// <summary>
    /// Class which holds the response received from the transfercall
    /// </summary>
    public class TransferCallResult : Result
    {
        #region variables
        public ConnectionID transferredCall;//The transferred call identifier.
        #endregion
        #region internal constructor
        /// <summary>
        /// internal constructor of this message
        /// </summary>
        /// <param name="tlvList"></param>
        internal TransferCallResult(List<TLV> tlvList)
        {
            this.Populate(tlvList);
            // The first element of the argument list is decoded as the connection ID of the
            // resulting call.
            transferredCall = new ConnectionID(argument.TLVList[0]);
        }
        #endregion

        /// <summary>
        /// returns a description about the information contained in the message
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription() + "\n Transfer Call Succeeded\n Transferred ConnectionID: CallID" + transferredCall.CallID.CallIDString + " Local Device" + transferredCall.LocalDeviceID.Number);
        }
    }
}
