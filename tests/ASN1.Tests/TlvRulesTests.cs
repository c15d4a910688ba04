/*
 * Checks that the three bytes 02 01 05 decode as a primitive TLV whose value is the single byte 5.
 */
using ASN1;
using Xunit;

namespace ASN1.Tests
{
    public class TlvRulesTests
    {
        [Fact]
        public void ShortPrimitiveIsDecoded()
        {
            var tlv = new TLV(new byte[] { 0x02, 0x01, 0x05 });
            Assert.Equal(TagForm.Primitive, tlv.Tag.TagForm);
            Assert.Equal(new byte[] { 0x05 }, tlv.Value);
        }
    }
}
