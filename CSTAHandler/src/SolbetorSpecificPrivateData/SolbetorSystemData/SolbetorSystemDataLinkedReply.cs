/*
 * Decodes one segment of a linked system data reply: its service cross reference, segment number,
 * last-segment flag and a list of system data responses, and lists them all in the description.
 */
using System;
using System.Collections.Generic;
using ASN1;
using LaNet.TCP.TcpConsole;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorSystemDataLinkedReply: SolbetorSystemData
    {

        public ServiceCrossRefID serviceCrossRefID { get; private set; }

        public int segmentID { get; private set; }

        public Boolean lastSegment { get; private set; }

        public List<SolbetorGetSystemDataResp> solbetorGetSystemDataRespList { private set; get; }



        internal SolbetorSystemDataLinkedReply(ConnectionHandler ch)
            : base(ch)
        {
        }

        internal SolbetorSystemDataLinkedReply(List<TLV> tlvList, ConnectionHandler ch): base(ch)
        {
            // This runs SolbetorSystemData.Populate, so argument is already unwrapped to the inner
            // content and the data type is recorded.
            base.Populate(tlvList);
            
            TLV commonargs = argument;

            // Children are read by position: 0 cross reference, 1 segment ID, 2 last flag, 3
            // response list one level down.
            serviceCrossRefID = new ServiceCrossRefID(commonargs.TLVList[0].TLVList[0].Value);
            segmentID=UniversalTypes.FromByteArrayToInt (commonargs.TLVList[1].TLVList[0].Value);
            lastSegment=UniversalTypes.FromByteArrayToBool (commonargs.TLVList[2].TLVList[0]);

            solbetorGetSystemDataRespList = new List<SolbetorGetSystemDataResp>();

            foreach (TLV tlv in commonargs.TLVList[3].TLVList[0].TLVList )
                solbetorGetSystemDataRespList.Add(new SolbetorGetSystemDataResp (tlv));

         }

        internal sealed override string DisplaySolbetorSysytemData()
        {
            string message = string.Format(base.DisplaySolbetorSysytemData() + "\n Service CrossRefID:" + serviceCrossRefID.ServiceCrossRefHexChars + ";SegmentID:" + segmentID.ToString() + ";Last:" + lastSegment.ToString() + "\n" );
            // Each response appends its own text after the header line.
            foreach (SolbetorGetSystemDataResp kgsdr in solbetorGetSystemDataRespList)
            {
                message += kgsdr.Display();
            }
            return message;
        }
    }
}
