using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// One forwarding setting of a device, laid out as SetForwarding sends it: forwarding type
    /// (ENUMERATED), on/off (BOOLEAN) and the destination device when there is one.
    /// </summary>
    public class ForwardListEntry
    {
        private ForwardingTypes forwardingType;
        private bool forwardStatus;
        private DeviceObject forwardDN;

        internal ForwardListEntry(TLV tlv)
        {
            foreach (TLV child in tlv.TLVList)
            {
                if (child.Tag.TagValue == (int)TagValues.ENUMERATED)
                    forwardingType = (ForwardingTypes)UniversalTypes.FromByteArrayToInt(child.Value);
                else if (child.Tag.TagValue == (int)TagValues.BOOLEAN)
                    forwardStatus = UniversalTypes.FromByteArrayToBool(child);
                else
                    forwardDN = new DeviceObject(child);
            }
        }

        public string Describe()
        {
            return "Forward:" + forwardingType.ToString() + ";On:" + forwardStatus.ToString() + (forwardDN != null ? ";To:" + forwardDN.Number : "");
        }
    }
}
