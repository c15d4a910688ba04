/*
 * Holds the complete universal INTEGER encoding of an int, built once with minimal
 * two's-complement content, and returns it through IUniversal.
 */
namespace ASN1
{
    public class UniversalInteger : IUniversal
    {
        private byte[] value;

        public UniversalInteger(int value)
        {
            this.value = UniversalTypes.EncodeTLV(UniversalTypes.FromIntToByteArray(value), TagClass.UNIVERSAL, TagForm.Primitive, (int)TagValues.INTEGER);
        }

        public byte[] getByteArrayFromValue()
        {
            return value;
        }
    }
}
