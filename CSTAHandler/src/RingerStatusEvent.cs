/*
 * Decodes a ringer status event report into the device, the ringer mode, the ringer ID and, when
 * present, a call identifier, and renders it as text. The constructor calls Populate and
 * dispatches each child of argument on its context tag, ignoring unlisted tags. Copy returns a
 * shallow clone that shares the decoded objects.
 */
using System;
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    public class RingerStatusEvent : CSTAEventReportArgument
    {
        public DeviceObject device { get; private set; }

        public RingerMode ringerMode { get; private set; } //enum

        public int RingerID { get; private set; }

        public CallID callID { get; set; } //used in incoming call

        internal RingerStatusEvent(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {

            Populate(tlvList);

            foreach (TLV t in argument.TLVList)
            {

                switch (t.Tag.TagValue)
                {
                    case 3:

                        device = new DeviceObject(t);
                        break;

                    case 10:

                        // The integer is cast to RingerMode with no range check, so an unknown
                        // value is stored as a bare number.
                        ringerMode = (RingerMode)UniversalTypes.FromByteArrayToInt(t.Value);
                        break;

                    case 4:

                        // Convert.ToInt32 parses the hex-character text of the octet string as a
                        // decimal number. It throws FormatException if that text holds anything
                        // other than decimal digits.
                        RingerID = Convert.ToInt32(UniversalTypes.GetOctetStringHexCHar(t.Value));
                        break;

                    case 30://callID

                        // The call identifier sits four levels down, and each step takes the first
                        // child. A missing level throws.
                        callID = new CallID(t.TLVList[0].TLVList[0].TLVList[0].TLVList[0]);
                        break;

                }

            }

        }

        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription() + "\n Ringer Status Event:(" + argument.TLVList.Count.ToString() + ")"
                +"\n     Device:"+device.Number
                +"\n     Ringer Mode:"+ringerMode.ToString()+". RingerID:"+RingerID.ToString())
                +(callID != null ? "\n     CallID:"+callID.CallIDString : string.Empty);
        }
        public object Copy()
        {
            RingerStatusEvent newOID = (RingerStatusEvent)this.MemberwiseClone();
            return newOID;
        }

    }
}
