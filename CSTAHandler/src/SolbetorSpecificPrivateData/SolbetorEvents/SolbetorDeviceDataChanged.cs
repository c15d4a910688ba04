/*
 * Decodes a device data changed event, taking the device and the changed property from a separate
 * data list, and formats them for display.
 */
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    public class SolbetorDeviceDataChanged : SolbetorAnyDataChangedEvent
    {
        public deviceDataChanged ChangedDeviceProperty { get; private set; }
        public DeviceObject DeviceID  { get; private set; }

        internal SolbetorDeviceDataChanged(List<ASN1.TLV> tlvlist, List<ASN1.TLV> dataList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvlist);
            DeviceID = new DeviceObject(dataList[0].TLVList[0].TLVList[0],false);
            // Only the first byte of the value is cast, so the property code ranges over 0 to 255.
            ChangedDeviceProperty = (deviceDataChanged)dataList[0].TLVList[1].TLVList[0].Value[0];
        }

        public override string GetMessageDescription()
        {
            string message = string.Format(base.GetMessageDescription() + "\n System Data Changed Event for Device: \n      " +  DeviceID.Number + "\n      Changed Parameter: " + ChangedDeviceProperty.ToString());
            return message;
        }
    }
}
