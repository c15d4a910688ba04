/*
 * Decodes a trunk group entry by matching child tags to device, name, CO number and cabinet
 * number, building the display text as each is found.
 */
using System;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorTrkGroupEntry
    {
        public DeviceObject device { get; private set; }
        public string Name { get; private set; }
        public int coNo { get; private set; }
        public int CabNumber { get; private set; }
        /// <summary>
        /// Starts with a newline so each entry begins on its own line when the group lists its
        /// entries.
        /// </summary>
        string displayString = "\n";

        internal SolbetorTrkGroupEntry(TLV tlv)
        {

            // E.g. tags 0 and 2 with device 301 and CO 5 give "\nDevice:301;CoNo:5"; unknown tags
            // are skipped.
            foreach (TLV i in tlv.TLVList)
            {
                switch (i.Tag.TagValue)
                {
                    case 0:
                        device = new DeviceObject(i.TLVList[0],false);
                        displayString = displayString + "Device:" + device.Number;
                        break;
                    case 1:
                        // The name is two levels inside its tagged child.
                        Name = UniversalTypes.GetOctetStringHexCHar(i.TLVList[0].TLVList[0].Value);
                        displayString = displayString + ";Name:" + Name;
                        break;
                    case 2:
                        // The decoded string must be decimal digits for Convert.ToInt32, which
                        // otherwise throws.
                        coNo = Convert.ToInt32 (UniversalTypes.GetOctetStringHexCHar(i.TLVList[0].Value));
                        displayString = displayString + ";CoNo:" + coNo.ToString();
                        break;
                    case 3:
                        CabNumber = UniversalTypes.FromByteArrayToInt(i.TLVList[0].Value);
                        displayString = displayString + ";CabNumber:" + CabNumber.ToString();
                        break;
                }
            }

        }

        public string GetDisplayString()
        {
            displayString += "\n";
            return displayString;
        }
    }
}
