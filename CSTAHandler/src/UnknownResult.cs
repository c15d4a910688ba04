/*
 * Holds the result of an unrecognized operation. The base Result is populated from the TLV list,
 * and "UnknownResult" is added to the description.
 */
using ASN1;
using System.Collections.Generic;

namespace CSTAHandler
{
    public class UnknownResult : Result
    {
        internal UnknownResult(List<TLV> tlvList)
        {
            base.Populate(tlvList);
        }

        public override string GetMessageDescription()
        {
            return string.Format("{0}\n UnknownResult", base.GetMessageDescription());
        }
    }
}
