/*
 * Represents an invoke of an operation not otherwise recognized. It fills the base Invoke from the
 * TLV list and marks its description as unknown.
 */
using ASN1;
using System.Collections.Generic;

namespace CSTAHandler
{
    public class UnknownInvoke : Invoke
    {
        internal UnknownInvoke(List<TLV> tlvList, ConnectionHandler ch) : base(ch)
        {
            base.Populate(tlvList);            
        }

        public override string GetMessageDescription()
        {
            return string.Format("{0}\n UnknownInvoke", base.GetMessageDescription());
        }
    }
}
