using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// The audible apparatus of a device, carried as a one-octet string whose value is the
    /// AuditoryApparatusTypes code ('0'..'2').
    /// </summary>
    public class AuditoryApparatus
    {
        public AuditoryApparatusTypes Type { get; private set; }
        public byte[] EncodedOctetString { get; private set; }

        internal AuditoryApparatus(TLV tlv)
        {
            Type = (AuditoryApparatusTypes)tlv.Value[0];
            EncodedOctetString = UniversalTypes.EncodeOctetString(tlv.Value);
        }

        public AuditoryApparatus(AuditoryApparatusTypes type)
        {
            Type = type;
            EncodedOctetString = UniversalTypes.EncodeOctetString(new byte[] { (byte)type });
        }
    }
}
