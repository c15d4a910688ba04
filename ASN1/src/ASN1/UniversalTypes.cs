/*
 * Static BER helpers: integer and bit conversions, Encode methods that build content bytes and
 * pass them to EncodeTLV, and decoders that turn TLV values back into ints, bools, strings or
 * DateTime. EncodeTLV joins the outputs of EncodeTag, EncodeLength and the content, so every
 * encoder that calls it shares one tag and length format. Composite encoders such as
 * EncodeSequence take elements that are already encoded and only concatenate them before wrapping.
 * TLV parsing calls bytesToInt here to read long-form lengths.
 */
using System;
using System.Collections.Generic;

namespace ASN1
{
    public static class UniversalTypes
    {
        /// <summary>
        /// Integer carries INTEGER's tag number, 2.
        /// </summary>
        public enum TagTypes { Integer = TagValues.INTEGER }

        //Convert byte[] to int
        public static int FromByteArrayToInt(this byte[] message)
        {
            int result = 1;

            string stringResult = string.Empty;

            // The first byte's top bit is the sign, and an empty array throws here.
            string binary = Convert.ToString(message[0], 2).PadLeft(8, '0');

            if (binary.Substring(0, 1) == "0")
            {
                foreach (byte i in message)
                    stringResult += Convert.ToString(i, 2).PadLeft(8, '0');
            }
            else
            {
                foreach (byte i in message)
                    stringResult += Convert.ToString(i, 2).PadLeft(8, '0');
                // Sign extension: 0xFF, 0x38 becomes sixteen 1s followed by those bits, which
                // Convert.ToInt32 reads as -200.
                stringResult = stringResult.PadLeft(32, '1');
            }

            result = Convert.ToInt32(stringResult, 2);

            return result;
        }

        //Convert int to byte[]
        public static byte[] FromIntToByteArray(int number)
        {
            // -1 is returned as two bytes, 0xFF, 0xFF.
            if (number == -1)
            {
                return new byte[] { 255, 255 };
            }

            // For a negative number this gives all 32 two's-complement bits, and no padding is
            // added.
            string preResult = Convert.ToString(number, 2);

            //Add 0s in FRONT of the string to round the number of bits in multiples of 8
            int remainder = number < 0 ? 0 : 8 - preResult.Length % 8;
            // A positive number whose bit count is already a multiple of 8 gains a whole zero
            // byte: 200 becomes 0x00, 0xC8, so its top bit reads as positive. For 5 the result is
            // a single 0x05.
            preResult = preResult.PadLeft(preResult.Length + remainder, '0');
            // Drops leading 0xFF bytes while the next bit is still 1: -200 becomes 0xFF, 0x38 and
            // -2 becomes 0xFE.
            while (number < 0 && preResult.Length > 8 && preResult.StartsWith("111111111"))
                preResult = preResult.Substring(8);

            //Find how many bytes we need for the result
            int numberOfBytes = preResult.Length / 8;

            byte[] result = new byte[numberOfBytes];

            for (int i = 0; i < numberOfBytes; i++)
            {
                result[i] = Convert.ToByte(preResult.Substring(8 * i, 8), 2);
            }

            return result;
        }

        //Convert int to byte[]
        public static byte[] FromIntToSimpleArray(int number)
        {
            // Same padding with no sign handling, for lengths: 300 becomes 0x01, 0x2C and 200
            // becomes 0x00, 0xC8.
            string preResult = Convert.ToString(number, 2);

            //Add 0s in FRONT of the string to round the number of bits in multiples of 8
            preResult = preResult.PadLeft(preResult.Length + (8 - preResult.Length % 8), '0');

            //Find how many bytes we need for the result
            int numberOfBytes = preResult.Length / 8;

            byte[] result = new byte[numberOfBytes];

            for (int i = 0; i < numberOfBytes; i++)
            {
                result[i] = Convert.ToByte(preResult.Substring(8 * i, 8), 2);
            }

            return result;
        }

        /// <summary>
        /// Parses a whole TLV and adds up its value bytes, so a one-byte enum returns that byte.
        /// </summary>
        public static int FromEnumToInt(byte[] message)
        {
            var result = 0;
            var tmpTLV = new TLV(message);

            foreach (var i in tmpTLV.Value)
                result += i;

            return result;
        }

