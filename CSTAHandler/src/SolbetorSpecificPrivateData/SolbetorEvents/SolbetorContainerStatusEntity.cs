/*
 * Decodes a container status event report into the reporting device and its status, both taken
 * from the first argument element after Populate fills argument.
 */
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    public class SolbetorContainerStatusEntity : CSTAEventReportArgument
    {

        List<TLV> args;
        public DeviceObject deviceID { get; private set; }
        public SolbetorContainerStatus status { get; private set; }

        internal SolbetorContainerStatusEntity(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);
            args = this.argument.TLVList;
            deviceID = new DeviceObject(args[0].TLVList[0].TLVList[0].TLVList[0].TLVList[0], false);
            // The status is a sibling of the device branch: its first child's integer is cast to
            // the enum.
            status = (SolbetorContainerStatus)UniversalTypes.FromByteArrayToInt(args[0].TLVList[0].TLVList[0].TLVList[1].TLVList[0].Value);
        }
    }
}
