/*
 * Decodes a hotel service event into a room number and a status, then describes both.
 */
using System.Collections.Generic;
using ASN1;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorServices;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    public class SolbetorRoomStatusEvt:CSTAEventReportArgument
    {

         List<TLV> args;
         public DeviceObject RoomNumber { get; set; }
         public SolbetorHotelSrvTypes status { get; set; }
         



        internal SolbetorRoomStatusEvt(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);
            args = this.argument.TLVList;
            // The room number is the innermost value turned into a hex-character string.
            RoomNumber = new DeviceObject (UniversalTypes.GetOctetStringHexCHar (args[0].TLVList[0].TLVList[0].Value).ToString());
            // Status comes from the tag number of the chosen element, not from its content, so the
            // enum values must match those tag numbers.
            status = (SolbetorHotelSrvTypes)args[0].TLVList[0].Tag.TagValue;
  
        }

        public override string GetMessageDescription()
        {
             string message = string.Format(base.GetMessageDescription()+ "\n Hotel Srv Event:()\n      Room Number: " + RoomNumber.Number + "\n      Room Status: " + status.ToString());
            return message;
        }
    }
}
