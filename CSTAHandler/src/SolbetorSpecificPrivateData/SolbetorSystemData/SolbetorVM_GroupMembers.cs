/*
 * Decodes a VM group ID and its member devices, and builds display text listing the members after
 * the group number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorVM_GroupMembers
    {
        public DeviceObject deviceID { get; private set; }

        public List<DeviceObject> MemberList { get; private set; }
        private string displayString = "\n";
        internal SolbetorVM_GroupMembers(TLV tlv)
        {

                deviceID =  new DeviceObject(tlv.TLVList[0],true);
                displayString = displayString + "VM Group No:" + deviceID.Number + ":";
                // With no nested elements in the second child MemberList stays null.
                if (tlv.TLVList[1].TLVList != null) { 
                    MemberList = new List<DeviceObject>();
                    foreach (TLV i in tlv.TLVList[1].TLVList)

                    {
                        MemberList.Add(new DeviceObject(i,false));
                        displayString = displayString + MemberList.Last().Number + ", "; 
                    }
                }

       }

        public string GetDisplayString()
        {

            // Strips the trailing separator: "\nVM Group No:200:201, 202, " becomes "\nVM Group
            // No:200:201, 202" plus a newline.
            displayString = displayString.TrimEnd(' ').TrimEnd(',') + "\n";
            return displayString;
        }


    }
}
