using System;
using System.Collections.Generic;
using System.Linq;

using ASN1;
using ASN1.Tags;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    /// <summary>
    /// SOLBETOR Digit report event
    /// Sent from server to indicate that certain digits were colledted.
    /// </summary>
    public class SolbetorDigitsReportEvt : SolbetorPrivateEvent
    {
       

        /// <summary>
        /// Temporary container class for holding the received list of TLVs
        /// </summary>
        private List<TLV> args;

        public ConnectionID connection { get; private set; }

        public string digits { get; private set; }

        internal SolbetorDigitsReportEvt(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);

            // argument is set by Populate, so this line must come after it; the event's fields sit
            // one level down, inside the first child of the argument.
            args = argument.TLVList[0].TLVList;

            // Populate all elements as fields in the SolbetorDigitsReportEvt class
            foreach (TLV tlv in args)
                switch (tlv.Tag.TagValue)
                {
                    // Tags other than connection and digits fall through the switch, so unknown
                    // fields are ignored and do not fail.
                    case (Int32)PrivateEvtArguments.connection:
                        connection = new ConnectionID(tlv);
                        break;
                    case (Int32)PrivateEvtArguments.digits:
                        // digits stays null when the event carries no digits tag; the description
                        // only prints it when it was set.
                        digits = UniversalTypes.GetOctetStringHexCHar(tlv.Value);
                        break;
                }
        }

        /// <summary>
        /// Return a string with all details about the event.
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            // connection is read without a null check, so an event with no connection tag fails
            // here rather than while decoding.
            string details = string.Format(base.GetMessageDescription() + "\n Digits Report Event:(" + args.Count.ToString() + ")"
                             + "\n      connection: CallID:" + connection.CallID.CallIDString + ", Local device: " + connection.LocalDeviceID.Number);
            if (digits != null) details += String.Format("\n      digits:" + digits);
            return details;
        }

    }
}
