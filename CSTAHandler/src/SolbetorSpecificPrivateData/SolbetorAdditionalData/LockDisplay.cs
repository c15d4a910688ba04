/*
 * Encodes a boolean lock flag as additional data. EncodeBool's output goes in a universal,
 * primitive TLV with tag 11, which the base class then wraps under tag 6.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorAdditionalData
{
    class LockDisplay : SolbetorAdditionalData
    {
        public bool Lock { get; set; }

        public LockDisplay(bool _lock)
        {
            Lock = _lock;
        }


        protected sealed override byte[] GetAdditionalDataArgument()
        {
            return UniversalTypes.EncodeTLV(UniversalTypes.EncodeBool(Lock), TagClass.UNIVERSAL, TagForm.Primitive,
                11);
        }

        
    }
}
