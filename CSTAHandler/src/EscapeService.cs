/*
 * Serves as the base for vendor escape requests and decodes incoming escape messages. A subclass
 * overrides SetEscapeArgs to fill EscapeArgList. Send encodes that list as a sequence, wraps it in
 * an EscapeService invoke and passes it to Reply, and getResult sets success when the reply is an
 * EscapeServiceResult. Decode picks a decoder from the vendor tag, and the wait handle lets a
 * caller block while linked replies arrive.
 */
using System.Linq;
using System.Collections.Generic;
using ASN1;
using CSTAHandler.Enums;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorServices;
using System.Threading;

namespace CSTAHandler
{
    /// <summary>
    /// The EscapeService class abstracts the vendor specific service data.
    /// </summary>
    public class EscapeService : Invoke
    {
       internal VendorSpecificPrivateData solbetorSpecificPrivateData;
       internal List<byte[]> EscapeArgList;
       private byte[] encodedMessage;
        AutoResetEvent waitForLinkedReplies = new AutoResetEvent(false);
        internal bool success = false;
        internal EscapeService(ConnectionHandler _ch) : base(_ch)
        {
            ch = _ch;
        }
        /// <summary>
        /// Keeps the vendor tag of the first argument element, then narrows argument to that
        /// element's first child so later reads index the vendor payload directly; base.Populate
        /// has to run first to set argument.
        /// </summary>
        internal override void Populate(List<TLV> tlvList)
        {
            base.Populate(tlvList);
            solbetorSpecificPrivateData = (VendorSpecificPrivateData)argument.TLVList[0].Tag.TagValue;
            argument = argument.TLVList[0].TLVList[0]; 
        }


        internal Message Decode(List<TLV> tlvList)
        {
           
            TLV tlv = tlvList[2]; // only solbetorSpecificPrivateData has three elements and systemStatus has two. 
            VendorSpecificPrivateData vSpecificData = (VendorSpecificPrivateData)tlv.TLVList[0].Tag.TagValue;
            switch (vSpecificData)
            {
                case VendorSpecificPrivateData.solbetorSystemData: 
                    return SolbetorSystemData.Decode(tlvList,ch);
                case VendorSpecificPrivateData.solbetorContainerControl: 
                    return SolbetorContainerControlData.Decode(tlvList,ch);
             }
            // Any tag other than the two handled yields an empty EscapeService with no decoded
            // data.
            return new EscapeService(ch);
        }

        public override string GetSentMessageDescription()
        {
            return string.Format(base.GetSentMessageDescription() + "\n EscapeService:");
        }
        internal virtual void SetEscapeArgs() { }
        /// <summary>
        /// This is the method that invokes the service excution.
        /// </summary>
        /// <returns>success/failure indication</returns>
        public virtual bool Send()
        {
            SetEscapeArgs(); // Sub Classes Gather Parameters from Appropriate Usecase Setters.
            encodedMessage = UniversalTypes.EncodeSequence(EscapeArgList);
            encodedMessage = EncodeInvoke(encodedMessage, (int)CSTAOpCode.EscapeService);
            // success is returned only when Reply returns zero, and it is true only if getResult
            // saw an EscapeServiceResult; any other return from Reply gives false.
            if (Reply(encodedMessage, ch,false) == 0)
            {
                return success;
            }
            return false;

        }

        internal override void getResult(Message message)
        {
            if (message is EscapeServiceResult)
            {
                success = true;
            }
            base.getResult(message);
        }

        internal virtual void StartCollectingLinkedReplies()
        {
            // Blocks the calling thread for at most 20000 ms (20 s) or until
            // StopCollectingLinkedReplies signals. The AutoResetEvent resets itself on release,
            // and a Set made before the wait lets the next wait return at once.
            waitForLinkedReplies.WaitOne(20000);

        }
        internal virtual void StopCollectingLinkedReplies()
        {
            waitForLinkedReplies.Set();
        }

    }
}