        /// <summary>
        /// Tag 5 followed by a zero length.
        /// </summary>
        public static byte[] EncodeNull()
        {
            return new byte[] { 5, 0 };
        }

        /// <summary>
        /// true is written as 0xFF and false as 0x00, so true gives 0x01, 0x01, 0xFF.
        /// </summary>
        public static byte[] EncodeBool(bool value)
        {
            byte[] tmpArray = new byte[1];
            tmpArray[0] = value ? (byte)255 : (byte)0;
            return EncodeTLV(tmpArray, TagClass.UNIVERSAL, TagForm.Primitive, (int)TagValues.BOOLEAN);
        }

        /// <summary>
        /// value is a string of '0' and '1' characters. "101" is padded to "10100000", giving
        /// content 0x05, 0xA0, where the first byte counts the unused bits; any other character
        /// makes Convert.ToByte throw.
        /// </summary>
        public static byte[] EncodeBitString(string value)
        {
            var tmpLength = (8 - value.Length % 8) % 8;
            var tmpString = value.PadRight(value.Length + tmpLength, '0');

            List<byte> tmpList = new List<byte>();
            tmpList.Add(Convert.ToByte(tmpLength));
            for (int i = 0; i < tmpString.Length; i += 8)
            {
                string tmpMyBin = tmpString.Substring(i, 8);
                byte tmp = Convert.ToByte(tmpMyBin, 2);
                tmpList.Add(tmp);
            }

            return UniversalTypes.EncodeTLV(tmpList.ToArray(), TagClass.UNIVERSAL, TagForm.Primitive, (int)TagValues.BIT_STRING);
        }

        public static byte[] EncodeInteger(int value)
        {
            return UniversalTypes.EncodeTLV(UniversalTypes.FromIntToByteArray(value), TagClass.UNIVERSAL, TagForm.Primitive, (int)TagValues.INTEGER);
        }

        /// <summary>
        /// Uses the int's minimal two's-complement bytes as the octet content.
        /// </summary>
        public static byte[] EncodeOctetString(int value)
        {
            return UniversalTypes.EncodeTLV(UniversalTypes.FromIntToByteArray(value), TagClass.UNIVERSAL, TagForm.Primitive, (int)TagValues.OCTET_STRING);
        }

        /// <summary>
        /// Code page 1251 gives one byte per character.
        /// </summary>
        public static byte[] EncodeOctetString(string value)
        {
            var tmpList = System.Text.Encoding.GetEncoding(1251).GetBytes(value);
            return EncodeTLV(tmpList, TagClass.UNIVERSAL, TagForm.Primitive, (int)TagValues.OCTET_STRING);
        }

        public static byte[] EncodeOctetString(byte[] byteArray)
        {
            return UniversalTypes.EncodeTLV(byteArray, TagClass.UNIVERSAL, TagForm.Primitive, (int)TagValues.OCTET_STRING);
        }

        /// <summary>
        /// For example, content 0x05 with universal, primitive, tag 2 gives 0x02, 0x01, 0x05.
        /// </summary>
        public static byte[] EncodeTLV(byte[] argument, TagClass tagClass, TagForm tagForm, int tagValue)
        {
            var EncodedTag = EncodeTag(tagClass, tagForm, tagValue);
            var EncodedLength = EncodeLength(argument);

            byte[] TLV = new byte[EncodedTag.Length + EncodedLength.Length + argument.Length];

            Array.Copy(EncodedTag, TLV, EncodedTag.Length);
            Array.Copy(EncodedLength, 0, TLV, EncodedTag.Length, EncodedLength.Length);
            Array.Copy(argument, 0, TLV, EncodedTag.Length + EncodedLength.Length, argument.Length);

            return TLV;
        }

        /// <summary>
        /// Each element must already be a full encoding; they are joined in list order under tag
        /// 16, constructed, which makes the first byte 0x30.
        /// </summary>
        public static byte[] EncodeSequence(List<byte[]> argumentList)
        {
            var tmpList = new List<byte>();

            foreach (var arg in argumentList)
                foreach (var arg1 in arg)
                    tmpList.Add(arg1);

            return UniversalTypes.EncodeTLV(tmpList.ToArray(), TagClass.UNIVERSAL, TagForm.Constructed, (int)TagValues.SEQUENCE_SEQUENCE_OF);
        }

