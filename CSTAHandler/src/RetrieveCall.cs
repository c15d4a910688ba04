/*
 * Sends a retrieve-call request for a connection and reports whether a RetrieveCallResult came
 * back. The constructor encodes the connection into a sequence and wraps it as an invoke with
 * operation code 14, the code Result.Decode maps to RetrieveCallResult. MakeRetrieveCall sends
 * those prebuilt bytes through Reply and returns success. getResult sets success to true only for
 * a RetrieveCallResult, before passing the message on to the base.
 */
using System;
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    public class RetrieveCall : Invoke
    {
        public ConnectionID callToBeRetrieved { get; private set; }

        
        bool success = false;

        private byte[] encodedMessage;

        public RetrieveCall(ConnectionID callToBeRetrieved, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            this.callToBeRetrieved = callToBeRetrieved;

            byte[] callToBeRetrievedByteArray = this.callToBeRetrieved.encodedByteArray;
            
            List<byte[]> sequenceList = new List<byte[]>();
            sequenceList.Add(callToBeRetrievedByteArray);

            encodedMessage = UniversalTypes.EncodeSequence(sequenceList);

            encodedMessage = EncodeInvoke(encodedMessage, (byte)14);
            
        }

        public Boolean MakeRetrieveCall()
        {
            Reply(encodedMessage, ch);
            return success;
        }

        internal override void getResult(Message message)
        {
            if (message is RetrieveCallResult)
            {
                success = true;
            }
            base.getResult(message);
        }
    }

    public class RetrieveCallResult : Result
    {
        internal RetrieveCallResult(List<TLV>tlvList)
        {
            Populate(tlvList);
        }

        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription() + "\n Retrieve Call Succeeded");
        }
    }
    

}
