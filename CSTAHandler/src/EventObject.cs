/*
 * Decodes a CSTA conferenced event report into the old calls, the devices involved and the list of
 * resulting connections. The constructor walks argument.TLVList after Populate and relies on entry
 * order for repeated tags. The first tag-11 entry becomes the primary old call and a later one the
 * secondary; the first tag-3 entry becomes the conferencing device and a later one the added
 * party. Tag 16 is expanded by PopulateConnectionList into ConnectionListEntry items, each pairing
 * a ConnectionID with an associated device, and those entries render themselves for
 * GetMessageDescription.
 */
using ASN1;
using System.Collections.Generic;

namespace CSTAHandler
{
    /// <summary>
    /// Decodes a conferenced event report; fields left unset stay null, and GetMessageDescription
    /// expects primaryOldCall, conferencingDevice, addedParty, connectionList and eventCause to
    /// have been filled.
    /// </summary>
    public class ConferencedEvent : CSTAEventReportArgument
    {
        public ConnectionID primaryOldCall { get; private set; }
        public ConnectionID secondaryOldCall { get; private set; }
        public DeviceObject conferencingDevice { get; private set; }
        public DeviceObject addedParty { get; private set; }
        public List<ConnectionListEntry> connectionList { get; private set; }
        public LocalConnectionState localConnectionState { get; private set; }
        public EventCause eventCause { get; private set; }

        internal ConferencedEvent(List<TLV> tlvList, ConnectionHandler ch) : base(ch)
        {
            Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 11:
                        // An empty tag-11 entry is skipped without counting toward the
                        // primary/secondary order.
                        if (tlv.TLVList.Count == 0)
                            break;
                        // A third tag-11 entry overwrites the secondary old call.
                        if (primaryOldCall == null)
                            primaryOldCall = new ConnectionID(tlv.TLVList[0]);
                        else
                            secondaryOldCall = new ConnectionID(tlv.TLVList[0]);
                        break;
                    case 3:
                        // A third tag-3 entry replaces the added party.
                        if (conferencingDevice == null)
                            conferencingDevice = new DeviceObject(tlv);
                        else
                            addedParty = new DeviceObject(tlv);
                        break;
                    case 14:
                        localConnectionState = new LocalConnectionState(tlv);
                        break;
                    case 10:
                        eventCause = new EventCause(tlv);
                        break;
                    case 16:
                        connectionList = PopulateConnectionList(tlv);
                        break;
                    // Tags 12, 13 and 15 are recognised so they don't fall through, but nothing is
                    // decoded from them.
                    case 12:    //LCS
                        break;
                    case 13:    //ECS
                        break;
                    case 15:    //SCS
                        break;
                }
            }
        }

        public override string GetMessageDescription()
        {
            string desc = string.Format(base.GetMessageDescription() + "\n Conferenced Event:(" + argument.TLVList.Count + ")\n      Primary Old Call: CallID:" + primaryOldCall.CallID.CallIDString + ", Local device: " + primaryOldCall.LocalDeviceID.Number);
            // The secondary call is optional, so it is printed only when a second tag-11 entry was
            // decoded.
            if (secondaryOldCall != null)
                desc += string.Format("\n      Secondary Old Call: CallID:" + secondaryOldCall.CallID.CallIDString + ", Local device: " + secondaryOldCall.LocalDeviceID.Number);
            desc += string.Format("\n      Conferencing Device: " + conferencingDevice.Number);
            desc += string.Format("\n      Added Party Device: " + addedParty.Number);
            desc += string.Format("\n      Connection List:");
            foreach (ConnectionListEntry e in connectionList)
                desc += e.Display();
            desc += string.Format("\n      Local Connection State: " + localConnectionState?.State);
            desc += string.Format("\n      Event Cause:" + eventCause.Cause);
            return desc;
        }

        /// <summary>
        /// Each child must nest three levels deep, and the innermost first child is the connection
        /// TLV; children missing any level are skipped, so the list can be shorter than the tag-16
        /// entry. A second child, when present, gives the device; otherwise the default device with
        /// Number "null" is used.
        /// </summary>
        private List<ConnectionListEntry> PopulateConnectionList(TLV tlv)
        {
            List<ConnectionListEntry> list = new List<ConnectionListEntry>();
            foreach (TLV tlvEntry in tlv.TLVList)
            {
                if (tlvEntry.TLVList.Count == 0 || tlvEntry.TLVList[0].TLVList.Count == 0 || tlvEntry.TLVList[0].TLVList[0].TLVList.Count == 0)
                    continue;
                ConnectionID cid = new ConnectionID(tlvEntry.TLVList[0].TLVList[0].TLVList[0]);
                DeviceObject dev = new DeviceObject();
                if (tlvEntry.TLVList.Count > 1)
                {
                    dev = new DeviceObject(tlvEntry.TLVList[1]);
                }
                list.Add(new ConnectionListEntry(cid, dev));
            }
            return list;
        }
    }
    /// <summary>
    /// Pairs one connection with its associated device; Display dereferences both, so neither may
    /// be null.
    /// </summary>
    public class ConnectionListEntry
    {
        public ConnectionID ConnectionID { get; private set; }
        public DeviceObject associatedNID { get; private set; }
        public ConnectionListEntry(ConnectionID connectionID, DeviceObject deviceObject)
        {
            ConnectionID = connectionID;
            associatedNID = deviceObject;
        }
        public string Display()
        {
            // Each entry starts with a newline and its own indent, so entries can be concatenated
            // straight onto the description.
            return string.Format("\n          CallID:" + ConnectionID.CallID.CallIDString + " Local Device:" + ConnectionID.LocalDeviceID.Number + "; associated NID:" + associatedNID.Number);
        }
    }
}
