/*
 * Builds one get-system-data escape request and gathers the segmented replies it triggers. Each
 * constructor encodes one alternative of the request argument under its own context tag, [0]
 * through [9], into Args, and SetSolbetorSystemDataArgs wraps that in a further [0] for the base
 * class to send. Send hooks LinkedReplyRecieved onto the connection's Tick event before sending.
 * getResult takes the service cross-reference from this request's acknowledgement. Linked replies
 * carrying that cross-reference are then merged into the public fields until a segment flagged
 * lastSegment ends collection and removes the handler.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ASN1;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData;
using ActiveConnection = CSTAHandler;


namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorServices
{
    /// <summary>
    /// Each instance is one request. The public fields hold the merged answer and are only
    /// meaningful after the last segment has arrived. Collections start as null and stay null when
    /// no segment of that kind is received.
    /// </summary>
    public class SolbetorGetSystemData : SolbetorSystemData.SolbetorSystemData
    {
        /// <summary>
        /// The chosen alternative of the request argument, already tagged, before
        /// SetSolbetorSystemDataArgs adds the outer [0]. Each constructor sets it exactly once and
        /// then calls SetSolbetorSystemDataArgs.
        /// </summary>
        byte[] Args;
        /// <summary>
        /// Set only by the category constructor. The other overloads leave it at the enum's default
        /// value.
        /// </summary>
        Solbetor_systemData solbetor_systemData;

        #region Properties
        /// <summary>
        /// Stays null until getResult decodes an acknowledgement for this request. While it is
        /// null, LinkedReplyRecieved compares reply cross-references against null.
        /// </summary>
        public ServiceCrossRefID serviceCrossRefID = null;
        /// <summary>
        /// Created eagerly, unlike the other result fields, so per-device reply kinds such as
        /// wakeUp or cos can assign its properties without a null check.
        /// </summary>
        public SolbetorDeviceSysData solbetorDeviceSysData = new SolbetorDeviceSysData();
        public DateTime sysTimeStamp;
        /// <summary>
        /// For the list fields below, the first segment's list object is adopted as is and later
        /// segments are appended to it. The list is therefore shared with the first response object
        /// rather than copied.
        /// </summary>
        public List<SolbetorFeatureListEntry> solbetorFeatureList;
        public List<SolbetorExtTrkGroupListEntry> solbetorTrkGroupList;
        public List<SolbetorExtTrkGroupListEntry> solbetorExtGroupList;
        public List<SolbetorPckPagGroupListEntry> solbetorPickupGroupList;
        public List<SolbetorPckPagGroupListEntry> solbetorPagingGroupList;
        public List<SolbetorIncomingGroupListEntry> solbetorIncomingGroupList;
        public List<SolbetorUM_Group> solbetorUM_GroupList;
        public List<SolbetorDayNightMode> solbetorDayNightModeList;
        public List<SolbetorDoorPhone> doorPhoneList;
        public string manufacturerName;
        public string subdomainName;
        public string softwareVersion;
        public string ctiVersion;
        public string regionCode;
        public DateTime systemTime;
        public NumberOfMsgPort numberOfMsgPort;
        public List<SolbetorPSGroup> solbetorPSGroupList;
        public List<SolbetorBroadcastGroupListEntry> solbetorBroadcastGroupList;
        public pbxType pbxType;
        public List<SolbetorSvm> solbetorSvmList;
        public string pbxNumber;
        public List<SolbetorCosData> solbetorCosDataList;
        public List<SolbetorTenantData> SolbetorTenantDataList;
        public string extName;
        public List<SolbetorFcoKeyInfo> fCoKeyInfoList;
        public DeviceObject sxdpMaster;
        public SolbetorExtGroupMembers solbetorExtGroupMembers;
        public SolbetorTrkGroupMembers solbetorTrkGroupMembers;
        public SolbetorIncmGrpMembers solbetorIncmGrpMembers;
        public SolbetorVM_GroupMembers solbetorVM_GroupMembers;
        public SolbetorUM_GroupMembers solbetorUM_GrpMembers;
        public List<SolbetorDeviceStateEntry> solbetorDeviceStateList;
        public List<SolbetorSpeedDial> solbetorSpeedDial;
        public SolbetorBroadcastGroupMembers solbetorBroadcastGroupMembers;
        public SolbetorRoomStatusListEntry solbetorRoomStatusList;
        #endregion

        /// <summary>
        /// Text appended to the sent-message description. Only the category, device-status and
        /// device-subcategory constructors extend it, so the other overloads report just this
        /// prefix.
        /// </summary>
        string printSentMessage = "GetSystemData:";
        /// <summary>
        /// Choice [0]: asks for a whole system-data category.
        /// </summary>
        public SolbetorGetSystemData(Solbetor_systemData _systemData, ConnectionHandler ch)
            : base(ch)
        {
            solbetor_systemData = _systemData;

            // The requested category is sent as an enumerated value inside context tag [0].
            // SetSolbetorSystemDataArgs then wraps it in another [0].
            Args = UniversalTypes.EncodeTLV(UniversalTypes.EncodeEnum((byte)solbetor_systemData), TagClass.ContextSpecific, TagForm.Constructed, 0);
            // Must follow the assignment of Args, because it reads Args to build the outer [0]
            // envelope.
            SetSolbetorSystemDataArgs();
            // Appends the enum member name, or its number when the value is not a named member.
            printSentMessage += _systemData.ToString();
        }


        /// <summary>
        /// This constructor is for 'Handset Status Request'...Solbetor_getSystemDataDeviceStatus
        /// ___devStat: deviceID ::= implicit SEQUENCE 
        ///                       { deviceStatus [0] IMPLICIT BIT STRING {requested(1), terminal1(2), terminal2(3), otherTerminal (4)}
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="_sysData"></param>
        /// <param name="ch"></param>
        public SolbetorGetSystemData(DeviceObject deviceID, string _sysData, ConnectionHandler ch)
            : base(ch)
        {
            // deviceID.Number is read here, so a null deviceID fails before any encoding is
            // attempted.
            printSentMessage += "DeviceData:" + deviceID.Number + ":" + _sysData;
            // The device's own encoding is nested inside a constructed [0] within the sequence.
            byte[] device = UniversalTypes.EncodeTLV(deviceID.ByteArray, TagClass.ContextSpecific, TagForm.Constructed, 0);
            byte[] deviceStatus;
            byte[] b;
            // The strings "2", "3" and "4" select a NULL under tags [1], [2] and [3]. For example,
            // "3" gives [2]{NULL}, which is then wrapped as [1]{[2]{NULL}}. Any other string is
            // passed whole to EncodeBitString.
            switch (_sysData)
            {
                case "2":
                    b = UniversalTypes.EncodeTLV(UniversalTypes.EncodeNull(), TagClass.ContextSpecific, TagForm.Constructed, 1);
                    break;
                case "3":
                    b = UniversalTypes.EncodeTLV(UniversalTypes.EncodeNull(), TagClass.ContextSpecific, TagForm.Constructed, 2);
                    break;
                case "4":
                    b = UniversalTypes.EncodeTLV(UniversalTypes.EncodeNull(), TagClass.ContextSpecific, TagForm.Constructed, 3);
                    break;
                default:
                    // The string itself becomes the bit string content, as interpreted by
                    // UniversalTypes.EncodeBitString, including strings such as "1" or an empty
                    // string.
                    b = UniversalTypes.EncodeBitString(_sysData);
                    break;
            }
            // Whatever alternative b holds, it sits inside [1] as the second element after the
            // device.
            deviceStatus = UniversalTypes.EncodeTLV(b, TagClass.ContextSpecific, TagForm.Constructed, 1);
            List<byte[]> encode = new List<byte[]>();
            encode.Add(device);
            encode.Add(deviceStatus);
            // The [0] device element comes first and the [1] status element second, in the order
            // they were added.
            Args = UniversalTypes.EncodeSequence(encode);

            // Choice [1], shared with the subcategory constructor below. The two differ only in
            // what sits inside the inner [1].
            Args = UniversalTypes.EncodeTLV(Args, TagClass.ContextSpecific, TagForm.Constructed, 1);
            SetSolbetorSystemDataArgs();

        }

        /// <summary>
        /// Choice [1] again, but the subcategory's numeric value is used directly as the tag number
        /// of a NULL. For example, a subcategory whose value is 4 encodes as [1]{[4]{NULL}}.
        /// </summary>
        public SolbetorGetSystemData(DeviceObject deviceID, Solbetor_getSystemDataDeviceSubcategories subcat, ConnectionHandler ch)
            : base(ch)
        {
            printSentMessage += "DeviceData:" + deviceID.Number + ":" + subcat.ToString();
            byte[] device = UniversalTypes.EncodeTLV(deviceID.ByteArray, TagClass.ContextSpecific, TagForm.Constructed, 0);
            byte[] deviceSubcategory;
            // The cast to int puts the enum value straight into the tag, so adding or renumbering
            // enum members changes the bytes on the wire.
            byte[] b = UniversalTypes.EncodeTLV(UniversalTypes.EncodeNull(), TagClass.ContextSpecific, TagForm.Constructed, (int)subcat);
            deviceSubcategory = UniversalTypes.EncodeTLV(b, TagClass.ContextSpecific, TagForm.Constructed, 1);
            List<byte[]> encode = new List<byte[]>();
            encode.Add(device);
            encode.Add(deviceSubcategory);
            Args = UniversalTypes.EncodeSequence(encode);

            Args = UniversalTypes.EncodeTLV(Args, TagClass.ContextSpecific, TagForm.Constructed, 1);
            SetSolbetorSystemDataArgs();

        }

        /// <summary>
        /// Choice [2]: a group number followed by the group type, with the type sent as an
        /// enumerated value.
        /// </summary>
        public SolbetorGetSystemData(int GroupNo, groupType _groupType, ConnectionHandler ch)
            : base(ch)
        {
            // [2] IMPLICIT SEQUENCE 
            //    { groupNumber     INTEGER,
            //    groupType       INTEGER {group(0), intercom(1)}  }
            List<byte[]> encode = new List<byte[]>();
            encode.Add(UniversalTypes.EncodeInteger(GroupNo));
            // The cast to byte keeps only the low eight bits of the enum value.
            encode.Add(UniversalTypes.EncodeEnum((byte)_groupType));
            // Unlike the device constructors, the sequence here is built and tagged in one step by
            // EncodeImplicitSequence with tag 2.
            Args = UniversalTypes.EncodeImplicitSequence(encode, 2);
            SetSolbetorSystemDataArgs();
        }

        /// <summary>
        /// Choice [3]: a single device encoding inside the tagged sequence.
        /// </summary>
        public SolbetorGetSystemData(DeviceObject GroupNo,  ConnectionHandler ch)
            : base(ch)
        {
            List<byte[]> encode = new List<byte[]>();
            encode.Add(GroupNo.ByteArray);
            Args = UniversalTypes.EncodeImplicitSequence(encode, 3);
            SetSolbetorSystemDataArgs();
        }

        /// <summary>
        /// Choice [5]: encodes only the device. The DeviceCategory argument is not used in the
        /// encoding and only tells this overload apart from choice [9].
        /// </summary>
        public SolbetorGetSystemData(DeviceObject umGroup, DeviceCategory vmPortCategory, ConnectionHandler ch)
            : base(ch)
        {
            List<byte[]> encode = new List<byte[]>();
            encode.Add(umGroup.ByteArray);
            Args = UniversalTypes.EncodeImplicitSequence(encode, 5);
            SetSolbetorSystemDataArgs();
        }

        /// <summary>
        /// Device-list queries share choice [4]. They differ only in what SolbetorRequestedDevice
        /// encodes: a category, another device kind, or one device.
        /// </summary>
        public SolbetorGetSystemData(DeviceCategory deviceCategory, ConnectionHandler ch)
            : base(ch)
        {
            // The category is wrapped twice, first as a SolbetorDeviceCategory and then as a
            // requested device, before its encoding is taken for choice [4].
            SolbetorRequestedDevice rd = new SolbetorRequestedDevice(new SolbetorDeviceCategory(deviceCategory));

            List<byte[]> encode = new List<byte[]>();
            encode.Add(rd.GetEncodedSolbetorRequestedDevice());
            Args = UniversalTypes.EncodeImplicitSequence(encode, 4);

            SetSolbetorSystemDataArgs();

        }
        /// <summary>
        /// Same [4] layout as the category overload, with the device category built from an
        /// other-device value instead.
        /// </summary>
        public SolbetorGetSystemData(SolbetorOtherDevice solbetorOtherDevice, ConnectionHandler ch)
            : base(ch)
        {
            SolbetorRequestedDevice rd = new SolbetorRequestedDevice(new SolbetorDeviceCategory(solbetorOtherDevice));

            List<byte[]> encode = new List<byte[]>();
            encode.Add(rd.GetEncodedSolbetorRequestedDevice());
            Args = UniversalTypes.EncodeImplicitSequence(encode, 4);

            SetSolbetorSystemDataArgs();

        }

        /// <summary>
        /// Asks for one device under choice [4]. The bool argument is not read and only tells this
        /// overload apart from the others that take a DeviceObject.
        /// </summary>
        public SolbetorGetSystemData(DeviceObject deviceObject, bool deviceStates, ConnectionHandler ch)
            : base(ch)
        {
            SolbetorRequestedDevice rd = new SolbetorRequestedDevice(deviceObject);

            List<byte[]> encode = new List<byte[]>();
            encode.Add(rd.GetEncodedSolbetorRequestedDevice());
            Args = UniversalTypes.EncodeImplicitSequence(encode, 4);

            SetSolbetorSystemDataArgs();
        }

        /// <summary>
        /// Choice [6]: a start value and a count as two integers in a sequence. For example, Start
        /// 10 and Number 5 encode as [6]{SEQUENCE{10, 5}}.
        /// </summary>
        public SolbetorGetSystemData(int Start, int Number, ConnectionHandler ch)
            : base(ch)
        {
            List<byte[]> encode = new List<byte[]>();
            encode.Add(UniversalTypes.EncodeInteger(Start));
            encode.Add(UniversalTypes.EncodeInteger(Number));
            Args = UniversalTypes.EncodeSequence(encode);
            Args = UniversalTypes.EncodeTLV(Args, TagClass.ContextSpecific, TagForm.Constructed, 6);
            SetSolbetorSystemDataArgs();

        }

        /// <summary>
        /// Choice [7]: the integer sits directly inside [7], with no enclosing sequence.
        /// </summary>
        public SolbetorGetSystemData(int BroadcastGroup, ConnectionHandler ch)
            : base(ch)
        {
            Args = UniversalTypes.EncodeInteger(BroadcastGroup);
            Args = UniversalTypes.EncodeTLV(Args, TagClass.ContextSpecific, TagForm.Constructed, 7);
            SetSolbetorSystemDataArgs();

        }

        /// <summary>
        /// The room number goes as ASCII bytes in a primitive [0] inside choice [8]. Characters
        /// outside ASCII are replaced during encoding. The SolbetorHotelSrvTypes argument only
        /// selects this overload.
        /// </summary>
        public SolbetorGetSystemData(DeviceObject room, SolbetorHotelSrvTypes any, ConnectionHandler ch)
            : base(ch)
        {
            byte[] revauestedGuestNumber = System.Text.Encoding.ASCII.GetBytes(room.Number);
            Args = UniversalTypes.EncodeTLV(UniversalTypes.EncodeTLV(revauestedGuestNumber, TagClass.ContextSpecific, TagForm.Primitive, 0),
                                            TagClass.ContextSpecific, TagForm.Constructed, 8);
            SetSolbetorSystemDataArgs();
        }

        /// <summary>
        /// Choice [9]: the same single-device layout as choice [5], selected by the category-typed
        /// argument, which is not encoded.
        /// </summary>
        public SolbetorGetSystemData(DeviceObject umGroup, SOLBETOR_getSystemDataCategories umGroupCategory, ConnectionHandler ch)
            : base(ch)
        {
            List<byte[]> encode = new List<byte[]>();
            encode.Add(umGroup.ByteArray);
            Args = UniversalTypes.EncodeImplicitSequence(encode, 9);
            SetSolbetorSystemDataArgs();
        }

        /// <summary>
        /// Runs for each message passed to this request. It is matched on InvokeID, unlike linked
        /// replies, which are matched on the cross-reference.
        /// </summary>
        internal override void getResult(ActiveConnection.Message message)
        {
            // Only the acknowledgement of this request carries its cross-reference.
            if (message is EscapeServiceResult && (message as EscapeServiceResult).InvokeID == InvokeID)
            {
                // A result whose systemDataType is Null carries no positive acknowledgement, so
                // the cross-reference stays null.
                if (!((message as EscapeServiceResult).systemDataType == SolbetorSystemDataTypes.Null))
                {
                    // Decodes the acknowledgement argument into the cross-reference that later
                    // linked replies must carry.
                    serviceCrossRefID = new SolbetorGetSystemDataPosAck().Decode((message as EscapeServiceResult).argument);
                }
            }

            // The base class still processes every message, including ones that do not match this
            // request.
            base.getResult(message);
        }

        public override bool Send()
        {
            // Subscribe before the request goes out, so segments sent right after the
            // acknowledgement are seen. Linked replies then reach LinkedReplyRecieved until the
            // segment flagged lastSegment arrives.
            ch.Tick += new ActiveConnection.MessageHandler(LinkedReplyRecieved);
            // The handler is already subscribed at this point, so replies that arrive while
            // base.Send runs are not missed.
            bool ret = base.Send();
            if (ret == true)
            {
                // Marks this request as collecting. StopCollectingLinkedReplies ends it when the
                // last segment arrives.
                StartCollectingLinkedReplies();
            }
            else
                ch.Tick -= new ActiveConnection.MessageHandler(LinkedReplyRecieved);
            return ret;
        }

        public override string GetSentMessageDescription()
        {
            // Combines the base description, a newline and the text gathered by the constructors.
            string msg = string.Format(base.GetSentMessageDescription() + "\n " + printSentMessage);
            return msg;
        }

        public override string GetMessageDescription()
        {
            string msg = string.Format(base.GetMessageDescription());
            // The cross-reference is shown only after a positive acknowledgement has been decoded.
            if (serviceCrossRefID != null) msg = msg + string.Format("\n  Service CrossRefID:" + serviceCrossRefID.ServiceCrossRefHexChars);
            return msg;
        }

        /// <summary>
        /// Every constructor funnels through here. The final argument is always Args wrapped once
        /// more in a constructed [0].
        /// </summary>
        internal override void SetSolbetorSystemDataArgs()
        {
            SolbetorSystemDataArgs = UniversalTypes.EncodeTLV
                (Args, TagClass.ContextSpecific, TagForm.Constructed, 0);

        }

        /// <summary>
        /// Subscribed to ch.Tick, so it sees every message on the connection while this request is
        /// collecting. It ignores anything that is not a linked reply for this request.
        /// </summary>
        private void LinkedReplyRecieved(ActiveConnection.Message message)
        {
            if (!(message is SolbetorSystemDataLinkedReply)) return;

            SolbetorSystemDataLinkedReply solbetorLnkRpl = (message as SolbetorSystemDataLinkedReply);

            // Matching uses the string form of the cross-reference, not object identity, since
            // each reply carries a newly decoded cross-reference object.
            if (solbetorLnkRpl.serviceCrossRefID.ServiceCrossRefString == serviceCrossRefID?.ServiceCrossRefString)
            {
                // A single segment can carry several response parts of different kinds. Each part
                // is merged according to its RespType, and kinds not listed in the switch are
                // ignored.
                foreach (SolbetorGetSystemDataResp solbetorGetSystemDataResp in solbetorLnkRpl.solbetorGetSystemDataRespList)
                {
                    switch (solbetorGetSystemDataResp.RespType)
                    {
                        // Scalar values such as the timestamp, names, versions and counts are
                        // overwritten, so the last segment that carries one wins.
                        case SolbetorGetSystemDataRspType.timeStamp:
                            sysTimeStamp = UniversalTypes.ToDateTime(solbetorGetSystemDataResp.timeStamp);
                            break;
                        case SolbetorGetSystemDataRspType.featureList:
                            // The first featureList part supplies the list object and later parts
                            // append to it. For example, segments with 3 and then 2 entries leave
                            // one list of 5.
                            if (solbetorFeatureList == null) solbetorFeatureList = solbetorGetSystemDataResp.SolbetorFeatureList;
                            else solbetorFeatureList.AddRange(solbetorGetSystemDataResp.SolbetorFeatureList);
                            break;
                        case SolbetorGetSystemDataRspType.trunkGroup:
                            if (solbetorTrkGroupList == null) solbetorTrkGroupList = solbetorGetSystemDataResp.SolbetorTrkGroupList;
                            else solbetorTrkGroupList.AddRange(solbetorGetSystemDataResp.SolbetorTrkGroupList);
                            break;
                        case SolbetorGetSystemDataRspType.extGroup:
                            if (solbetorExtGroupList == null) solbetorExtGroupList = solbetorGetSystemDataResp.SolbetorExtGroupList;
                            else solbetorExtGroupList.AddRange(solbetorGetSystemDataResp.SolbetorExtGroupList);
                            break;
                        case SolbetorGetSystemDataRspType.pickGroup:
                            if (solbetorPickupGroupList == null) solbetorPickupGroupList = solbetorGetSystemDataResp.SolbetorPickupGroupList;
                            else solbetorPickupGroupList.AddRange(solbetorGetSystemDataResp.SolbetorPickupGroupList);
                            break;
                        case SolbetorGetSystemDataRspType.pagingGroup:
                            if (solbetorPagingGroupList == null) solbetorPagingGroupList = solbetorGetSystemDataResp.SolbetorPagingGroupList;
                            else solbetorPagingGroupList.AddRange(solbetorGetSystemDataResp.SolbetorPagingGroupList);
                            break;
                        case SolbetorGetSystemDataRspType.incomingGroup:
                            if (solbetorIncomingGroupList == null) solbetorIncomingGroupList = solbetorGetSystemDataResp.SolbetorIncomingGroupList;
                            else solbetorIncomingGroupList.AddRange(solbetorGetSystemDataResp.SolbetorIncomingGroupList);
                            break;
                        case SolbetorGetSystemDataRspType.dayNightMode:
                            if (solbetorDayNightModeList == null) solbetorDayNightModeList = solbetorGetSystemDataResp.SolbetorDayNightModeList;
                            else solbetorDayNightModeList.AddRange(solbetorGetSystemDataResp.SolbetorDayNightModeList);
                            break;
                        case SolbetorGetSystemDataRspType.doorPhone:
                            // doorPhone, svm, and the per-device lists stored in
                            // solbetorDeviceSysData are replaced rather than appended, so only the
                            // latest segment's list remains.
                            doorPhoneList = solbetorGetSystemDataResp.SolbetorDoorPhoneList;
                            break;
                        case SolbetorGetSystemDataRspType.manufacturerName:
                            manufacturerName = solbetorGetSystemDataResp.manufacturerName;
                            break;
                        case SolbetorGetSystemDataRspType.subdomainName:
                            subdomainName = solbetorGetSystemDataResp.subdomainName;
                            break;
                        case SolbetorGetSystemDataRspType.softwareVersion:
                            softwareVersion = solbetorGetSystemDataResp.softwareVersion;
                            break;
                        case SolbetorGetSystemDataRspType.ctiVersion:
                            ctiVersion = solbetorGetSystemDataResp.ctiVersion;
                            break;
                        case SolbetorGetSystemDataRspType.regionCode:
                            regionCode = solbetorGetSystemDataResp.regionCode;
                            break;
                        case SolbetorGetSystemDataRspType.systemTime:
                            systemTime = UniversalTypes.ToDateTime(solbetorGetSystemDataResp.systemTime);
                            break;
                        case SolbetorGetSystemDataRspType.numberOfMsgPort:
                            numberOfMsgPort = solbetorGetSystemDataResp.numberOfMsgPort;
                            break;
                        case SolbetorGetSystemDataRspType.psGroup:
                            if (solbetorPSGroupList == null) solbetorPSGroupList = solbetorGetSystemDataResp.SolbetorPSGroupList;
                            else solbetorPSGroupList.AddRange(solbetorGetSystemDataResp.SolbetorPSGroupList);
                            break;
                        case SolbetorGetSystemDataRspType.broadcastGroup:
                            if (solbetorBroadcastGroupList == null) solbetorBroadcastGroupList = solbetorGetSystemDataResp.SolbetorBroadcastGroupList;
                            else solbetorBroadcastGroupList.AddRange(solbetorGetSystemDataResp.SolbetorBroadcastGroupList);
                            break;
                        case SolbetorGetSystemDataRspType.pbxType:
                            pbxType = solbetorGetSystemDataResp.PbxType;
                            break;
                        case SolbetorGetSystemDataRspType.svm:
                            solbetorSvmList = solbetorGetSystemDataResp.SolbetorSvmList;
                            break;
                        case SolbetorGetSystemDataRspType.pbxNumber:
                            pbxNumber = solbetorGetSystemDataResp.PbxNumber;
                            break;
                        case SolbetorGetSystemDataRspType.cosSetting:
                            if (solbetorCosDataList == null) solbetorCosDataList = solbetorGetSystemDataResp.SolbetorCosDataList;
                            else solbetorCosDataList.AddRange(solbetorGetSystemDataResp.SolbetorCosDataList);
                            break;
                        case SolbetorGetSystemDataRspType.tenantSetting:
                            if (SolbetorTenantDataList == null) SolbetorTenantDataList = solbetorGetSystemDataResp.SolbetorTenantDataList;
                            else SolbetorTenantDataList.AddRange(solbetorGetSystemDataResp.SolbetorTenantDataList);
                            break;
                        case SolbetorGetSystemDataRspType.wakeUp:
                            // The per-device kinds fill properties of the eagerly created
                            // solbetorDeviceSysData instead of fields of their own.
                            solbetorDeviceSysData.WakeUpInfo = solbetorGetSystemDataResp.solbetorWakeUpInfo;
                            break;
                        case SolbetorGetSystemDataRspType.remoteLock:
                            solbetorDeviceSysData.RemoteStationLock = solbetorGetSystemDataResp.solbetorRemoteStationLock;
                            break;
                        case SolbetorGetSystemDataRspType.callLogLock:
                            solbetorDeviceSysData.CallLogLock = solbetorGetSystemDataResp.solbetorCallLogLock;
                            break;
                        case SolbetorGetSystemDataRspType.absentMessage:
                            solbetorDeviceSysData.AbsentMessage = solbetorGetSystemDataResp.solbetorAbsentMessage;
                            break;
                        case SolbetorGetSystemDataRspType.forwardDnd:
                            solbetorDeviceSysData.ForwardList = solbetorGetSystemDataResp.ForwardList;
                            break;
                        case SolbetorGetSystemDataRspType.cos:
                            solbetorDeviceSysData.cos = solbetorGetSystemDataResp.cos;
                            break;
                        case SolbetorGetSystemDataRspType.phoneProperty:
                            solbetorDeviceSysData.phoneProperty = solbetorGetSystemDataResp.solbetorPhoneProperty;
                            break;
                        case SolbetorGetSystemDataRspType.assocIncomGroup:
                            solbetorDeviceSysData.AssocIncomGroup = solbetorGetSystemDataResp.assocIncomGroup;
                            break;
                        case SolbetorGetSystemDataRspType.messageWaiting:
                            solbetorDeviceSysData.MessageWaitingList = solbetorGetSystemDataResp.MessageWaitingList;
                            break;
                        case SolbetorGetSystemDataRspType.assocExtGroup:
                            solbetorDeviceSysData.AssocExtGroup = solbetorGetSystemDataResp.AssocExtGroup;
                            break;
                        case SolbetorGetSystemDataRspType.vmGMembers:
                            // The member-list kinds adopt the first members object whole. Later
                            // segments append only their MemberList entries, so any other data
                            // those later objects carry is dropped.
                            if (solbetorVM_GroupMembers == null) solbetorVM_GroupMembers = solbetorGetSystemDataResp.solbetorVM_GroupMembers;
                            else solbetorVM_GroupMembers.MemberList.AddRange(solbetorGetSystemDataResp.solbetorVM_GroupMembers.MemberList);
                            break;
                        case SolbetorGetSystemDataRspType.extName:
                            extName = solbetorGetSystemDataResp.ExtName;
                            break;
                        case SolbetorGetSystemDataRspType.fcoKeyList:
                            if (fCoKeyInfoList == null) fCoKeyInfoList = solbetorGetSystemDataResp.FcoKeyInfoList;
                            else fCoKeyInfoList.AddRange(solbetorGetSystemDataResp.FcoKeyInfoList);
                            break;
                        case SolbetorGetSystemDataRspType.sxdpMaster:
                            sxdpMaster = solbetorGetSystemDataResp.sxdpMaster;
                            break;
                        case SolbetorGetSystemDataRspType.extGMembers:
                            if (solbetorExtGroupMembers == null) solbetorExtGroupMembers = solbetorGetSystemDataResp.solbetorExtGroupMembers;
                            else solbetorExtGroupMembers.MemberList.AddRange(solbetorGetSystemDataResp.solbetorExtGroupMembers.MemberList);
                            break;
                        case SolbetorGetSystemDataRspType.trkGMembers:
                            if (solbetorTrkGroupMembers == null) solbetorTrkGroupMembers = solbetorGetSystemDataResp.solbetorTrkGroupMembers;
                            else solbetorTrkGroupMembers.MemberList.AddRange(solbetorGetSystemDataResp.solbetorTrkGroupMembers.MemberList);
                            break;
                        case SolbetorGetSystemDataRspType.incomGMembers:
                            if (solbetorIncmGrpMembers == null) solbetorIncmGrpMembers = solbetorGetSystemDataResp.solbetorIncmGrpMembers;
                            else solbetorIncmGrpMembers.MemberList.AddRange(solbetorGetSystemDataResp.solbetorIncmGrpMembers.MemberList);
                            break;
                        case SolbetorGetSystemDataRspType.deviceList:
                            if (solbetorDeviceStateList == null) solbetorDeviceStateList = solbetorGetSystemDataResp.solbetorDeviceStateList;
                            else solbetorDeviceStateList.AddRange(solbetorGetSystemDataResp.solbetorDeviceStateList);
                            break;
                        case SolbetorGetSystemDataRspType.speedDial:
                            if (solbetorSpeedDial == null) solbetorSpeedDial = solbetorGetSystemDataResp.solbetorSpeedDial;
                            else solbetorSpeedDial.AddRange(solbetorGetSystemDataResp.solbetorSpeedDial);
                            break;
                        case SolbetorGetSystemDataRspType.broadcastGMembers:
                            if (solbetorBroadcastGroupMembers == null) solbetorBroadcastGroupMembers = solbetorGetSystemDataResp.solbetorBroadcastGroupMembers;
                            else solbetorBroadcastGroupMembers.MemberList.AddRange(solbetorGetSystemDataResp.solbetorBroadcastGroupMembers.MemberList);
                            break;
                        case SolbetorGetSystemDataRspType.guestCheckStatus:
                            if (solbetorRoomStatusList == null)
                            {
                                solbetorRoomStatusList = new SolbetorRoomStatusListEntry();
                            }
                            // After this assignment the field holds the latest segment's entry,
                            // whatever the null check above created.
                            solbetorRoomStatusList = solbetorGetSystemDataResp.solbetorRoomStatusListEntry;
                            break;
                        case SolbetorGetSystemDataRspType.umGroup:
                            if (solbetorUM_GroupList == null) solbetorUM_GroupList = solbetorGetSystemDataResp.SolbetorUM_GroupList;
                            else solbetorUM_GroupList.AddRange(solbetorGetSystemDataResp.SolbetorUM_GroupList);
                            break;
                        case SolbetorGetSystemDataRspType.umGMembers:
                            // Same merge rule as the other member kinds: keep the first object and
                            // append the MemberList entries of later ones.
                            if (solbetorUM_GrpMembers == null)
                            {
                                solbetorUM_GrpMembers = solbetorGetSystemDataResp.solbetorUmGroupMembers;
                            }
                            else solbetorUM_GrpMembers.MemberList.AddRange(solbetorGetSystemDataResp.solbetorUmGroupMembers.MemberList);
                            break;
                    }
                }
                // The last segment of this request ends the collection and removes the handler
                // from ch.Tick. A new delegate for the same method unsubscribes the one added in
                // Send, because delegates compare equal by target and method.
                if (solbetorLnkRpl.lastSegment)
                {
                    StopCollectingLinkedReplies();
                    ch.Tick -= new ActiveConnection.MessageHandler(LinkedReplyRecieved);
                }
            }
        }

        /// <summary>
        /// Returns true only for a linked reply whose cross-reference equals this request's under
        /// the == operator of the cross-reference type. LinkedReplyRecieved does its own matching
        /// on the string form.
        /// </summary>
        private bool IsNeededLinkedRelpy(ActiveConnection.Message message)
        {
            if (message is SolbetorSystemDataLinkedReply)
                if ((message as SolbetorSystemDataLinkedReply).serviceCrossRefID == serviceCrossRefID)
                    return true;
            return false;
        }




    }
}
