/*
 * Supplies the fixed two-byte NULL encoding: tag 5, zero length and no content.
 */
namespace ASN1
{
    public class UniversalNull : IUniversal
    {
        private byte[] ByteValue;

        public UniversalNull()
        {
            ByteValue = new byte[] { 5, 0 };
        }

        public byte[] getByteArrayFromValue()
        {
            return ByteValue;
        }
    }
}
