/*
 * Decodes an incoming CDR report and acknowledges it. The cross-reference ID comes from element 0,
 * the CDR info from element 2 and an optional condition code from element 3. A CDRReportResult
 * with the same invoke ID and opcode is then sent back.
 */
using System.Collections.Generic;
using ASN1;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorAdditionalData;


namespace CSTAHandler
{
    public class CDRReport : Invoke
    {
        public OctetString CdrCrossRefID;
        public SOLBETORCdrConditionCode ConditionCode;
        public CDRInfo cdrInfo;
        internal CDRReport(List<TLV> tlvList, ConnectionHandler ch) : base(ch)
        {
            // Stays none when the argument has only three elements.
            ConditionCode = SOLBETORCdrConditionCode.none;
            Populate(tlvList);
            CdrCrossRefID = new OctetString(argument.TLVList[0].Value);
            cdrInfo = new CDRInfo(argument.TLVList[2]);
            
            if(argument.TLVList.Count>3)
                ConditionCode =new SolbetorCdrConditionCode(argument.TLVList[3]).conditionCode;
            // The acknowledgment is sent from the constructor after decoding, so a decoding
            // failure above means no acknowledgment goes out.
            ch.pbxHandler.Send(new CDRReportResult(InvokeID, opcode).EncodedCDRReportResult);
        }

        public override string GetMessageDescription()
        {
            string description = string.Format(base.GetMessageDescription() + "\n CDR Report:(" + argument.TLVList.Count.ToString()+")\n" +
                "     CDR CrossRefID:" + CdrCrossRefID.HexChars);

            description +=  cdrInfo.Display();

            if(argument.TLVList.Count>3)
            description += string.Format("\n     Condition Code:" + ConditionCode.ToString());
                     return description;
        }
    }
}
