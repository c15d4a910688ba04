/*
 * Builds the encoded acknowledgment for a CDR report: a NULL result tagged with the report's
 * invoke ID and opcode, ready to send.
 */
using ASN1;

namespace CSTAHandler
{
    class CDRReportResult : Result
    {
        internal byte[] EncodedCDRReportResult { get; set; }
        internal CDRReportResult(int InvokeID, int opcode)
        {
            EncodedCDRReportResult = EncodeResult(UniversalTypes.EncodeNull(),InvokeID, opcode);
        }
    }
}
