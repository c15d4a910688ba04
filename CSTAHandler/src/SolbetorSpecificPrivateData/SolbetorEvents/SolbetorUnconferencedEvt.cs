using System;
using System.Collections.Generic;
using System.Linq;

using ASN1;
using ASN1.Tags;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    /// <summary>
    /// Unconferenced event
    /// Sent from server to indicate that an unconferenced action has occured
    /// </summary>
    public class SolbetorUnconferencedEvt : SolbetorPrivateEvent
    {
        /// <summary>
        /// Temporray container for the arguments, received in the TLVs of the event.
        /// </summary>
        private List<TLV> args;
        /// <summary>
        /// The remaining device upon unconference
        /// </summary>
        public DeviceObject unconferencingDevice { get; private set; }
        /// <summary>
        /// Connection to the primary call
        /// </summary>
        public ConnectionID primaryCall { get; private set; }
        /// <summary>
        /// Connection to the secondary call
        /// </summary>
        public ConnectionID secondaryCall { get; private set; }
        /// <summary>
        /// Nominal Directory Number of the calling device
        /// </summary>
        public DeviceObject primaryNID { get; private set; }
        /// <summary>
        /// Nominal Directory Number of the called device
        /// </summary>
        public DeviceObject secondaryNID { get; private set; }
        /// <summary>
        /// Connection state of the primary call
        /// </summary>
        public LocalConnectionState primaryConnectionInfo { get; private set; }
        /// <summary>
        /// Connection state of the secondary call
        /// </summary>
        public LocalConnectionState secondaryConnectionInfo { get; private set; }

        internal SolbetorUnconferencedEvt(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);

            // The first child holds every field; the code assumes its first entry is the
            // unconferencing device.
            args = argument.TLVList[0].TLVList;
            // args[0] is read with no tag check, and it is also visited again by the loop below.
            unconferencingDevice = new DeviceObject(args[0], false);
            //Populate all elements as fields in the SolbetorUnconferencedEvt class
            foreach (TLV tlv in args) switch (tlv.Tag.TagValue)
                {
                    // Connections come in order: the first one becomes the primary call and any
                    // later one becomes the secondary. A third would overwrite the secondary.
                    case (Int32)PrivateEvtArguments.connection:
                        if (primaryCall == null) primaryCall = new ConnectionID(tlv);
                        else secondaryCall = new ConnectionID(tlv);
                        break;
                    // Connection states are paired the same way, first to primary and second to
                    // secondary, so they must keep the same order as the connections.
                    case (Int32)PrivateEvtArguments.connectionInfo:
                        if (primaryConnectionInfo == null) primaryConnectionInfo = new LocalConnectionState(tlv);
                        else secondaryConnectionInfo = new LocalConnectionState(tlv);
                        break;
                    // device1 and device2 are told apart by tag and not by order; if a tag is
                    // repeated, the last one wins.
                    case (Int32)PrivateEvtArguments.device1:
                        primaryNID = new DeviceObject(tlv, false);
                        break;
                    case (Int32)PrivateEvtArguments.device2:
                        secondaryNID = new DeviceObject(tlv, false);
                        break;

                }
        }

        /// <summary>
        /// Return a string with all details about the event.
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            // primaryCall is read without a null check, so an event with no connection tag fails
            // while it is being described.
            string details = string.Format(base.GetMessageDescription() + "\n Unconferenced Event:(" + args.Count.ToString() + ")"
                             + "\n      unconferencingDevice: " + unconferencingDevice.Number
                             + "\n      primaryCall: CallID:" + primaryCall.CallID.CallIDString + ", Local device: " + primaryCall.LocalDeviceID.Number);
            // The optional fields are only printed when they were decoded.
            if (secondaryCall != null) details += string.Format("\n      secodaryCall: CallID:" + secondaryCall.CallID.CallIDString + ", Local device: " + secondaryCall.LocalDeviceID.Number);
            if (primaryNID != null) details += string.Format("\n      primaryNID: " + primaryNID.Number);
            if (secondaryNID != null) details += string.Format("\n      secondaryNID: " + secondaryNID.Number);
            if (primaryConnectionInfo != null) details += string.Format("\n      primaryConnectionInfo: " + primaryConnectionInfo.State.ToString());
            if (secondaryConnectionInfo != null) details += string.Format("\n      secondaryConnectionInfo: " + secondaryConnectionInfo.State.ToString());

            return details;
        }


    }
}
