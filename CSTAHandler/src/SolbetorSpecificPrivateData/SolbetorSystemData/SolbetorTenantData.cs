/*
 * Decodes a tenant record of five fields in fixed positions and formats them as one
 * semicolon-separated line.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorTenantData
    {
        public int TenantGroup { get; private set ; }
        public int systemSpeedDial { get; private set; }
        public int arsMode { get; private set; }
        public DeviceObject Operator { get; private set; }
        public int musicOnHold { get; private set; }


        internal SolbetorTenantData(TLV tlv)
        {
            // Positions 0 to 4 hold group, speed dial, ARS mode, operator device and music on
            // hold; integers are read straight from each child's value.
            TenantGroup = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].Value);
            systemSpeedDial = UniversalTypes.FromByteArrayToInt(tlv.TLVList[1].Value);
            arsMode = UniversalTypes.FromByteArrayToInt(tlv.TLVList[2].Value);
            Operator = new DeviceObject(tlv.TLVList[3], false);
            musicOnHold = UniversalTypes.FromByteArrayToInt(tlv.TLVList[4].Value);
        }

        public string GetDisplayString()
        {
            // E.g. tenant 1, speed dial 0, ARS 2, operator 100, music 3 gives
            // "TenantNo:1;SystemSpeedDial:0;ARS Mode:2;Operator:100;MusicOnHold:3".
            string displayString = "TenantNo:" + TenantGroup.ToString();
            displayString = displayString + ";SystemSpeedDial:" + systemSpeedDial.ToString(); 
            displayString = displayString + ";ARS Mode:" + arsMode.ToString();
            displayString = displayString + ";Operator:" + Operator.Number;
            displayString = displayString + ";MusicOnHold:" + musicOnHold.ToString();
            return displayString;
        }


    }
}
