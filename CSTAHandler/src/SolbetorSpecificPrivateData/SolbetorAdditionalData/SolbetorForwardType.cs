/*
 * Encodes a forwarding type as additional data: the enum, cast to a byte, goes in a universal,
 * primitive TLV with tag 1 inside the base class's tag-6 wrapper.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorAdditionalData
{
    class SolbetorForwardType : SolbetorAdditionalData
    {
        public ForwardingTypes forwardType { get; set; }

        public SolbetorForwardType(ForwardingTypes _forwardType)
        {
            forwardType = _forwardType;
        }

        protected sealed override byte[] GetAdditionalDataArgument()
        {

            return UniversalTypes.EncodeTLV(UniversalTypes.EncodeEnum((byte)forwardType), TagClass.UNIVERSAL, TagForm.Primitive,
                1);
        }
    }
}
