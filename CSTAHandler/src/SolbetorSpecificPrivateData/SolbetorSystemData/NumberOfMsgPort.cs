/*
 * Holds a message port count and a free port count read from the first child of a TLV, and formats
 * them.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class NumberOfMsgPort
    {
        public int numberOfMsgPort { get; private set; }
        public int numberOfFreePort { get; private set; }

        internal NumberOfMsgPort(TLV tlv)
        { 
           numberOfMsgPort =  UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[0].Value);
           numberOfFreePort = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[1].Value); 
        }

        public string GetDisplayString()
        { 
                // For 8 ports with 3 free this yields "Total Number:8;Free Ports:3".
                return string.Format("Total Number:" +numberOfMsgPort.ToString() + ";Free Ports:" + numberOfFreePort.ToString());
        }
    }
}
