/*
 * Lets a type hand its finished byte encoding to TLV.
 */
namespace ASN1
{
    public interface IUniversal
    {
        byte[] getByteArrayFromValue();
    }
}
