/*
 * Decodes a retrieved event report into the connection, the retrieving device, the local
 * connection state and the event cause, and renders them as text. The constructor calls Populate,
 * then dispatches each child of argument on its context tag. Tags 12 and 13 are recognised but
 * dropped, and any other unlisted tag is ignored too. A repeated tag overwrites the earlier value.
 */
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    public class RetrievedEvent : CSTAEventReportArgument
    {

        public ConnectionID retrievedConnection { get; private set; }

        public DeviceObject retrievingDevice { get; private set; }

        public LocalConnectionState localConnectionState { get; private set; }

        public EventCause eventCause { get; private set; }

        internal RetrievedEvent(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {

            Populate(tlvList);

            foreach (TLV t in argument.TLVList)
            {

                switch (t.Tag.TagValue)
                {
                    case 3:

                        retrievingDevice = new DeviceObject(t);
                        break;

                    case 11:

                        // The connection is taken by position, from the first child of the first
                        // argument element, not from t.
                        retrievedConnection = new ConnectionID(argument.TLVList[0].TLVList[0]);
                        break;

                    case 14:

                        localConnectionState = new LocalConnectionState(t);
                        break;

                    case 10:

                        eventCause = new EventCause(t);
                        break;

                    case 12:
                        //other party time zone
                        break;

                    case 13:
                        //lastRedirectionOffset
                        break;

                }
            }
        }

        /// <summary>
        /// Only the local connection state is checked for null, so every other stored field must have been present in the event.
        /// </summary>
        public override string GetMessageDescription()
        {
            // The count in the header covers all top-level elements, including dropped tags 12 and
            // 13, so it can be larger than the number of fields shown below it.
            return string.Format(base.GetMessageDescription() + 
                "\n Retrieved Event:("+ argument.TLVList.Count.ToString()+ ")" 
                + "\n      Retrieved ConnectionID: CallID:" + retrievedConnection.CallID.CallIDString 
                + ", Local device: "+retrievedConnection.LocalDeviceID.Number
                + "\n      Retrieving Device: " + retrievingDevice.Number
                + "\n      Local Connection State: " + (localConnectionState != null ? localConnectionState.State.ToString() : "")
                + "\n      Event Cause:" + eventCause.Cause.ToString());

        }


    }
}
