/*
 * Decodes an auto work flag from element 0 and, only when it is on, the interval from element 1;
 * otherwise the interval stays 0.
 */
using ASN1;

namespace CSTAHandler
{
    public class AutoWork
    {
        public bool AutoWorkOn { get; private set; }
        public int AutoWorkInterval
        {
            get;
            set;
        }
        internal AutoWork(TLV tlv)
        {
            AutoWorkOn = UniversalTypes.FromByteArrayToBool(tlv.TLVList[0]);
            if (AutoWorkOn)
                AutoWorkInterval = UniversalTypes.FromByteArrayToInt(tlv.TLVList[1].Value);
        }
    }
}
