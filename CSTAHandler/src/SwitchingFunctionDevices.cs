/*
 * Decodes one segment of a switching-function device list that arrives as an invoke, and formats
 * it as text. ServiceCrossRefID keeps a cross-reference octet string in three forms: the raw
 * bytes, a space-separated decimal string and a hex-character string. SwitchingFunctionsDevices
 * calls Populate, then reads the cross reference, segment number, last-segment flag and device
 * list from the children of argument by context tag.
 */
using System.Collections.Generic;
using ASN1;


namespace CSTAHandler
{
    public class ServiceCrossRefID
    {
        internal byte[] ServiceCrossRefByte { get; private set; }//OctetString

        public string ServiceCrossRefString { get; private set; }

        public string ServiceCrossRefHexChars { get; private set; }

        internal ServiceCrossRefID(byte[] serviceCrossRefByte)
        {
            ServiceCrossRefByte = serviceCrossRefByte;
            ServiceCrossRefString = GetString(ServiceCrossRefByte);
            ServiceCrossRefHexChars = UniversalTypes.GetOctetStringHexCHar(serviceCrossRefByte);//OctetString representation on hex string format;
        }

        /// <summary>
        /// Joins each byte's decimal value with single spaces and trims the trailing space. For
        /// bytes 0x01 and 0xFF the result is "1 255", and an empty array gives an empty string.
        /// </summary>
        private string GetString(byte[] byteArray)
        {
            string result = string.Empty;

            foreach (byte b in byteArray)
            {
                result += b.ToString() + " ";
            }

            return result.Trim();
        }
    }

    public class SwitchingFunctionsDevices : Invoke
    {
        public ServiceCrossRefID serviceCrossRefID { get; private set; }

        public int SegmentID { get; private set; }

        public bool LastSegment { get; private set; }

        public List<DeviceListEntry> DeviceList { get; private set; }


        internal SwitchingFunctionsDevices(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);



            foreach (TLV t in argument.TLVList)
                switch (t.Tag.TagValue)
                {
                    case 4:

                        serviceCrossRefID = new ServiceCrossRefID(t.Value);
                        break;

                    case 2:

                        SegmentID = UniversalTypes.FromByteArrayToInt(t.Value);
                        break;

                    case 1:

                        // Unlike the other cases, the whole element is passed rather than its
                        // value.
                        LastSegment = UniversalTypes.FromByteArrayToBool(t);
                        break;

                    case 16:

                        // The list is created whenever tag 16 appears, so an empty device list is
                        // an empty list, not null. Each child element becomes one DeviceListEntry,
                        // in order.
                        DeviceList = new List<DeviceListEntry>();
                        if(t.TLVList==null)
                        {//empty
                            break;
                        }
                        foreach (TLV d in t.TLVList)
                        {
                            DeviceList.Add(new DeviceListEntry(d));
                        }                        
                        break;                    

                }
        }

        public override string GetMessageDescription()
        {
            string s = string.Format( base.GetMessageDescription() + "\n Switching FunctionDevices:" +
                "\n Servce CrossRefID:" + serviceCrossRefID.ServiceCrossRefString + ";SegmentID:" +
                 SegmentID.ToString()+";Last Segment:"+LastSegment.ToString()+"\n"  ) ;

            // DeviceList stays null if no tag 16 arrived, and serviceCrossRefID is likewise null
            // without tag 4, so both tags must have been present for this to run.
            foreach (DeviceListEntry d in DeviceList)
            {   
                s+= string.Format("     " + d.Device.Number + " - " + d.DeviceCategory.ToString() + "\n");
            }



return s;
        }

    }
}
