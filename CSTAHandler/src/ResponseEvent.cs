/*
 * Turns CSTA event reports into typed objects. Each class calls base.Populate on the raw TLV list,
 * then walks the top-level elements of argument and fills its properties by context tag value.
 * Tags a class does not know are ignored, and a later element with the same tag replaces an
 * earlier one, apart from the three classes that split repeated tag 3 into two devices. The same
 * tag number means different things in different events, so each switch stands alone.
 * GetMessageDescription appends the fields to the base description; fields read without a null
 * check must have been present in the report, while optional ones are printed only when set.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// Report of a device's microphone mute state, together with the auditory apparatus concerned.
    /// </summary>
    public class MicrophoneMuteEvent : CSTAHandler.CSTAEventReportArgument
    {
        public DeviceObject invokingDevice { get; private set; }
        public AuditoryApparatus auditoryApparatus { get; private set; }
        /// <summary>
        /// Stays false when the report has no tag-1 element, so a missing flag reads as mute off.
        /// </summary>
        public Boolean microphoneMuteOn { get; private set; }

        internal MicrophoneMuteEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {
            base.Populate(tlvList);
            // Only the top-level elements of argument are examined here; any nesting inside an
            // element is left to the DeviceObject and AuditoryApparatus constructors.
            foreach (TLV tlv in this.argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        this.invokingDevice = new DeviceObject(tlv);
                        break;

                    case 4:
                        // In this event tag 4 is the auditory apparatus, while in ButtonPressEvent
                        // the same tag holds a button and in EstablishedEvent the last redirection
                        // device.
                        this.auditoryApparatus = new AuditoryApparatus(tlv);
                        break;

                    case 1:
                        // FromByteArrayToBool is given the whole TLV, not only its value bytes,
                        // unlike the integer conversion in ForwardingEvent.
                        this.microphoneMuteOn = UniversalTypes.FromByteArrayToBool(tlv);
                        break;
                }
            }
        }
        /// <summary>
        /// invokingDevice and auditoryApparatus are read without null checks, so the report must
        /// have carried tags 3 and 4. The number in brackets is the count of top-level elements,
        /// for example (3) when device, apparatus and flag all arrived.
        /// </summary>
        public override String GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription()
                + "\n Microphone Mute Event:("+argument.TLVList.Count.ToString()+")" 
               
                +"\n      Invoking Device:"+invokingDevice.Number
                + "\n      Auditory Apparatus:" + auditoryApparatus.Type.ToString()
                + "\n      Microphone Mute On:" + this.microphoneMuteOn.ToString()
                );
        }
    }
    /// <summary>
    /// Report that a message-waiting indicator changed, naming the target device and the device the
    /// message is for.
    /// </summary>
    public class MessageWaitingEvent : CSTAHandler.CSTAEventReportArgument
    {
        public DeviceObject targetDevice { get; private set; }
        public DeviceObject deviceForMessage { get; private set; }
        public Boolean messageWaitingOn { get; private set; }

        internal MessageWaitingEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in this.argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        this.targetDevice = new DeviceObject(tlv);
                        break;

                    // Tag 16 gives the device the message is for, kept apart from the tag-3 target
                    // device.
                    case 16:
                        this.deviceForMessage = new DeviceObject(tlv);
                        break;


                    case 1:
                        this.messageWaitingOn =  UniversalTypes.FromByteArrayToBool(tlv);
                        break;
                }
            }
        }
        /// <summary>
        /// All three fields are printed unconditionally, so both targetDevice and deviceForMessage
        /// must have been decoded.
        /// </summary>
        public override String GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription()
                + "\n Message Waiting Event:(" + argument.TLVList.Count.ToString() + ")"

                + "\n      Target Device:" + targetDevice.Number
                + "\n      Device For Message:" + deviceForMessage.Number
                + "\n      Message Waiting On:" + this.messageWaitingOn.ToString()
                );
        }
    }
    
    /// <summary>
    /// Report of a button pressed on a device, with the button's index and label.
    /// </summary>
    public class ButtonPressEvent : CSTAHandler.CSTAEventReportArgument
    {
        public DeviceObject device { get; private set; }


        public CSTAHandler.ButtonID ButtonID { get; private set; }

        internal ButtonPressEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        device = new DeviceObject(tlv);
                        break;
                    case 4:
                        // The ButtonID constructor decodes index and label from the tag-4 element.
                        this.ButtonID = new CSTAHandler.ButtonID(tlv);
                        break;
                   
                          
                }
            }
        }
        /// <summary>
        /// ButtonID.Index and ButtonID.Label are read directly, so tag 4 must be present along with
        /// tag 3; index 2 with label L prints as 2(L).
        /// </summary>
        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription()
                + "\n Button Press Event:(" + argument.TLVList.Count.ToString() + ")"
                 +"\n      Device:"+device.Number
                 + "\n      ButtonID:" + this.ButtonID.Index.ToString() +"("+this.ButtonID.Label.ToString()+")"
                );
        }
    }
    /// <summary>
    /// Report of a device returning to service; only the tag-3 device is kept.
    /// </summary>
    public class BackInServiceEvent : CSTAHandler.CSTAEventReportArgument
    {
        public DeviceObject Device { get; private set; }

        internal BackInServiceEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        Device = new DeviceObject(tlv);
                        break;
                    
                }
            }
        }
        public override string GetMessageDescription()
        {
            // Device is read without a check, so the report needs its tag-3 element.
            return string.Format(base.GetMessageDescription()
                + "\n Back In Service Event:(" + argument.TLVList.Count.ToString() + ")"
                 + "\n      Device:" + Device.Number
                );
        }
    }
    /// <summary>
    /// Report of a forwarding change on a device: the forwarding type, whether it is on, and an
    /// optional destination.
    /// </summary>
    public class ForwardingEvent : CSTAHandler.CSTAEventReportArgument
    {
        public DeviceObject device { get; private set; }


        /// <summary>
        /// Holds the number from the tag-10 element cast to the enum; a value with no named member
        /// is still stored and prints as its number.
        /// </summary>
        public ForwardingTypes ForwardType { get; private set; }
        public Boolean forwardStatus { get; private set; }
        public DeviceObject forwardTo { get; private set; }

       
        internal ForwardingEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch) : base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        device = new DeviceObject(tlv);
                        break;

                    case 1:
                        forwardStatus = UniversalTypes.FromByteArrayToBool(tlv);
                        break;
                    case 10:
                        // Unlike the boolean fields, the integer conversion is given tlv.Value,
                        // the content bytes only.
                        ForwardType = (ForwardingTypes)UniversalTypes.FromByteArrayToInt(tlv.Value);
                        break;

                    case 16:
                        // forwardTo is optional and stays null when no tag-16 element arrives,
                        // which GetMessageDescription checks before printing it.
                        forwardTo = new DeviceObject(tlv);
                        break;
                   
                    
                               
                }
            }
        }

        
        /// <summary>
        /// device is required and dereferenced directly; ForwardType and forwardStatus always
        /// print, even as defaults, while forwardTo is added only when present.
        /// </summary>
        public override string GetMessageDescription()
        {
            string description = String.Format(base.GetMessageDescription()
               + "\n Forwarding Event:(" + argument.TLVList.Count.ToString() + ")"
                + "\n      Device:" + device.Number
                + "\n      Forwarding Type:" + ForwardType.ToString()
                + "\n      Forward Status:" + forwardStatus.ToString()
                );
            if (forwardTo != null)
                description += String.Format("\n      Forward:" + forwardTo.Number);
            return description;
            
        }
    }
    /// <summary>
    /// Report that a call-back was set or cancelled between an originating and a target device.
    /// </summary>
    public class CallBackEvent : CSTAHandler.CSTAEventReportArgument
    {
        public DeviceObject originatingDevice { get; private set; }
        public DeviceObject targetDevice { get; private set; }
        public Boolean callBackSetCancelled { get; private set; }
        

       
        internal CallBackEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch) : base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        // The first tag-3 element becomes originatingDevice and any later one
                        // targetDevice. For tags [3, 1, 3] the first device is the originator, the
                        // flag is read, and the second device is the target; a third tag-3 element
                        // would replace the target.
                        if (originatingDevice == null)
                            originatingDevice = new DeviceObject(tlv);
                        else
                            targetDevice = new DeviceObject(tlv);
                        break;

                    case 1:
                        callBackSetCancelled = UniversalTypes.FromByteArrayToBool(tlv);
                        break;
                }
            }
        }
        /// <summary>
        /// Both devices are printed without checks, so the report needs at least two tag-3
        /// elements.
        /// </summary>
        public override string GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription()
               + "\n Call Back Event:(" + argument.TLVList.Count.ToString() + ")"
                + "\n      Originating Device:" + originatingDevice.Number
                + "\n      Target Device:" + targetDevice.Number
                + "\n      CallBack Set Cancelled:" + callBackSetCancelled.ToString()
               
                );

        }
    }
    /// <summary>
    /// Decoded the same way as CallBackEvent, with its own flag property for the message variant.
    /// </summary>
    public class CallBackMessageEvent : CSTAHandler.CSTAEventReportArgument
    {
        public DeviceObject originatingDevice { get; private set; }
        public DeviceObject targetDevice { get; private set; }
        public Boolean callBackMsgSetCancelled { get; private set; }



        internal CallBackMessageEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch)
            : base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        // The first tag-3 element is the originator and a later one the target,
                        // with any further tag-3 element replacing the target.
                        if (originatingDevice == null)
                            originatingDevice = new DeviceObject(tlv);
                        else
                            targetDevice = new DeviceObject(tlv);
                        break;

                    case 1:
                        callBackMsgSetCancelled = UniversalTypes.FromByteArrayToBool(tlv);
                        break;
                }
            }
        }
        /// <summary>
        /// Both devices must have been decoded; the flag line reuses the label text from
        /// CallBackEvent.
        /// </summary>
        public override string GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription()
               + "\n Call Back Message Event:(" + argument.TLVList.Count.ToString() + ")"
                + "\n      Originating Device:" + originatingDevice.Number
                + "\n      Target Device:" + targetDevice.Number
                + "\n      CallBack Set Cancelled:" + callBackMsgSetCancelled.ToString()

                );
           
        }
    }
    /// <summary>
    /// Report that an agent device has entered after-call work; only the tag-3 device is kept.
    /// </summary>
    public class AgentWorkingAfterCallEvent : CSTAHandler.CSTAEventReportArgument
    {
     
        public DeviceObject agentDevice { get; private set; }

        internal AgentWorkingAfterCallEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        agentDevice = new DeviceObject(tlv);
                        break;
                }
            }
        }

        public override string GetMessageDescription()
        {
            // agentDevice is read without a check, so tag 3 must be present.
            return string.Format(base.GetMessageDescription()
                + "\n Agent Working After Call Event:(" + argument.TLVList.Count.ToString() + ")" 
                
                + "\n      Agent Device:" + agentDevice.Number

              
                );
        }
    }
    /// <summary>
    /// Report that auto-answer was switched on or off for a device.
    /// </summary>
    public class AutoAnswerEvent : CSTAHandler.CSTAEventReportArgument
    {
        public DeviceObject agentDevice { get; private set; }
        /// <summary>
        /// False unless a tag-1 element says otherwise.
        /// </summary>
        public bool autoAnswerOn { get; private set; }

        internal AutoAnswerEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in this.argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        this.agentDevice = new DeviceObject(tlv);
                        break;

                    case 1:
                        this.autoAnswerOn = UniversalTypes.FromByteArrayToBool(tlv);
                        break;

                    
                }
            }
        }
        public override String GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription()
                + "\n Auto Answer Event:(" + argument.TLVList.Count.ToString() + ")"

                + "\n      Agent Device:" + agentDevice.Number
                + "\n      Auto Answer:" + autoAnswerOn.ToString()
                );
        }
    }

    /// <summary>
    /// Report of an agent logging on, with an optional ACD group.
    /// </summary>
    public class AgentLoggedOnEvent : CSTAHandler.CSTAEventReportArgument
    {
        public DeviceObject agentDevice { get; private set; }

        /// <summary>
        /// The ACD group from tag 16 is optional and stays null when it is absent.
        /// </summary>
        public DeviceObject acdGroup { get; private set; }

        internal AgentLoggedOnEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch) : base(ch)
        {
           base.Populate(tlvList);
           foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        agentDevice = new DeviceObject(tlv);
                        break;
                    case 16:
                        acdGroup = new DeviceObject(tlv);
                        break;
                }
            }
        }

        /// <summary>
        /// The agent device is required; the group line is appended only when tag 16 was present.
        /// </summary>
        public override string GetMessageDescription()
        {
            string description = String.Format(base.GetMessageDescription()
               + "\n Agent Logged On Event:(" + argument.TLVList.Count.ToString() + ")"
                + "\n      Agent Device:" + agentDevice.Number
               );
            if (acdGroup != null)
                description += String.Format("\n      Group Device:" + acdGroup.Number);
            return description;
        }
    }
    /// <summary>
    /// Report that an agent became not ready; only the tag-3 device is kept.
    /// </summary>
    public class AgentNotReadyEvent : CSTAHandler.CSTAEventReportArgument
    {
        public DeviceObject agentDevice { get; private set; }

        internal AgentNotReadyEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        agentDevice = new DeviceObject(tlv);
                        break;
                }
            }
        }
        public override string GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription()
                + "\n Agent Not Ready Event:(" + argument.TLVList.Count.ToString() + ")"

                + "\n      Agent Device:" + agentDevice.Number
                );
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares agentDevice, argument and
        /// every other reference field with this event, and a change to one of those objects shows
        /// through both. The result is typed as object, and callers cast it back.
        /// </summary>
        public object Copy()
        {
            AgentNotReadyEvent p = (AgentNotReadyEvent)this.MemberwiseClone();

            return p;
        }



    }
    /// <summary>
    /// Report of an agent logging off, decoded like AgentLoggedOnEvent with the same optional group
    /// under tag 16.
    /// </summary>
    public class AgentLoggedOffEvent : CSTAHandler.CSTAEventReportArgument
    {
        public DeviceObject agentDevice { get; private set; }

        public DeviceObject acdGroup { get; private set; }

        internal AgentLoggedOffEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        agentDevice = new DeviceObject(tlv);
                        break;
                    case 16:
                        acdGroup = new DeviceObject(tlv);
                        break;
                }

            }
        }
        /// <summary>
        /// The agent device is required; the group line is appended only when tag 16 was present.
        /// </summary>
        public override string GetMessageDescription()
        {
            string description = String.Format(base.GetMessageDescription()
                + "\n Agent Logged Off Event:(" + argument.TLVList.Count.ToString() + ")"
                 + "\n      Agent Device:" + agentDevice.Number
                );
            if (acdGroup != null)
                description += String.Format("\n      Group Device:" + acdGroup.Number);
            return description;


        }
      
    }

    /// <summary>
    /// Report that an agent became ready; only the tag-3 device is kept.
    /// </summary>
    public class AgentReadyEvent : CSTAHandler.CSTAEventReportArgument 
    {
        public DeviceObject agentDevice { get; private set; }

        internal AgentReadyEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        agentDevice = new DeviceObject(tlv);
                        break;
                }
            }
        }
        public override string GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription() 
                + "\n Agent Ready Event:(" + argument.TLVList.Count.ToString() + ")" 
                
                + "\n      Agent Device:" + agentDevice.Number
                );
        }


        /// <summary>
        /// Shallow copy as in AgentNotReadyEvent: the clone and the original share the same device
        /// and argument objects.
        /// </summary>
        public object Copy()
        {
            AgentReadyEvent p = (AgentReadyEvent)this.MemberwiseClone();

            return p;
        }
        
    }
    /// <summary>
    /// Report that an agent became busy; only the tag-3 device is kept.
    /// </summary>
    public class AgentBusyEvent : CSTAHandler.CSTAEventReportArgument
    {
        public DeviceObject agentDevice { get; private set; }

        internal AgentBusyEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch)
            :
            base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 3:
                        agentDevice = new DeviceObject(tlv);
                        break;
                }
            }
        }
        public override string GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription()
                + "\n Agent Busy Event:(" + argument.TLVList.Count.ToString() + ")"

                + "\n      Agent Device:" + agentDevice.Number
                );
        }
        /// <summary>
        /// Shallow copy as in AgentNotReadyEvent: the clone and the original share the same device
        /// and argument objects.
        /// </summary>
        public object Copy()
        {
            AgentBusyEvent p = (AgentBusyEvent)this.MemberwiseClone();

            return p;
        }



    }
    
    /// <summary>
    /// Report that a connection was answered, carrying the connection, the answering device, the
    /// cause, the local state and up to eight other devices.
    /// </summary>
    public class EstablishedEvent : CSTAHandler.CSTAEventReportArgument
    {
        public ConnectionID Connection { get; private set; }
        public DeviceObject answeringDevice { get; private set; }
        public DeviceObject CallingDevice { get; private set; }
        public DeviceObject CalledDevice { get; private set; }
        public DeviceObject lastRedirectionDevice { get; private set; }
        public DeviceObject networkCallingDevice { get; private set; }
        public DeviceObject networkCalledDevice { get; private set; }
        public DeviceObject associatedCallingDevice { get; private set; }
        public DeviceObject associatedCalledDevice { get; private set; }
        public LocalConnectionState localConnectionState { get; private set; }
        /// <summary>
        /// Required by GetMessageDescription, which reads eventCause.Cause without a check.
        /// </summary>
        public EventCause eventCause { get; private set; }

       
        internal EstablishedEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch) : base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                // Tags 1 to 8 map to devices, 10 to the cause, 11 to the connection and 14 to the
                // local state; any other tag is skipped.
                switch (tlv.Tag.TagValue)
                {
                    case 1:
                        CallingDevice = new DeviceObject(tlv);
                        break;

                    case 2:
                        CalledDevice = new DeviceObject(tlv);
                        break;
                    case 3:
                        answeringDevice = new DeviceObject(tlv);
                        break;
                    case 4:
                        lastRedirectionDevice = new DeviceObject(tlv);
                        break;
                    case 5:
                        associatedCallingDevice = new DeviceObject(tlv);
                        break;
                    case 6:
                        associatedCalledDevice = new DeviceObject(tlv);
                        break;
                    case 7:
                        networkCallingDevice = new DeviceObject(tlv);
                        break;
                    case 8:
                        networkCalledDevice = new DeviceObject(tlv);
                        break;
                    case 11:
                        // The ConnectionID is built from the first child of the argument's first
                        // element rather than from tlv, so the same element is decoded wherever
                        // the tag-11 element sits in the list.
                        Connection = new ConnectionID(argument.TLVList[0].TLVList[0]);
                        break;
                    case 14:
                        localConnectionState = new LocalConnectionState(tlv);
                        break;
                    case 10:
                        eventCause = new EventCause(tlv);
                        break;
                }
            }
        }
        /// <summary>
        /// Connection, answeringDevice and eventCause are required, localConnectionState may be
        /// absent, and the remaining devices are added only when set.
        /// </summary>
        public override string GetMessageDescription()
        {
            string description = String.Format(base.GetMessageDescription()
                + "\n Established Event:(" + argument.TLVList.Count.ToString() + ")"
                + "\n      ConnectionID: CallID:" + Connection.CallID.CallIDString + ", Local device: " + Connection.LocalDeviceID.Number
                + "\n      Answering device: " + answeringDevice.Number
                );

            


            if (CallingDevice != null)
                description += String.Format("\n      Calling Device:" + CallingDevice.Number);
            if (CalledDevice != null)
                description += String.Format("\n      Called Device:" + CalledDevice.Number);
            
            
            
            if (lastRedirectionDevice != null)
                description += String.Format("\n      Last Redirecion Device:" + lastRedirectionDevice.Number);
            // When tag 14 is missing, the null-conditional yields null, which concatenates as
            // nothing, so the line ends right after the label.
            description += String.Format("\n      Local Connection State: " + localConnectionState?.State.ToString());
            description += String.Format("\n      Event Cause:" + eventCause.Cause.ToString());

            // The optional devices are appended in a fixed order after state and cause, whatever
            // order they arrived in.
            if (associatedCallingDevice != null)
                description += String.Format("\n      Associated Calling Device:" + associatedCallingDevice.Number);
            if (associatedCalledDevice != null)
                description += String.Format("\n      Associated Called Device:" + associatedCalledDevice.Number);
            if (networkCallingDevice != null)
                description += String.Format("\n      Network Calling Device:" + networkCallingDevice.Number);
            if (networkCalledDevice != null)
                description += String.Format("\n      Network Called Device:" + networkCalledDevice.Number);
            return description;
        }
    }
    /// <summary>
    /// Report that a call was diverted from one device to a new destination, with the same optional
    /// devices, state and cause as EstablishedEvent.
    /// </summary>
    public class DivertedEvent : CSTAHandler.CSTAEventReportArgument
    {
        public ConnectionID Connection { get; private set; }
        public DeviceObject divertingDevice { get; private set; }
        public DeviceObject newDestination { get; private set; }
        public DeviceObject CallingDevice { get; private set; }
        public DeviceObject CalledDevice { get; private set; }
        public DeviceObject lastRedirectionDevice { get; private set; }
        public LocalConnectionState localConnectionState { get; private set; }
        public EventCause eventCause { get; private set; }
        public DeviceObject networkCallingDevice { get; private set; }
        public DeviceObject networkCalledDevice { get; private set; }
        public DeviceObject associatedCallingDevice { get; private set; }
        public DeviceObject associatedCalledDevice { get; private set; }



        internal DivertedEvent(List<TLV> tlvList, CSTAHandler.ConnectionHandler ch) : base(ch)
        {
            base.Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 1:
                        CallingDevice = new DeviceObject(tlv);
                        break;

                    case 2:
                        CalledDevice = new DeviceObject(tlv);
                        break;
                    case 3:
                        // Uses the same split as CallBackEvent: the first tag-3 element is the
                        // diverting device and a later one the new destination.
                        if (divertingDevice == null)
                            divertingDevice = new DeviceObject(tlv);
                        else
                            newDestination = new DeviceObject(tlv);
                        break;
                    case 4:
                        lastRedirectionDevice = new DeviceObject(tlv);
                        break;
                    case 5:
                        associatedCallingDevice = new DeviceObject(tlv);
                        break;
                    case 6:
                        associatedCalledDevice = new DeviceObject(tlv);
                        break;
                    case 7:
                        networkCallingDevice = new DeviceObject(tlv);
                        break;
                    case 8:
                        networkCalledDevice = new DeviceObject(tlv);
                        break;
                    case 11:
                        // Uses the same first-child lookup as EstablishedEvent, not the matched
                        // tlv.
                        Connection = new ConnectionID(argument.TLVList[0].TLVList[0]);
                        break;
                    case 14:
                        localConnectionState =new LocalConnectionState(tlv);
                        break;
                    case 10:
                        eventCause = new CSTAHandler.EventCause(tlv);
                        break;
                }
            }
        }
        /// <summary>
        /// Connection, divertingDevice, newDestination and eventCause are read without checks, so a
        /// report with fewer than two tag-3 elements, or without a cause, cannot be described.
        /// </summary>
        public override string GetMessageDescription()
        {
            string description = String.Format(base.GetMessageDescription() 
                + "\n Diverted Event:(" + argument.TLVList.Count.ToString() + ")" 
                + "\n      ConnectionID: CallID:" + Connection.CallID.CallIDString + ", Local device: " + Connection.LocalDeviceID.Number
                + "\n      Diverting device: " + divertingDevice.Number
                 + "\n      New Destination: " + newDestination.Number
                );
            if (CallingDevice != null)
                description += String.Format("\n      Calling Device:" + CallingDevice.Number);
            if (CalledDevice != null)
                description += String.Format("\n      Called Device:" + CalledDevice.Number);

            if (lastRedirectionDevice != null)
                description += String.Format("\n      Last Redirecion Device:" + lastRedirectionDevice.Number);
            // When tag 14 is missing, the null-conditional leaves the state text empty instead of
            // failing.
            description += String.Format("\n      Local Connection State: " + localConnectionState?.State.ToString());
            description += String.Format("\n      Event Cause:" + eventCause.Cause.ToString());
            
            
            
            // The optional devices are appended in a fixed order after state and cause, each only
            // when it was decoded.
            if (associatedCallingDevice != null)
                description += String.Format("\n      Associated Calling Device:" + associatedCallingDevice.Number);
            if (associatedCalledDevice != null)
                description += String.Format("\n      Associated Called Device:" + associatedCalledDevice.Number);
            if (networkCallingDevice != null)
                description += String.Format("\n      Network Calling Device:" + networkCallingDevice.Number);
            if (networkCalledDevice != null)
                description += String.Format("\n      Network Called Device:" + networkCalledDevice.Number);
            return description;
            
        }
    }
}
