/*
 * Decodes two CSTA event reports, delivered and connection-cleared, from TLV lists into typed
 * properties and renders them as readable text. Each constructor hands the list to Populate and
 * then walks argument.TLVList, dispatching on each entry's tag. Device tags become DeviceObject
 * instances, tag 11 a ConnectionID, tag 14 a local connection state and tag 10 an event cause.
 * Unknown tags are skipped and a repeated tag overwrites the earlier value. GetMessageDescription
 * prepends the base description, and Copy returns a shallow clone that shares the decoded objects.
 */
using System.Collections.Generic;
using ASN1;
using LaNet;

namespace CSTAHandler
{
    public class DeliveredEvent : CSTAEventReportArgument
    {
        public ConnectionID Connection { get; private set; }
        public DeviceObject alertingDevice { get; private set; }
        #region
        public DeviceObject CallingDevice { get; private set; }
        public DeviceObject CalledDevice { get; private set; }
        public DeviceObject lastRedirectionDevice { get; private set; }
        public DeviceObject networkCallingDevice { get; private set; }
        public DeviceObject networkCalledDevice { get; private set; }
        public DeviceObject associatedCallingDevice { get; private set; }
        public DeviceObject associatedCalledDevice { get; private set; }
        #endregion
        public LocalConnectionState localConnectionState { get; private set; }
        public EventCause eventCause { get; private set; }

        internal DeliveredEvent(List<TLV> tlvList, ConnectionHandler ch) : base(ch)
        {
            // argument is read right after this call, so Populate must have filled it first.
            Populate(tlvList);
            string desc = string.Empty;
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
                        alertingDevice = new DeviceObject(tlv);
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
                        // The connection comes from the first child of argument.TLVList[0],
                        // whatever position the tag-11 entry holds; the guard skips it when that
                        // entry has no children.
                        if (argument.TLVList[0].TLVList.Count > 0)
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
        /// Connection, alertingDevice and eventCause are dereferenced
        /// unconditionally, so a report missing any of them throws here; the remaining devices are
        /// printed only when present.
        /// </summary>
        public override string GetMessageDescription()
        {
            string desc = string.Format(base.GetMessageDescription() + "\n Delivered Event:(" + argument.TLVList.Count + ")\n      ConnectionID: CallID:" + Connection.CallID.CallIDString + ", Local device: " + Connection.LocalDeviceID.Number + "\n      Alerting device: " + alertingDevice.Number);
            if (CallingDevice != null)
                desc += string.Format("\n      Calling Device:" + CallingDevice.Number);
            if (CalledDevice != null)
                desc += string.Format("\n      Called Device:" + CalledDevice.Number);
            if (lastRedirectionDevice != null)
                desc += string.Format("\n      Last Redirecion Device:" + lastRedirectionDevice.Number);
            // The null-conditional prints an empty state when no tag-14 entry arrived, instead of
            // throwing.
            desc += string.Format("\n      Local Connection State: " + localConnectionState?.State);
            desc += string.Format("\n      Event Cause:" + eventCause.Cause);
            if (associatedCallingDevice != null)
                desc += string.Format("\n      Associated Calling Device:" + associatedCallingDevice.Number);
            if (associatedCalledDevice != null)
                desc += string.Format("\n      Associated Called Device:" + associatedCalledDevice.Number);
            if (networkCallingDevice != null)
                desc += string.Format("\n      Network Calling Device:" + networkCallingDevice.Number);
            if (networkCalledDevice != null)
                desc += string.Format("\n      Network Called Device:" + networkCalledDevice.Number);
            return desc;
        }
        public object Copy()
        {
            // MemberwiseClone is shallow, so the copy shares the same ConnectionID and
            // DeviceObject instances as this report.
            DeliveredEvent tmp = (DeliveredEvent)this.MemberwiseClone();
            return tmp;
        }
    }
    /// <summary>
    /// Decodes a connection-cleared report into the dropped connection, the releasing device, the
    /// local connection state and the event cause.
    /// </summary>
    public class ConnectionClearedEvent : CSTAEventReportArgument
    {
        public ConnectionID droppedConnection { get; private set; }
        public DeviceObject releasingDevice { get; private set; }
        public LocalConnectionState localConnectionState { get; private set; }
        public EventCause eventCause { get; private set; }

        internal ConnectionClearedEvent(List<TLV> tlvList, ConnectionHandler ch) : base(ch)
        {
            Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 11:
                        // Same lookup as the delivered event: it reads the first child of the
                        // argument list's first entry, not the matched entry.
                        if (argument.TLVList[0].TLVList.Count > 0)
                            droppedConnection = new ConnectionID(argument.TLVList[0].TLVList[0]);
                        break;
                    case 3:
                        releasingDevice = new DeviceObject(tlv);
                        break;
                    case 14:
                        localConnectionState = new LocalConnectionState(tlv);
                        break;
                    case 10:
                        eventCause = new EventCause(tlv);
                        break;
                    // Tags 12 and 13 are recognised so they don't fall through, but nothing is
                    // decoded from them.
                    case 12:    //LCS
                        break;
                    case 13:    //ECS
                        break;
                }
            }
        }

        /// <summary>
        /// Every field but the local connection state is dereferenced without a null check, so the
        /// other three must have been decoded.
        /// </summary>
        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription() + "\n Connection Cleared Event:(" + argument.TLVList.Count + ")\n      Dropped ConnectionID: CallID:" + droppedConnection.CallID.CallIDString + ", Local device: " + droppedConnection.LocalDeviceID.Number
                + "\n      Releasing device: " + releasingDevice.Number + "\n      Local Connection State: " + localConnectionState?.State + "\n      Event Cause:" + eventCause.Cause);
        }
        public object Copy()
        {
            // Shallow clone; decoded members are shared with this instance.
            ConnectionClearedEvent tmp = (ConnectionClearedEvent)this.MemberwiseClone();
            return tmp;
        }
    }
}
