using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// One entry of a switching function device list: the device and its category (ENUMERATED).
    /// </summary>
    public class DeviceListEntry
    {
        public DeviceObject Device { get; private set; }
        public DeviceCategory DeviceCategory { get; private set; }

        internal DeviceListEntry(TLV tlv)
        {
            foreach (TLV child in tlv.TLVList)
            {
                if (child.Tag.TagClass == TagClass.UNIVERSAL && child.Tag.TagValue == (int)TagValues.ENUMERATED)
                    DeviceCategory = (DeviceCategory)UniversalTypes.FromByteArrayToInt(child.Value);
                else if (Device == null)
                    Device = new DeviceObject(child);
            }
        }
    }
}
