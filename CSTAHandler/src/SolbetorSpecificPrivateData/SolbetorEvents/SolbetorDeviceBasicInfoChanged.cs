/*
 * Decodes a device-basic-info-changed data event from a separate data list and renders it as text.
 */
using System.Collections.Generic;
using ASN1;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorServices;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    public class SolbetorDeviceBasicInfoChanged: SolbetorAnyDataChangedEvent
    {
        public DeviceObject DeviceBasicInfoID { get; private set; }
        public MonitorCrossRefID DeviceMCRID { get; private set; }

        internal SolbetorDeviceBasicInfoChanged(List<ASN1.TLV> tlvlist, List<ASN1.TLV> dataList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvlist);
            // A first value byte of 0x01 marks a monitor cross reference: the device is set to the
            // fixed number "000" and the whole value becomes the cross reference ID.
            if (dataList[0].TLVList[0].Value[0]==0x01)
            {
                DeviceBasicInfoID = new DeviceObject("000");
                DeviceMCRID = new MonitorCrossRefID(dataList[0].TLVList[0].Value); 
            }
            else
            {
                // Otherwise the element is read as a device and DeviceMCRID stays null, which the
                // description prints as an empty string.
                DeviceBasicInfoID = new DeviceObject(dataList[0].TLVList[0],false );
            }
        }

        public override string GetMessageDescription()
        {
            string message = string.Format(base.GetMessageDescription() + "\n System Device Basic Info Data Changed Event: \n Device Monitor Cross Ref ID: " + (DeviceMCRID != null ? DeviceMCRID.MonitorCrossRefString : "") + "\n      New Number: " + DeviceBasicInfoID.Number);
            return message;
        }
    }
}
