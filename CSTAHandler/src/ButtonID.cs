using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// Identifier of a button or lamp on a device, an octet string whose number is the button
    /// index; the index is also its ButtonLabel.
    /// </summary>
    public class ButtonID
    {
        public int Index { get; private set; }
        public ButtonLabel Label { get; private set; }
        public byte[] EncodedOctetString { get; private set; }

        internal ButtonID(TLV tlv)
        {
            byte[] value = tlv.TLVList != null && tlv.TLVList.Count > 0 ? tlv.TLVList[0].Value : tlv.Value;
            Index = UniversalTypes.FromByteArrayToInt(value);
            Label = (ButtonLabel)Index;
            EncodedOctetString = UniversalTypes.EncodeOctetString(value);
        }
    }
}
