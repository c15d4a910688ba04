/*
 * Decodes a trunk group number and its entries, and formats the number followed by each entry's
 * text.
 */
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorTrkGroupMembers
    {
        public int GroupNo { get; private set; }
        public List<SolbetorTrkGroupEntry> MemberList { get; private set; }


        internal SolbetorTrkGroupMembers(TLV tlv)
        {
            // The number is read straight from the first child's value, without an inner wrapper.
            GroupNo = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].Value);
            MemberList = new List<SolbetorTrkGroupEntry>();
            // A second child without nested elements leaves MemberList empty rather than null.
            if (tlv.TLVList[1].TLVList!=null)
            {
                foreach (TLV i in tlv.TLVList[1].TLVList)
                {
                    MemberList.Add(new SolbetorTrkGroupEntry(i));
                }
            }
        }

        public string GetDisplayString()
        {
            string displayString = "TrkGroupNo:" + GroupNo.ToString() + "\n";
            foreach (SolbetorTrkGroupEntry temp in MemberList)
            {
                displayString += temp.GetDisplayString();
            }
            return displayString;
        }
    }
}
