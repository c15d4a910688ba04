/*
 * Decodes a CDR record from nested elements. The wrapper's first child is unwrapped and its first
 * element becomes the creation time. Each element is then matched by tag class and tag number to a
 * device, time, duration, billing, charging or account field. Unmatched tags are ignored, so any
 * of these fields may stay unset. Display turns the decoded fields into indented lines and skips
 * unset reference fields.
 */
using ASN1;

namespace CSTAHandler
{
    public class CDRInfo
    {
        public GeneralizedTime recordCreationTime { get; private set; }
        public DeviceObject CallingDevice { get; private set; }
        public DeviceObject CalledDevice { get; private set; }
        public DeviceObject networkCalledDevice { get; private set; }
        public DeviceObject associatedCallingDevice { get; private set; }
        public DeviceObject associatedCalledDevice { get; private set; }
        public DeviceObject chargedDevice { get; private set; }
        public GeneralizedTime connectionEnd { get; private set; }
        public int connectionDuration { get; private set; }
        public BillingID billingID { get; private set; }
        public ChargingInfo chargingInfo { get; private set; }
        public AccountInfo AccountInfo { get; private set; }
        internal CDRInfo(TLV argument)
        {
            // From here argument means the wrapper's first child; every index below is relative to
            // it, and a wrapper with no children throws at this index.
            argument = argument.TLVList[0];

            // Position 0 is read as the creation time whatever its tag; the loop still visits that
            // element but decodes it again only if its tag matches a case.
            recordCreationTime = new GeneralizedTime(argument.TLVList[0]);
            foreach (TLV tlv in argument.TLVList)
            {
                // The same tag number means different fields in the two classes, so the class test
                // must come first: 2 is the called device under Application but the charged device
                // under ContextSpecific.
                if (tlv.Tag.TagClass == TagClass.Application)
                {
                    switch (tlv.Tag.TagValue)
                    {
                        case 1:
                            CallingDevice = new DeviceObject(tlv, false); // Raw
                            break;
                        case 2:
                            CalledDevice = new DeviceObject(tlv, false); // Raw
                            break;
                        case 5:
                            associatedCallingDevice = new DeviceObject(tlv, false); // Raw
                            break;
                        case 6:
                            associatedCalledDevice = new DeviceObject(tlv, false); // Raw
                            break;
                        case 8:
                            networkCalledDevice = new DeviceObject(tlv, false); // Raw
                            break;
                    }
                }
                // This is a separate if rather than an else-if, but a tag has only one class, so
                // at most one of the two switches acts on an element.
                if (tlv.Tag.TagClass == TagClass.ContextSpecific)
                {
                    switch (tlv.Tag.TagValue)
                    {
                        case 2:
                            // Unlike the application-class devices, the charged device is built
                            // from the element's first child and with the flag set to true.
                            chargedDevice = new DeviceObject(tlv.TLVList[0], true) ;
                            break;
                        case 6:
                            connectionEnd = new GeneralizedTime(tlv);
                            break;
                        case 7:
                            // The content bytes become an integer; if element 7 is absent, the
                            // duration stays 0.
                            connectionDuration = UniversalTypes.FromByteArrayToInt(tlv.Value);
                            break;
                        case 11:
                            // The integer is cast straight to BillingID, so a value with no named
                            // member is kept as its number.
                            billingID = (BillingID)UniversalTypes.FromByteArrayToInt(tlv.Value);
                            break;
                        case 12:
                            chargingInfo = new ChargingInfo(tlv);
                            break;
                        case 16:
                            AccountInfo = new AccountInfo(tlv.Value);
                            break;

                        // Not Decoded
                        case 8:
                            break;
                        case 9:
                            break;
                        case 10:
                            break;
                    }
                }
            }

        }
        public string Display()
        {
            // recordCreationTime is printed without a null check because the constructor always
            // sets it.
            string display = string.Format("\n     CDR Info:\n" + 
                "       Record Creation Time:" + recordCreationTime.DispalyString);
            if (CallingDevice != null)
                display += string.Format("\n       Calling Device:" + CallingDevice.Number);
            if (CalledDevice != null)
                display += string.Format("\n       Called Device:" + CalledDevice.Number);
            if (associatedCallingDevice != null)
                display += string.Format("\n       Associated Calling Device:" + associatedCallingDevice.Number);
            if (associatedCalledDevice != null)
                display += string.Format("\n       Associated Called Device:" + associatedCalledDevice.Number);
            if (networkCalledDevice != null)
                display += string.Format("\n       Network Called Device:" + networkCalledDevice.Number);
            if (chargedDevice != null)
                display += string.Format("\n       Charged Device:" + chargedDevice.Number);
            if (connectionEnd != null)
                display += string.Format("\n       Connection End Time:" + connectionEnd.DispalyString);

            // Duration and billing ID are value types and are always printed; an absent element
            // shows as 0 or as the enum's default.
            display += string.Format("\n       Connection Duration:" + connectionDuration.ToString());
            display += string.Format("\n       Billing ID:" + billingID.ToString());
            
            // chargingInfo.Display starts with its own newline, so nothing is added before it.
            if(chargingInfo!=null)
            display += chargingInfo.Display();

            if (AccountInfo != null)
                display += string.Format("\n       Account Info:" + AccountInfo.HexChars);
            
            return display;
        }
    }
}
