using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// Event report that two calls have been transferred into one.
    /// </summary>
    public class TransferredEvent : CSTAEventReportArgument
    {
        public ConnectionID primaryOldCall { get; private set; }// call that keeps device on line after the call's connections are involved in the transferring operation.
        public ConnectionID secondaryOldCall { get; private set; }// call for which the device no longer has connection after the connections of such call and the call to which the subject device is attached are involved in the transferring operation.
        public DeviceObject transferringDevice { get; private set; }
        // device that has ended up with less connections
        public DeviceObject transferredToDevice { get; private set; }
        // device that has ended up with the most connections
        public List<ConnectionListEntry> transferredConnections { get; private set; }
        // calls that have been transferred
        public LocalConnectionState localConnectionState { get; private set; }
        public EventCause eventCause { get; private set; }

        internal TransferredEvent(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);
            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 11:
                        primaryOldCall = new ConnectionID(tlv.TLVList[0]);//CallID
                        break;
                    case 0:
                        secondaryOldCall = new ConnectionID(tlv.TLVList[0]);
                        break;
                    case 3:
                        // Tag 3 appears twice. The first occurrence is the transferring device and
                        // the second is the transferred-to device, so the order on the wire
                        // matters.
                        if (transferringDevice == null)
                        {
                            transferringDevice = new DeviceObject(tlv, false);
                        }
                        else
                            transferredToDevice = new DeviceObject(tlv, false);
                        break;
                    case 14:
                        localConnectionState = new LocalConnectionState(tlv);
                        break;
                    case 10:
                        eventCause = new EventCause(tlv);
                        break;
                    case 1:
                        // transferring connections
                        transferredConnections = PopulateConnectionList(tlv);
                        break;
                    // Tags 2, 12 and 13 are recognised but not decoded.
                    case 2:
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
            // Every field except secondaryOldCall and localConnectionState is assumed present. If any is missing, the
            // description throws a NullReferenceException.
            string displayMessage = string.Format(base.GetMessageDescription() + "\n Transfered Event:(" + argument.TLVList.Count + ")" +
                        "\n      Primary Old Call: CallID:" + primaryOldCall.CallID.CallIDString + ", Local device: " + primaryOldCall.LocalDeviceID.Number);
            if (secondaryOldCall != null)
                displayMessage += string.Format("\n      Secondary Old Call: CallID:" + secondaryOldCall.CallID.CallIDString + ", Local device: " + secondaryOldCall.LocalDeviceID.Number);
            displayMessage += string.Format("\n      Transferring Device: " + transferringDevice.Number);
            displayMessage += string.Format("\n      TransferredTo Device: " + transferredToDevice.Number);
            displayMessage += string.Format("\n      Transfered Connections List:");
            foreach(ConnectionListEntry connention in transferredConnections)
                displayMessage += connention.Display();
            if (localConnectionState != null)
                displayMessage += string.Format("\n      Local Connection State: " + localConnectionState.State.ToString());
            displayMessage += string.Format("\n      Event Cause:" + eventCause.Cause.ToString());
            return displayMessage;
            

        }

        /// <summary>
        /// This method populates a connection list
        /// The connection list holds a connection-id and a device 
        /// </summary>
        /// <param name="tlv"></param>
        /// <returns></returns>
        private List<ConnectionListEntry> PopulateConnectionList(TLV tlv)
        {
            List<ConnectionListEntry> clst = new List<ConnectionListEntry>();
            foreach (TLV subTlv in tlv.TLVList)
            {
                // The path goes through three nested first children to reach the connection ID. A
                // different nesting makes the indexing throw.
                ConnectionID ccid = new ConnectionID(subTlv.TLVList[0].TLVList[0].TLVList[0]);//CallID
                // When an entry has no second child, it gets an empty device object instead of
                // null.
                DeviceObject device = new DeviceObject();
                if (subTlv.TLVList.Count > 1)
                {
                    device = new DeviceObject(subTlv.TLVList[1], false);
                }
                clst.Add(new ConnectionListEntry(ccid, device));
            }
            return clst;
        }
    }
}
