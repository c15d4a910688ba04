/*
 * Represents a speed dial entry that is either decoded from a TLV or built from values and encoded
 * for sending. Both paths set the serial number, digits, caller name and encodedMessage, using the
 * same tag numbers for each field.
 */
using System;
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    [Serializable]
    public class SolbetorSpeedDial
    {
        public int SerialNumber { get; private set; }
        public string registeredDigits { get; private set; }
        public string callerName { get; private set; }
        internal byte[] encodedMessage { get; private set; }
        string displayString = string.Empty;

        internal SolbetorSpeedDial(TLV tlv)
        {
            encodedMessage = tlv.byteArray.ToArray();
            // Children are matched by tag, so their order does not matter and unknown tags are
            // skipped; the display string gains a part for each known tag found.
            foreach (TLV i in tlv.TLVList)
            {
                switch (i.Tag.TagValue)
                {
                    case 0:
                        SerialNumber = UniversalTypes.FromByteArrayToInt(i.TLVList[0].Value);
                        displayString += "SerialNumber:" + SerialNumber.ToString();
                        break;
                    case 1:
                        registeredDigits = UniversalTypes.GetOctetStringHexCHar(i.TLVList[0].Value);
                        displayString += ";RegisteredDigits:" + registeredDigits;
                        break;
                    case 2:
                        // The name sits one level deeper than the other fields, matching the extra
                        // inner tag 0 the encoding constructor adds.
                        callerName = UniversalTypes.GetOctetStringHexCHar(i.TLVList[0].TLVList[0].Value);
                        displayString += ";CallerName:" + callerName;
                        break;
                }
            }
        }

        public SolbetorSpeedDial(int SerialNumber, string ReisteredDigits, string CallerName)
        {
            this.SerialNumber = SerialNumber;
            registeredDigits = ReisteredDigits;
            callerName = CallerName;

            List<byte[]> SDData = new List<byte[]>();
            SDData.Add(UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeInteger(SerialNumber), 0));
            SDData.Add(UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeIA5String(ReisteredDigits), 1));
            // Layout: a sequence of [0] integer, [1] IA5 string and [2] wrapping [0] octet string.
            SDData.Add(UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeOctetString(CallerName), 0), 2));
            encodedMessage = UniversalTypes.EncodeSequence(SDData);
        }

        public string GetDisplayString()
        {
            return displayString;
        }


    }
}
