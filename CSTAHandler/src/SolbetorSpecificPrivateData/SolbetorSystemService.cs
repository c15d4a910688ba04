/*
 * Decodes system-data replies from ASN.1 TLV trees into entry classes, and builds encoded byte
 * arrays for a few requests. Each decoding constructor is internal. It reads the children of a TLV
 * either by position or, in several classes, by the tag value of each child. Many of the types
 * offer GetDisplayString, which renders their fields as semicolon-separated key:value text. The
 * encoding types (day/night mode, device category, extension name and function key) build their
 * bytes once in the constructor and keep them for later sending. SolbetorGetSystemDataPosAck
 * unwraps the private-data envelope through Private.Decode and then reads a cross-reference id.
 */
using ASN1;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CSTAHandler.SolbetorSpecificPrivateData
{
	namespace SolbetorSystemData
	{
		public class SolbetorBroadcastGroupListEntry
		{
            public int GroupNo { get; private set; }
            public string Name { get; private set; }

            /// <summary>
            /// Child 0 holds the group number directly, while child 1 wraps the name one level
            /// deeper.
            /// </summary>
            internal SolbetorBroadcastGroupListEntry(TLV tlv)
            {
                this.GroupNo = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].Value);
                this.Name = UniversalTypes.GetOctetStringHexCHar(tlv.TLVList[1].TLVList[0].Value);
            }
            public string GetDisplayString()
            {
                return "GroupNo:" + GroupNo.ToString() + ";Name:" + Name;
            }
		}

	    public class SolbetorBroadcastGroupMembers
        {
            public int GroupNo {get; set;}
		    public List<DeviceObject> MemberList { get; private set; }
            private string displayString;

		    /// <summary>
		    /// Everything sits under the first child. Its first child wraps the group number two
		    /// levels down, and its second child holds one device TLV per member.
		    /// </summary>
		    internal SolbetorBroadcastGroupMembers(TLV tlv)
		    {
                GroupNo = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[0].TLVList[0].Value);
                // The display text is fixed here during decoding, so a later assignment to the
                // public GroupNo setter is not reflected in GetDisplayString.
                displayString = "GropuNo:" + GroupNo.ToString();
                MemberList = new List<DeviceObject>();
                displayString += ";Members:";
                // A member container with no children is accepted. MemberList then stays empty and
                // the text ends with ";Members:".
                if(tlv.TLVList[0].TLVList[1].TLVList != null)
                { 
                    foreach (TLV tlvMember in tlv.TLVList[0].TLVList[1].TLVList)
                    {
                        MemberList.Add(new DeviceObject(tlvMember));
                        // Each number is followed by ", ", so a non-empty list leaves a trailing
                        // comma and space, e.g. "Members:201, 202, ".
                        displayString += MemberList.Last().Number + ", ";
                    }
                }
		    }

		    public string GetDisplayString()
		    {
			    return displayString; 
		    }
	    }

	    public struct SolbetorChangeName
	    {
            public DeviceObject DeviceID { get; set; }
            public string newName { get; set; }
	    }

	    public class SolbetorCosData
	    {
            public int CosNumber { get; private set; }
            public SolbetorSystemSettingValue1 manager { get; private set; }
            public SolbetorSystemSettingValue1 busyOverride { get; private set; }
            public SolbetorSystemSettingValue1 callMonitor { get; private set; }
            public SolbetorSystemSettingValue1 broadcastingOperation { get; private set; }
            public SolbetorSystemSettingValue1 dndOverride { get; private set; }
            public SolbetorSystemSettingValue1 timeServiceSwitch { get; private set; }
            public SolbetorSystemSettingValue2 remoteOperation { get; private set; }

            /// <summary>
            /// Reads eight children strictly by position. Child 0 is the class-of-service number,
            /// children 1 to 6 fill the six SolbetorSystemSettingValue1 properties in declaration
            /// order, and child 7 fills remoteOperation.
            /// </summary>
            internal SolbetorCosData(TLV tlv)
            {
                this.CosNumber = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].Value);
                // A cast from int to an enum does not check the range, so an unknown code is kept
                // and ToString prints it as digits.
                this.manager = (SolbetorSystemSettingValue1)UniversalTypes.FromByteArrayToInt(tlv.TLVList[1].Value);
                this.busyOverride = (SolbetorSystemSettingValue1)UniversalTypes.FromByteArrayToInt(tlv.TLVList[2].Value);
                this.callMonitor = (SolbetorSystemSettingValue1)UniversalTypes.FromByteArrayToInt(tlv.TLVList[3].Value);
                this.broadcastingOperation = (SolbetorSystemSettingValue1)UniversalTypes.FromByteArrayToInt(tlv.TLVList[4].Value);
                this.dndOverride = (SolbetorSystemSettingValue1)UniversalTypes.FromByteArrayToInt(tlv.TLVList[5].Value);
                this.timeServiceSwitch = (SolbetorSystemSettingValue1)UniversalTypes.FromByteArrayToInt(tlv.TLVList[6].Value);
                this.remoteOperation = (SolbetorSystemSettingValue2)UniversalTypes.FromByteArrayToInt(tlv.TLVList[7].Value);
            }

            public string GetDisplayString()
            {
                string Display = "COS Number:" + CosNumber.ToString();
                Display += ";Manager:" + manager.ToString();
                Display += ";busyOverride:" + busyOverride.ToString();
                Display += ";callMonitor:" + callMonitor.ToString();
                Display += ";broadcastingOperation:" + broadcastingOperation.ToString();
                Display += ";dndOverride:" + dndOverride.ToString();
                Display += ";timeServiceSwitch:" + timeServiceSwitch.ToString();
                Display += ";remoteOperation:" + remoteOperation.ToString();
                return Display;
            }
	    }

	    public class SolbetorDayNightMode
	    {
            public int Tenant { get; private set; }
		    public SolbetorDnMode solbetorDnMode { get; private set; }
            internal byte[] EncodedByteArray { get; set; }

		    /// <summary>
		    /// This constructor only builds the request bytes. Tenant and solbetorDnMode keep their
		    /// default values of 0 and the zero enum value.
		    /// </summary>
		    public SolbetorDayNightMode(int tenant, SolbetorDnMode mode)
		    {
                // The tenant goes under explicit tag [0] as an INTEGER and the mode under [1] as
                // an ENUMERATED, and both are then wrapped in a SEQUENCE.
                List<byte[]> ListOfTlv = new List<byte[]>
                {            
                    UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeInteger(tenant), 0),
                    UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeEnum((byte)mode), 1)
                };
                EncodedByteArray = UniversalTypes.EncodeSequence(ListOfTlv);

		    }

		    /// <summary>
		    /// Decoding mirrors that layout, with each value one level below its explicit tag.
		    /// EncodedByteArray is not set on this path.
		    /// </summary>
		    internal SolbetorDayNightMode(TLV tlv)
            {
                Tenant = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[0].Value);
                solbetorDnMode = (SolbetorDnMode)UniversalTypes.FromByteArrayToInt(tlv.TLVList[1].TLVList[0].Value);
            }
            public string GetDisplayString()
            {
                string Display = "Tenant:" + Tenant.ToString() + ";Mode:" + solbetorDnMode.ToString();
                return Display;
            }
	    }
        /// <summary>
        /// Encodes a choice. A standard DeviceCategory goes under constructed context tag [0], a
        /// SolbetorOtherDevice under [1], and the enum is narrowed to a byte first.
        /// </summary>
        internal class SolbetorDeviceCategory
	    {
            private byte[] EncodedByteArray;
		    public SolbetorDeviceCategory(DeviceCategory standardDeviceCategory)
		    {
                this.EncodedByteArray = UniversalTypes.EncodeTLV(UniversalTypes.EncodeEnum((byte)standardDeviceCategory), TagClass.CONTEXT, TagForm.CONSTRUCTED, 0);
		    }
		    public SolbetorDeviceCategory(SolbetorOtherDevice solbetorOtherDevice)
		    {
                this.EncodedByteArray = UniversalTypes.EncodeTLV(UniversalTypes.EncodeEnum((byte)solbetorOtherDevice), TagClass.CONTEXT, TagForm.CONSTRUCTED, 1);
          
            }
		    /// <summary>
		    /// Returns the bytes fixed by whichever constructor ran.
		    /// </summary>
		    public byte[] GetEncodedSolbetorDeviceCategory()
            {
                return EncodedByteArray;
            }
	    }

	    public class SolbetorDeviceStateEntry
	    {
            public DeviceObject deviceID { get; private set; }
		    public string Number { get; private set; }
		    public SolbetorDeviceState DeviceState { get; private set; }
		    public int LocationId { get; private set; }
            private string displayString;

		    /// <summary>
		    /// Dispatches on each child's tag number, so the order of children does not matter and
		    /// unknown tags are skipped. The numbers 16, 22, 10 and 2 match the ASN.1 universal
		    /// tags for SEQUENCE, IA5String, ENUMERATED and INTEGER. A tag that appears twice
		    /// overwrites its property and adds to the text again.
		    /// </summary>
		    internal SolbetorDeviceStateEntry(TLV tlv)
            {                
                foreach (TLV childTlv in tlv.TLVList)
                {
                    switch (childTlv.Tag.TagValue)
                    {
                        case 16 :
                            this.deviceID = new DeviceObject(childTlv);
                            // Only this fragment lacks a leading ";". If the device child is
                            // missing or comes later, the text starts with ";". If no known tag
                            // appears at all, displayString stays null.
                            this.displayString += "Device:" + deviceID.Number;
                            break;
                        case 22:
                            this.Number = UniversalTypes.GetOctetStringHexCHar(childTlv.Value);
                            displayString += ";Number:" + Number;
                            break;
                        case 10:
                            DeviceState = (SolbetorDeviceState)UniversalTypes.FromByteArrayToInt(childTlv.Value);
                            this.displayString += ";State:" + DeviceState.ToString();
                            break;
                        case 2:
                            try
                            {
                                LocationId = UniversalTypes.FromByteArrayToInt(childTlv.Value);
                                // Location ids above 31 are treated as no location: for example 40
                                // becomes 0, while 31 is kept.
                                if (LocationId > 31)
                                    LocationId = 0;
                            }
                            catch (Exception exc)
                            {
                                // A decode failure is logged with the raw value bytes, and the
                                // location falls back to 0 instead of aborting the whole entry.
                                string bytes = string.Empty;
                                for (int i = 0; i < childTlv.Value.Length; i++)
                                {
                                    // Bytes are written as decimal values with no separator, so
                                    // {1, 23} and {12, 3} both log as "123".
                                    bytes += childTlv.Value[i].ToString();
                                }
                                LaNet.Log.LogUtils.WriteErrLog(exc, "Location ID TLV:\r\n" + "Length:" + childTlv.Value.Length.ToString() + "\r\n" + "Value: " + bytes + "\r\n", true, "universalTypesError.txt");
                                LocationId = 0;
                            }
                            this.displayString += ";Location:" + LocationId.ToString();
                            break;
                        default:
                            break;
                    }
                }
            }
            public string GetDisplayString()
            {
                return this.displayString;
            }
	    }

	    /// <summary>
	    /// Plain settable container for per-device system data. Nothing in it decodes or encodes.
	    /// </summary>
	    public class SolbetorDeviceSysData
	    {
		    public SolbetorWakeUpInfo WakeUpInfo { get; set; }
            public CSTAHandler.SolbetorSpecificPrivateData.SolbetorServices.SolbetorDeviceLock RemoteStationLock { get; set; }
            public CSTAHandler.SolbetorSpecificPrivateData.SolbetorServices.SolbetorDeviceLock CallLogLock { get; set; }
            public string AbsentMessage { get; set; }
            public List<ForwardListEntry> ForwardList { get; set; }//List of ForwardListEntries
            public int cos { get; set; }//int
            public SolbetorPhoneProperty phoneProperty { get; set; }
            public SolbetorGroupMembers AssocIncomGroup { get; set; }
            public List<DeviceObject> MessageWaitingList { get; set; }// list of devicenumbers
            public int AssocExtGroup { get; set; }//int
	    }

	    public struct SolbetorDistributionMethod
	    {
            public DeviceObject DeviceID { get; set; }
            public SolbetorGroupType Type { get; set; }
	    }

	    public class SolbetorDoorPhone
	    {
            public DeviceObject DeviceID { get; set; }
		    public string Name { get; set; }
            public string doorPhoneNo { get; set; }
            /// <summary>
            /// Child 0 wraps the door-phone number, and child 1 is the device TLV itself. An
            /// optional child 2 holds the name three levels down; without it, Name stays null and
            /// prints as empty text.
            /// </summary>
            internal SolbetorDoorPhone(TLV tlv)
            {
                this.doorPhoneNo = UniversalTypes.GetOctetStringHexCHar(tlv.TLVList[0].TLVList[0].Value);
                this.DeviceID = new DeviceObject(tlv.TLVList[1]);
                if (tlv.TLVList.Count > 2)
                    this.Name = UniversalTypes.GetOctetStringHexCHar(tlv.TLVList[2].TLVList[0].TLVList[0].Value);
            }
            public string GetDisplayString()
            {
                return "Number:" + DeviceID.Number + ";Name:" + Name + "extNo:" + doorPhoneNo;
            }
        }

	    public class SolbetorExtGroupEntry
	    {
		    public DeviceObject device { get; private set; }
		    public string Name { get; private set; }
            public DeviceObject devNumber { get; private set; }
            public int CabNumber { get; private set; }
            public string psNo { get; private set; }
            private string displayString;

            /// <summary>
            /// Each child carries a context tag from 0 to 4 and wraps its value. Any field that is
            /// absent stays null or 0, and its part of the text is left out.
            /// </summary>
            internal SolbetorExtGroupEntry(TLV tlv)
            {
                foreach (TLV childTlv in tlv.TLVList)
                {
                    switch (childTlv.Tag.TagValue)
                    {
                        case 0:
                            // Tags 0 and 2 both wrap a device TLV, and only the Number of each is
                            // added to the text.
                            device = new DeviceObject(childTlv.TLVList[0]);
                            displayString += "Device:" + device.Number;
                            break;
                        case 1:
                            Name = UniversalTypes.GetOctetStringHexCHar(childTlv.TLVList[0].TLVList[0].Value);
                            displayString += ";Name:" + Name;
                            break;
                        case 2:
                            devNumber = new DeviceObject(childTlv.TLVList[0]);
                            displayString += ";devNumber:" + devNumber.Number;
                            break;
                        case 3:
                            CabNumber = UniversalTypes.FromByteArrayToInt(childTlv.TLVList[0].Value);
                            displayString += ";CabNumber:" + CabNumber.ToString();
                            break;
                        case 4:
                            psNo = UniversalTypes.GetOctetStringHexCHar(childTlv.TLVList[0].Value);
                            displayString += ";psNo:" + psNo;
                            break;
                    }
                }
            }

            /// <summary>
            /// Appends a newline to the stored field on every call, so a second call returns the
            /// text with two trailing newlines.
            /// </summary>
            public string GetDisplayString()
            {
                displayString += "\n";
                return displayString;
            }
	    }

	    public class SolbetorExtGroupMembers
	    {
            public int GroupNo { get; private set; }
		    public List<SolbetorExtGroupEntry> MemberList { get; private set; }

            /// <summary>
            /// Unlike the entries, child 0 holds the group number directly without a wrapper, and
            /// child 1 holds one TLV per entry.
            /// </summary>
            internal SolbetorExtGroupMembers(TLV tlv)
            {                
                GroupNo = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].Value);

                MemberList = new List<SolbetorExtGroupEntry>();
                if(tlv.TLVList[1].TLVList != null)
                {
                    foreach (TLV childTlv in tlv.TLVList[1].TLVList)
                    {
                        MemberList.Add(new SolbetorExtGroupEntry(childTlv));
                    }
                }
            }

            /// <summary>
            /// Produces a header line followed by each entry's text. Because it calls
            /// SolbetorExtGroupEntry.GetDisplayString, every call adds another newline to each
            /// entry's stored text.
            /// </summary>
            public string GetDisplayString()
            {
                string toReturn = "ExtGroupNo:" + GroupNo.ToString() + "\n";
                foreach (SolbetorExtGroupEntry memberEntry in MemberList)
                {
                    toReturn += memberEntry.GetDisplayString();
                }

                return toReturn;      
            }
	    }

	    public class SolbetorExtName
	    {
            public string Name { get; private set; }

            internal byte[] EncodedByteArray { get; private set; }
		    public SolbetorExtName(string name)
		    {	
			    this.Name = name;
                // The name is encoded as an OCTET STRING inside explicit tag [0], while Name keeps
                // the plain string.
                this.EncodedByteArray = UniversalTypes.EncodeExplicitTag(UniversalTypes.EncodeOctetString(name), 0);
		    }
	    }

	    public class SolbetorExtTrkGroupListEntry
	    {
            public int Number { get; private set; }
            public string Name { get; private set; }
            public int tenant { get; private set;}

            /// <summary>
            /// Children are tagged 0 to 2. The number and tenant are one level down and the name
            /// two levels down. Other tags are ignored.
            /// </summary>
            internal SolbetorExtTrkGroupListEntry(TLV tlv)
            {
                foreach (TLV childTlv in tlv.TLVList)
                {
                    switch (childTlv.Tag.TagValue)
                    {
                        case 0:
                            this.Number = UniversalTypes.FromByteArrayToInt(childTlv.TLVList[0].Value);
                            break;
                        case 1:
                            this.Name = UniversalTypes.GetOctetStringHexCHar(childTlv.TLVList[0].TLVList[0].Value);
                            break;
                        case 2:
                            this.tenant = UniversalTypes.FromByteArrayToInt(childTlv.TLVList[0].Value);
                            break;
                        default:
                            break;
                    }
                }
            }
            public string GetDisplayString()
            {
                string str = string.Format("Number:{0};Name:{1};", Number, Name);
                // The tenant is shown only when it is nonzero: "Number:3;Name:Out;Tenant:2", but
                // "Number:3;Name:Out;" when the tenant is 0.
                if (tenant != 0) str += string.Format("Tenant:" + tenant.ToString());
                return str;
            }
	    }

        public class SolbetorFcoKeyInfo
        {
            public ButtonID Button { get; private set; }
            public string Function { get; private set; }

            internal byte[] EncodedByteArray { get; set; }

		    /// <summary>
		    /// Keeps a copy of the whole received TLV bytes as EncodedByteArray. Child 0 is the
		    /// button and child 1 the function text.
		    /// </summary>
		    internal SolbetorFcoKeyInfo(TLV tlv)
            {
                this.EncodedByteArray = tlv.byteArray.ToArray();
                this.Button = new ButtonID(tlv.TLVList[0]);
                this.Function = UniversalTypes.GetOctetString(tlv.TLVList[1].Value);
            }

            /// <summary>
            /// Builds only the SEQUENCE of the button's octet-string bytes and the encoded function
            /// number. Button and Function are not set by this constructor.
            /// </summary>
            public SolbetorFcoKeyInfo(ButtonID buttonID, int Function)
            {
                EncodedByteArray = UniversalTypes.EncodeSequence(new List<byte[]> { buttonID.EncodedOctetString, UniversalTypes.EncodeOctetString(Function) });
            }
            public string GetDisplayString()
            {
                return "ButtonID:" + Button.Index.ToString() + ";Function:" + Function;
            }
        }

	    public class SolbetorFeatureListEntry
	    {
            public int FeatureNo {get; private set;}
		    public string FeatureDigits {get; private set;}

            /// <summary>
            /// The feature number and the digits each sit one level under their own child.
            /// </summary>
            internal SolbetorFeatureListEntry(TLV tlv)
            {
                FeatureNo = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[0].Value);
                FeatureDigits = UniversalTypes.GetOctetStringHexCHar(tlv.TLVList[1].TLVList[0].Value);
            }

            internal string GetDisplayString()
            {
                return string.Format("FeatureNo:{0};Digits:{1}", this.FeatureNo, this.FeatureDigits);
            }
	    }
        internal class SolbetorGetSystemDataPosAck : Private
        {

            /// <summary>
            /// Has the same parameter list as Private.Decode, so it hides that method rather than
            /// overriding it. A call through a Private reference runs the base version and returns
            /// a TLV. Here the base unwrap is followed by taking the value two more levels down as
            /// the cross-reference id.
            /// </summary>
            internal ServiceCrossRefID Decode(TLV argument)
            {
                TLV SpecificPrivateDataPosAck = base.Decode(argument);
                return new ServiceCrossRefID(SpecificPrivateDataPosAck.TLVList[0].TLVList[0].Value);
            }
        }
    }
}
