/*
 * Decodes charging data from the first child of the given element, whose children 0, 1 and 2 hold
 * the currency type, amount and multiplier. It formats them as indented lines for a CDR display,
 * and the multiplier integer is cast straight to the enum.
 */
using System;
using ASN1;
using CSTAHandler;

namespace CSTAHandler
{
    public class ChargingInfo
    {
        public OctetString currencyType { get; private set; }
        public int currencyAmount { get; private set; }
        public currencyMultiplier multiplier { get; private set; }
        internal ChargingInfo(TLV tlv)
        {
            currencyType = new OctetString(tlv.TLVList[0].TLVList[0].Value);
            currencyAmount = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[1].Value);
            multiplier = (currencyMultiplier)UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[2].Value);
        }
        public string Display()
        {
            return string.Format("\n       Charging Info:\n" + 
                "       Currency Type:" + currencyType.HexChars + "\n" +
                "       Currency Ammount:" + currencyAmount.ToString() + "\n" +
                 "       Currency Multiplier:" + multiplier.ToString());
        }
    }
}
