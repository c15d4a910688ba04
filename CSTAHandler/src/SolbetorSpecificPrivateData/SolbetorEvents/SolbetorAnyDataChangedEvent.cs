/*
 * Turns a decoded data-changed event into a specific event object. Decode logs the first TLV's
 * bytes to the console as hex, reads the tag of a TLV nested five levels under tlvList[2], and
 * builds the matching subclass. Populate sets argument to the parent of that TLV, one level
 * shallower.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ASN1;
using ASN1.Tags;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    public class SolbetorAnyDataChangedEvent: CSTAEventReportArgument
    {
        public SolbetorAnyDataChangedEvent(ConnectionHandler ch)
            : base(ch)
        {
        }

        internal SolbetorAnyDataChangedEvent(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            base.Populate(tlvList);
        }

        /// <summary>
        /// populate the event arguments from an ASN.1 structure
        /// </summary>
        /// <param name="tlvList">the structure to extract the data from</param>
        internal override void Populate(List<TLV> tlvList)
        {
            // After the base fills the common fields, argument points at the event's argument TLV,
            // and Decode uses the tag of that TLV's first child to pick the kind of change.
            base.Populate(tlvList);

            //Get the event arguments from the TLV
            argument = tlvList[2].TLVList[1].TLVList[0].TLVList[0].TLVList[0];
        }


        /// <summary>
        /// Factory method for the data changed events.
        /// </summary>
        /// <param name="tlvList"></param>
        /// <param name="ch"></param>
        public Message Decode(List<TLV> tlvList, ConnectionHandler ch)
        {
            // Each byte becomes two lowercase hex digits, so bytes 10 and 255 give "0aff".
            StringBuilder newFileString = new StringBuilder();
            foreach (byte b in tlvList[0].message)
                newFileString.AppendFormat("{0:x2}", b);
            string tlvHex = newFileString.ToString();
            Console.WriteLine("Received Invoke Hex: " + tlvHex);
            TLV TLV = tlvList[2].TLVList[1].TLVList[0].TLVList[0].TLVList[0].TLVList[0];
            SolbetorSystemDataChangedTypes code = (SolbetorSystemDataChangedTypes)TLV.Tag.TagValue;

            switch (code)
            {
                case SolbetorSystemDataChangedTypes.systemData:
                    // The first three kinds get the selector TLV's children as their data, while
                    // reconfiguration gets only the full list.
                    return new SolbetorSystemDataChangedEvt(tlvList, TLV.TLVList, ch);
                case SolbetorSystemDataChangedTypes.device:
                    return new SolbetorDeviceDataChanged(tlvList, TLV.TLVList, ch);
                case SolbetorSystemDataChangedTypes.deviceBasicInfo:
                    return new SolbetorDeviceBasicInfoChanged(tlvList, TLV.TLVList, ch);
                case SolbetorSystemDataChangedTypes.reconfiguration:
                    return new SolbetorReconfigurationEvt(tlvList, ch);
                // Unknown tags give null, so callers must check the result.
                default: return null;
            }
        }
    }
}
