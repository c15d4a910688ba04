using System.Collections.Generic;
using System.Linq;
using System.Text;

using ASN1;
using ASN1.Tags;
using CSTAHandler.SolbetorSpecificPrivateData;
using CSTAHandler.Enums;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorServices
{
    /// <summary>
    /// Container-control escape service; subclasses fill SolbetorContainerControlDataArgs, and
    /// SetEscapeArgs wraps it in the containerControl tag.
    /// </summary>
    public class SolbetorContainerControlData : EscapeService
    {
        public enum SolbetorContainerControlDataTypes
        {
            getDeviceList = 1,
            result4LinkedReply = 2,
            linkedReply = 3,
            serviceChanged = 4,
            getActiveDevice = 5,
            activeDevice    = 6,
            setActiveDevice = 7,
            activeDeviceChanged = 8
        }

        public byte[] SolbetorContainerControlDataArgs;

        internal SolbetorContainerControlDataTypes solbetorSystemDataType;

        /// <summary>
        /// Initialise a container control data service request. This might be a check/request member list service, or
        /// a request from the VD to give the device list of a container or any of these request kid of container contronl
        /// services.
        /// </summary>
        internal SolbetorContainerControlData(ConnectionHandler ch) : base(ch)
        {
        }

        /// <summary>
        /// Populates the container data list service from a constructor of type getResult.
        /// </summary>
        /// <param name="tlvList"></param>
        internal override void Populate(List<TLV> tlvList)
        {
            base.Populate(tlvList);
            // The tag of the outer argument gives the subtype; argument then moves down to its
            // first child, so only one child is read.
            solbetorSystemDataType = (SolbetorContainerControlDataTypes)argument.Tag.TagValue;
            argument = argument.TLVList[0];
        }

        /// <summary>
        /// Factory method for the return service messages.
        /// </summary>
        /// <param name="tlvList"></param>
        /// <param name="ch"></param>
        /// <returns></returns>
        internal static Message Decode(List<TLV> tlvList, ConnectionHandler ch)
        {
            TLV tlv = tlvList[2];
            tlv = tlv.TLVList[0];
            // The subtype is read from the tag of the first child under tlvList[2].
            SolbetorContainerControlDataTypes code = (SolbetorContainerControlDataTypes)tlv.TLVList[0].Tag.TagValue;
            switch (code)
            {
                // Only linked replies are decoded fully; every other type gives an empty
                // SolbetorContainerControlData.
                case SolbetorContainerControlDataTypes.linkedReply: 
                    return new SolbetorContainerControlLinkedReply(tlvList, ch);
                default:
                    return new SolbetorContainerControlData(ch);
            }
        }

        public override string GetMessageDescription()
        {
             string details = string.Format(base.GetMessageDescription() + "\n Container Control Data:" + solbetorSystemDataType.ToString()
                                + DisplaySolbetorSysytemData()
                                );
             return details;
        }

        /// <summary>
        /// Subclasses add their own detail here; the base class adds nothing.
        /// </summary>
        internal virtual string DisplaySolbetorSysytemData()
        {
            return "";
        }

        /// <summary>
        /// Subclasses set SolbetorContainerControlDataArgs here; it has to be called before the request
        /// is encoded.
        /// </summary>
        internal virtual void SetContainerControlDataArgs()
        {
        }

        internal override void SetEscapeArgs()
        {
            // SolbetorContainerControlDataArgs must already be set, because this wraps whatever it
            // holds at that moment.
            EscapeArgList = new List<byte[]>() { UniversalTypes.EncodeTLV(SolbetorContainerControlDataArgs, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorPrivateServices.containerControl) };
        }
    }

    /// <summary>
    /// The class represent the linked reply to a Service for Container control data.
    /// </summary>
    public class SolbetorContainerControlLinkedReply : SolbetorContainerControlData
    {
        /// <summary>
        /// The service Cross Ref ID from the linked reply
        /// </summary>
        public ServiceCrossRefID serviceCrossRefID { get; private set; }        
        /// <summary>
        /// The segent ID of the linked reply (We are interested only in complete lists)
        /// </summary>
        public int segmentID { get; private set; }
        /// <summary>
        /// is this the last segment in the linked reply stream.
        /// </summary>
        public bool lastSegment { get; private set; }
        /// <summary>
        /// The container information - contains the moderators and the members of the contiainer
        /// </summary>
        public SolbetorContainerInfo containerInfo { get; private set; }
        /// <summary>
        /// The container members device list.
        /// </summary>
        public List<TLV> dataList { get; private set; }        

        internal SolbetorContainerControlLinkedReply(ConnectionHandler ch)
            : base(ch)
        {
        }

        internal SolbetorContainerControlLinkedReply(List<TLV> tlvList, ConnectionHandler ch)
            :base(ch)
        {
            // The children are read by position: cross reference, segment ID, last flag, then the
            // data list.
            Populate(tlvList);
            TLV tlv = argument;
            //decode the linked reply
            serviceCrossRefID = new ServiceCrossRefID(tlv.TLVList[0].Value);
            segmentID = UniversalTypes.FromByteArrayToInt(tlv.TLVList[1].Value);
            lastSegment = UniversalTypes.FromByteArrayToBool(tlv.TLVList[2]);
            // Each TLV in dataList is one container entry, which the requester turns into a
            // SolbetorContainerInfo.
            dataList = tlv.TLVList[3].TLVList;
        }

        /// <summary>
        /// Return this instance as as string.
        /// </summary>
        /// <returns></returns>
        internal sealed override string DisplaySolbetorSysytemData()
        {
            string details = string.Format(base.DisplaySolbetorSysytemData() + "\n Service CrossRefID:" + serviceCrossRefID.ServiceCrossRefHexChars + ";SegmentID:" + segmentID.ToString() + ";Last:" + lastSegment.ToString() + "\n"
                                            );
            return details;
        }
    }

    /// <summary>
    /// Reads the service cross reference from the first result to a container request; later linked
    /// replies are matched against it.
    /// </summary>
    internal class SolbetorContainerControlResult4Linked : Private
    {
        internal ServiceCrossRefID Decode(TLV argument)
        {
            TLV tlv = base.Decode(argument);
            // The cross reference sits two levels below the decoded private data.
            return new ServiceCrossRefID(tlv.TLVList[0].TLVList[0].Value);
        }        
    }

    /// <summary>
    /// The list of containers received from the server.
    /// </summary>
    public class SolbetorContainerInfoList
    {
        /// <summary>
        /// The container list received from the webserver.
        /// </summary>
        public List<SolbetorContainerInfo> containersList;
        private string displayString { get; set; }
        /// <summary>
        /// Constructor of SolbetorContainerInfoList class
        /// </summary>
        internal SolbetorContainerInfoList()
        {
            // containersList starts as a non-null list, so callers can Add to it without checking.
            if (containersList == null)
            {
                containersList = new List<SolbetorContainerInfo>();
            }
        }

        /// <summary>
        /// Return the list as a string.
        /// </summary>
        /// <returns></returns>
        internal string Display()
        {
            // displayString is never given a value in this class, so only the "Members:" heading
            // is printed.
            return string.Format("Members:\n" + displayString + "\n");
        }
    }

    /// <summary>
    /// Service sent to request the container list.
    /// </summary>
    public class SolbetorGetContainerConrolData : SolbetorContainerControlData
    {
        private byte[] Args;
        public ServiceCrossRefID serviceCrossRefID;
        public SolbetorContainerInfoList solbetorContainerInfoList { get; set; }
        public int activeDevice { get; set; }

        private string printSentMessage = "GetContainerControlData:";

        /// <summary>
        /// Generic method to retrieve container information for one conatiner.
        /// </summary>
        /// <param name="containerID">The container ID to retreive the information for.</param>
        /// <param name="ch"></param>
        public SolbetorGetContainerConrolData(int containerID, ConnectionHandler ch)
            : base(ch)
        {
            // Sets ch for Send, which subscribes to it.
            this.ch = ch;
            //Encode the container ID
            Args = UniversalTypes.EncodeInteger(containerID);
            //Wrap in Required Container Service Data of type getDeviceList
            Args = UniversalTypes.EncodeTLV(Args, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorContainerControlDataTypes.getDeviceList);            
             
            SetContainerControlDataArgs();
        }

        public SolbetorGetContainerConrolData(int containerID, bool actveDeviceGetSet, ConnectionHandler ch) :
            base(ch)
        {
            // When actveDeviceGetSet is true, Args stays null and no arguments are prepared.
            if (actveDeviceGetSet == false)
            {
                Args = UniversalTypes.EncodeInteger(containerID);
                //Wrap in Required Container Service Data of type getActiveDevice
                Args = UniversalTypes.EncodeTLV(Args, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorContainerControlDataTypes.getActiveDevice);            
             
                SetContainerControlDataArgs();
            }
        }

        internal override void getResult(Message message)
        {
            if (message is EscapeServiceResult)
                switch ((message as EscapeServiceResult).vSpecificData)
                {

                    case VendorSpecificPrivateData.solbetorContainerControl:
                        {
                            // The cross reference is only read when the result carries
                            // container-control data; otherwise it stays null.
                            if((message as EscapeServiceResult).containerControlData != SolbetorContainerSrvEvtTypes.Null)
                            {
                                // serviceCrossRefID has to be set before the linked replies
                                // arrive, because LinkedReplyRecieved compares against it.
                                serviceCrossRefID = new SolbetorContainerControlResult4Linked().Decode((message as Result).argument);
                            }
                            
                            base.getResult(message);
                        }
                        break;
                }

        }

        /// <summary>
        /// Extend the one way send method so that it receives the linkend replies from the WS.
        /// </summary>
        /// <returns></returns>
        public override bool Send()
        {
            // The handler is only subscribed after a successful send, so a failed send leaves no
            // listener behind.
            bool send = base.Send();
            if (send == true)
            {               
                ch.Tick += new MessageHandler(LinkedReplyRecieved);            
                StartCollectingLinkedReplies();
            }
            
            return send;
        }

        /// <summary>
        /// Additional information for this service, available only after the message has been sent.
        /// </summary>
        /// <returns>
        /// Return this instance as a string.
        /// </returns>
        public override string GetSentMessageDescription()
        {
            string details = string.Format(base.GetSentMessageDescription() + "\n " + printSentMessage);
            return details;
        }

        /// <summary>
        /// Return this instance as a string.
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            string details = string.Format(base.GetMessageDescription());
            if (serviceCrossRefID != null) details += string.Format("\n  Service CrossRefID:" + serviceCrossRefID.ServiceCrossRefHexChars);
            return details;
        }

        internal override void SetContainerControlDataArgs()
        {
            SolbetorContainerControlDataArgs = Args;
        }

        /// <summary>
        /// Event Handler to receive the LinkedReplies to this request.
        /// </summary>
        /// <param name="message"></param>
        private void LinkedReplyRecieved(Message message)
        {
            
            if (!(message is SolbetorContainerControlLinkedReply)) return;
            SolbetorContainerControlLinkedReply TEvent = message as SolbetorContainerControlLinkedReply;
            // Replies for other requests are skipped by comparing the cross-reference strings; if
            // the result gave no cross reference the reply is skipped.
            if (serviceCrossRefID == null) return;
            if (TEvent.serviceCrossRefID.ServiceCrossRefString == serviceCrossRefID.ServiceCrossRefString)
            {
                if (solbetorContainerInfoList == null)
                {
                    solbetorContainerInfoList = new SolbetorContainerInfoList();
                }

                // Segments build up in order of arrival; one list collects the containers from
                // every segment.
                if (TEvent.dataList != null)
                {
                    //populate the device list with the information from the event.
                    foreach (TLV containerTLV in TEvent.dataList)
                    {
                        solbetorContainerInfoList.containersList.Add(new SolbetorContainerInfo(containerTLV));
                    }

                }
            }
            // The last-segment flag is checked only for linked replies that belong to this
            // request.
            if ((message as SolbetorContainerControlLinkedReply).lastSegment == true
                && TEvent.serviceCrossRefID.ServiceCrossRefString == serviceCrossRefID.ServiceCrossRefString)
            {
                StopCollectingLinkedReplies();
                // This removes a new delegate instance; delegate equality matches on target and
                // method, so the handler that was added earlier is removed.
                ch.Tick -= new MessageHandler(LinkedReplyRecieved);
            }
           
        }

        /// <summary>
        /// Identify the return value that correspond to this invocation ID.
        /// This check is neede because a linked reply could arrive althoug the timeouts.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool IsNeededLinkedRelpy(Message message)
        {
            // Compares object references, not strings, so it is only true when both sides are the
            // very same instance.
            if (message is SolbetorContainerControlLinkedReply)
                if ((object)(message as SolbetorContainerControlLinkedReply).serviceCrossRefID == (object)serviceCrossRefID)
                    return true;
            return false;
        }
    }

    /// <summary>
    /// Serice to set the container control data.
    /// </summary>
    public class SolbetorSetContainerControlData
    {
        
    }

    internal class SolbetorCallBackInvokeSrv
    {

        /// <summary>
        /// Constructor used if we want to create this oject - not implemented
        /// </summary>
        public SolbetorCallBackInvokeSrv()
        {
        }
    }

    /// <summary>
    /// Call-control escape service; subclasses fill SolbetorCallControlArgs before SetEscapeArgs wraps
    /// it in the callControl tag.
    /// </summary>
    public class SolbetorCallControlSrv: EscapeService
    {
        public byte[] SolbetorCallControlArgs;



        public SolbetorCallControlSrv(ConnectionHandler ch)
            : base(ch)
        {
        }

        internal virtual void SetSolbetorCallControlArgs(ConnectionHandler ch)
        {
        }

        internal override void SetEscapeArgs()
        {
            EscapeArgList = new List<byte[]> { UniversalTypes.EncodeTLV(SolbetorCallControlArgs, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorPrivateServices.callControl) };
        }
    }

    internal class SolbetorDNDoverrideSrv
    {

        /// <summary>
        /// Constructor used if we want to create this oject - not implemented
        /// </summary>
        public SolbetorDNDoverrideSrv()
        {
        }
    }

    internal class SolbetorDoorOpenSrv
    {

        /// <summary>
        /// Constructor used if we want to create this oject - not implemented
        /// </summary>
        public SolbetorDoorOpenSrv()
        {
        }
    }

    public class SolbetorInteruptCallSrv: SolbetorCallControlSrv
    {

        public ConnectionID connection { get; private set; }

        public SolbetorInteruptCallSrv(ConnectionID _connection , ConnectionHandler ch)
            : base(ch)
        {
            // connection must be set before SetSolbetorCallControlArgs, which encodes it.
            connection = _connection;
            SetSolbetorCallControlArgs(ch);
        }

        internal override void SetSolbetorCallControlArgs(ConnectionHandler ch)
        {
            // The encoded connection is wrapped in the interuptCall tag.
            SolbetorCallControlArgs = UniversalTypes.EncodeTLV(connection.encodedByteArray, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorCallControlTypes.interuptCall);
        }

    }


    internal class SolbetorTempTollChangeSrv
    {

        /// <summary>
        /// Constructor used if we want to create this oject - not implemented
        /// </summary>
        public SolbetorTempTollChangeSrv()
        {
        }
    }

    internal class SolbetorTwoWayRecSrv
    {

        /// <summary>
        /// Constructor used if we want to create this oject - not implemented
        /// </summary>
        public SolbetorTwoWayRecSrv()
        {
        }
    }

    internal class SolbetorGetConfGroupAtendeesSrv
    {

        /// <summary>
        /// Constructor used if we want to create this oject - not implemented
        /// </summary>
        public SolbetorGetConfGroupAtendeesSrv()
        {
        }
    }

    /// <summary>
    /// Super class for conference group services
    /// </summary>
    public class SolbetorConfGroupSrv : EscapeService
    {
        /// <summary>
        /// Subclasses fill this in their constructors; SetEscapeArgs wraps it in the confControl
        /// tag.
        /// </summary>
        internal byte[] SolbetorConfGroupSrvEvtData;

        /// <summary>
        /// Default constructor
        /// </summary>
        internal SolbetorConfGroupSrv(ConnectionHandler ch) : base(ch)
        {
        }

        internal override void SetEscapeArgs()
        {
            EscapeArgList = new List<byte[]> { UniversalTypes.EncodeTLV(SolbetorConfGroupSrvEvtData, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorPrivateServices.confControl) };
        }
    }

    internal class SolbetorGetConfCgroupSrv
    {

        /// <summary>
        /// Constructor used if we want to create this oject - not implemented
        /// </summary>
        public SolbetorGetConfCgroupSrv()
        {
        }
    }

    internal class SolbetorGetConfGroupCallMode
    {

        /// <summary>
        /// Constructor used if we want to create this oject - not implemented
        /// </summary>
        public SolbetorGetConfGroupCallMode()
        {
        }
    }

    internal class SolbetorGetConfGroupMembersSrv
    {

        /// <summary>
        /// Constructor used if we want to create this oject - not implemented
        /// </summary>
        public SolbetorGetConfGroupMembersSrv()
        {
        }
    }

    internal class SolbetorSetConfGroupFlowStatusSrv
    {

        /// <summary>
        /// Constructor used if we want to create this oject - not implemented
        /// </summary>
        public SolbetorSetConfGroupFlowStatusSrv()
        {
        }
    }

    internal class SolbetorSetConfGroupMemberSrv
    {

        /// <summary>
        /// Constructor used if we want to create this oject - not implemented
        /// </summary>
        public SolbetorSetConfGroupMemberSrv()
        {
        }
    }

    internal class SolbetorSetConfGroupNameSrv
    {

        /// <summary>
        /// Constructor used if we want to create this oject - not implemented
        /// </summary>
        public SolbetorSetConfGroupNameSrv()
        {
        }
    }

    /// <summary>
    /// Service request to start the monitoring of a conference group.
    /// </summary>
    internal class SolbetorStartConfGroupMonitorSrv : SolbetorConfGroupSrv
    {

        /// <summary>
        /// Constructor used if we want to create this oject
        /// </summary>
        public SolbetorStartConfGroupMonitorSrv(DeviceObject deviceID, ConnectionHandler ch): base(ch)
        {
            // Inner tag 1 selects start-monitor, and the stop request uses 2; the server tells the
            // two apart by this tag.
            SolbetorConfGroupSrvEvtData = UniversalTypes.EncodeTLV(deviceID.ByteArray, TagClass.ContextSpecific, TagForm.Constructed, (int)1);            
        }
    }

    /// <summary>
    /// Service request to stop the monitoring of a conference group.
    /// </summary>
    internal class SolbetorStopConfGroupMonitorSrv : SolbetorConfGroupSrv
    {
        /// <summary>
        /// Constructor used if we want to create this oject
        /// </summary>
        public SolbetorStopConfGroupMonitorSrv(DeviceObject deviceID, ConnectionHandler ch): base(ch)
        {
            SolbetorConfGroupSrvEvtData = UniversalTypes.EncodeTLV(deviceID.ByteArray, TagClass.ContextSpecific, TagForm.Constructed, (int)2);            
        }
    }

    internal class SolbetorGetContainerDeviceListSrv : EscapeService
    {
        internal byte[] SolbetorRequiredServiceData;

        /// <summary>
        /// solbetorContControl is not used; the container ID is wrapped as a primitive getDeviceList
        /// field.
        /// </summary>
        public SolbetorGetContainerDeviceListSrv(int containerID, VendorSpecificPrivateData solbetorContControl, ConnectionHandler ch) : base(ch)
        {
            //Encode the container ID
            var containerIDByte = UniversalTypes.EncodeInteger(containerID);
            //Wrap in Required Container Service Data of type getDeviceList
            SolbetorRequiredServiceData = UniversalTypes.EncodeTLV(containerIDByte, TagClass.ContextSpecific, TagForm.Primitive, (int)SolbetorContainerControlData.SolbetorContainerControlDataTypes.getDeviceList);
        }

        internal override void SetEscapeArgs()
        {
            // The outer tag here is a literal 19 and not a named service constant.
            EscapeArgList = new List<byte[]> { UniversalTypes.EncodeTLV(SolbetorRequiredServiceData, TagClass.ContextSpecific, TagForm.Constructed, 19) };
        }
    }

    /// <summary>
    /// Get the container actyive device for a Solbetor provider.
    /// </summary>
    public class SolbetorGET_ContainerActiveDevice : SolbetorContainerControlData
    {
        private byte[] Args;
        internal byte[] SolbetorGetActiveDevice { get; private set; }
        public int activeDevice { get; private set; }
        public int containerNr { get; private set; }

        public SolbetorGET_ContainerActiveDevice(int containerID, ConnectionHandler ch)
            : base(ch)
        {
            // -1 marks that no active device has come back from the server yet.
            activeDevice = -1;
            containerNr = containerID;
            Args = UniversalTypes.EncodeInteger(containerID);
            // The container ID goes straight under the getActiveDevice tag, without a sequence.
            SetContainerControlDataArgs();
        }

        internal override void SetContainerControlDataArgs()
        {
            SolbetorContainerControlDataArgs = UniversalTypes.EncodeTLV(Args, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorContainerControlDataTypes.getActiveDevice);            
        }

        internal override void getResult(Message message)
        {
            // The active device is only read when the message is an EscapeServiceResult.
            if (message is EscapeServiceResult)
                this.activeDevice = (message as EscapeServiceResult).activeDevice;
 	        base.getResult(message);
        }

        public override string GetSentMessageDescription()
        {
            return string.Format(base.GetSentMessageDescription() + "\n Get Container Active Device:" + 
                                 "\n Container Nr: " + containerNr.ToString() +
                                 "\nActive Device: " + activeDevice.ToString()
                                 );
        }
    }

    /// <summary>
    /// Services to SET the container active device for the selected container.
    /// </summary>
    public class SolbetorSET_ContainerActiveDevice : SolbetorContainerControlData
    {
        private byte[] Args;
        internal byte[] SolbetorGetActiveDevice { get; private set; }
        public int activeDevice { get; private set; }
        public int containerID { get; private set; }

        public SolbetorSET_ContainerActiveDevice(int containerID, int activeDevice, ConnectionHandler ch)
                        : base(ch)
        {
            this.activeDevice = activeDevice;
            this.containerID = containerID;
            // The sequence order, container first and then device, is the order the request is
            // encoded in.
            Args = UniversalTypes.EncodeSequence(new List<byte[]>{
                                                            UniversalTypes.EncodeInteger((int)containerID),
                                                            UniversalTypes.EncodeInteger((int)activeDevice)});
            SetContainerControlDataArgs();
        }

        internal override void SetContainerControlDataArgs()
        {
            SolbetorContainerControlDataArgs = UniversalTypes.EncodeTLV(Args, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorContainerControlDataTypes.setActiveDevice);
        }

        internal override void getResult(Message message)
        {
            if (message is EscapeServiceResult)
            {
                // activeDevice is overwritten with the server's value, so after the result it
                // shows what the server reports.
                this.activeDevice = (message as EscapeServiceResult).activeDevice;
                base.getResult(message);
            }
        }

        public override string GetSentMessageDescription()
        {
            return string.Format(base.GetSentMessageDescription() + "\n Set Container Active Device:" + 
                                 "\n Container Nr: " + containerID.ToString() +
                                 "\nActive Device: " + activeDevice.ToString()
                                 );
        }
    }

    /// <summary>
    /// Service request to request set the room status for the selected deivce
    /// </summary>
    internal class SolbetorSetRoomStatusSrv : EscapeService
    {
        internal byte[] SolbetorRequiredServiceData;

        public SolbetorSetRoomStatusSrv(DeviceObject deviceID, SolbetorHotelSrvTypes status, ConnectionHandler ch)
            : base(ch)
        {
            // The device number is sent as ASCII bytes in a primitive hotelingStatus field.
            var deviceIDstr = System.Text.Encoding.ASCII.GetBytes(deviceID.Number);
            //Wrap in the hoteling status request type
            deviceIDstr = UniversalTypes.EncodeTLV(deviceIDstr, TagClass.ContextSpecific, TagForm.Primitive, (int)PrivateServiceRequest.hotelingStatus);
            //Wrap in the requested room status
            SolbetorRequiredServiceData = UniversalTypes.EncodeTLV(deviceIDstr, TagClass.ContextSpecific, TagForm.Constructed, (int)status);
        }

        internal override void SetEscapeArgs()
        {
            EscapeArgList = new List<byte[]> { UniversalTypes.EncodeTLV(SolbetorRequiredServiceData, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorPrivateServices.hotelSrv) };
        }
    }

    internal class SolbetorGetLocationStatusSrv
    {

        /// <summary>
        /// Constructor used if we want to create this oject - not implemented
        /// </summary>
        public SolbetorGetLocationStatusSrv()
        {
        }
    }

    /// <summary>
    /// Service request to start a Post Dial Feature
    /// </summary>
    public class SolbetorPDFStart : SolbetorPDF_Control
    {
        private byte[] Args;
        /// <summary>
        /// Constructor used if we want to create this oject
        /// </summary>
        public SolbetorPDFStart(DeviceObject deviceID, ConnectionHandler ch)
            : base(ch)
        {
            // Start wraps the device in a one-item sequence, but stop sends the device bytes bare.
            Args = UniversalTypes.EncodeSequence(new List<byte[]>{ deviceID.ByteArray
                                                            });
            SetSolbetorResourceControlArgs();
        }

        internal override void SetSolbetorResourceControlArgs()
        {
            // SolbetorPDF_ControlArgs must be set before SetEscapeArgs, which wraps it in the pCFContrl
            // tag.
            SolbetorPDF_ControlArgs = UniversalTypes.EncodeTLV(Args, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorPDF_ControlTypes.startPDF);            
        }
    }

    /// <summary>
    /// Service request to stop a Post Dial Feature
    /// </summary>
    public class SolbetorPDFStop : SolbetorPDF_Control
    {
        private byte[] Args;
        /// <summary>
        /// Constructor used if we want to create this oject
        /// </summary>
        public SolbetorPDFStop(DeviceObject deviceID, ConnectionHandler ch)
            : base(ch)
        {
            Args = deviceID.ByteArray;
            SetSolbetorResourceControlArgs();
        }

        internal override void SetSolbetorResourceControlArgs()
        {
            SolbetorPDF_ControlArgs = UniversalTypes.EncodeTLV(Args, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorPDF_ControlTypes.stopPDF);            
        }
    }

    /// <summary>
    /// Post-dial feature escape service; subclasses fill SolbetorPDF_ControlArgs.
    /// </summary>
    public class SolbetorPDF_Control : EscapeService
    {
        public byte[] SolbetorPDF_ControlArgs;
        
        internal SolbetorPDF_Control(ConnectionHandler ch) : base(ch)
        {
        }

        internal virtual void SetSolbetorResourceControlArgs()
        {
        }

        internal override void SetEscapeArgs()
        {
            EscapeArgList = new List<byte[]> { UniversalTypes.EncodeTLV(SolbetorPDF_ControlArgs, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorPrivateServices.pCFContrl) };
        }
    }

    /// <summary>
    /// Service to enable the routing of an announcement to an audiopath associated with a call to the
    /// device referenced in the cross-reference ID. The server will selct an audiopath and play an 
    /// predefined announcement.
    /// </summary>
    public class SolbetorOgmStartSrv : SolbetorResourceControlSrv
    {
        private byte[] Args;
        /// <summary>
        /// ConnectionId to the device to play the OG message
        /// </summary>
        public ConnectionID connection { get; private set; }

        /// <summary>
        /// OG message to be played
        /// </summary>
        public int OgmID { get; private set; }

        public SolbetorOgmStartSrv(ConnectionID connection, int ogmID, ConnectionHandler ch)
            :base(ch)
        {
            this.connection = connection;
            this.OgmID = ogmID;

            //Construct the args to be passed to the server.
            Args = UniversalTypes.EncodeSequence(new List<byte[]>{
                                                            connection.encodedByteArray,
                                                            UniversalTypes.EncodeInteger(OgmID)
                                                            });

            SetSolbetorResourceControlArgs();
        }

        internal override void SetSolbetorResourceControlArgs()
        {
            SolbetorResourceControlArgs = UniversalTypes.EncodeTLV(Args, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorResourceControlTypes.startOG);            
        }
    }

    /// <summary>
    /// Service to end the playing of an audio message, set up using the startOG service request.
    /// </summary>
    public class SolbetorOgmStopSrv : SolbetorResourceControlSrv
    {
        private byte[] Args;
        /// <summary>
        /// ConnectionId to the device playing the OGmessage
        /// </summary>
        public ConnectionID connection { get; private set; }

        public SolbetorOgmStopSrv(ConnectionID connection, ConnectionHandler ch)
            : base(ch)
        {
            this.connection = connection;

            //Construct the args to be passed to the server.
            Args = connection.encodedByteArray;

            SetSolbetorResourceControlArgs();
        }

        internal override void SetSolbetorResourceControlArgs()
        {
            SolbetorResourceControlArgs = UniversalTypes.EncodeTLV(Args, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorResourceControlTypes.stopOG);
        }
    }

    /// <summary>
    /// Base class for resource control services.
    /// </summary>
    public class SolbetorResourceControlSrv: EscapeService
    {
        /// <summary>
        /// Subclasses fill this in their constructors; SetEscapeArgs wraps it in the
        /// resourceControl tag.
        /// </summary>
        public byte[] SolbetorResourceControlArgs;
        public SolbetorResourceControlSrv(ConnectionHandler ch)
            : base(ch)
        {
        }


        internal virtual void SetSolbetorResourceControlArgs()
        {
        }

        internal override void SetEscapeArgs()
        {
            EscapeArgList = new List<byte[]> { UniversalTypes.EncodeTLV(SolbetorResourceControlArgs, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorPrivateServices.resourceControl) };
        }
    }

    /// <summary>
    /// Hols all device options of the additional modifier option_device. In future more options must be introduced to this class.
    /// All options are strings made of 1/0 - for protocol passing. For creation infomation about intial device data use the
    /// Solbetor_deviceStandartInfo class.
    /// </summary>
    public class Solbetor_deviceStandartInfo
    {
        /// <summary>
        /// Indicates if the wake up information is associated with this device.
        /// </summary>
        public string wakeUp = "0000000001";
        /// <summary>
        /// Indicates if the remote station lock feature is associated with this device.
        /// </summary>
        public string remoteStationLock = "0000000010";
        /// <summary>
        /// Indicates if the call log lock is associated with this device.
        /// </summary>
        public string callLogLock = "0000000100";
        /// <summary>
        /// Indicates if the absent message is forwarded with this device.
        /// </summary>
        public string absentMessage = "0000001000";
        /// <summary>
        /// Indicates if the forward Do Not Disturb is associated with this device.
        /// </summary>
        public string forwardDnd = "0000010000";
        /// <summary>
        /// Indicates if the class of service is associated with this device.
        /// </summary>
        public string cos = "0000100000";
        /// <summary>
        /// Indicates if the phone property is associated with this device.
        /// </summary>
        public string phoneProperty = "0001000000";
        /// <summary>
        /// Indicates if thesssociated incoming group is associated with this device.
        /// </summary>
        public string assocIncomGroup = "0010000000";
        /// <summary>
        /// Indicates if the message waiting is associated with this device.
        /// </summary>
        public string messageWaiting = "0100000000";
        /// <summary>
        /// Indicates if the associated extension group is associated with this device.
        /// </summary>
        public string assocExtGroup = "1000000000";
        /// <summary>
        /// All of the options above.
        /// </summary>
        public static string standardInfo = "1111111111";
    }

    internal class SolbetorSetProgramingEventSrv : EscapeService
    {
        internal byte[] SolbetorRequiredServiceData;

        public SolbetorSetProgramingEventSrv(bool onOff, ConnectionHandler ch)
            : base(ch)
        {
            // The on/off flag is encoded as a boolean inside a featureProg tag, then wrapped in
            // systemProgSrv.
            SolbetorRequiredServiceData = UniversalTypes.EncodeTLV(UniversalTypes.EncodeBool(onOff), TagClass.ContextSpecific, TagForm.Constructed, (int)PrivateServiceRequest.featureProg);
        }

        internal override void SetEscapeArgs()
        {
            EscapeArgList = new List<byte[]> { UniversalTypes.EncodeTLV(SolbetorRequiredServiceData, TagClass.ContextSpecific, TagForm.Constructed, (int)SolbetorPrivateServices.systemProgSrv) };
        }
    }
}
