/*
 * Decodes a service initiated event report into the connection, the initiating device, the local
 * connection state and the event cause, and formats them as text. The constructor calls Populate
 * and then dispatches each child of argument by context tag. Tags 12 and 13 are accepted and
 * dropped, and other unlisted tags are ignored. Copy returns a shallow clone that shares the
 * decoded objects with the original.
 */
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    public class ServiceInitiatedEvent : CSTAEventReportArgument
    {

        public ConnectionID ConnectionID { get; private set; }

        public DeviceObject initiatingDevice { get; private set; }

        public LocalConnectionState localConnectionState { get; private set; }

        public EventCause eventCause { get; private set; }

        internal ServiceInitiatedEvent(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {

            Populate(tlvList);

            foreach (TLV t in argument.TLVList)
            {

                switch (t.Tag.TagValue)
                {
                    case 11:

                        // Taken by position, from the first child of the first argument element
                        // rather than from t, so it relies on that element coming first.
                        this.ConnectionID = new ConnectionID(argument.TLVList[0].TLVList[0]);
                        break;

                    case 3:

                        initiatingDevice = new DeviceObject(t);
                        break;

                    case 14:

                        localConnectionState = new LocalConnectionState(t);
                        break;

                    case 10:

                        eventCause = new EventCause(t);
                        break;

                    case 12:
                        break;

                    case 13:
                        break;

                }
            }
        }

        /// <summary>
        /// Throws if any of the connection, initiating device or cause tags were absent.
        /// </summary>
        public override string GetMessageDescription()
        {
            // Only the state line uses the null-conditional operator, so a missing state prints an
            // empty value. The connection, device and cause must all have been decoded.
            return string.Format(base.GetMessageDescription() +
                "\n Service Initiated Event:(" + argument.TLVList.Count.ToString() + ")"
                + "\n      ConnectionID: CallID:" + this.ConnectionID.CallID.CallIDString
                + ", Local device: " + this.ConnectionID.LocalDeviceID.Number
                + "\n      Initiating device: " + initiatingDevice.Number
                + "\n      Local Connection State: " + localConnectionState?.State.ToString()
                + "\n     Event Cause:" + eventCause.Cause.ToString());

        }

        public object Copy()
        {
            ServiceInitiatedEvent newEvent = (ServiceInitiatedEvent)this.MemberwiseClone();
            return newEvent;
        }

    }
}
