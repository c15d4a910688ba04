/*
 * Turns decoded TLV trees from the PBX link into typed message objects, and tracks outgoing
 * requests until their answer arrives. Invoke.Decode switches on the opcode in the second element.
 * Opcode 21 goes to CSTAEventReportArgument.Decode, which reads the context tag of the
 * event-specific CHOICE and hands off to one of five selectors, each picking a concrete event
 * class by the next nested tag. FailedEvent and HeldEvent call Populate, which fills InvokeID,
 * opcode and argument through Invoke.Populate and then narrows argument to the event's own field
 * list. For requests, EncodeInvoke stamps a fresh InvokeID, and Reply subscribes getResult to the
 * handler's Tick event and blocks on an AutoResetEvent until Validates or getResult signals it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSTAHandler.Enums;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// Base for decoded event reports: holds the monitor cross reference and event class, and its
    /// Decode picks the concrete event type. An instance of this class itself is returned only for
    /// event classes that Decode does not recognise.
    /// </summary>
    public class CSTAEventReportArgument : Invoke
    {
        /// <summary>
        /// The Monitor cross reference identifier
        /// </summary>
        public MonitorCrossRefID MonitorCrossRefID;
        /// <summary>
        /// The particular event within it's event class
        /// </summary>
        public EventSpecificInfo eventSpecificInfo;

        /// <summary>
        /// Leaves every decoded field unset; Invoke.Decode builds one of these only to call Decode
        /// on it.
        /// </summary>
        internal CSTAEventReportArgument(ConnectionHandler _ch)
            :base(_ch)
        {
            ch = _ch;
        }
        /// <summary>
        /// Builds the message for CSTA Request, call override method with the list of objects
        /// populated in <paramref name="tlvList"/>
        /// </summary>
        /// <param name="tlvList">list of objects with all the data in the message</param>
        internal CSTAEventReportArgument(List<TLV> tlvList, ConnectionHandler _ch)
            : base(_ch)
        {
            ch = _ch;
            // Populate runs here as the override below, so the cross reference, event class and
            // narrowed argument are all set before the constructor returns.
            Populate(tlvList);
        }

        /// <summary>
        /// Method that extracts the necessary data to build the CSTARequest class.
        /// </summary>
        /// <param name="tlvList">list of objects with all the data of the message</param>
        internal override void Populate(List<TLV> tlvList)
        {
            // Sets argument to tlvList[2], the event report sequence, which the next two lines
            // read before it is replaced.
            base.Populate(tlvList);
            // The first child holds the raw cross reference bytes; for bytes {0,0,1,5}
            // MonitorCrossRefString becomes "0 0 1 5".
            MonitorCrossRefID = new MonitorCrossRefID( argument.TLVList[0].Value);//0 universal: Octet string value of MonitorCrossRefId
            // The context tag number of the second child, not its content, gives the event class.
            eventSpecificInfo =(EventSpecificInfo)((Tag)argument.TLVList[1].Tag).TagValue;//1 Context: CHOICE, tag = TagValue of the Event in the CHOICE
            // Narrows argument to the specific event element, so derived constructors iterate that
            // event's fields. This must come last, because the two lines above read the wider
            // argument, and a second Populate call on the same object would read the wrong level.
            argument = argument.TLVList[1].TLVList[0];
        }
        /// <summary>
        /// Expects the top-level list in the order invoke ID, opcode, event report. A recognised
        /// class with an unrecognised event yields null from its selector, while an unrecognised
        /// class yields a generic event report.
        /// </summary>
        internal Message Decode(List<TLV> tlvList, ConnectionHandler ch)
        {
            TLV eventReport = (TLV)tlvList[2];
            EventSpecificInfo tag = (EventSpecificInfo)((Tag)((TLV)eventReport.TLVList[1]).Tag).TagValue;
            Message eventMessage = null;
            switch (tag)
            {
                case EventSpecificInfo.callControlEvents:
                    eventMessage = GetCallControlEvent(tlvList);
                    break;
                case EventSpecificInfo.logicalDeviceFeatureEvents:
                    eventMessage = GetLogicalDeviceFeatureEvent(tlvList);
                    break;
                case EventSpecificInfo.deviceMaintenanceEvents:
                    eventMessage = GetDeviceMaintenanceEvents(tlvList);
                    break;
                case EventSpecificInfo.physicalDeviceFeatureEvents:
                    eventMessage = GetPhysicalDeviceFeatureEvent(tlvList);
                    break;
                case EventSpecificInfo.vendorSpecEvents:
                    eventMessage = GetVendorSpecEvent(tlvList);
                    break;
                default:
                    // Falls back to the generic report so the caller still gets the cross
                    // reference and the raw event class.
                    return new CSTAEventReportArgument(tlvList, ch);
            }
            return eventMessage;
        }

        /// <summary>
        /// Walks three levels below the CHOICE to find the vendor data kind. For system data and
        /// container control it reads one level deeper for the subtype. Returns null for lock
        /// system data, for subtypes or container kinds not listed, and for vendor kinds that match
        /// no case.
        /// </summary>
        private Message GetVendorSpecEvent(List<TLV> tlvList)
        {
            TLV eventReport = tlvList[2];
            VendorSpecificPrivateData vendorSpecType = (VendorSpecificPrivateData)eventReport.TLVList[1].TLVList[0].TLVList[0].Tag.TagValue; //Tag of 0x01, Switching Vendor specific private data
            switch (vendorSpecType)
            {
                case VendorSpecificPrivateData.solbetorSystemData:
                    // The subtype is the tag of the first child of the element whose tag gave the
                    // vendor kind.
                    VendorSpecificPrivateDataSubtypes subtype = (VendorSpecificPrivateDataSubtypes)eventReport.TLVList[1].TLVList[0].TLVList[0].TLVList[0].Tag.TagValue;
                    switch (subtype)
                    {

                        case VendorSpecificPrivateDataSubtypes.systemDataChanged:
                            SolbetorSpecificPrivateData.SolbetorEvents.SolbetorAnyDataChangedEvent dataChangedEvent = new SolbetorSpecificPrivateData.SolbetorEvents.SolbetorAnyDataChangedEvent(tlvList, ch);
                            // The value returned is whatever the instance's Decode produces, not
                            // the constructed object itself.
                            return dataChangedEvent.Decode(tlvList, ch);
                        case VendorSpecificPrivateDataSubtypes.systemDataStatus:
                            return new SolbetorSpecificPrivateData.SolbetorEvents.SolbetorSystemDataStatusEvt(tlvList, ch);
                        case VendorSpecificPrivateDataSubtypes.dataRevisionRecord:
                            return new SolbetorSpecificPrivateData.SolbetorEvents.SolbetorSystemDataRevisionEntity(tlvList, ch);
                        case VendorSpecificPrivateDataSubtypes.lockSystemData:
                            // Lock system data gives the same null result as an unknown subtype.
                            return  null;
                        default:
                            return null;
                    }


                case VendorSpecificPrivateData.solbetorHotelControl:
                    return new SolbetorSpecificPrivateData.SolbetorEvents.SolbetorRoomStatusEvt(tlvList, ch);

                case VendorSpecificPrivateData.solbetorPrivateEvent:
                    SolbetorSpecificPrivateData.SolbetorEvents.SolbetorPrivateEvent privateEvent = new SolbetorSpecificPrivateData.SolbetorEvents.SolbetorPrivateEvent(tlvList, ch);
                    return SolbetorSpecificPrivateData.SolbetorEvents.SolbetorPrivateEvent.Decode(tlvList, ch);
                case VendorSpecificPrivateData.solbetorContainerControl:
                    // The container event kind is read at the same depth as the subtype in the
                    // solbetorSystemData case.
                    SolbetorSpecificPrivateData.SolbetorServices.SolbetorContainerSrvEvtTypes containerEvt = (SolbetorSpecificPrivateData.SolbetorServices.SolbetorContainerSrvEvtTypes)(((Tag)((TLV)eventReport.TLVList[1].TLVList[0].TLVList[0]).TLVList[0].Tag).TagValue);
                    // Only two container event kinds map to classes; any other kind returns null.
                    if (containerEvt == SolbetorSpecificPrivateData.SolbetorServices.SolbetorContainerSrvEvtTypes.activeDeviceChanged)
                    {
                        return new SolbetorSpecificPrivateData.SolbetorEvents.SolbetorActiveDeviceChangedEvt(tlvList, ch);
                    }
                    else if (containerEvt == SolbetorSpecificPrivateData.SolbetorServices.SolbetorContainerSrvEvtTypes.serviceChanged)
                    {
                        return new SolbetorSpecificPrivateData.SolbetorEvents.SolbetorContainerServiceChangedEntity(tlvList, ch);
                    }
                    else
                        return null;
                case VendorSpecificPrivateData.solbetorDeviceStatus:
                    return new SolbetorSpecificPrivateData.SolbetorEvents.SolbetorContainerStatusEntity(tlvList, ch);
            }
            // Reached when the vendor kind matches none of the cases above.
            return null;
        }

        /// <summary>
        /// Picks the event by the tag of the first element inside the CHOICE. Only back-in-service
        /// and out-of-service are mapped; any other tag returns null.
        /// </summary>
        private Message GetDeviceMaintenanceEvents(List<TLV> tlvList)
        {
            TLV eventReport = (TLV)tlvList[2];
            DeviceMaintenanceEvents tag = (DeviceMaintenanceEvents)eventReport.TLVList[1].TLVList[0].Tag.TagValue; //Tag of 0xaa the message identifier as per table 5.3
            switch (tag)
            {
                case DeviceMaintenanceEvents.backInService:
                    return new BackInServiceEvent(tlvList, ch);
                case DeviceMaintenanceEvents.outOfService:
                    return new OutOfServiceEvent(tlvList, ch);
                default:
                    return null;

            }
        }

        /// <summary>
        /// Same tag walk as the device maintenance selector. It maps five physical device events,
        /// and any other tag returns null.
        /// </summary>
        private Message GetPhysicalDeviceFeatureEvent(List<TLV> tlvList)
        {
            TLV eventReport = (TLV)tlvList[2];
            PhysicalDeviceFeatureEvents tag = (PhysicalDeviceFeatureEvents)eventReport.TLVList[1].TLVList[0].Tag.TagValue; //Tag of 0xaa the message identifier as per table 5.3
            switch (tag)
            {
                case PhysicalDeviceFeatureEvents.buttonPress:
                    return new ButtonPressEvent(tlvList, ch);
                case PhysicalDeviceFeatureEvents.messageWaiting:
                    return new MessageWaitingEvent(tlvList, ch);
                case PhysicalDeviceFeatureEvents.microphoneMute:
                    return new MicrophoneMuteEvent(tlvList, ch);
                case PhysicalDeviceFeatureEvents.speakerVolume:
                    return new SpeakerVolumeEvent(tlvList, ch);
                case PhysicalDeviceFeatureEvents.ringerStatus:
                    return new RingerStatusEvent(tlvList, ch);
                default:
                    return null;

            }
        }

        /// <summary>
        /// Same tag walk as the other selectors. It maps eleven logical device events, from agent
        /// states to forwarding, and any other tag returns null.
        /// </summary>
        private Message GetLogicalDeviceFeatureEvent(List<TLV> tlvList)
        {
            TLV eventReport = tlvList[2];
            LogicalDeviceFeatureEvents tag = (LogicalDeviceFeatureEvents)eventReport.TLVList[1].TLVList[0].Tag.TagValue; //Tag of 0xaa the message identifier as per table 5.3
            switch (tag)
            {
                case LogicalDeviceFeatureEvents.agentBusy:
                    return new AgentBusyEvent(tlvList, ch);
                case LogicalDeviceFeatureEvents.agentReady:
                    return new AgentReadyEvent(tlvList, ch);
                case LogicalDeviceFeatureEvents.agentLoggedOff:
                    return new AgentLoggedOffEvent(tlvList, ch);
                case LogicalDeviceFeatureEvents.agentLoggedOn:
                    return new AgentLoggedOnEvent(tlvList, ch);
                case LogicalDeviceFeatureEvents.agentNotReady:
                    return new AgentNotReadyEvent(tlvList, ch);
                case LogicalDeviceFeatureEvents.agentWorkingAfterCall:
                    return new AgentWorkingAfterCallEvent(tlvList, ch);
                case LogicalDeviceFeatureEvents.autoAnswer:
                    return new AutoAnswerEvent(tlvList, ch);
                case LogicalDeviceFeatureEvents.autoWorkMode:
                    return new AutoWorkModeEvent(tlvList, ch);
                case LogicalDeviceFeatureEvents.callBack:
                    return new CallBackEvent(tlvList, ch);
                case LogicalDeviceFeatureEvents.callBackMessage:
                    return new CallBackMessageEvent(tlvList, ch);
                case LogicalDeviceFeatureEvents.forwarding:
                    return new ForwardingEvent(tlvList, ch);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same tag walk as the other selectors. It maps thirteen call control events, and a tag
        /// not listed returns null rather than a generic report.
        /// </summary>
        private Message GetCallControlEvent(List<TLV> tlvList)
        {
            TLV eventReport = tlvList[2]; //3 Universal: SEQUENCE of event report
            CallControlEvents tag = (CallControlEvents)eventReport.TLVList[1].TLVList[0].Tag.TagValue; //Tag of 0xaa the message identifier as per table 5.3
            switch (tag)
            {
                case CallControlEvents.serviceInitiated:
                    return new ServiceInitiatedEvent(tlvList, ch);
                case CallControlEvents.connectionCleared:
                    return new ConnectionClearedEvent(tlvList, ch);
                case CallControlEvents.delivered:
                    return new DeliveredEvent(tlvList, ch);
                case CallControlEvents.diverted:
                    return new DivertedEvent(tlvList, ch);
                case CallControlEvents.conferenced:
                    return new ConferencedEvent(tlvList, ch);
                case CallControlEvents.established:
                    return new EstablishedEvent(tlvList, ch);
                case CallControlEvents.failed:
                    return new FailedEvent(tlvList, ch);
                case CallControlEvents.held:
                    return new HeldEvent(tlvList, ch);
                case CallControlEvents.networkReached:
                    return new NetworkReachedEvent(tlvList, ch);
                case CallControlEvents.originated:
                    return new OriginatedEvent(tlvList, ch);
                case CallControlEvents.queued:
                    return new QueuedEvent(tlvList, ch);
                case CallControlEvents.retrieved:
                    return new RetrievedEvent(tlvList, ch);
                case CallControlEvents.transferred:
                    return new TransferredEvent(tlvList, ch);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Extends the base text with the cross reference string and the enum name of the event
        /// class set by Populate.
        /// </summary>
        public override string GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription() + " \n MonitorCrossRefID:" + MonitorCrossRefID.MonitorCrossRefString + "; CSTA Event Report:" + this.eventSpecificInfo, new object[0]);
        }

        /// <summary>
        /// This methods creates a objects copy.
        /// Use when you need to save pointers to an event object.
        /// </summary>
        /// <returns></returns>
        public object Copy()
        {

            // MemberwiseClone is shallow: the copy shares the cross reference, argument, handler
            // and wait handle objects with the original, and only the field slots themselves are
            // duplicated.
            CSTAEventReportArgument obj = (CSTAEventReportArgument)this.MemberwiseClone();
            return obj;
        }
    }

    /// <summary>
    /// Decodes a failure answer laid out as invoke ID, opcode, failure CHOICE. The CHOICE tag gives
    /// the category and its value gives the code within that category.
    /// </summary>
    class Error : Message
    {
        public int InvokeID { get; protected set; }
        public int opcode;
        public UniversalFailure universalFailure;
        public string error;

        internal Error(List<TLV> tlvList)
        {
            InvokeID = UniversalTypes.FromByteArrayToInt(tlvList[0].Value);
            opcode = UniversalTypes.FromByteArrayToInt(tlvList[1].Value);
            // The category comes from the tag number of the third element, not from its content.
            universalFailure = (UniversalFailure)((Tag)tlvList[2].Tag).TagValue;
            // The code inside the category; the switch below decides which enum names it.
            int result = UniversalTypes.FromEnumToInt(tlvList[2].Value);
            // The same integer means different things per category. For example, code 3 under
            // SecurityErrors is named from SecurityErrors. If that enum has no member 3, ToString
            // yields the digits "3".
            switch (universalFailure)
            {
                case UniversalFailure.OperationErrors:
                    error = ((OperationError)result).ToString();
                    break;
                case UniversalFailure.SecurityErrors:
                    error = ((SecurityErrors)result).ToString();
                    break;
                case UniversalFailure.StateIncompatibilityErrors:
                    error = ((StateIncompatibilityErrors)result).ToString();
                    break;
                case UniversalFailure.SystemResourceAvailabilityErrors:
                    error = ((SystemResourceAvailabilityErrors)result).ToString();
                    break;
                case UniversalFailure.SubscribedResourceAvailabilityErrors:
                    error = ((SubscribedResourceAvailabilityErrors)result).ToString();
                    break;
                case UniversalFailure.PerformanceManagementErrors:
                    error = ((PerformanceManagementErrors)result).ToString();
                    break;
                case UniversalFailure.PrivateDataInfoErrors:
                    error = ((PrivateDataInfoErrors)result).ToString();
                    break;
                // Unspecified and unknown categories leave error null, so the description ends
                // with an empty error message.
                case UniversalFailure.UnspecifiedErrors:
                    error = null;
                    break;
                default:
                    error = null;
                    break;
            }
        }

        public override string GetMessageDescription()
        {
            // Invoke.Validates matches InvokeID against the pending request and forwards
            // universalFailure and error through GenerateError.
            return String.Format(base.GetMessageDescription() + "\n Error: InvokeID:" + InvokeID.ToString() + ";opcode:" + opcode.ToString() + ";Error type:" + universalFailure.ToString() + " Error message:" + error, new object[0]);
        }
    }

    /// <summary>
    /// Wraps a single cause code taken from a TLV.
    /// </summary>
    public class EventCause
    {
        public EventCauses Cause { get; private set; }
        internal EventCause(TLV tlv)
        {
            // Uses only the first value byte. Value {0x16} becomes EventCauses member 22, any
            // further bytes are ignored, and an empty value throws IndexOutOfRangeException.
            Cause = (EventCauses)tlv.Value[0];
        }
    }

    /// <summary>
    /// Failed call event: the failed connection, the failing device and optional related devices,
    /// state and cause.
    /// </summary>
    public class FailedEvent : CSTAEventReportArgument
    {
        public ConnectionID failedConnection { get; private set; }
        public DeviceObject failingDevice { get; private set; }
        public DeviceObject CallingDevice { get; private set; }
        public DeviceObject CalledDevice { get; private set; }
        public DeviceObject lastRedirectionDevice { get; private set; }
        public DeviceObject networkCallingDevice { get; private set; }
        public DeviceObject networkCalledDevice { get; private set; }
        public DeviceObject associatedCallingDevice { get; private set; }
        public DeviceObject associatedCalledDevice { get; private set; }
        public LocalConnectionState localConnectionState { get; private set; }
        public EventCause eventCause { get; private set; }

        /// <summary>
        /// After Populate, each child's context tag picks the property to fill. Unlisted tags such
        /// as 9, 12 and 13 are skipped, and a repeated tag overwrites the earlier value.
        /// </summary>
        internal FailedEvent(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);
            foreach (TLV innerTlv in argument.TLVList)
            {
                switch (innerTlv.Tag.TagValue)
                {
                    case 1:
                        CallingDevice = new DeviceObject(innerTlv, false);
                        break;
                    case 2:
                        CalledDevice = new DeviceObject(innerTlv,false);
                        break;
                    case 3:
                        failingDevice = new DeviceObject(innerTlv,false);
                        break;
                    case 4:
                        lastRedirectionDevice = new DeviceObject(innerTlv, false);
                        break;
                    case 5:
                        associatedCallingDevice = new DeviceObject(innerTlv, false);
                        break;
                    case 6:
                        associatedCalledDevice = new DeviceObject(innerTlv, false);
                        break;
                    case 7:
                        networkCallingDevice = new DeviceObject(innerTlv, false);
                        break;
                    case 8:
                        networkCalledDevice = new DeviceObject(innerTlv, false);
                        break;
                    case 11:
                        // Builds the connection from the first child's first element rather than
                        // from innerTlv, so the connection ID has to be the first field of the
                        // event.
                        failedConnection = new ConnectionID(argument.TLVList[0].TLVList[0]);
                        break;

                    case 14:
                        // Takes the state from the first byte of the value, as
                        // LocalConnectionState does below.
                        localConnectionState = new LocalConnectionState(innerTlv);
                        break;
                    case 10:
                        eventCause = new EventCause(innerTlv);
                        break;

                }
            }
        }

        /// <summary>
        /// Devices not present in the event are left out of the text.
        /// </summary>
        public override string GetMessageDescription()
        {
            // This assumes the connection, failing device and cause were all present, and
            // throws if any of them is null.
            String s = String.Format(base.GetMessageDescription() + "\n Failed Event:(" + argument.TLVList.Count.ToString() +
                                ")\n      Failed ConnectionID: CallID:" + failedConnection.CallID.CallIDString +
                                ", Local device: " + failedConnection.LocalDeviceID.Number +
                                "\n      Failing Device: " + failingDevice.Number, new object[0]);
            if (CallingDevice != null)
                s += String.Format("\n      Calling Device:" + CallingDevice.Number, new object[0]);
            if (CalledDevice != null)
                s += String.Format("\n      Called Device:" + CalledDevice.Number, new object[0]);
            if (lastRedirectionDevice != null)
                s += String.Format("\n      Last Redirecion Device:" + lastRedirectionDevice.Number, new object[0]);
            // With no state decoded, the null-conditional gives null and the label is printed with
            // nothing after it.
            s += String.Format("\n      Local Connection State: " + localConnectionState?.State.ToString(), new object[0]);
            s += String.Format("\n      Event Cause:" + eventCause.Cause.ToString(), new object[0]);
            if (associatedCallingDevice != null)
                s += String.Format("\n      Associated Calling Device:" + associatedCallingDevice.Number, new object[0]);
            if (associatedCalledDevice != null)
                s += String.Format("\n      Associated Called Device:" + associatedCalledDevice.Number, new object[0]);
            if (networkCallingDevice != null)
                s += String.Format("\n      Network Calling Device:" + networkCallingDevice.Number, new object[0]);
            if (networkCalledDevice != null)
                s += String.Format("\n      Network Called Device:" + networkCalledDevice.Number, new object[0]);
        
            return s;
        
        }

        /// <summary>
        /// This methods creates a objects copy.
        /// Use when you need to save pointers to an event object.
        /// </summary>
        /// <returns></returns>
        public object Copy()
        {

            // Shallow copy as in the base Copy. Device and connection objects are shared with the
            // original.
            FailedEvent obj = (FailedEvent)this.MemberwiseClone();
            return obj;
        }

    }

    /// <summary>
    /// Held call event: the held connection, the holding device, the local state and the cause.
    /// </summary>
    public class HeldEvent : CSTAEventReportArgument
    {
        public ConnectionID heldConnection { get; private set; }
        public DeviceObject holdingDevice { get; private set; }
        public LocalConnectionState localConnectionState { get; private set; }
        public EventCause eventCause { get; private set; }
       

        /// <summary>
        /// Maps tags 3, 11, 14 and 10 to properties. Tags 30, 12 and 13 are matched but not stored,
        /// and other tags fall through the switch.
        /// </summary>
        internal HeldEvent(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);
            foreach (TLV innerTlv in argument.TLVList)
            {
                switch (innerTlv.Tag.TagValue)
            {
                case 3:
                        holdingDevice = new DeviceObject(innerTlv,false);
                        break;
                    case 11:
                        // As in FailedEvent, the connection is read from the first child's first
                        // element, whatever position tag 11 has.
                        heldConnection = new ConnectionID(argument.TLVList[0].TLVList[0]);
                        break;
                case 14:
                    localConnectionState = new LocalConnectionState(innerTlv);
                        break;
                case 10:
                    eventCause = new EventCause(innerTlv);
                        break;
                case 30:
                    break;
                case 12:
                    break;
                case 13:
                    break;
            }
        }
        }
        public override string GetMessageDescription()
        {
            // Every field but the local connection state is dereferenced, so a held event missing
            // any of the others makes this throw.
            return String.Format(base.GetMessageDescription() + "\n Held Event:(" + argument.TLVList.Count.ToString() +
                                ")\n      Held ConnectionID: CallID:" + heldConnection.CallID.CallIDString +
                                ", Local device: " + heldConnection.LocalDeviceID.Number +
                                "\n      Holding device: " + holdingDevice.Number +
                                "\n      Local Connection State: " + localConnectionState?.State.ToString() +
                                "\n      Event Cause:" + eventCause.Cause.ToString(), new object[0]);
        }
    }

    /// <summary>
    /// Base for invoke messages, both those decoded from the PBX and requests built here. It
    /// carries InvokeID, opcode, the handler and a wait handle used by Reply.
    /// </summary>
    public class Invoke : Message
    {
        public int InvokeID { get; protected set; }
        public int opcode;
        public ConnectionHandler ch;
        /// <summary>
        /// Holds the third top-level element after Invoke.Populate; event subclasses narrow it
        /// further.
        /// </summary>
        internal TLV argument;
        /// <summary>
        /// Starts unsignaled. A single Set releases one WaitOne, and the event then resets itself.
        /// </summary>
        internal System.Threading.AutoResetEvent waitForResponse = new System.Threading.AutoResetEvent(false);

        internal Invoke(ConnectionHandler connectionHandler)
        {
            ch = connectionHandler;
        }
        /// <summary>
        /// Method that extracts the necessary data to build the CSTARequest class.
        /// </summary>
        /// <param name="tlvList">list of objects with all the data of the message</param>
        internal override void Populate(List<TLV> tlvList)
        {
            // The list needs at least three entries; the null check covers only a null third
            // entry, which leaves argument unset.
            InvokeID = UniversalTypes.FromByteArrayToInt(tlvList[0].Value);
            opcode = UniversalTypes.FromByteArrayToInt(tlvList[1].Value);
            if (tlvList[2] != null)//Optional parameter
                argument = tlvList[2];
        }
        public override string GetMessageDescription()
        {
            // Gives the base timestamp text followed by, for example, "InvokeID:5;opcode:71".
            return String.Format("{0}InvokeID:{1};opcode:{2}", base.GetMessageDescription(), InvokeID, opcode);
        }
        /// <summary>
        /// Sends a literal reply to the PBX and waits for a response
        /// </summary>
        /// <param name="replyMessageArray">message to send</param>
        internal override int Reply(byte[] replyMessageArray, ConnectionHandler _ch, bool noWaitResult = false)
        {
            // Replaces the stored handler, so getResult subscribes to and later leaves the Tick
            // event of this handler.
            ch = _ch;

            // Without waiting, the send result is discarded and 22 is returned, the same value as
            // a timed-out wait.
            if (noWaitResult)
            {
                base.Reply(replyMessageArray, ch, false);
                return 22;
            }
            else
            {
                // The handler subscribes before the request goes out, so a response that arrives
                // before the wait begins is seen too.
                ch.Tick += new MessageHandler(getResult);//The PBXHandler will raise the Tick event when a message arrives
                // Message.Reply sends the bytes through the handler's PBX handler and passes back
                // its send code.
                int result = base.Reply(replyMessageArray, ch, false);
                // A failed send means no answer will come, so getResult is removed and the failure
                // code is returned.
                if (result != (int)ResponseCodes.Success)
                    ch.Tick -= new MessageHandler(getResult);
                else//If the is a connection error any response is awaited
                {
                    // The wait ends early when Validates or getResult calls Set for a matching
                    // answer or for any reject.
                    if (!waitForResult())//wait for the response
                    {
                        return 22;
                    }
                }
                // Here result equals the success code, since failures returned above or skipped
                // the wait.
                return result;
            }                      
        }


        internal virtual bool waitForResult()
        {

            // Reply has subscribed getResult already. If the wait times out, the handler stays
            // subscribed. Waits at most 20000 ms, which is 20 seconds.
            return waitForResponse.WaitOne(20000,true);
        }

        /// <summary>
        /// Runs for every message the handler raises through Tick. It signals and unsubscribes only
        /// for a Result whose InvokeID matches; a reject or a matching error is signalled inside
        /// Validates, which returns false, so this handler remains on Tick.
        /// </summary>
        internal virtual void getResult(Message message)//Get result must be overriden for Monitor Start Metod!!!
        {
            if (Validates(message))
            {
                waitForResponse.Set();//The Reply method with wait for response will wait until this is set
                // Removal works with a new delegate because delegates with the same target and
                // method compare equal.
                ch.Tick -= getResult;//As the response was received, unsubscribe from the Tick event
            }

        }
        /// <summary>
        /// Validates whether the <paramref name="messageResult"/> corresponds to this instance Invoke
        /// </summary>
        /// <param name="messageResult">message to be validated</param>
        /// <returns>true if is corresponds, false if it dosen't</returns>
        internal bool Validates(Message messageResult)
        {
            // A reject releases the wait whatever its InvokeID, since no ID is compared here.
            if (messageResult is Reject)
            {
                waitForResponse.Set();//progam will continue
                return false;
            }
            else if (messageResult is Error)
            {
                // Errors for other requests fall through to return false and leave the wait
                // running.
                if ((messageResult as Error).InvokeID == this.InvokeID)//But first it has to validate the response
                {
                    // Forwards the failure category and its decoded text to the handler's error
                    // reporting before releasing the waiter.
                    ch.GenerateError(this,new ErrorArgs{
                        ErrorType= (messageResult as Error).universalFailure,
                        ErrorMessage = (messageResult as Error).error});
                    waitForResponse.Set();//progam will continue
                    return false;
                }
            }
            else if (messageResult is Result)
            {
                // Only a matching Result makes getResult signal and unsubscribe.
                if ((messageResult as Result).InvokeID == this.InvokeID)//But first it has to validate the response
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the message class by opcode. Opcodes 21 and 51 return the result of their own
        /// Decode, and any unlisted opcode becomes an UnknownInvoke.
        /// </summary>
        internal Message Decode(List<TLV> tlvList, ConnectionHandler ch)
        {
            Message message;
            // Despite the name, this is the integer opcode from the second element.
            int tag = UniversalTypes.FromByteArrayToInt(tlvList[1].Value);
            switch (tag)
            {
                case 21: //CSTA Event report
                    return new CSTAEventReportArgument(ch).Decode(tlvList, ch);

                case 211: //CSTA system status
                    message = new SystemStatusArg(tlvList, ch);
                    break;
                case 51://3.4.2 escape serv
                    return new EscapeService(ch).Decode(tlvList);
                case 71:
                    message = new MonitorStartArgument(tlvList, ch);
                    break;
                case 77:
                    message = new SnapShotDeviceData(tlvList, ch);
                    break;
                case 205:
                    message = new SwitchingFunctionsDevices(tlvList, ch);
                    break;
                case 213:
                    message = new SwitchingFunctionsDevicesChanged(tlvList, ch);
                    break;
                case 343:
                    message = new DataCollected(tlvList, ch);
                    break;
                case 361:
                    message = new CDRReport(tlvList, ch);
                    break;
                default:
                    message = new UnknownInvoke(tlvList, ch);
                    break;
            }
            return message;
        }

        /// <summary>
        /// Lays out invoke ID TLV, opcode TLV and the encoded argument, then EncodeMessage wraps
        /// them in the context constructed tag and puts a two-byte big-endian length in front. The
        /// opcode parameter hides the opcode field, which this method does not set.
        /// </summary>
        internal byte[] EncodeInvoke(byte[] invokeArgument, int opcode)
        {

            // Advances the counter stored on the handler, so every request through that handler
            // gets the next number. After 32767 it wraps to 0.
            InvokeID = NextInvokeID(ch);
            byte[] tlv_invokeID = UniversalTypes.EncodeTLV(UniversalTypes.FromIntToByteArray(this.InvokeID), TagClass.Universal, TagForm.Primitive, (int)UniversalTypes.TagTypes.Integer);
            byte[] tlv_opcodeID = UniversalTypes.EncodeTLV(UniversalTypes.FromIntToByteArray(opcode), TagClass.Universal, TagForm.Primitive, (int)UniversalTypes.TagTypes.Integer);

            // Sized to hold the three parts end to end, with no separators.
            byte[] invokeMessage = new byte[tlv_invokeID.Length + tlv_opcodeID.Length + invokeArgument.Length];
            Array.Copy(tlv_invokeID, 0, invokeMessage, 0, tlv_invokeID.Length);
            Array.Copy(tlv_opcodeID, 0, invokeMessage, tlv_invokeID.Length, tlv_opcodeID.Length);
            Array.Copy(invokeArgument, 0, invokeMessage, tlv_invokeID.Length + tlv_opcodeID.Length, invokeArgument.Length);
            return EncodeMessage(invokeMessage);
        }
    }

    /// <summary>
    /// Wraps a local connection state code taken from the first byte of a TLV value; an empty value
    /// throws IndexOutOfRangeException.
    /// </summary>
    public class LocalConnectionState
    {
        public LocalConnectionStates State { get; private set; }
        
        internal LocalConnectionState(TLV tlv)
        {
            State = (LocalConnectionStates)tlv.Value[0];
        }

    }
}