        /// <summary>
        /// Context-specific constructed: Tag 1 gives a first byte of 0xA1.
        /// </summary>
        public static byte[] EncodeImplicitSequence(List<byte[]> argumentList, int Tag)
        {
            var tmpList = new List<byte>();

            foreach (var arg in argumentList)
                foreach (var arg1 in arg)
                    tmpList.Add(arg1);

            return UniversalTypes.EncodeTLV(tmpList.ToArray(), TagClass.ContextSpecific, TagForm.Constructed, Tag);
        }

        /// <summary>
        /// Wraps a complete encoding, so tag 0 puts 0xA0 and a length in front of it.
        /// </summary>
        public static byte[] EncodeExplicitTag(byte[] argument, int explicitTag)
        {
            return UniversalTypes.EncodeTLV(argument, TagClass.ContextSpecific, TagForm.Constructed, explicitTag);
        }

        public static byte[] EncodeEnum(byte value)
        {
            return EncodeTLV(new byte[] { value }, TagClass.UNIVERSAL, TagForm.Primitive, (int)TagValues.ENUMERATED);
        }

        /// <summary>
        /// Context-specific primitive, so tag 0 gives 0x80, 0x01 and the value.
        /// </summary>
        public static byte[] EncodeImplicitEnum(byte value, byte implicitTag)
        {
            return EncodeTLV(new byte[] { value }, TagClass.ContextSpecific, TagForm.Primitive, implicitTag);
        }

        public static byte[] EncodeImplicitInteger(int value, byte implicitTag)
        {
            return EncodeTLV(UniversalTypes.FromIntToByteArray(value), TagClass.ContextSpecific, TagForm.Primitive, implicitTag);
        }

        public static byte[] EncodeIA5String(string stringMessage)
        {
            var tmpList = System.Text.Encoding.GetEncoding(1251).GetBytes(stringMessage);

            return EncodeTLV(tmpList, TagClass.UNIVERSAL, TagForm.Primitive, (int)TagValues.IA5String);
        }

        /// <summary>
        /// Writes decimal values separated by spaces, so 1, 255 gives "1 255" and an empty array
        /// gives "".
        /// </summary>
        public static string GetOctetString(byte[] byteArray)
        {
            string tempRes = string.Empty;

            foreach (var i in byteArray)
            {
                tempRes += i.ToString() + " ";
                continue;
            }

            return tempRes.Trim();
        }

        /// <summary>
        /// Decodes with code page 1251 and falls back to ASCII if that encoding cannot be obtained;
        /// leading and trailing whitespace is removed.
        /// </summary>
        public static string GetOctetStringHexCHar(this byte[] byteArray)
        {
            string tempRes = null;

            try
            {
                tempRes = System.Text.Encoding.GetEncoding(1251).GetString(byteArray).Trim();

            }
            catch (Exception)
            {
                tempRes = System.Text.Encoding.ASCII.GetString(byteArray).Trim();
            }

            if (tempRes == null)
            {
                tempRes = string.Empty;
            }

            return tempRes;
        }

        /// <summary>
        /// Sign-extends Value first, so any nonzero content, 0x01 or 0xFF, is true; an empty Value
        /// throws.
        /// </summary>
        public static bool FromByteArrayToBool(this TLV tlv)
        {
            if (FromByteArrayToInt(tlv.Value) != 0)
                return true;
            else
                return false;
        }

        //Encode length of data octets
        private static byte[] EncodeLength(byte[] argument)
        {
            byte[] EncodedLength;
            string tmpBin;

            // Lengths up to 127 take one byte whose top bit is clear.
            if (argument.Length < 128)
            {
                tmpBin = '0' + Convert.ToString(argument.Length, 2);
                EncodedLength = new byte[1];
                EncodedLength[0] = (byte)Convert.ToInt32(tmpBin, 2);
            }
            else
            {
                var tmpLength = UniversalTypes.FromIntToSimpleArray(argument.Length);

                // The first byte is 0x80 plus the count of length octets, so 300 gives 0x82, 0x01,
                // 0x2C.
                tmpBin = '1' + Convert.ToString(tmpLength.Length, 2).PadLeft(7, '0');
                EncodedLength = new byte[tmpLength.Length + 1];
                EncodedLength[0] = (byte)Convert.ToInt32(tmpBin, 2);

                Array.Copy(tmpLength, 0, EncodedLength, 1, tmpLength.Length);
            }

            return EncodedLength;
        }

