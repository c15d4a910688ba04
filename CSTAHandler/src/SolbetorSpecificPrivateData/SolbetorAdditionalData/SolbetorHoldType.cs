/*
 * Encodes a hold type as additional data: the enum, cast to a byte, goes in a universal, primitive
 * TLV with tag 9 inside the base class's tag-6 wrapper.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorAdditionalData
{
    class SolbetorHoldType : SolbetorAdditionalData
    {
        public HoldTypes holdType { get; set; }

        public SolbetorHoldType(HoldTypes holdType)
        {
            this.holdType = holdType;
        }

        protected sealed override byte[] GetAdditionalDataArgument()
        {
            return UniversalTypes.EncodeTLV(UniversalTypes.EncodeEnum((byte)holdType), TagClass.UNIVERSAL, TagForm.Primitive,
                9);
        }
    }
}
