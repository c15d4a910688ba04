/*
 * Parses one BER tag-length-value element from a byte array and, for a constructed element,
 * recursively parses its contents into child TLVs. The constructor runs decodeTag,
 * getPrimitiveLength and getPrimitiveValue in that order. Each step removes its bytes from the
 * front of the message field and appends them to byteArray, so afterwards byteArray holds exactly
 * this element's bytes and message holds whatever followed it. getListOfTLVs relies on that byte
 * count to step from one child to the next.
 */
using ASN1;
using System;
using System.Collections.Generic;

namespace ASN1
{
    [Serializable()]
    public class TLV
    {
        public Tag Tag { get; private set; }
        /// <summary>
        /// Content length only, without the tag or length octets.
        /// </summary>
        internal int Length { get; private set; }
        public byte[] Value { get; private set; }

        public List<TLV> TLVList { get; private set; }
        /// <summary>
        /// Working buffer that shrinks as each step consumes bytes; after parsing it holds the
        /// bytes that follow this element.
        /// </summary>
        public byte[] message;
        /// <summary>
        /// Its Count is the total size of this element and is used as the step size when parsing
        /// siblings.
        /// </summary>
        public List<byte> byteArray;

        public TLV() { }

        public TLV(byte[] message)
        {
            this.message = message;
            byteArray = new List<byte>();

            this.Tag = decodeTag(message);
            Length = getPrimitiveLength();
            // These calls depend on their order, because each one reads message as the previous
            // step left it.
            getPrimitiveValue();

            //Constructed Form & Have a length
            if (Tag.TagForm == TagForm.Constructed && Length != 0)
            {
                TLVList = getListOfTLVs();
            }
        }

        /// <summary>
        /// Value here holds the whole encoding, for example 0x02, 0x01, 0x05 from
        /// UniversalInteger(5), not only its content; Tag, Length and TLVList stay unset.
        /// </summary>
        public TLV(IUniversal universalType)
        {
            Value = universalType.getByteArrayFromValue();
        }

        private Tag decodeTag(byte[] message)
        {
            // For example, 0xA1 is "10100001": class bits 10 give context-specific, form bit 1
            // gives constructed, and the low five bits give tag 1.
            string tmpBin = ToBinary(message[0]);

            TagClass tagClass = getTagClass(tmpBin);
            TagForm tagForm = getTagForm(tmpBin);
            int tag = getTagValue(message);

            return new Tag(tagClass, tagForm, tag);
        }

        private TagClass getTagClass(string binaryString)
        {
            TagClass tagClass = TagClass.UNIVERSAL;

            switch (binaryString.Substring(0, 2))
            {
                case "00":
                    tagClass = TagClass.UNIVERSAL;
                    break;

                case "01":
                    tagClass = TagClass.APPLICATION;
                    break;

                case "10":
                    tagClass = TagClass.ContextSpecific;
                    break;

                case "11":
                    tagClass = TagClass.PRIVATE;
                    break;

                default:
                    break;
            }

            return tagClass;
        }

        private TagForm getTagForm(string binaryString)
        {
            TagForm tagForm = TagForm.Primitive;

            switch (binaryString.Substring(2, 1))
            {
                case "0":
                    tagForm = TagForm.Primitive;
                    break;
                case "1":
                    tagForm = TagForm.Constructed;
                    break;
                default:
                    break;
            }

            return tagForm;
        }

