/*
 * Decodes a UM group ID and name by matching child tags, and formats them on one line.
 */
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorUM_Group
    {
        public DeviceObject UmGroupID { get; private set; }
        public List<DeviceObject> MemberList { get; set; }
        public string Name { get; private set; }

        internal SolbetorUM_Group(TLV tlv)
        {
            foreach (TLV i in tlv.TLVList)
            {
                switch (i.Tag.TagValue)
                {
                    case 16:
                        // Tag 16 is the element itself read as a device.
                        UmGroupID = new DeviceObject(i,false);
                        break;
                    case 2:
                        // Tag 2 holds the name two levels down; with either tag absent the
                        // matching property stays null.
                        Name = UniversalTypes.GetOctetStringHexCHar(i.TLVList[0].TLVList[0].Value);
                        break;

                }
            }

          
        }

        public string GetDisplayString()
        {

            string displayString = "";
            displayString = displayString + "UM Group ID:" +UmGroupID.Number;
            displayString = displayString + ";Name:" + Name;
            return displayString;
        }

    }
}
