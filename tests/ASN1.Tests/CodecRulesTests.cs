/*
 * Round-trips values through UniversalTypes' encoders and the TLV parser, and pins the exact bytes
 * for four cases: tags above 30 in the high-tag-number form, lengths over 255 in the long form, a
 * negative INTEGER in two's complement, and GeneralizedTime with and without a trailing Z zone.
 */
using System;
using System.Linq;
using System.Text;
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

            // For tag 200, 0xBF is context-specific (0x80) plus constructed (0x20) plus 0x1F. Then
            // 200 = 1×128 + 72 gives 0x81 (continuation bit set) followed by 0x48. Tag 31 fits in
            // one byte, 0x1F.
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

            // 0x82 means two length bytes follow. The octet string holds 300 = 0x012C bytes, and
            // the sequence holds 4 + 300 + 3 (INTEGER 7) = 307 = 0x0133 bytes.
            Assert.Equal(new byte[] { 0x30, 0x82, 0x01, 0x33, 0x04, 0x82, 0x01, 0x2C }, encoded.Take(8));
            TLV decoded = new TLV(encoded);
            Assert.Equal(value, decoded.TLVList[0].Value);
            Assert.Equal(7, UniversalTypes.FromByteArrayToInt(decoded.TLVList[1].Value));
        }

        [Fact]
        public void NegativeIntegerKeepsItsSign()
        {
            byte[] encoded = UniversalTypes.EncodeInteger(-129);

            // -129 needs two bytes because 0x10000 − 129 = 0xFF7F. Its top bit is set, so it
            // decodes back as negative.
            Assert.Equal(new byte[] { 0x02, 0x02, 0xFF, 0x7F }, encoded);
            Assert.Equal(-129, UniversalTypes.FromByteArrayToInt(new TLV(encoded).Value));
        }

        [Fact]
        public void GeneralizedTimeKeepsItsSecondsAndReadsAZone()
        {
            GeneralizedTime sent = new GeneralizedTime(new DateTime(2026, 12, 13, 21, 45, 7));
            Assert.Equal("2026/12/13 21:45:07", new GeneralizedTime(new TLV(sent.EncodedByteArray)).DispalyString);

            byte[] utc = UniversalTypes.EncodeTLV(Encoding.ASCII.GetBytes("20261213214507Z"), TagClass.UNIVERSAL, TagForm.Primitive, (int)TagValues.GeneralizedTime);
            Assert.Equal("2026/12/13 21:45:07", new GeneralizedTime(new TLV(utc)).DispalyString);
        }
    }
}
