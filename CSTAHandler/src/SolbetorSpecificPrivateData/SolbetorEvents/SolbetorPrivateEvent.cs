using System.Collections.Generic;
using System.Linq;

using ASN1;
using ASN1.Tags;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    /// <summary>
    /// Default constructor for SOLBETOR specific private events.
    /// </summary>
    public class SolbetorPrivateEvent : CSTAEventReportArgument
    {

        public SolbetorPrivateEvent(ConnectionHandler ch) : base(ch)
        {
        }

        /// <summary>
        /// Populate all specific SOLBETOR fields.
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="tlvList">List of TLVs received from the server</param>
        public SolbetorPrivateEvent(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            // This calls the base Populate directly and not the override, so argument is not set
            // by this constructor.
            base.Populate(tlvList);
        }

        /// <summary>
        /// populate the event arguments from an ASN.1 structure
        /// </summary>
        /// <param name="tlvList">the structure to extract the data from</param>
        internal override void Populate(List<TLV> tlvList)
        {
            // The base fills the common report fields first; argument is then overwritten with the
            // private-event payload.
            base.Populate(tlvList);

            //Get the event arguments from the TLV
            argument = tlvList[2].TLVList[1].TLVList[0].TLVList[0].TLVList[0];

        }

        /// <summary>
        /// Factory method for SOLBETOR private extended events.
        /// </summary>
        /// <param name="tlvList"></param>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static Message Decode(List<TLV> tlvList, ConnectionHandler ch)
        {
            // This has to be the same path that Populate uses, because the tag found here chooses
            // the type that Populate later parses.
            TLV TLV = tlvList[2].TLVList[1].TLVList[0].TLVList[0].TLVList[0];
            // Any tag value casts to the enum, even one that is not defined; such values fall to
            // default.
            SolbetorPrivateEvents code = (SolbetorPrivateEvents)TLV.Tag.TagValue;

            switch (code)
            {
                case SolbetorPrivateEvents.unconferenced :
                    return new SolbetorUnconferencedEvt(tlvList, ch);
                case SolbetorPrivateEvents.digitsReport :
                    return new SolbetorDigitsReportEvt(tlvList, ch);
                case SolbetorPrivateEvents.pDFStatus :
                    return new SolbetorPDFStatusEntity(tlvList, ch);
                // A code that is not known gives null, so callers must expect no message back.
                default: return null;
            }
        }

        
    }
}
