/*
 * Decodes CSTA call and connection identifiers from parsed TLV trees and keeps the bytes needed to
 * encode them again. CallID turns its TLV value bytes into a trimmed character string, parses that
 * string as hexadecimal into CallId, and stamps the local creation time. ConnectionID unwraps an
 * optional tag-11 wrapper, then fills CallID and LocalDeviceID either from a tag-16 sequence of
 * children or from a bare tag-0 call identifier. It keeps the original TLV so
 * GetImplicitEncodedByteArray can re-tag it later. It also serves as an equality comparer over
 * device and call bytes for hashed collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// CallID class define call of logic resourse (for example: Speech Client)
    /// </summary>
    [Serializable]
    public class CallID
    {
        /// <summary>
        /// Raw value bytes as received; ConnectionID.Equals and GetHashCode compare these.
        /// </summary>
        internal Byte[] CallIDByte { get; private set; }
        public string CallIDString { get; private set; }
        /// <summary>
        /// For example, value bytes 0x31 0x41 give CallIDString "1A" and CallId 26; a string
        /// holding non-hex characters makes the conversion throw.
        /// </summary>
        public long CallId { get; private set; }

        /// <summary>
        /// Local clock at construction, in 100-nanosecond ticks; it is not read from the message.
        /// </summary>
        public long CallTime { get; private set; }
        internal CallID(TLV tlv)
        {
            CallIDByte = tlv.Value;
            CallIDString = GetString(tlv.Value);
            // GetLong reads CallIDString rather than its argument, so it must run after the string
            // is set on the line above.
            GetLong(tlv.Value);
            CallTime = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Maps each byte to the char with the same code, one to one, then trims surrounding
        /// whitespace.
        /// </summary>
        private string GetString(byte[] byteArray)
        {
            string tmp = string.Empty;
            foreach (byte b in byteArray)
            {
                tmp = tmp + System.Convert.ToChar(b);
            }
            return tmp.Trim();
        }

        private void GetLong(byte[] byteArray)
        {
            // Convert.ToInt64 with base 16 accepts the leading "0x", so the prefixed string parses
            // as plain hexadecimal.
            CallId = System.Convert.ToInt64("0x" + CallIDString, 16);
        }


    }
    /// <summary>
    /// ConnectionID class define call of technical resourse (CTSE port provider, for example)
    /// </summary>
    [Serializable]
    public class ConnectionID : IEqualityComparer<ConnectionID>
    {
        public DeviceObject LocalDeviceID { get; private set; }
        public CallID CallID { get; private set; }
        public bool IsIntruded { get; set; }
        /// <summary>
        /// Always carries the outer application tag 11, whether or not the incoming TLV had it.
        /// </summary>
        internal Byte[] encodedByteArray;
        /// <summary>
        /// Kept so GetImplicitEncodedByteArray can re-encode the identifier under a different tag.
        /// </summary>
        private TLV incomingTLV;

        /// <summary>
        /// Leaves CallID and LocalDeviceID null, so Equals and GetHashCode throw on such an
        /// instance.
        /// </summary>
        public ConnectionID()
        { }

        internal ConnectionID(TLV tlv)
        {
            incomingTLV = tlv;
            encodedByteArray = this.encodeByteArray(tlv);
            TLV tlv_in = this.getUpperTLV(tlv);
            // In a tag-16 sequence, a child tagged 0 becomes the call and a child tagged 1 the
            // device; other tags are ignored and a repeated tag overwrites the earlier value.
            if (tlv_in.Tag.TagValue == 16)
                foreach (TLV tlvEntry in tlv_in.TLVList)
                {
                    switch (tlvEntry.Tag.TagValue)
                    {
                        case 0:
                            this.CallID = new CallID(tlvEntry);
                            break;
                        case 1:
                            this.LocalDeviceID = new DeviceObject(tlvEntry);
                            break;
                    }
                }
            // A bare tag-0 value carries only the call, so the device gets the default object
            // whose Number is "null"; any other tag leaves both properties null.
            if (tlv_in.Tag.TagValue == 0)
            {
                this.CallID = new CallID(tlv_in);
                this.LocalDeviceID = new DeviceObject();
            }

        }

        /// <summary>
        /// Input already tagged 11 is copied as is; anything else is wrapped in an application,
        /// constructed tag 0x0B.
        /// </summary>
        private byte[] encodeByteArray(TLV tlv)
        {
            if (tlv.Tag.TagValue == 11)
                return tlv.byteArray.ToArray();
            return UniversalTypes.EncodeTLV(tlv.byteArray.ToArray(), TagClass.APPLICATION, TagForm.CONSTRUCTED, 0x0B);
        }

        /// <summary>
        /// Steps into the first child only when a tag-11 wrapper actually has children; otherwise
        /// the TLV is used as it came.
        /// </summary>
        private TLV getUpperTLV(TLV tlv)
        {
            if (tlv.Tag.TagValue == 11 && tlv.TLVList.Count > 0)
                return tlv.TLVList[0];
            return tlv;
        }
        /// <summary>
        /// For tag-11 input, only the wrapper's contents are re-tagged with the given
        /// context-specific tag; otherwise the whole incoming encoding is nested inside the new
        /// tag.
        /// </summary>
        internal byte[] GetImplicitEncodedByteArray(int implicitTag)
        {
            if (incomingTLV.Tag.TagValue == 11)
                return UniversalTypes.EncodeTLV(incomingTLV.Value, TagClass.CONTEXT_SPECIFIC, TagForm.CONSTRUCTED, implicitTag);
            return UniversalTypes.EncodeTLV(incomingTLV.byteArray.ToArray(), TagClass.CONTEXT_SPECIFIC, TagForm.CONSTRUCTED, implicitTag);
        }

        /// <summary>
        /// All five members must match; a null argument or a null CallID or LocalDeviceID throws.
        /// </summary>
        public bool Equals(ConnectionID x, ConnectionID y)
        {
            return x.LocalDeviceID.ByteArray.SequenceEqual(y.LocalDeviceID.ByteArray) && x.LocalDeviceID.Number == y.LocalDeviceID.Number
                && x.CallID.CallIDByte.SequenceEqual(y.CallID.CallIDByte) && x.CallID.CallIDString == y.CallID.CallIDString && x.IsIntruded==y.IsIntruded;
        }
        /// <summary>
        /// Only the device and call bytes feed the hash, and Equals also requires both to match, so
        /// equal entries hash alike; for example, bytes {1,2} give 17*31+1=528, then
        /// 528*31+2=16370.
        /// </summary>
        public int GetHashCode(ConnectionID cid)
        {
            unchecked
            {
                int hash = 17;
                foreach (byte b in cid.LocalDeviceID.ByteArray)
                    hash = hash * 31 + b;
                foreach (byte b in cid.CallID.CallIDByte)
                    hash = hash * 31 + b;
                return hash;
            }
        }
    }
}
