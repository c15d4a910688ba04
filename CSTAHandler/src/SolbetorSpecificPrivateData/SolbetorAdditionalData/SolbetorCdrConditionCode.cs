/*
 * Carries one condition code in both directions. Encoding writes the enum, cast to a byte, as a
 * universal primitive TLV with tag 10. The TLV constructor instead runs this class's Decode.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorAdditionalData
{
    class SolbetorCdrConditionCode : SolbetorAdditionalData
    {
        public SOLBETORCdrConditionCode conditionCode { get; private set; }

        public SolbetorCdrConditionCode(SOLBETORCdrConditionCode _conditionCode)
        {
            conditionCode = _conditionCode;
        }

        internal SolbetorCdrConditionCode(TLV tlv)
        {
            conditionCode = Decode(tlv);
        }
        protected sealed override byte[] GetAdditionalDataArgument()
        {
            //CDRConditionType ::= enumerated {d,f,o,r,u}
            return UniversalTypes.EncodeTLV(UniversalTypes.EncodeEnum((byte)conditionCode), TagClass.UNIVERSAL, TagForm.Primitive,
                10);
        }


        /// <summary>
        /// Takes the Value of the first child of the element returned by the base Decode, without
        /// checking which alternative's tag it carries, and casts the resulting integer to the
        /// enum.
        /// </summary>
        internal new SOLBETORCdrConditionCode Decode(TLV argument)
        {
            TLV data = base.Decode(argument);
            //CDRConditionCode ::= CHOICE {
	        //    extChoice [0] CDRConditionExtType,
	        //    enumTypes [1] CDRConditionType}

            return (SOLBETORCdrConditionCode)UniversalTypes.FromByteArrayToInt(data.TLVList[0].Value);
        }
    }
}
