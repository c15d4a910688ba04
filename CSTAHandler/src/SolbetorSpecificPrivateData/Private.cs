/*
 * Base for private-data objects: a subclass supplies its argument bytes, Encode wraps them in two
 * constructed tags, and Decode unwraps the two outer layers of a received tree.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData
{
    public abstract class Private
    {
        internal byte[] Encode()
        {
            byte[] arg = GetSpecificPrivateDataArgument();
            // The argument goes inside constructed context tag [1], and that goes inside
            // constructed application tag [30].
            byte[] seq = UniversalTypes.EncodeTLV(arg, TagClass.CONTEXT, TagForm.CONSTRUCTED, 1);
            return UniversalTypes.EncodeTLV(seq, TagClass.APPLICATION, TagForm.CONSTRUCTED, 30);
        }

        internal virtual TLV Decode(TLV argument)
        {
            // Assumes at least two levels of nesting and takes the first child at each level.
            return argument.TLVList[0].TLVList[0];
        }

        public virtual byte[] GetSpecificPrivateDataArgument()
        {
            return null;
        }
    }
}
