/*
 * Decodes a group list entry into a group number and a member list, each unwrapped one level from
 * the first and second children.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorPckPagGroupListEntry
    {
        public int GroupNo { get; private set; }
        public SolbetorGroupMembers memberList { get; private set; }


        internal SolbetorPckPagGroupListEntry(TLV tlv)
        {
            GroupNo = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[0].Value);
            memberList = new SolbetorGroupMembers (tlv.TLVList[1].TLVList[0].Value);
        }


        public string GetDisplayString()
        {
            // Yields e.g. "GroupNo:4;Members:" followed by the member list's own text.
            string displayString = "GroupNo:" + GroupNo.ToString() +";Members:" ;
            displayString += memberList.GetDisplayString ();
            return displayString;
        }

    }
}