        //Encode tag octets; tags above 30 take the high-tag-number form
        private static byte[] EncodeTag(TagClass tagClass, TagForm tagForm, int tagValue)
        {
            string tmpBin = string.Empty;
            byte[] tagArray;

            //Encode Class
            string class1 = GetTagClass(tagClass);

            //Encode Form
            string form = GetTagForm(tagForm);

            if (tagValue <= 30)
            {
                tagArray = new byte[1];

                // Class bits, then the form bit, then five tag bits: context-specific,
                // constructed, tag 1 gives 10100001, which is 0xA1.
                tmpBin = class1 + form + Convert.ToString(tagValue, 2).PadLeft(5, '0');
                tagArray[0] = Convert.ToByte(Convert.ToInt32(tmpBin, 2));
            }
            else
            {
                // A low five bits of 11111 signal that base-128 tag digits follow.
                var high = new List<byte> { Convert.ToByte(Convert.ToInt32(class1 + form + "11111", 2)) };
                // Groups of 7 bits go from high to low, starting at the first nonzero group, and
                // each byte but the last sets bit 8; 200 gives 0x81, 0x48.
                for (int shift = 28; shift >= 0; shift -= 7)
                    if ((tagValue >> shift) != 0 || shift == 0)
                        high.Add((byte)(((tagValue >> shift) & 0x7F) | (shift > 0 ? 0x80 : 0)));
                tagArray = high.ToArray();
            }


            return tagArray;
        }

        private static string GetTagClass(TagClass tagClass)
        {
            switch (tagClass)
            {
                case TagClass.UNIVERSAL:
                    return "00";

                case TagClass.APPLICATION:
                    return "01";

                case TagClass.ContextSpecific:
                    return "10";

                case TagClass.PRIVATE:
                    return "11";

                default:
                    // Reached only for values outside the four named classes.
                    return "11";
            }
        }

        private static string GetTagForm(TagForm tagForm)
        {
            switch (tagForm)
            {
                case TagForm.Primitive:
                    return "0";

                case TagForm.Constructed:
                    return "1";
            }

            // Any form other than the two named ones is written as primitive.
            return "0";
        }

        public static DateTime ToDateTime(this GeneralizedTime generalizaedTime)
        {
            // Field strings go through Convert.ToInt32, so non-digit text throws FormatException
            // and an impossible date or time makes the DateTime constructor throw.
            return new DateTime(Convert.ToInt32(generalizaedTime.Year), Convert.ToInt32(generalizaedTime.Month), Convert.ToInt32(generalizaedTime.Day),
                        Convert.ToInt32(generalizaedTime.Hour), Convert.ToInt32(generalizaedTime.Minute), Convert.ToInt32(generalizaedTime.Second));
        }

        public static long bytesToInt(this byte[] array)
        {
            // Reverses the caller's array in place to read it big-endian on little-endian
            // machines.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(array);

            byte[] buffer;

            // Five to eight bytes are read as Int64; more than eight do not fit the buffer, and
            // the copy throws.
            if (array.Length > 4)
            {
                buffer = new byte[8];
                Array.Copy(array, buffer, array.Length);

                return BitConverter.ToInt64(buffer, 0);
            }

            else if (array.Length > 2)
            {
                // Three or four bytes are read as a signed Int32, so a four-byte value with its
                // top bit set comes out negative.
                buffer = new byte[4];
                Array.Copy(array, buffer, array.Length);

                return BitConverter.ToInt32(buffer, 0);
            }

            else
            {
                buffer = new byte[2];
                Array.Copy(array, buffer, array.Length);

                // Up to two bytes are read unsigned: 0x01, 0x2C gives 300 and an empty array gives
                // 0.
                return BitConverter.ToUInt16(buffer, 0);
            }
        }
    }
}
