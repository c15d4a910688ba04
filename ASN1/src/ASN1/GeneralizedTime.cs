/*
 * Converts between a DateTime and the BER GeneralizedTime encoding, whose content is the ASCII
 * digits YYYYMMDDHHMMSS, and wraps text under a caller-chosen context-specific tag. Encoding
 * builds the digit bytes and passes them to UniversalTypes.EncodeTLV. Decoding takes a TLV that
 * has already been parsed, reads its Value as text and slices the fields back from the end of the
 * digit run.
 */
using ASN1;
using System;
using System.Collections.Generic;

namespace ASN1
{
    //This type is represented with this sequence V
    //Year (4) Month (2) Day (2) Hour (2) Minute (2) Second(2)

    public class GeneralizedTime
    {
        /// <summary>
        /// Set only by the TLV constructor and stays null when the instance is built from a
        /// DateTime.
        /// </summary>
        internal TLV tlv;

        /// <summary>
        /// Holds Value decoded as text with surrounding whitespace trimmed, and the field slices
        /// below read from it.
        /// </summary>
        public string stringTime;
        public string DispalyString { get; private set; }
        public string Year { get; private set; }
        public string Month { get; private set; }
        public string Day { get; private set; }
        public string Hour { get; private set; }
        public string Minute { get; private set; }
        public string Second { get; private set; }

        public byte[] EncodedByteArray { get; private set; }

        /// <summary>
        /// Fills only EncodedByteArray, and the string fields stay null in this direction.
        /// </summary>
        public GeneralizedTime(DateTime time)
        {
            var list = new List<byte>();

            list.AddRange(EncodeInt(time.Year));
            list.AddRange(EncodeInt(time.Month));
            list.AddRange(EncodeInt(time.Day));
            list.AddRange(EncodeInt(time.Hour));
            list.AddRange(EncodeInt(time.Minute));
            list.AddRange(EncodeInt(time.Second));

            // With a four-digit year the content is 14 digits, so the result is tag byte 0x18
            // (universal, primitive, 24), length byte 0x0E and then the digits.
            EncodedByteArray = UniversalTypes.EncodeTLV(list.ToArray(), TagClass.UNIVERSAL, TagForm.Primitive, (int)TagValues.GeneralizedTime);
        }

        public GeneralizedTime(TLV tlv)
        {
            this.tlv = tlv;

            stringTime = UniversalTypes.GetOctetStringHexCHar(tlv.Value);

            // Fields are counted back from the first zone or fraction character, so a trailing Z,
            // offset or fraction does not shift them; without one the string's end is used. Fewer
            // than 14 characters before that point make Substring throw.
            int timeEnd = this.stringTime.IndexOfAny(new[] { 'Z', '+', '-', '.', ',' });
            int tempLength = timeEnd < 0 ? this.stringTime.Length : timeEnd;

            Year = this.stringTime.Substring(tempLength - 14, 4);
            Month = this.stringTime.Substring(tempLength - 10, 2);
            Day = this.stringTime.Substring(tempLength - 8, 2);
            Hour = this.stringTime.Substring(tempLength - 6, 2);
            Minute = this.stringTime.Substring(tempLength - 4, 2);
            Second = this.stringTime.Substring(tempLength - 2, 2);
            
            // Fields appear in year/month/day hour:minute:second order, each exactly as sliced.
            DispalyString = String.Format("{0}/{1}/{2} {3}:{4}:{5}", Year, Month, Day, Hour, Minute, Second);
        }

        private List<byte> EncodeInt(int value)
        {
            var list = new List<byte>();
            var str = value.ToString();

            // Pads single digits, so 7 becomes "07"; wider values such as the year keep their own
            // width.
            if (str.Length < 2)
                str = str.PadLeft(2, '0');

            foreach (char c in str)
            {
                list.Add(Convert.ToByte(c));
            }

            return list;
        }
    }

    //This type is represented with this sequence V, regifred with implicit tag
    public class ImplicitIA5string
    {
        public string implicitString { get; private set; }
        public int ImplicitTag { get; private set; }
        public byte[] encodedByteArray;

        public ImplicitIA5string(string stringMessage, int implicitTag)
        {
            ImplicitTag = implicitTag;
            List<byte> list = new List<byte>();


            foreach (char c in stringMessage)
            {
                // Convert.ToByte(char) throws OverflowException for characters above 255, so each
                // character must fit in one byte.
                list.Add(Convert.ToByte(c));
            }

            // For example, tag 0 and "ab" give 0x80, 0x02, 0x61, 0x62.
            encodedByteArray = UniversalTypes.EncodeTLV(list.ToArray(), TagClass.ContextSpecific, TagForm.Primitive, implicitTag);
        }

        /// <summary>
        /// Takes only the tag number and the text, and encodedByteArray stays null.
        /// </summary>
        public ImplicitIA5string(TLV tlv)
        {
            ImplicitTag = tlv.Tag.TagValue;

            foreach (var i in tlv.Value)
            {
                // Each byte becomes the char with the same code; an empty Value leaves
                // implicitString null.
                implicitString += Convert.ToChar(i).ToString();
            }
        }
    }
}
