/*
 * Decodes a UM group ID and its member devices, building the display text while members are read.
 * Decoding errors inside the member part are logged to the TCP console and swallowed, so the
 * object is still created with whatever members were read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorUM_GroupMembers
    {
        public DeviceObject UmGroupID{ get; private set; }
        public List<DeviceObject> MemberList { get; private set; }
        private string displayString = "\n";

        internal SolbetorUM_GroupMembers(TLV tlv)
        {
            // The innermost tag chooses the form: 0 holds the ID as ASCII text, 1 holds an encoded
            // device; the tag must be one of these, as UmGroupID is read just below.
            if (tlv.TLVList[0].TLVList[0].TLVList[0].Tag.TagValue == 0 )
                {
                    UmGroupID = new DeviceObject(Encoding.ASCII.GetString(tlv.TLVList[0].TLVList[0].TLVList[0].Value));
                }

            if (tlv.TLVList[0].TLVList[0].TLVList[0].Tag.TagValue == 1)
                {
                    UmGroupID = new DeviceObject( tlv.TLVList[0].TLVList[0].TLVList[0], false);
                }
            displayString = displayString + "UM Group No:" + UmGroupID.Number + ":";
            MemberList = new List<DeviceObject>();
            try
            {
                // Members are read only when the list exists, is non-empty and its first entry has
                // nested elements.
                if (tlv.TLVList[0].TLVList[1].TLVList != null && tlv.TLVList[0].TLVList[1].TLVList.Count > 0 && tlv.TLVList[0].TLVList[1].TLVList[0].TLVList != null)
                {
                    foreach (TLV i in tlv.TLVList[0].TLVList[1].TLVList)
                    {
                        // A per-member try lets one bad entry be logged and skipped while the rest
                        // are still added.
                        try
                        {
                            DeviceObject mumber = new DeviceObject(i,false);
                            MemberList.Add(mumber);
                            displayString = displayString + mumber.Number + ", ";
                        }
                        catch (Exception ex)
                        {
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("[SolbetorUM_GroupMembers.Add Member]. Error\r\n" + ex.Message + "\r\n" + (ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));

                        }
                    }
                        
                }
            }
            catch (Exception ex)
            {
                LaNet.TCP.TcpConsole.TcpConsole.WriteLine("[SolbetorUM_GroupMembers]. Error\r\n" + ex.Message + "\r\n" + (ex.InnerException != null ? ex.InnerException.Message : ex.StackTrace));
           }

            

        }

        public string GetDisplayString()
        {
            displayString += "\n";
            return displayString;
        }
    }
}
