/*
 * Reads an incoming group and its members. The first child is the group device, and each child of
 * the second child is one member device, with the text built while parsing. GetDisplayString trims
 * the trailing separator, so group 200 with members 201 and 202 displays as "Group No:200:201,
 * 202" after a leading newline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorIncmGrpMembers
    {
        public DeviceObject deviceID { get; private set; }
        public List<DeviceObject> MemberList { get; private set; }
        private string displayString = "\n";

        internal SolbetorIncmGrpMembers(TLV tlv)
        {
            deviceID = new DeviceObject(tlv.TLVList[0], true);
            displayString += "Group No:" + deviceID.Number + ":";
            
            // MemberList stays null, not empty, when the second child has no children.
            if (tlv.TLVList[1].TLVList != null)
            {
                MemberList = new List<DeviceObject>();
                foreach (TLV item in tlv.TLVList[1].TLVList)
                {
                    MemberList.Add(new DeviceObject(item, false));
                    displayString += MemberList.Last().Number + ", ";
                }

            }

        }

        public string GetDisplayString()
        {
            return displayString.TrimEnd(' ').TrimEnd(',') + "\n";
        }

    }
}
