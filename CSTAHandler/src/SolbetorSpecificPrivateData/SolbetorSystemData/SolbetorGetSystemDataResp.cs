/*
 * Turns one system-data reply element into typed values. The constructor reads the element's tag
 * value as the reply type and, through a single switch, fills only the property for that type,
 * leaving every other property null or zero. Plain values are read straight from the first child's
 * bytes, while lists and member sets go to private helpers or to the entry types' own
 * constructors, each parsing its own slice of the tree. Each branch that decodes something appends
 * readable text to one shared buffer, which Display later prefixes with the reply type name. Tags
 * that match no case are skipped, so such an instance carries only RespType.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ASN1;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorServices;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorGetSystemDataResp
    {
        /// <summary>
        /// Cast straight from the tag value of the element given to the constructor. A tag number
        /// with no named member still casts, and ToString then yields the number instead of a name.
        /// </summary>
        public SolbetorGetSystemDataRspType RespType
        {
            get;
            private set;
        }

        public GeneralizedTime timeStamp
        {
            get;
            private set;
        }

        /// <summary>
        /// The list properties below start null and are created only by their helper when the reply
        /// type matches, so reading a list for a different reply type gives null, not an empty
        /// list.
        /// </summary>
        public List<SolbetorFeatureListEntry> SolbetorFeatureList
        {
            get;
            private set;
        }

        /// <summary>
        /// Trunk and extension groups share one entry type and are parsed the same way; only the
        /// reply type decides which of these two lists receives the entries.
        /// </summary>
        public List<SolbetorExtTrkGroupListEntry> SolbetorTrkGroupList
        {
            get;
            private set;
        }

        public List<SolbetorExtTrkGroupListEntry> SolbetorExtGroupList
        {
            get;
            private set;
        }

        /// <summary>
        /// Pickup and paging groups likewise share one entry type and are told apart only by the
        /// reply type.
        /// </summary>
        public List<SolbetorPckPagGroupListEntry> SolbetorPickupGroupList
        {
            get;
            private set;
        }

        public List<SolbetorPckPagGroupListEntry> SolbetorPagingGroupList
        {
            get;
            private set;
        }

        public List<SolbetorIncomingGroupListEntry> SolbetorIncomingGroupList
        {
            get;
            private set;
        }

        public List<SolbetorUM_Group> SolbetorUM_GroupList
        {
            get;
            private set;
        }

        public List<SolbetorDayNightMode> SolbetorDayNightModeList
        {
            get;
            private set;
        }

        public List<SolbetorDoorPhone> SolbetorDoorPhoneList
        {
            get;
            private set;
        }

        public string manufacturerName
        {
            get;
            private set;
        }

        public string subdomainName
        {
            get;
            private set;
        }

        public string softwareVersion
        {
            get;
            private set;
        }

        public string ctiVersion
        {
            get;
            private set;
        }

        public string regionCode
        {
            get;
            private set;
        }

        public GeneralizedTime systemTime
        {
            get;
            private set;
        }

        public NumberOfMsgPort numberOfMsgPort
        {
            get;
            private set;
        }

        public List<SolbetorPSGroup> SolbetorPSGroupList
        {
            get;
            private set;
        }

        public List<SolbetorBroadcastGroupListEntry> SolbetorBroadcastGroupList
        {
            get;
            private set;
        }

        public pbxType PbxType
        {
            get;
            private set;
        }

        public List<SolbetorSvm> SolbetorSvmList
        {
            get;
            private set;
        }

        public string PbxNumber
        {
            get;
            private set;
        }

        public List<SolbetorCosData> SolbetorCosDataList
        {
            get;
            private set;
        }

        public List<SolbetorTenantData> SolbetorTenantDataList
        {
            get;
            private set;
        }

        public SolbetorWakeUpInfo solbetorWakeUpInfo
        {
            get;
            private set;
        }

        public SolbetorDeviceLock solbetorRemoteStationLock
        {
            get;
            private set;
        }

        public SolbetorDeviceLock solbetorCallLogLock
        {
            get;
            private set;
        }

        public string solbetorAbsentMessage
        {
            get;
            private set;
        }

        public List<ForwardListEntry> ForwardList
        {
            get;
            private set;
        }

        /// <summary>
        /// The cos reply yields one integer, kept apart from SolbetorCosDataList, which is filled
        /// by the cosSetting reply.
        /// </summary>
        public int cos
        {
            get;
            private set;
        }

        public SolbetorPhoneProperty solbetorPhoneProperty
        {
            get;
            private set;
        }

        /// <summary>
        /// Built from the raw bytes of the first child, which SolbetorGroupMembers reads as a bit
        /// map of member numbers.
        /// </summary>
        public SolbetorGroupMembers assocIncomGroup
        {
            get;
            private set;
        }

        public SolbetorVM_GroupMembers solbetorVM_GroupMembers
        {
            get;
            private set;
        }

        public List<DeviceObject> MessageWaitingList
        {
            get;
            private set;
        }

        public int AssocExtGroup
        {
            get;
            private set;
        }

        public string ExtName
        {
            get;
            private set;
        }

        public List<SolbetorFcoKeyInfo> FcoKeyInfoList
        {
            get;
            private set;
        }

        public DeviceObject sxdpMaster
        {
            get;
            private set;
        }


        public SolbetorExtGroupMembers solbetorExtGroupMembers
        {
            get;
            private set;
        }


        public SolbetorTrkGroupMembers solbetorTrkGroupMembers
        {
            get;
            private set;
        }


        public SolbetorIncmGrpMembers solbetorIncmGrpMembers
        {
            get;
            private set;
        }


        public List<SolbetorDeviceStateEntry> solbetorDeviceStateList
        {
            get;
            private set;
        }

        public List<SolbetorSpeedDial> solbetorSpeedDial
        {
            get;
            private set;
        }

        public SolbetorBroadcastGroupMembers solbetorBroadcastGroupMembers
        {
            get;
            private set;
        }

        /// <summary>
        /// A single entry, not a list: when a reply holds several qualifying children, each one
        /// overwrites the fields of this one object, so it ends up describing the last of them.
        /// </summary>
        public SolbetorRoomStatusListEntry solbetorRoomStatusListEntry
        {
            get;
            private set;
        }

        public SolbetorUM_GroupMembers solbetorUmGroupMembers
        {
            get;
            private set;
        }

        /// <summary>
        /// Text collected for Display. It starts null and is built with +=, and concatenating null
        /// with a string gives just that string, so branches that never touch it leave Display with
        /// only the type name line.
        /// </summary>
        string displayString;

        /// <summary>
        /// Nearly every branch reads tlv.TLVList[0], so the element is expected to have at least
        /// one child; what each branch finds there depends on the reply type.
        /// </summary>
        internal SolbetorGetSystemDataResp(TLV tlv)
        {
            RespType = (SolbetorGetSystemDataRspType)tlv.Tag.TagValue;
            switch (RespType)
            {
                case SolbetorGetSystemDataRspType.timeStamp:
                    // Timestamp, system time, message port count, phone property and broadcast
                    // members are given the whole element rather than its first child, so their
                    // own constructors decide where to look inside it.
                    timeStamp = new GeneralizedTime(tlv);
                    displayString = timeStamp.DispalyString;
                    break;
                case SolbetorGetSystemDataRspType.featureList:
                    GetFeatureList(tlv);
                    break;

                case SolbetorGetSystemDataRspType.trunkGroup:
                    GetTrkGroup(tlv);
                    break;

                case SolbetorGetSystemDataRspType.extGroup:
                    GetExtGroup(tlv);
                    break;

                case SolbetorGetSystemDataRspType.pickGroup:
                    GetPickupGroup(tlv);
                    break;

                case SolbetorGetSystemDataRspType.pagingGroup:
                    GetPagingGroup(tlv);
                    break;

                case SolbetorGetSystemDataRspType.incomingGroup:
                    GetIncomingGroup(tlv);
                    break;

                case SolbetorGetSystemDataRspType.dayNightMode:
                    GetDayNightMode(tlv);
                    break;

                case SolbetorGetSystemDataRspType.doorPhone:
                    GetDoorPhone(tlv);
                    break;

                case SolbetorGetSystemDataRspType.manufacturerName:
                    // Text values are the byte content of the first child, converted by
                    // GetOctetStringHexCHar; subdomain, software version, CTI version, region code
                    // and PBX number follow the same pattern.
                    manufacturerName = tlv.TLVList[0].Value.GetOctetStringHexCHar();
                    displayString = manufacturerName;
                    break;

                case SolbetorGetSystemDataRspType.subdomainName:
                    subdomainName = tlv.TLVList[0].Value.GetOctetStringHexCHar();
                    displayString = subdomainName;
                    break;

                case SolbetorGetSystemDataRspType.softwareVersion:
                    softwareVersion = tlv.TLVList[0].Value.GetOctetStringHexCHar();
                    displayString = softwareVersion;
                    break;

                case SolbetorGetSystemDataRspType.ctiVersion:
                    ctiVersion = tlv.TLVList[0].Value.GetOctetStringHexCHar();
                    displayString = ctiVersion;
                    break;

                case SolbetorGetSystemDataRspType.regionCode:
                    regionCode = tlv.TLVList[0].Value.GetOctetStringHexCHar();
                    displayString = regionCode;
                    break;

                case SolbetorGetSystemDataRspType.systemTime:
                    systemTime = new GeneralizedTime(tlv);
                    displayString = systemTime.DispalyString;
                    break;

                case SolbetorGetSystemDataRspType.numberOfMsgPort:
                    numberOfMsgPort = new NumberOfMsgPort(tlv);
                    displayString = numberOfMsgPort.GetDisplayString();
                    break;

                case SolbetorGetSystemDataRspType.psGroup:
                    GetPsGroup(tlv);
                    break;

                case SolbetorGetSystemDataRspType.broadcastGroup:
                    GetBroadcastGroup(tlv);
                    break;

                case SolbetorGetSystemDataRspType.pbxType:
                    // The first child's bytes are read as an integer and cast to the enum. For
                    // example, bytes that read as 2 become pbxType value 2, and displayString
                    // shows that member's name, or "2" itself if no member has that value.
                    PbxType = (pbxType)tlv.TLVList[0].Value.FromByteArrayToInt();
                    displayString = PbxType.ToString();
                    break;

                case SolbetorGetSystemDataRspType.svm:
                    GetSvmList(tlv);
                    break;

                case SolbetorGetSystemDataRspType.pbxNumber:
                    PbxNumber = tlv.TLVList[0].Value.GetOctetStringHexCHar();
                    displayString = PbxNumber;
                    break;

                case SolbetorGetSystemDataRspType.cosSetting:
                    GetCosSetting(tlv);
                    break;

                case SolbetorGetSystemDataRspType.tenantSetting:
                    GetTenantSetting(tlv);
                    break;

                case SolbetorGetSystemDataRspType.wakeUp:
                    solbetorWakeUpInfo = new SolbetorWakeUpInfo(tlv.TLVList[0]);
                    displayString = solbetorWakeUpInfo.GetDisplayString();
                    break;

                case SolbetorGetSystemDataRspType.remoteLock:
                    // Remote lock and call log lock decode the same way into SolbetorDeviceLock
                    // and differ only in which property they fill.
                    solbetorRemoteStationLock = (SolbetorDeviceLock)tlv.TLVList[0].Value.FromByteArrayToInt();
                    displayString = solbetorRemoteStationLock.ToString();
                    break;

                case SolbetorGetSystemDataRspType.callLogLock:
                    solbetorCallLogLock = (SolbetorDeviceLock)tlv.TLVList[0].Value.FromByteArrayToInt();
                    displayString = solbetorCallLogLock.ToString();
                    break;

                case SolbetorGetSystemDataRspType.absentMessage:
                    // The absent message sits one level deeper than the other text values: the
                    // string is in the first child of the first child.
                    solbetorAbsentMessage = tlv.TLVList[0].TLVList[0].Value.GetOctetStringHexCHar();
                    displayString = solbetorAbsentMessage;
                    break;

                case SolbetorGetSystemDataRspType.forwardDnd:
                    GetForwardDND(tlv);
                    break;

                case SolbetorGetSystemDataRspType.cos:
                    cos = tlv.TLVList[0].Value.FromByteArrayToInt();
                    displayString = cos.ToString();
                    break;

                case SolbetorGetSystemDataRspType.phoneProperty:
                    solbetorPhoneProperty = new SolbetorPhoneProperty(tlv);
                    displayString = solbetorPhoneProperty.GetDisplayString();
                    break;

                case SolbetorGetSystemDataRspType.assocIncomGroup:
                    // This is the only branch that passes raw bytes instead of an element, because
                    // the member numbers are packed as bits in the value.
                    assocIncomGroup = new SolbetorGroupMembers(tlv.TLVList[0].Value);
                    displayString = assocIncomGroup.GetDisplayString();
                    break;
                case SolbetorGetSystemDataRspType.messageWaiting:
                    GetMessageWaitingList(tlv);
                    break;
                case SolbetorGetSystemDataRspType.assocExtGroup:
                    AssocExtGroup = tlv.TLVList[0].Value.FromByteArrayToInt();
                    displayString = AssocExtGroup.ToString();
                    break;
                case SolbetorGetSystemDataRspType.extName:
                    // Like the absent message, the extension name is read from the first
                    // grandchild, not from the first child.
                    ExtName = tlv.TLVList[0].TLVList[0].Value.GetOctetStringHexCHar();
                    displayString = ExtName;
                    break;
                case SolbetorGetSystemDataRspType.fcoKeyList:
                    GetFcoKeyList(tlv);
                    break;
                case SolbetorGetSystemDataRspType.sxdpMaster:
                    sxdpMaster = new DeviceObject(tlv.TLVList[0], false);
                    displayString = sxdpMaster.Number;
                    break;
                case SolbetorGetSystemDataRspType.extGMembers:
                    solbetorExtGroupMembers = new SolbetorExtGroupMembers(tlv.TLVList[0]);
                    displayString = solbetorExtGroupMembers.GetDisplayString();
                    break;
                case SolbetorGetSystemDataRspType.trkGMembers:
                    solbetorTrkGroupMembers = new SolbetorTrkGroupMembers(tlv.TLVList[0]);
                    displayString = solbetorTrkGroupMembers.GetDisplayString();
                    break;
                case SolbetorGetSystemDataRspType.incomGMembers:
                    solbetorIncmGrpMembers = new SolbetorIncmGrpMembers(tlv.TLVList[0]);
                    displayString = solbetorIncmGrpMembers.GetDisplayString();
                    break;
                case SolbetorGetSystemDataRspType.vmGMembers:
                    // VM group members receive the first child, while UM group members below
                    // receive the whole element. Neither branch writes displayString, so Display
                    // prints only the type name for them.
                    GetVM_GroupMembers(tlv.TLVList[0]);
                    break;
                case SolbetorGetSystemDataRspType.deviceList:
                    GetDeviceStateList(tlv);
                    break;
                case SolbetorGetSystemDataRspType.speedDial:
                    GetSpeedDial(tlv);
                    break;
                case SolbetorGetSystemDataRspType.broadcastGMembers:
                    solbetorBroadcastGroupMembers = new SolbetorBroadcastGroupMembers(tlv);
                    displayString = solbetorBroadcastGroupMembers.GetDisplayString();
                    break;
                case SolbetorGetSystemDataRspType.guestCheckStatus:
                    // Room status writes no display text either, so its Display output is the type
                    // name alone.
                    GetRoomStatusList(tlv);
                    break;
                case SolbetorGetSystemDataRspType.umGroup:
                    GetUmGroupsList(tlv);
                    break;
                case SolbetorGetSystemDataRspType.umGMembers:
                    GetUmGroupMembers(tlv);
                    break;
                // Unknown reply types are ignored without error; RespType still holds the raw tag.
                default:
                    break;
            }
        }

        /// <summary>
        /// Creates the list if it is null, which it always is on a freshly constructed instance. It
        /// then adds one entry per child of the first child and appends each entry's text on its
        /// own line. A reply with no children leaves an empty list and no text.
        /// </summary>
        private void GetDoorPhone(TLV tlv)
        {
            if (SolbetorDoorPhoneList == null)
                SolbetorDoorPhoneList = new List<SolbetorDoorPhone>();

            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV sub in tlv.TLVList[0].TLVList)
                {
                    SolbetorDoorPhone s = new SolbetorDoorPhone(sub);
                    SolbetorDoorPhoneList.Add(s);
                    displayString += s.GetDisplayString() + "\n";
                }
        }

        /// <summary>
        /// Unlike the helpers guarded by a null check, this one always assigns a fresh list. The
        /// outcome is the same, because the constructor calls it once.
        /// </summary>
        private void GetSpeedDial(TLV tlv)
        {
            solbetorSpeedDial = new List<SolbetorSpeedDial>();
            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV item in tlv.TLVList[0].TLVList)
                {

                    var speedDial = new SolbetorSpeedDial(item);
                    solbetorSpeedDial.Add(speedDial);
                    displayString += speedDial.GetDisplayString() + "\n";

                }
        }

        /// <summary>
        /// Each child is parsed inside its own try block, so a child whose parsing throws is
        /// dropped and the loop moves on. Because Add comes after the entry constructor, a failed
        /// child never reaches the list; if GetDisplayString throws instead, the entry stays in the
        /// list without text.
        /// </summary>
        private void GetDeviceStateList(TLV tlv)
        {
            solbetorDeviceStateList = new List<SolbetorDeviceStateEntry>();
            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV item in tlv.TLVList[0].TLVList)
                {
                    try
                    {
                        SolbetorDeviceStateEntry state = new SolbetorDeviceStateEntry(item);
                        solbetorDeviceStateList.Add(state);
                        displayString += state.GetDisplayString() + "\n";
                    }
                    catch (Exception)
                    {
                    }
                }
        }

        private void GetFcoKeyList(TLV tlv)
        {
            FcoKeyInfoList = new List<SolbetorFcoKeyInfo>();
            // A reply with no entries gives an empty list. GetCosSetting, GetDayNightMode and
            // GetFeatureList behave the same way.
            if (tlv.TLVList[0].TLVList != null)
            foreach (TLV item in tlv.TLVList[0].TLVList)
            {
                SolbetorFcoKeyInfo entry = new SolbetorFcoKeyInfo(item);
                FcoKeyInfoList.Add(entry);
                displayString += entry.GetDisplayString() + "\n";
            }

        }

        /// <summary>
        /// Numbers are joined with ", " instead of newlines, and the trailing separator is kept.
        /// For devices 201 and 202, the text is "201, 202, ".
        /// </summary>
        private void GetMessageWaitingList(TLV tlv)
        {
            MessageWaitingList = new List<DeviceObject>();
            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV item in tlv.TLVList[0].TLVList)
                {
                    DeviceObject obj = new DeviceObject(item, false);
                    MessageWaitingList.Add(obj);
                    displayString += obj.Number + ", ";
                }
        }

        /// <summary>
        /// Parses every entry first and builds the text only afterwards, in a second pass over the
        /// finished list, with one Describe line per entry.
        /// </summary>
        private void GetForwardDND(TLV tlv)
        {
            ForwardList = new List<ForwardListEntry>();
            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV item in tlv.TLVList[0].TLVList)
                    ForwardList.Add(new ForwardListEntry(item));
            foreach (ForwardListEntry fwd in ForwardList)
                displayString += fwd.Describe() + "\n";
        }

        /// <summary>
        /// Same shape as GetDoorPhone: one SolbetorTenantData per child, and no text when the reply
        /// has none.
        /// </summary>
        private void GetTenantSetting(TLV tlv)
        {
            if (SolbetorTenantDataList == null)
                SolbetorTenantDataList = new List<SolbetorTenantData>();

            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV sub in tlv.TLVList[0].TLVList)
                {
                    SolbetorTenantData c = new SolbetorTenantData(sub);
                    SolbetorTenantDataList.Add(c);
                    displayString += c.GetDisplayString() + "\n";
                }
        }

        private void GetCosSetting(TLV tlv)
        {
            if (SolbetorCosDataList == null)
                SolbetorCosDataList = new List<SolbetorCosData>();
            if (tlv.TLVList[0].TLVList != null)
            foreach (TLV item in tlv.TLVList[0].TLVList)
            {
                SolbetorCosData c = new SolbetorCosData(item);
                SolbetorCosDataList.Add(c);
                displayString += c.GetDisplayString() + "\n";
            }

        }

        /// <summary>
        /// Same shape again for SVM entries; an empty reply leaves an empty list and no text.
        /// </summary>
        private void GetSvmList(TLV tlv)
        {
            if (SolbetorSvmList == null)
                SolbetorSvmList = new List<SolbetorSvm>();

            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV sub in tlv.TLVList[0].TLVList)
                {
                    SolbetorSvm s = new SolbetorSvm(sub);
                    SolbetorSvmList.Add(s);
                    displayString += s.GetDisplayString() + "\n";
                }
        }

        /// <summary>
        /// When the first child has no children, the text is set to "Empty!" instead of being left
        /// blank. The trunk, extension, pickup, paging, incoming, PS and UM group helpers do the
        /// same, while the other list helpers leave the text empty.
        /// </summary>
        private void GetBroadcastGroup(TLV tlv)
        {
            if (SolbetorBroadcastGroupList == null)
                SolbetorBroadcastGroupList = new List<SolbetorBroadcastGroupListEntry>();

            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV item in tlv.TLVList[0].TLVList)
                {
                    SolbetorBroadcastGroupListEntry bcg = new SolbetorBroadcastGroupListEntry(item);
                    SolbetorBroadcastGroupList.Add(bcg);
                    displayString += bcg.GetDisplayString() + "\n";
                }
            else
            { displayString = "Empty!"; }
        }

        /// <summary>
        /// Fills one shared entry object, using only children whose tag value is 16 and skipping
        /// the rest. Within such a child, position 0 holds the room, position 1 the check-in status
        /// and position 2 the clean-up status, so all three positions must be present.
        /// </summary>
        private void GetRoomStatusList(TLV tlv)
        {
            if (solbetorRoomStatusListEntry == null)
            {
                solbetorRoomStatusListEntry = new SolbetorRoomStatusListEntry();
            }

            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV item in tlv.TLVList[0].TLVList)
                {
                    if (item.Tag.TagValue == 16)
                    {
                        // The room number is taken two levels down and decoded as ASCII, unlike
                        // the other text values in this class, which go through
                        // GetOctetStringHexCHar.
                        string deviceAsString = Encoding.ASCII.GetString(item.TLVList[0].TLVList[0].Value);
                        solbetorRoomStatusListEntry.Room = new DeviceObject(deviceAsString);
                        solbetorRoomStatusListEntry.CheckedStatus = (SolbetorRoomStatus)item.TLVList[1].Value.FromByteArrayToInt();
                        solbetorRoomStatusListEntry.CleanUpStatus = (SolbetorCleanUpStatus)item.TLVList[2].Value.FromByteArrayToInt();
                    }
                }


        }

        /// <summary>
        /// PS groups follow the same pattern as GetBroadcastGroup, including the "Empty!" text for
        /// a reply without entries.
        /// </summary>
        private void GetPsGroup(TLV tlv)
        {
            if (SolbetorPSGroupList == null)
                SolbetorPSGroupList = new List<SolbetorPSGroup>();

            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV item in tlv.TLVList[0].TLVList)
                {
                    SolbetorPSGroup psg = new SolbetorPSGroup(item);
                    SolbetorPSGroupList.Add(psg);
                    displayString += psg.GetDisplayString() + "\n";
                }
            else
            { displayString = "Empty!"; }
        }

        private void GetDayNightMode(TLV tlv)
        {
            if (SolbetorDayNightModeList == null)
                SolbetorDayNightModeList = new List<SolbetorDayNightMode>();

            if (tlv.TLVList[0].TLVList != null)
            foreach (TLV sub in tlv.TLVList[0].TLVList)
            {
                SolbetorDayNightMode s = new SolbetorDayNightMode(sub);
                SolbetorDayNightModeList.Add(s);
                displayString += s.GetDisplayString() + "\n";
            }
        }

        /// <summary>
        /// Each child becomes one SolbetorIncomingGroupListEntry, whose constructor picks fields by
        /// tag, so a child may list its fields in any order.
        /// </summary>
        private void GetIncomingGroup(TLV tlv)
        {
            if (SolbetorIncomingGroupList == null)
                SolbetorIncomingGroupList = new List<SolbetorIncomingGroupListEntry>();

            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV item in tlv.TLVList[0].TLVList)
                {
                    SolbetorIncomingGroupListEntry ile = new SolbetorIncomingGroupListEntry(item);
                    SolbetorIncomingGroupList.Add(ile);
                    displayString += ile.GetDisplayString() + "\n";
                }
            else
            { displayString = "Empty!"; }
        }

        private void GetUmGroupsList(TLV tlv)
        {
            if (SolbetorUM_GroupList == null)
                SolbetorUM_GroupList = new List<SolbetorUM_Group>();

            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV item in tlv.TLVList[0].TLVList)
                {
                    SolbetorUM_Group ile = new SolbetorUM_Group(item);
                    SolbetorUM_GroupList.Add(ile);
                    displayString += ile.GetDisplayString() + "\n";
                }
            else
            { displayString = "Empty!"; }
        }

        /// <summary>
        /// Receives the first child, already unwrapped by the constructor. Because of the null
        /// check, the property is set only once, and on a new instance that is the first call.
        /// </summary>
        private void GetVM_GroupMembers(TLV tlv)
        {
            if (solbetorVM_GroupMembers == null)
            {
                solbetorVM_GroupMembers = new SolbetorVM_GroupMembers(tlv);
            }
        }

        /// <summary>
        /// Receives the whole element, unlike GetVM_GroupMembers, so SolbetorUM_GroupMembers does
        /// its own unwrapping.
        /// </summary>
        private void GetUmGroupMembers(TLV tlv)
        {
            if (solbetorUmGroupMembers == null)
            {
                solbetorUmGroupMembers = new SolbetorUM_GroupMembers(tlv);
            }
        }

        private void GetExtGroup(TLV tlv)
        {
            if (SolbetorExtGroupList == null)
                SolbetorExtGroupList = new List<SolbetorExtTrkGroupListEntry>();

            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV item in tlv.TLVList[0].TLVList)
                {
                    SolbetorExtTrkGroupListEntry etge = new SolbetorExtTrkGroupListEntry(item);
                    SolbetorExtGroupList.Add(etge);
                    displayString += etge.GetDisplayString() + "\n";
                }
            else
            { displayString = "Empty!"; }
        }

        /// <summary>
        /// Trunk and extension helpers differ only in the target list; both build one
        /// SolbetorExtTrkGroupListEntry per child.
        /// </summary>
        private void GetTrkGroup(TLV tlv)
        {
            if (SolbetorTrkGroupList == null)
                SolbetorTrkGroupList = new List<SolbetorExtTrkGroupListEntry>();

            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV item in tlv.TLVList[0].TLVList)
                {
                    SolbetorExtTrkGroupListEntry etge = new SolbetorExtTrkGroupListEntry(item);
                    SolbetorTrkGroupList.Add(etge);
                    displayString += etge.GetDisplayString() + "\n";
                }
            else
            { displayString = "Empty!"; }
        }

        private void GetPickupGroup(TLV tlv)
        {
            if (SolbetorPickupGroupList == null)
                SolbetorPickupGroupList = new List<SolbetorPckPagGroupListEntry>();

            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV item in tlv.TLVList[0].TLVList)
                {
                    SolbetorPckPagGroupListEntry ppge = new SolbetorPckPagGroupListEntry(item);
                    SolbetorPickupGroupList.Add(ppge);
                    displayString += ppge.GetDisplayString() + "\n";
                }
            else
            { displayString = "Empty!"; }
        }

        /// <summary>
        /// Paging mirrors GetPickupGroup except for the target list.
        /// </summary>
        private void GetPagingGroup(TLV tlv)
        {
            if (SolbetorPagingGroupList == null)
                SolbetorPagingGroupList = new List<SolbetorPckPagGroupListEntry>();

            if (tlv.TLVList[0].TLVList != null)
                foreach (TLV item in tlv.TLVList[0].TLVList)
                {
                    SolbetorPckPagGroupListEntry ppge = new SolbetorPckPagGroupListEntry(item);
                    SolbetorPagingGroupList.Add(ppge);
                    displayString += ppge.GetDisplayString() + "\n";
                }
            else
            { displayString = "Empty!"; }
        }

        private void GetFeatureList(TLV tlv)
        {
            if (SolbetorFeatureList == null)
                SolbetorFeatureList = new List<SolbetorFeatureListEntry>();

            if (tlv.TLVList[0].TLVList != null)
            foreach (TLV sub in tlv.TLVList[0].TLVList)
            {
                SolbetorFeatureListEntry f = new SolbetorFeatureListEntry(sub);
                SolbetorFeatureList.Add(f);
                displayString += f.GetDisplayString() + "\n";
            }
        }

        /// <summary>
        /// Joins the type name, a colon and newline, the collected text, and a final newline. For a
        /// PBX number reply holding 100, the result is "pbxNumber:", a newline, "100" and a
        /// newline.
        /// </summary>
        internal string Display()
        {
            return string.Format(RespType.ToString() + ":\n" + displayString + "\n");
        }

    }
}
