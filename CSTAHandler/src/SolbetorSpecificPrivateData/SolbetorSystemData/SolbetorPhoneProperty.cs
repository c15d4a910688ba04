/*
 * Holds the hardware properties of a phone, decoded from seven integers in a fixed order, and
 * formats them one per line.
 */
using System;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    [Serializable]
    public class SolbetorPhoneProperty
    {

        /// <summary>
        /// Raw port type number; PortType below holds the same value as an enum.
        /// </summary>
        public int portType { get; private set; }
        public int phoneCode { get; private set; }
        public int lcdRows { get; private set; }
        public int lcdColunms { get; private set; }
        public int numberOfCoKeys { get; private set; }
        public int numberOfSoftKeys { get; private set; }
        public Boolean spPhone { get; private set; }
        public PortType PortType { get; set; }


        /// <summary>
        /// Serializer needs a default constructor
        /// </summary>
        public SolbetorPhoneProperty()
        {
        }

        internal SolbetorPhoneProperty(TLV tlv)
        {

            // All seven values are children of tlv.TLVList[0], read by position 0 to 6, so the
            // element order must not change.
            portType = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[0].Value);
            phoneCode = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[1].Value);
            lcdRows = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[2].Value);
            lcdColunms = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[3].Value);
            numberOfCoKeys = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[4].Value);
            numberOfSoftKeys = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[5].Value);
            // The last field is passed as a whole TLV, not just its value, to the boolean reader.
            spPhone = UniversalTypes.FromByteArrayToBool(tlv.TLVList[0].TLVList[6]);


            // Cast after decoding; a number with no matching enum member is kept and prints as
            // digits.
            PortType = (PortType)portType;
        }

        public string GetDisplayString()
        {
            // Each line is indented four spaces and ends with a newline; the port type shows the
            // number followed by the enum name in parentheses.
            string message = "    PortType:" + portType.ToString() + "(" + this.PortType.ToString() + ")\n";
            message = message + "    PhoneCode:" + phoneCode.ToString() + "\n";
            message = message + "    LcdRows:" + lcdRows.ToString() + "\n";
            message = message + "    LcdColumns:" + lcdColunms.ToString() + "\n";
            message = message + "    NumberOfCoKeys:" + numberOfCoKeys.ToString() + "\n";
            message = message + "    NumberOfSoftKeys:" + numberOfSoftKeys.ToString() + "\n";
            message = message + "    SpPhone:" + spPhone.ToString() + "\n";
            return message;


        }

    }
}
