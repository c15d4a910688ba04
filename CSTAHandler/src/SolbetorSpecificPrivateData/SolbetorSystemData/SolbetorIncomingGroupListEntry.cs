/*
 * Parses one incoming group entry by walking the element's children and choosing a field by each
 * child's tag value, so the children may come in any order. Tags outside 0 to 6 are ignored, and a
 * repeated tag overwrites the earlier value. A missing tag leaves its field at the default: zero,
 * false, null for deviceID, and an empty string for Name and FloatingNumber.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorIncomingGroupListEntry
    {
        public int groupNo
        {
            get;
            private set;
        }

        public DeviceObject deviceID
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        } = string.Empty;

        public string FloatingNumber
        {
            get;
            private set;
        } = string.Empty;

        public SolbetorGroupType GroupType
        {
            get;
            private set;
        }

        public bool ACDMode
        {
            get;
            private set;
        }

        public int CTIwaitTime
        {
            get;
            private set;
        }

        internal SolbetorIncomingGroupListEntry(TLV tlv)
        {
            foreach (TLV subitem in tlv.TLVList)
            {
                switch (subitem.Tag.TagValue)
                {
                    case 0:// groupNo                
                        groupNo = subitem.TLVList[0].Value.FromByteArrayToInt();
                        break;
                    case 1:// deviceID                        
                        deviceID = new DeviceObject(subitem.TLVList[0], false);
                        break;
                    case 2:// Name                    
                        // Name is read from the grandchild, one level deeper than FloatingNumber.
                        Name = subitem.TLVList[0].TLVList[0].Value.GetOctetStringHexCHar();
                        break;
                    case 3:// FloatingNumber                    
                        FloatingNumber = subitem.TLVList[0].Value.GetOctetStringHexCHar();
                        break;
                    case 4:// GroupType                    
                        GroupType = (SolbetorGroupType)subitem.TLVList[0].Value.FromByteArrayToInt();
                        break;
                    case 5:// ACDMode                    
                        // ACDMode is decoded from the child element itself, not from its Value
                        // bytes as the other fields are.
                        ACDMode = subitem.TLVList[0].FromByteArrayToBool();
                        break;
                    case 6:// CTIwaitTime                    
                        CTIwaitTime = subitem.TLVList[0].Value.FromByteArrayToInt();
                        break;
                    default:
                        break;

                }
            }
        }

        /// <summary>
        /// Fields always appear in the same order, each as a label, a colon and a value, separated
        /// by semicolons. Enum and bool values show by name, and a text field the reply left out
        /// shows nothing after its colon.
        /// </summary>
        public string GetDisplayString()
        {
            string str = "";
            str += "GroupNo:" + groupNo.ToString();
            // When the reply has no tag 1, deviceID is null and the device number is left empty.
            str += ";DeviceID:" + deviceID?.Number;
            str += ";Name:" + Name;
            str += ";FloatingNumber:" + FloatingNumber;
            str += ";GroupType:" + GroupType.ToString();
            str += ";ACDmode:" + ACDMode.ToString();
            str += ";CTIwaitTime:" + CTIwaitTime.ToString();
            return str;
        }
    }
}
