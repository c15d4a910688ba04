using System;

namespace ASN1
{
    //Universal OCTET STRING value, e.g. a CDR or data-collection cross reference
    [Serializable()]
    public class OctetString
    {
        public string HexChars { get; private set; }
        public string Chars { get; private set; }
        public byte[] EncodedByteArray { get; private set; }

        public OctetString(byte[] value)
        {
            HexChars = BitConverter.ToString(value).Replace("-", "");
            Chars = UniversalTypes.GetOctetStringHexCHar(value);
            EncodedByteArray = UniversalTypes.EncodeOctetString(value);
        }
    }
}
