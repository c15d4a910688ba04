/*
 * Encodes the reply to a system status query: a universal null value wrapped as a result with code
 * 211 and the query's invoke ID.
 */
using ASN1;

namespace CSTAHandler
{
    //when the pbx requests a system status, send this back
    internal class SystemStatusRes : Result
    {
        internal byte[] message;
        TLV tlv;

        public SystemStatusRes()
        {
            tlv = new TLV(new UniversalNull());
            this.message = tlv.Value;
        }

        /// <summary>
        /// SystemStatusArg passes the received query's invoke ID here, so the reply matches that
        /// query.
        /// </summary>
        internal SystemStatusRes(int invokeID)
        {
            this.InvokeID = invokeID;
            tlv = new TLV(new UniversalNull());
            this.message = tlv.Value;
        }

        internal byte[] EncodeSystemStatusReply()
        {
            return EncodeResult(this.message, this.InvokeID, 211);
        }
    }
}
