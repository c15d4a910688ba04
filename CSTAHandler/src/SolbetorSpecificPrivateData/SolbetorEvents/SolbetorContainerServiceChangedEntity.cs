/*
 * Decodes a container-service-changed event report and exposes the container number read from its
 * argument.
 */
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    public class SolbetorContainerServiceChangedEntity: CSTAEventReportArgument
    {
        List<TLV> args;
        public int ContainerNr { get; private set; }
        internal SolbetorContainerServiceChangedEntity(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);
            args = argument.TLVList;
            // Populate must run first because it fills argument; the number sits three levels down
            // under args[0].
            ContainerNr = UniversalTypes.FromByteArrayToInt(args[0].TLVList[0].TLVList[0].Value);

        }
    }
}
