/*
 * A SolbetorAdditionalData subclass with a settable forcedAlerting property and a constructor
 * taking a TLV list.
 */
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorAdditionalData
{
    class SolbetorForcedAlerting : SolbetorAdditionalData
    {
        public ForcedAlerting forcedAlerting { get; set; }
        public SolbetorForcedAlerting(List<TLV> tlvList)
        {
        }
    }
}
