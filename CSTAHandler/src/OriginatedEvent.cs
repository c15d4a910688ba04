/*
 * Decodes an originated event report into typed fields and renders them as text. The constructor
 * hands the raw list to Populate, then walks the children of argument and picks each one by its
 * context tag value. Tags not listed are skipped, and if a tag repeats, the later element
 * overwrites the earlier one. GetMessageDescription reads those fields back, and Copy returns a
 * shallow clone.
 */
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    public class OriginatedEvent : CSTAEventReportArgument
    {
        /// <summary>
        /// Filled only from tag 11, so it stays null when the event carries no tag 11.
        /// </summary>
        public ConnectionID originatedConnection { get; private set; }

        public DeviceObject CallingDevice { get; private set; }

        public DeviceObject CalledDevice { get; private set; }

        public DeviceObject networkCallingDevice { get; private set; }

        public DeviceObject networkCalledDevice { get; private set; }

        public DeviceObject associatedCallingDevice { get; private set; }

        public DeviceObject associatedCalledDevice { get; private set; }

        public LocalConnectionState localConnectionState { get; private set; }

        public EventCause eventCause { get; private set; }

        /// <summary>
        /// The loop reads argument, so it comes after Populate(tlvList). Every case except tag 11
        /// builds its object from the matched element t itself.
        /// </summary>
        internal OriginatedEvent(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {

            Populate(tlvList);

            foreach (TLV t in argument.TLVList)
            {

                switch (t.Tag.TagValue)
                {

                    case 2:

                        CalledDevice = new DeviceObject(t);
                        break;

                    case 3:

                        CallingDevice = new DeviceObject(t);
                        break;

                    case 5:

                        associatedCallingDevice = new DeviceObject(t);
                        break;

                    case 6:

                        associatedCalledDevice = new DeviceObject(t);
                        break;

                    case 7:

                        networkCallingDevice = new DeviceObject(t);
                        break;

                    case 8:

                        networkCalledDevice = new DeviceObject(t);
                        break;

                    case 11:

                        // Unlike the other cases, this does not use t. The connection is taken
                        // from the first child of the first argument element, so it depends on
                        // that element's position, not on where tag 11 appears.
                        originatedConnection = new ConnectionID(argument.TLVList[0].TLVList[0]);
                        break;

                    case 14:

                        localConnectionState = new LocalConnectionState(t);
                        break;

                    case 10:

                        eventCause = new EventCause(t);
                        break;


                }
            }

        }

        /// <summary>
        /// Dereferences originatedConnection, CallingDevice and eventCause
        /// without null checks, so an event that lacks any of those tags throws here.
        /// </summary>
        public override string GetMessageDescription()
        {

            // The header shows the count of top-level argument elements. For example, an event
            // whose argument holds connection, calling device, state and cause elements gives
            // "(4)".
            string s = string.Format(base.GetMessageDescription() + "\n Originated Event:(" + argument.TLVList.Count.ToString() + ")" +
                "\n      Originated Connection: CallID:" + originatedConnection.CallID.CallIDString +
                ", Local device: " + originatedConnection.LocalDeviceID.Number +
                "\n      Calling Device: " + CallingDevice.Number);

            // Optional parts are appended only when their tag was decoded. The local connection
            // state line is left out entirely when the state is absent, while the event cause line
            // is always written.
            if (CalledDevice != null)
                s += string.Format("\n      Called Device:" + CalledDevice.Number);


            if (localConnectionState != null)
                s += string.Format("\n      Local Connection State: " + localConnectionState.State.ToString());
            s += string.Format("\n      Event Cause:" + eventCause.Cause.ToString());

            if (associatedCallingDevice != null)
                s += string.Format("\n      Associated Calling Device:" + associatedCallingDevice.Number);

            if (associatedCalledDevice != null)
                s += string.Format("\n      Associated Called Device:" + associatedCalledDevice.Number);

            if (networkCallingDevice != null)
                s += string.Format("\n      Network Calling Device:" + networkCallingDevice.Number);

            if (networkCalledDevice != null)
                s += string.Format("\n      Network Called Device:" + networkCalledDevice.Number);


            return s;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The clone shares the same ConnectionID,
        /// DeviceObject, LocalConnectionState and EventCause instances, so a change to one of those
        /// objects shows in both events.
        /// </summary>
        public object Copy()
        {
            OriginatedEvent newEvent = (OriginatedEvent)this.MemberwiseClone();
            return newEvent;
        }
    }
}
