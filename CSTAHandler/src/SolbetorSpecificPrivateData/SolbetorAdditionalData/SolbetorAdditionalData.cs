/*
 * Base for additional-data items. Subclasses supply their inner bytes through
 * GetAdditionalDataArgument, and GetSpecificPrivateDataArgument wraps them in a universal,
 * primitive TLV with tag 6.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorAdditionalData
{
    class SolbetorAdditionalData : Private
    {
        public SolbetorAdditionalData()
        {
            
        }


        public override byte[] GetSpecificPrivateDataArgument()
        {
             byte[] additionalList = GetAdditionalDataArgument();
            return UniversalTypes.EncodeTLV(additionalList, TagClass.UNIVERSAL, TagForm.Primitive,
                6);
        }

        protected virtual byte[] GetAdditionalDataArgument()
        {
            return null;
        }

         /// <summary>
         /// Hides rather than overrides Private.Decode, so a call through a Private reference runs
         /// the base version. Returns the first child, which requires TLVList to be non-empty.
         /// </summary>
         internal new virtual TLV Decode(TLV argument)
         {
             TLV AdditionalDataTLV = base.Decode(argument);
            return AdditionalDataTLV.TLVList[0];
        }
    }

    

}
