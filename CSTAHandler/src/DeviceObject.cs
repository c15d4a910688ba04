/*
 * Represents a PBX device by a display Number and the encoded bytes used to send it back in
 * requests. Objects are built in one of three ways: from a dialled number string encoded as an
 * implicit IA5 string inside a sequence, from a space-separated four-byte identifier for park or
 * network-interface devices, or from a received TLV whose first child's tag picks the number
 * format. Withheld or undecodable identities get placeholder names from SetUnidentifiedNumber.
 * Equality and hashing go by Number only, while ByteArrayEquals compares the encoded bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// Device object class, define device on PBX
    /// </summary>
    [Serializable]
    public class DeviceObject
    {
        public string Number { get; private set; }
        [NonSerialized]
        public byte[] ByteArray;

        public DeviceObject(string deviceNumber)
        {
            Number = deviceNumber;
            // The number is encoded with implicit tag 0 and then wrapped in a sequence.
            ImplicitIA5string tlv = new ImplicitIA5string(deviceNumber, 0);
            List<byte[]> list = new List<byte[]>() { tlv.encodedByteArray };
            ByteArray = UniversalTypes.EncodeSequence(list);
        }
        /// <summary>
        /// Expects four decimal byte values separated by single spaces; for example, "10 0 0 5"
        /// appends bytes 10, 0, 0, 5. Fewer than four parts throws, a part outside 0–255 throws
        /// OverflowException, extra parts are ignored, and any other category leaves ByteArray
        /// null.
        /// </summary>
        public DeviceObject(string moncrossid,DeviceCategory category)
        {
            Number = moncrossid;
            switch (category)
            {
                case DeviceCategory.park:
                    ByteArray = new byte[] { 0x64, 0x08, 0x30, 0x06, 0x81, 0x04, Convert.ToByte(Number.Split(' ')[0]), Convert.ToByte(Number.Split(' ')[1]), Convert.ToByte(Number.Split(' ')[2]), Convert.ToByte(Number.Split(' ')[3]) };
                    break;
                case DeviceCategory.networkInterface:
                    ByteArray = new byte[] { 0x30, 0x06, 0x81, 0x04, Convert.ToByte(Number.Split(' ')[0]), Convert.ToByte(Number.Split(' ')[1]), Convert.ToByte(Number.Split(' ')[2]), Convert.ToByte(Number.Split(' ')[3]) };
                    break;
            }
        }

        internal DeviceObject(TLV tlv, bool isImplicit = false)
        {
            // The whole incoming encoding is kept, so re-encoding echoes exactly what was
            // received.
            ByteArray = tlv.byteArray.ToArray();
            TLV ntlv = getTopTLV(tlv);

            // Rewrapping in context-specific constructed tag 0x10 (16) lets a contents-only TLV
            // pass the tag-16 check below.
            if (isImplicit)
                ntlv = new TLV(UniversalTypes.EncodeTLV(ntlv.byteArray.ToArray(), TagClass.CONTEXT_SPECIFIC, TagForm.CONSTRUCTED, 0x10));

            // The placeholder is chosen from the original tlv's tag, not from the unwrapped one.
            if (ntlv.Tag.TagValue != 16) //unidentified number
            {
                SetUnidentifiedNumber(tlv);
            }
            else if (ntlv.TLVList.Count > 0)
            {
                // Child tag 0 is read as IA5 text, tag 1 as bytes shown in decimal, and tag 6 as
                // bytes mapped to characters; any other tag, or an empty sequence, leaves Number
                // null.
                switch (ntlv.TLVList[0].Tag.TagValue)
                {
                    case 0:
                        ImplicitIA5string strt = new ImplicitIA5string(ntlv.TLVList[0]);
                        Number = strt.implicitString;
                        break;
                    case 1:
                        Number = GetString(ntlv.TLVList[0].Value);
                        break;
                    case 6:
                        Number = GetOtherPlanString(ntlv.TLVList[0].Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Requires at least one child. Outer tag 4 has four placeholder words, while the other
        /// listed tags have two; an unmatched child tag or outer tag leaves Number unchanged.
        /// </summary>
        private void SetUnidentifiedNumber(TLV tlv)
        {
            if (tlv.TLVList.Count == 0)
                return;
            switch (tlv.Tag.TagValue)
            {
                case 1:
                case 2:
                case 3:
                case 5:
                case 6:
                case 7:
                case 8:
                    if (tlv.TLVList[0].Tag.TagValue == 7)
                        Number = "Anonymous";
                    else if (tlv.TLVList[0].Tag.TagValue == 8)
                        Number = "restricted";
                    break;
                case 4:
                    if (tlv.TLVList[0].Tag.TagValue == 7)
                        Number = "Anonymous";
                    else if (tlv.TLVList[0].Tag.TagValue == 8)
                        Number = "notRequired";
                    else if (tlv.TLVList[0].Tag.TagValue == 9)
                        Number = "notSpecified";
                    else if (tlv.TLVList[0].Tag.TagValue == 10)
                        Number = "restricted";
                    break;
            }
        }

        /// <summary>
        /// A tag-16 or childless TLV is returned as is; otherwise the code descends exactly one
        /// level to the first child.
        /// </summary>
        private TLV getTopTLV(TLV tlv)
        {
            if (tlv.Tag.TagValue == 16 || tlv.TLVList.Count == 0)
            {
                return tlv;
            }
            else return tlv.TLVList[0];
        }

        public DeviceObject()
        {
            // Number holds the literal text "null", not a null reference, so two default objects
            // compare equal.
            Number = "null";
            ByteArray = new byte[]{0x30, 0x06, 0x81, 0x04, 0x03, 0x00, 0x00, 0x00 };
        }

        /// <summary>
        /// For example, bytes {10,0,0,5} give "10 0 0 5", the same format the park constructor
        /// parses back into bytes.
        /// </summary>
        private string GetString(byte[] byteArray)
        {
            string tmp = string.Empty;
            foreach (byte b in byteArray)
            {
                tmp = tmp + Convert.ToString(b) + " ";
            }
            return tmp.Trim();
        }

        /// <summary>
        /// Maps each byte to the char with the same code, then trims surrounding whitespace.
        /// </summary>
        private string GetOtherPlanString(byte[] byteArray)
        {
            string tmp = string.Empty;
            foreach (byte b in byteArray)
            {
                tmp = tmp + System.Convert.ToChar(b);
            }
            return tmp.Trim();
        }

        internal byte[] GetImplicitEncodedByteArray(int explicitTag)
        {
            // Wraps the full ByteArray in a context-specific, constructed tag with the given
            // number; ByteArray must be non-null.
            return UniversalTypes.EncodeTLV(ByteArray, TagClass.CONTEXT_SPECIFIC, TagForm.CONSTRUCTED, explicitTag);
        }

        public override string ToString()
        {
            return Number;
        }

        /// <summary>
        /// Compares by Number only; an object that is not a DeviceObject, or null, is not equal;
        /// GetHashCode is overridden to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            DeviceObject other = obj as DeviceObject;
            return other != null && this.Number == other.Number;
        }

        public override int GetHashCode()
        {
            return Number == null ? 0 : Number.GetHashCode();
        }

        public bool ByteArrayEquals(DeviceObject toCompare)
        {
            // Compares byte by byte; throws if either array is null.
            return this.ByteArray.SequenceEqual(toCompare.ByteArray);
        }

    }
}
