/*
 * Decodes a device with an optional name from a TLV and formats both.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorSvm
    {

        public DeviceObject DeviceID { get; set; }
        public string Name { get; set; }


        internal SolbetorSvm(TLV tlv)
        {
            DeviceID = new DeviceObject(tlv.TLVList[0],false);
            // Without a second child Name stays null and the display shows nothing after "Name:".
            if (tlv.TLVList.Count > 1) Name = UniversalTypes.GetOctetStringHexCHar(tlv.TLVList[1].TLVList[0].Value);
        }

        public string GetDisplayString ()
        {
            return "Number:" + DeviceID.Number + ";Name:" + Name;
        }

    }
}
