/*
 * Decodes a group entry into its number, device, optional name and optional member list, and
 * renders them as one string.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorPSGroup
    {

        public int GroupNo { get; private set; }
        public DeviceObject DeviceID { get; private set; }
        public string Name { get; private set; }
        public SolbetorGroupMembers memberList { get; private set; }


        internal SolbetorPSGroup(TLV tlv)
        {
            GroupNo = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].Value);
            DeviceID = new DeviceObject(tlv.TLVList[1], false);
            // Name and members are found by scanning every child for tag 0 and context-specific
            // tag 2; if absent they stay null.
            foreach (TLV i in tlv.TLVList)
            {
              if (i.Tag.TagValue == 0) Name = UniversalTypes.GetOctetStringHexCHar(i.TLVList[0].Value);
              if (i.Tag.TagValue == 2 && i.Tag.TagClass==TagClass.CONTEXT_SPECIFIC ) memberList = new SolbetorGroupMembers (i.TLVList[0].Value);

            }

        }

        public string GetDisplayString()
        {

            // Parts are joined with no separators, e.g. group 5, device 100, name A gives
            // "GroupNr:5DeviceID:100Name:A"; members are appended only when present.
            string displayString = "";
            displayString = displayString + "GroupNr:" + GroupNo.ToString();
            displayString = displayString + "DeviceID:" + DeviceID.Number;
            displayString = displayString + "Name:" + Name;
            if (memberList != null) displayString += memberList.GetDisplayString ();

            return displayString;
         }


        
    }
}
