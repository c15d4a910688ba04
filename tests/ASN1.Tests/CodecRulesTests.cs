using System.Linq;
using ASN1;
using Xunit;

namespace ASN1.Tests
{
    public class CodecRulesTests
    {
        [Theory]
        [InlineData(31, new byte[] { 0xBF, 0x1F })]
        [InlineData(200, new byte[] { 0xBF, 0x81, 0x48 })]
        public void TagAbove30TakesTheHighTagNumberForm(int tag, byte[] identifier)
        {
            byte[] encoded = UniversalTypes.EncodeTLV(UniversalTypes.EncodeNull(), TagClass.ContextSpecific, TagForm.Constructed, tag);

            Assert.Equal(identifier, encoded.Take(identifier.Length));
            TLV decoded = new TLV(encoded);
            Assert.Equal(tag, decoded.Tag.TagValue);
            Assert.Equal(new byte[] { 5, 0 }, decoded.TLVList.Single().byteArray);
        }

        [Fact]
        public void ValueOver255BytesKeepsItsWholeLength()
        {
            byte[] value = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

            byte[] encoded = UniversalTypes.EncodeSequence(new[] { UniversalTypes.EncodeOctetString(value), UniversalTypes.EncodeInteger(7) }.ToList());

            Assert.Equal(new byte[] { 0x30, 0x82, 0x01, 0x33, 0x04, 0x82, 0x01, 0x2C }, encoded.Take(8));
            TLV decoded = new TLV(encoded);
            Assert.Equal(value, decoded.TLVList[0].Value);
            Assert.Equal(7, UniversalTypes.FromByteArrayToInt(decoded.TLVList[1].Value));
        }
    }
}
