/*
 * Wraps a reconfiguration event report that carries no fields of its own beyond what Populate
 * decodes, and labels it in the description.
 */
using System.Collections.Generic;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    public class SolbetorReconfigurationEvt : CSTAEventReportArgument
    {

        internal SolbetorReconfigurationEvt(List<ASN1.TLV> tlvlist, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvlist);
        }

        public override string GetMessageDescription()
        {
            string message = string.Format(base.GetMessageDescription() + "\n Reconfiguration Event.");
            return message;
        }

    }
}
