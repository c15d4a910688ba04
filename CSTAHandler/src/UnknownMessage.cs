/*
 * Keeps the raw TLV of a message of an unrecognized kind and adds "Unknown Message" to the base
 * description.
 */
using ASN1;

namespace CSTAHandler
{
    public class UnknownMessage : Message
    {
        internal UnknownMessage(TLV tlv)
        {
            this.tlv = tlv;                
        }

        public override string GetMessageDescription()
        {
            return string.Format("{0}\n Unknown Message", base.GetMessageDescription());
        }
    }
}
