/*
 * Sends a set-display request for a device and reports whether a SetDisplayResult came back. The
 * constructor encodes the whole request once. MakeSetDisplay sends those stored bytes through
 * Reply and returns success, which getResult sets only when the reply is a SetDisplayResult.
 */
using System;
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    public class SetDisplay : Invoke
    {
        public DeviceObject device { get; private set; }

        public int physicalBaseRowNumber { get; set; }

        public int physicalBaseColumnNumber { get; set; }

        public string contentsOfDisplay { get; set; }

        private byte[] encodedMessage;

        private bool success;

        /// <summary>
        /// The row and column are encoded as implicit integers with context tags 0 and 1, and the
        /// contents as an IA5String. The lock flag is encoded through LockDisplay and added last.
        /// IsLocked defaults to true. The message is built only here, so changing the public row,
        /// column or contents properties afterwards does not change what is sent.
        /// </summary>
        public SetDisplay(DeviceObject device, int rowNumber, int columnNumber, string contents, ConnectionHandler ch, bool IsLocked = true)
            : base(ch)
        {
            this.ch = ch;
            this.device = device;
            this.physicalBaseRowNumber = rowNumber;
            this.physicalBaseColumnNumber = columnNumber;
            this.contentsOfDisplay = contents;

            byte[] device_eid_b = this.device.ByteArray;            
            byte[] physicalBaseRowNumber_b = UniversalTypes.EncodeImplicitInteger(this.physicalBaseRowNumber, 0);
            byte[] physicalBaseColumnNumber_b = UniversalTypes.EncodeImplicitInteger(this.physicalBaseColumnNumber, 1);
            byte[] contentsOfDisplay_b = UniversalTypes.EncodeIA5String(this.contentsOfDisplay);
            CSTAHandler.SolbetorSpecificPrivateData.SolbetorAdditionalData.LockDisplay lockMode = new SolbetorSpecificPrivateData.SolbetorAdditionalData.LockDisplay(IsLocked);

            List<byte[]> sequenceList = new List<byte[]>();
            sequenceList.Add(device_eid_b);
            sequenceList.Add(physicalBaseRowNumber_b);
            sequenceList.Add(physicalBaseColumnNumber_b);
            sequenceList.Add(contentsOfDisplay_b);
            sequenceList.Add(lockMode.Encode());
            encodedMessage = UniversalTypes.EncodeSequence(sequenceList);

            // Operation code 274 is the one Result.Decode maps to SetDisplayResult.
            encodedMessage = EncodeInvoke(encodedMessage, 274);
        }

        public Boolean MakeSetDisplay()
        {
            Reply(encodedMessage, ch);
            return success;
        }

        internal override void getResult(Message message)
        {
            if (message is SetDisplayResult)
            {
                success = true;
            }
            base.getResult(message);
        }
    }

    public class SetDisplayResult : Result
    {
        internal SetDisplayResult(List<TLV>tlvList)
        {
            Populate(tlvList);
        }

        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription() + "\n Set Display Succeeded");
        }
    }

}