        private int getTagValue(byte[] message)
        {
            string tmpBin = ToBinary(message[0]);
            int initPosn = 1;
            byteArray.Add(message[0]);

            // The low five bits hold the tag number, and 31 (all ones) marks the multi-octet form.
            int tagValue = Convert.ToByte(tmpBin.Substring(3, 5), 2);

            if (tagValue > 30)
            {
                tagValue = 0;

                for (int i = 1; i < message.Length; i++)
                {
                    byteArray.Add(message[i]);
                    string newBin = ToBinary(message[i]);
                    // Base-128 digits are read until a byte with a clear top bit; 0x1F, 0x81, 0x48
                    // gives (1 << 7) + 72 = 200.
                    tagValue = (tagValue << 7) + Convert.ToByte(newBin.Substring(1, 7), 2);

                    if (newBin[0] == '0')
                    {
                        initPosn = i + 1;
                        break;
                    }
                }
            }

            // Drops the identifier octets so the length step starts at the front.
            this.message = new byte[message.Length - initPosn];
            Array.Copy(message, initPosn, this.message, 0, this.message.Length);

            return tagValue;
        }

        private int getPrimitiveLength()
        {
            byte[] tempMessage;
            int length = 0;

            string tmpBin = ToBinary(message[0]);
            byteArray.Add(message[0]);


            //Check if the bit with 8 weight is 0; actually it's used for octet strings 
            if (tmpBin[0] == '0')
            {
                tempMessage = new byte[message.Length - 1];
                // Short form: the low seven bits are the length, so 0x05 means 5 content bytes.
                length = Convert.ToByte(tmpBin.Substring(1, 7), 2);
            }

            else
            {
                // Long form: the low seven bits count the length octets that follow; 0x82, 0x01,
                // 0x2C means two octets and a length of 300. A 0x80 byte gives zero octets and a
                // length of 0.
                int amountOfLengthOctets = Convert.ToByte(tmpBin.Substring(1, 7), 2);

                for (int i = 1; i <= amountOfLengthOctets; i++)
                {
                    byteArray.Add(message[i]);
                    length += message[i];
                }

                tempMessage = new byte[(message.Length - amountOfLengthOctets - 1)];

                byte[] buf = new byte[amountOfLengthOctets];
                // bytesToInt reverses its argument in place, and buf is a fresh copy, so byteArray
                // is not changed.
                Array.Copy(byteArray.ToArray(), byteArray.Count - amountOfLengthOctets, buf, 0, amountOfLengthOctets);
                long decodedLength = UniversalTypes.bytesToInt(buf);

                if (decodedLength < 0 || decodedLength > tempMessage.Length)
                    throw new FormatException("The encoded length exceeds the remaining message data.");

                length = (int)decodedLength;
            }

            Array.Copy(message, message.Length - tempMessage.Length, tempMessage, 0, tempMessage.Length);
            message = tempMessage;

            return length;
        }

        private void getPrimitiveValue()
        {
            // Rejects a length that is negative or larger than the bytes still available.
            if (Length < 0 || Length > message.Length)
                throw new FormatException("The encoded length exceeds the remaining message data.");

            Value = new byte[Length];

            Array.Copy(message, Value, Value.Length);

            byteArray.AddRange(Value);

            // After this step, message holds only the bytes that follow the element.
            byte[] messageHolder = message;
            message = new byte[messageHolder.Length - Value.Length];

            Array.Copy(messageHolder, Value.Length, message, 0, message.Length);
        }

        private string ToBinary(byte byteToConvert)
        {
            return Convert.ToString(byteToConvert, 2).PadLeft(8, '0');
        }

        private List<TLV> getListOfTLVs()
        {
            TLVList = new List<TLV>();

            byte[] tmp;
            tmp = Value;
            TLV tmpTLV;
            byte[] previousTmp;

            while (true)
            {
                // Each child is a full parse, so constructed children recurse in the same way.
                tmpTLV = new TLV(tmp);
                TLVList.Add(tmpTLV);

                // Stops when a child has consumed every remaining byte; otherwise the bytes after
                // it become the next input.
                if (tmpTLV.byteArray.Count == tmp.Length)
                {
                    break;
                }

                previousTmp = tmp;
                tmp = new byte[previousTmp.Length - tmpTLV.byteArray.Count];
                Array.Copy(previousTmp, tmpTLV.byteArray.Count, tmp, 0, tmp.Length);
            }

            return TLVList;
        }
    }
}
