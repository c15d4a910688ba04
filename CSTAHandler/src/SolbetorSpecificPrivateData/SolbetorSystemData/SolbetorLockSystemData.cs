/*
 * Builds a request that either locks or unlocks system data, and reads the outcome from the reply.
 * The lock constructor encodes the boolean true followed by a default DeviceObject; the unlock
 * constructor encodes false followed by the cross reference identifier's bytes. Both wrap the
 * sequence under context-specific tag 5. getResult treats a reply whose system data type is not
 * Null as locked and decodes from it the cross reference identifier that the unlock constructor
 * takes.
 */
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorLockSystemData : SolbetorSystemData
    {
        private string printSentMessage;
        /// <summary>
        /// False until a result arrives; only a reply whose system data type is Null sets it to
        /// true.
        /// </summary>
        public bool Unlocked { get; private set; }
        public ServiceCrossRefID serviceCrossRefID { get; private set; }
        public SolbetorLockSystemData(ConnectionHandler ch) : base(ch)
        {
            List<byte[]> seqList = new List<byte[]> { UniversalTypes.EncodeBool(true), new DeviceObject().ByteArray };
            SolbetorSystemDataArgs = UniversalTypes.EncodeSequence(seqList);
            SolbetorSystemDataArgs = UniversalTypes.EncodeTLV(SolbetorSystemDataArgs, TagClass.ContextSpecific, TagForm.Intrinsid, 5);
            printSentMessage = "LockSystemData:";
        }

        public SolbetorLockSystemData(ServiceCrossRefID serviceCrossRefID, ConnectionHandler ch) : base(ch)
        {
            List<byte[]> seqList = new List<byte[]> { UniversalTypes.EncodeBool(false), UniversalTypes.EncodeOctetString(serviceCrossRefID.ServiceCrossRefByte) };
            SolbetorSystemDataArgs = UniversalTypes.EncodeSequence(seqList);
            SolbetorSystemDataArgs = UniversalTypes.EncodeTLV(SolbetorSystemDataArgs, TagClass.ContextSpecific, TagForm.Intrinsid, 5);
            printSentMessage = "Unlock:ServiceCrossRefID:" + serviceCrossRefID.ServiceCrossRefString;
        }

        public override string GetSentMessageDescription()
        {
            return string.Format(base.GetSentMessageDescription() + "\n SolbetorSystemLock:\n " + printSentMessage);
        }

        public override string GetMessageDescription()
        {
            // serviceCrossRefID is set only by a reply with a non-Null system data type, so before
            // that only the base description is returned.
            if (serviceCrossRefID != null)
                return string.Format(base.GetMessageDescription() + "\n Service CrossRefID:" + serviceCrossRefID.ServiceCrossRefString);
            else
                return base.GetMessageDescription();
        }

        internal override void getResult(Message message)
        {
            // Messages that are not an EscapeServiceResult change neither property but still go to
            // the base handler.
            if (message is EscapeServiceResult)
            {
                if (!((message as EscapeServiceResult).systemDataType == SolbetorSystemDataTypes.Null))
                {
                    Unlocked = false;
                    serviceCrossRefID = new SolbetorGetSystemDataPosAck().Decode((message as Result).argument);
                    if (ch.PrintMessage) GetMessageDescription();
                }
                else
                    Unlocked = true;
            }
            base.getResult(message);
        }
    }
}
