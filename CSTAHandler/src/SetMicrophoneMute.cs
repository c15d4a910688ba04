/*
 * Sends a request to turn microphone mute on or off for one auditory apparatus of a device, and
 * reports whether a SetMicrophoneMuteResult came back. The bytes are built once in the constructor
 * and sent by MakeSetMicrophoneMute.
 */
using System;
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    public class SetMicrophoneMute: Invoke
    {
        public DeviceObject device { get; private set; }

        public AuditoryApparatus auditoryApparatus { get; set; }

        public bool microphoneMuteOn { get; set; }

        private byte[] encodedMessage;

        private bool success;

        /// <summary>
        /// An AuditoryApparatus is built from the given type so that its encoded octet string can
        /// go in the sequence after the device and before the boolean flag. The encoding happens
        /// once, here, so setting auditoryApparatus or microphoneMuteOn later has no effect on the
        /// bytes sent.
        /// </summary>
        public SetMicrophoneMute(DeviceObject device, AuditoryApparatusTypes auditoryApparatusType, bool microphoneMuteOn, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            this.device = device;
            this.auditoryApparatus = new AuditoryApparatus(auditoryApparatusType);
            this.microphoneMuteOn = microphoneMuteOn;

            byte[] eid_b = this.device.ByteArray;
            byte[] auditoryApparatus_b = this.auditoryApparatus.EncodedOctetString;
            byte[] microphoneMuteOn_b = UniversalTypes.EncodeBool(this.microphoneMuteOn);

            List<byte[]> sequenceList = new List<byte[]>();
            sequenceList.Add(eid_b);
            sequenceList.Add(auditoryApparatus_b);
            sequenceList.Add(microphoneMuteOn_b);
            encodedMessage = UniversalTypes.EncodeSequence(sequenceList);          

            // Operation code 279 is the one Result.Decode turns into SetMicrophoneMuteResult.
            encodedMessage = EncodeInvoke(encodedMessage, 279);
        }

        /// <summary>
        /// Returns false unless getResult has seen a SetMicrophoneMuteResult by the time Reply
        /// returns.
        /// </summary>
        public Boolean MakeSetMicrophoneMute()
        {
            Reply(encodedMessage, ch);
            return success;
        }

        internal override void getResult(Message message)
        {
            if (message is SetMicrophoneMuteResult)
            {
                success = true;
            }
            base.getResult(message);
        }
       
    }

    public class SetMicrophoneMuteResult : Result
    {
        internal SetMicrophoneMuteResult(List<TLV> tlvList)
        {
            Populate(tlvList);
        }

        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription() + "\n Set Microphone Mute Succeeded");
        }
    }

}
