/*
 * Sends a set-ringer-status request with a ringer mode and ring pattern for a device, and reports
 * whether a SetRingerStatusResult came back. The bytes are built once in the constructor and sent
 * by MakeSetRingerStatus, so a later change to ringMode is not sent.
 */
using System;
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    public class SetRingerStatus : Invoke
    {
        public DeviceObject device { get; private set; }

        public int RingerID { get; private set; }//character string compliant with ISO/IEC 646 - Only identifier supported with value 1

        public RingerMode ringMode { get; set; }

        public int ringPattern { get; private set; }//value 0-5 specifies the pitch/tone of generated audiable ringing

        private byte[] encodedMessage;

        private bool success;

        public SetRingerStatus(DeviceObject device, RingerMode ringMode, int ringPattern, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            this.device = device;
            this.ringMode = ringMode;
            this.ringPattern = ringPattern;
            
            byte[] eid_b = this.device.ByteArray;
            // The ringer identifier is always sent as the octet string "1", whatever the RingerID
            // property holds.
            byte[] ringerID_b = UniversalTypes.EncodeOctetString("1");
            // The mode is cast to byte before being encoded as an enumerated value, so only its
            // low eight bits reach the message.
            byte[] ringMode_b = UniversalTypes.EncodeEnum((byte)ringMode);
            // The pattern goes out as an implicit integer with context tag 1, with no range check
            // here.
            byte[] ringPattern_b = UniversalTypes.EncodeImplicitInteger(ringPattern, (byte)1);

            List<byte[]> sequenceList = new List<byte[]>();
            sequenceList.Add(eid_b);
            sequenceList.Add(ringerID_b);
            sequenceList.Add(ringMode_b);
            sequenceList.Add(ringPattern_b);
            encodedMessage = UniversalTypes.EncodeSequence(sequenceList);

            // Operation code 280 matches the SetRingerStatusResult case in Result.Decode.
            encodedMessage = EncodeInvoke(encodedMessage, 280);
        }

        public Boolean MakeSetRingerStatus()
        {
            Reply(encodedMessage, ch);
            return success;
        }

        /// <summary>
        /// success is set before base.getResult releases the waiting caller.
        /// </summary>
        internal override void getResult(Message message)
        {
            if (message is SetRingerStatusResult)
            {
                success = true;
            }
            base.getResult(message);
        }
    }

    public class SetRingerStatusResult : Result
    {
        internal SetRingerStatusResult(List<TLV> tlvList)
        {
            Populate(tlvList);
        }

        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription() + "\n Set Ringer Status Succeeded");
        }
    }

}
