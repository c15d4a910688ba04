/*
 * Decodes a network-reached call control event into typed properties and renders them as text. The
 * constructor runs the inherited Populate, which leaves argument pointing at the event's own field
 * list. It then switches on each child's context tag to fill the outbound connection, network
 * interface, devices, state and cause. GetMessageDescription appends the optional devices and
 * state only when they were decoded.
 */
using System;
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// Event for a call that has reached a network interface, decoded by the call control selector.
    /// </summary>
    public class NetworkReachedEvent : CSTAEventReportArgument
    {

        public ConnectionID outboundConnection { get; private set; }
        public DeviceObject networkInterfaceUsed { get; private set; }
        public DeviceObject CallingDevice { get; private set; }
        public DeviceObject CalledDevice { get; private set; }
        public DeviceObject lastRedirectionDevice { get; private set; }
        public LocalConnectionState localConnectionState { get; private set; }
        public EventCause eventCause { get; private set; }


        /// <summary>
        /// Tags 1 to 4, 10, 11 and 14 are stored. Tags 5 to 9 are matched but dropped, other tags
        /// are skipped, and a repeated tag overwrites the earlier value.
        /// </summary>
        internal NetworkReachedEvent(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);
            

            foreach (TLV innerTlv in argument.TLVList)
            {
                switch (innerTlv.Tag.TagValue)
                { case 1:
                        CallingDevice = new DeviceObject(innerTlv, false);
                        break;
                    case 2:
                        CalledDevice = new DeviceObject(innerTlv, false);
                        break;
                    case 3:
                        networkInterfaceUsed = new DeviceObject(innerTlv,false);
                        break;
                    case 4:
                        lastRedirectionDevice = new DeviceObject(innerTlv,false);
                        break;
                    case 11:
                        // The connection comes from the first child's first element, not from
                        // innerTlv, so it must be the first field.
                        outboundConnection = new ConnectionID(argument.TLVList[0].TLVList[0]);
                        break;

                    case 14:
                        localConnectionState = new LocalConnectionState(innerTlv);
                        break;
                    case 10:
                        eventCause = new EventCause(innerTlv);
                        break;
                    // Unlike FailedEvent, tags 5 to 8 are not kept as associated or network
                    // devices here.
                    case 5:
                        break;
                    case 6:
                        break;
                    case 7:
                        break;
                    case 8:
                        break;
                    case 9:
                        break;



                }
            }
        }
        public override string GetMessageDescription()
        {
            // The connection, network interface and cause are dereferenced without checks,
            // so this throws if any of them is absent.
            String s = string.Format(base.GetMessageDescription() + "\n Network Reached Event:(" + argument.TLVList.Count.ToString() +
                                ")\n      Outbound ConnectionID: CallID:" + outboundConnection.CallID.CallIDString +
                                ", Local device: " + outboundConnection.LocalDeviceID.Number +
                                "\n      Network Interface Used: " + networkInterfaceUsed.Number, new object[0]);
            if (CallingDevice != null)
                s += String.Format("\n      Calling Device:" + CallingDevice.Number, new object[0]);
            if (CalledDevice != null)
                s += String.Format("\n      Called Device:" + CalledDevice.Number, new object[0]);
            if (lastRedirectionDevice != null)
                s += String.Format("\n      Last Redirecion Device:" + lastRedirectionDevice.Number, new object[0]);
            // Unlike FailedEvent, an absent state leaves out the whole line instead of printing an
            // empty label.
            if (localConnectionState != null)
                s += String.Format("\n      Local Connection State: " + localConnectionState.State.ToString(), new object[0]);
            s += String.Format("\n      Event Cause:" + eventCause.Cause.ToString(), new object[0]);
            return s;
        
        }

    }
}
