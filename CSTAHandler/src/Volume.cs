/*
 * Encodes a volume either as an ENUMERATED relative step from VolInc or as an INTEGER absolute
 * level from VolAbs, and keeps the bytes in Encoded.
 */
using ASN1;
using LaNet.Log;

namespace CSTAHandler
{
    public class Volume
    {
        internal byte[] Encoded { get; private set; }

        public Volume(VolInc volIncr)
        {
            this.Encoded = UniversalTypes.EncodeEnum((byte)volIncr);
        }

        public Volume(VolAbs volAbs)
        {
            this.Encoded = UniversalTypes.EncodeInteger((int)volAbs);
        }
    }
}
