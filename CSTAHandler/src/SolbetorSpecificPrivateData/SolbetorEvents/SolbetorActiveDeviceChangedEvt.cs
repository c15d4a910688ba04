using System.Collections.Generic;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    public class SolbetorActiveDeviceChangedEvt: CSTAEventReportArgument
    {
        List<TLV> args;
         /// <summary>
         /// Gets the user no.
         /// </summary>
         /// <value>The user no.</value>
         public int userNo { get; private set; }

         /// <summary>
         /// Gets the active device.
         /// </summary>
         /// <value>The active device.</value>
         public int activeDevice { get; private set; }


         /// <summary>
         /// The user number and active device are two siblings four levels down in the first
         /// argument.
         /// </summary>
         internal SolbetorActiveDeviceChangedEvt(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);
            args = argument.TLVList;
            userNo = UniversalTypes.FromByteArrayToInt(args[0].TLVList[0].TLVList[0].TLVList[0].Value);
            activeDevice = UniversalTypes.FromByteArrayToInt(args[0].TLVList[0].TLVList[0].TLVList[1].Value);

        }
    }
}
