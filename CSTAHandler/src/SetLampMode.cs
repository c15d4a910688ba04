/*
 * Sends a set-lamp-mode request for one lamp on a device and reports whether a SetLampModeResult
 * came back. The request is encoded in the constructor and sent by MakeSetLampMode, which returns
 * the flag that getResult sets.
 */
using System;
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    public class SetLampMode : Invoke
    {
        public DeviceObject device { get; private set; }

        public ButtonID lampID { get; set; }

        public LampMode lampMode { get; set; }

        public LampColor lampColor { get; set; }

        private byte[] encodedMessage;

        private bool success;

        /// <summary>
        /// The sequence order is device, lamp ID octet string, mode, then color. Each enum is cast
        /// to int and encoded as a plain integer. The bytes are fixed here, so later changes to
        /// lampID, lampMode or lampColor are not sent.
        /// </summary>
        public SetLampMode(DeviceObject device, ButtonID lampID, LampMode lampMode, LampColor lampColor, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            this.device = device;
            this.lampID = lampID;
            this.lampMode = lampMode;
            this.lampColor = lampColor;

            byte[] eid_b = this.device.ByteArray;           
            byte[] lampID_b = this.lampID.EncodedOctetString;
            byte[] lampMode_b = UniversalTypes.EncodeInteger((int)lampMode);
            byte[] lampColor_b = UniversalTypes.EncodeInteger((int)lampColor);

            List<byte[]> sequenceList = new List<byte[]>();
            sequenceList.Add(eid_b);
            sequenceList.Add(lampID_b);
            sequenceList.Add(lampMode_b);
            sequenceList.Add(lampColor_b);
            encodedMessage = UniversalTypes.EncodeSequence(sequenceList);

            // Operation code 276 matches the SetLampModeResult case in Result.Decode.
            encodedMessage = EncodeInvoke(encodedMessage, 276);
        }

        public Boolean MakeSetLampMode()
        {
            Reply(encodedMessage, ch);
            return success;
        }

        /// <summary>
        /// success is set before the base call, so it is already true when the base handling of the
        /// message runs.
        /// </summary>
        internal override void getResult(Message message)
        {
            if (message is SetLampModeResult)
            {
                success = true;
            }
            base.getResult(message);
        }
    }

    public class SetLampModeResult : Result
    {
        internal SetLampModeResult(List<TLV> tlvList)
        {
            Populate(tlvList);
        }

        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription() + "\n Set Lamp Mode Succeeded");
        }
    }

}
