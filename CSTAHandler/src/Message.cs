using System;
using System.Collections.Generic;
using System.Text;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// Base message. It also holds the ROSE framing shared by all messages and the top-level
    /// decode.
    /// </summary>
    public class Message
    {
        internal TLV tlv { get; set; }
        /// <summary>
        /// Byte array of the message
        /// </summary>
        public byte[] ByteMessage { get; set; }
        internal Message()
        {
        }

        /// <summary>
        /// Sends a literal reply to the PBX
        /// </summary>
        /// <param name="replyMessageArray">message to send</param>
        internal virtual int Reply(byte[] replyMessageArray, ConnectionHandler ch, bool noWaitResult = false)
        {
            // Returns the send status code; Invoke compares it with ResponseCodes.Success.
            return ch.pbxHandler.Send(replyMessageArray);
         
        }

        public virtual string GetMessageDescription()
        {
            return "\r\n" + DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString() + "\nPBX-->:";
        }
        public virtual string GetSentMessageDescription()
        {
            return "\n-->PBX:";
        }
        /// <summary>
        /// Encodes a non-decoded message.
        /// </summary>
        /// <param name="argument">the message sequence is given to the RoseControllInitiate
        /// returns the full encoded RoseControlinitiate Message</param>
        /// <returns></returns>
        protected byte[] EncodeMessage(byte[] argument, bool IsReply = false)
        {
            byte[] encodedMessage = UniversalTypes.EncodeTLV(argument, TagClass.ContextSpecific, TagForm.Constructed, IsReply ? (byte)Types.Return : (byte)Types.Invoke);
            // A two-byte header is put in front: the length, high byte first.
            byte[] rcMessage = new byte[encodedMessage.Length + 2];
            rcMessage[0] = (byte)(encodedMessage.Length >> 8);
            rcMessage[1] = (byte)encodedMessage.Length;
            Array.Copy(encodedMessage, 0, rcMessage, 2, encodedMessage.Length);
            return rcMessage;
        }
        /// <summary>
        /// Builds the message for CSTA Request, call override method with the list of objects
        /// populated in <paramref name="tlvList"/>
        /// </summary>
        /// <param name="tlvList">list of objects with all the data in the message</param>
        internal virtual void Populate(List<TLV> tlvList)
        {
        }
        internal Message Decode(byte[] roseMessage, ConnectionHandler ch)
        {
            // The two header bytes must be stripped before ASN.1 parsing; the message must be at
            // least 2 bytes long.
            byte[] roseCleanMessage = RemovePanasonicTag(roseMessage);

            TLV tlv = new TLV(roseCleanMessage);
            // Only context-specific tags 1 to 4 are ROSE invoke, result, error and reject;
            // anything else becomes UnknownMessage.
            if (tlv.Tag.TagClass == TagClass.ContextSpecific)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 1:
                        if (PBXHandler.recordHex)
                        {
                            StringBuilder hex = new StringBuilder();
                            foreach (byte b in roseMessage)
                                hex.AppendFormat("{0:x2}", b);
                            string hexStr = hex.ToString();
                            Console.WriteLine("Tag Value = 1. Received Invoke Hex: " + hexStr);
                        }
                        return new Invoke(ch).Decode(tlv.TLVList, ch);
                    case 2:
                        if (PBXHandler.recordHex)
                        {
                            StringBuilder hex = new StringBuilder();
                            foreach (byte b in roseMessage)
                                hex.AppendFormat("{0:x2}", b);
                            string hexStr = hex.ToString();
                            Console.WriteLine("Tag Value = 2. Received Invoke Hex: " + hexStr);
                        }
                        return new Result().Decode(tlv.TLVList, ch);
                    case 3:
                        {
                            Error err = new Error(tlv.TLVList);
                            Console.WriteLine("\n Error: " + err.GetMessageDescription());
                            return err;
                        }
                    case 4:
                        return new Reject(tlv.TLVList);
                }
            }
            return new UnknownMessage(tlv);
        }
        /// <summary>
        /// Removes the first two bytes of the message, they are used by panasonic to indicate the type of message and the correspondent length
        /// </summary>
        /// <param name="message">message byte array</param>
        /// <returns>message byte array without the two structure bytes</returns>
        private byte[] RemovePanasonicTag(byte[] message)
        {
            // A message shorter than 2 bytes makes the array length negative and throws.
            byte[] cleanMessage = new byte[message.Length - 2];
            Array.Copy(message, 2, cleanMessage, 0, cleanMessage.Length);
            return cleanMessage;
        }
        /// <summary>
        /// Control recurring next invoke numeration ID
        /// </summary>
        /// <returns>new message invokeID</returns>
        internal int NextInvokeID(ConnectionHandler ch)
        {
            // The ID wraps from 32767 to 0, so it stays within a signed 16-bit range. Example:
            // 32767, then 0, then 1.
            if (ch.invokeID == 32767)
            {
                ch.invokeID = 0;
            }
            else
            {
                ch.invokeID++;
            }
            return ch.invokeID;
        }


    }
}
