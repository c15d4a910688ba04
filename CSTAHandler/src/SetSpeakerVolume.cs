using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// This service requests a change in the volume level for an audio device.
    /// </summary>
    public class SetSpeakerVolume : Invoke
    {
        #region variables
        /// <summary>
        /// Kept only so the device property can return what was sent. The encoded request is built
        /// once, in the constructor.
        /// </summary>
        private DeviceObject _device;//The audio device for which the volume level is to be changed
        private AuditoryApparatus _auditoryApparatus;// The apparatus for which the volume level is to be changed
        private Volume _volume;//The new volume setting for the device
        private byte[] encodedMessage;//encoded message to be sent across
        private bool success;//to check if the operation was actually successful.
        #endregion

        /// <summary>
        /// constructor of the setvolume message
        /// </summary>
        /// <param name="device"></param>
        /// <param name="auditoryApparatusTypes"></param>
        /// <param name="volume"></param>
        /// <param name="ch"></param>
        public SetSpeakerVolume(DeviceObject device, AuditoryApparatusTypes auditoryApparatusTypes, Volume volume, ConnectionHandler ch) : base(ch)
        {
            this.ch = ch;
            this._device = device;
            _auditoryApparatus = new AuditoryApparatus(auditoryApparatusTypes);
            this._volume = volume;

            byte[] deviceENC = this._device.ByteArray;
            // The order of the elements is the wire order: device, then apparatus, then volume.
            // Reordering them changes the request the switch receives.
            List<byte[]> list = new List<byte[]>() { deviceENC, _auditoryApparatus.EncodedOctetString, _volume.Encoded };

            // The arguments are wrapped in a sequence first, and then wrapped again as an invoke.
            // The invoke carries the operation value and an invoke ID.
            encodedMessage = UniversalTypes.EncodeSequence(list);
            encodedMessage = EncodeInvoke(encodedMessage, 282);
        }
        #region properties
        /// <summary>
        /// Device for for which the volume has to be changed
        /// </summary>
        public DeviceObject device
        {
            get { return _device; }
            private set { _device = value; }
        }

        /// <summary>
        /// Apparatus for which the volume has to be changed
        /// </summary>
        public AuditoryApparatus auditoryApparatus
        {
            get { return _auditoryApparatus; }
            private set { _auditoryApparatus = value; }
        }

        /// <summary>
        /// New volume setting for the device
        /// </summary>
        public Volume volume
        {
            get { return _volume; }
            private set { _volume = value; }
        }
        #endregion

        /// <summary>
        /// Makes the SetVolume and Gets the result back
        /// </summary>
        /// <returns></returns>
        public bool MakeSetSpeakerVolume()
        {
            // success is read after Reply returns, so it only reflects a result that getResult has
            // already received.
            Reply(encodedMessage, ch, false);
            return success;
        }
        /// <summary>
        /// checks if the SetVolume message has been received
        /// </summary>
        /// <param name="message"></param>
        internal override void getResult(Message message)
        {
            // Only a SetSpeakerVolumeResult sets success. Any other message leaves it false, and
            // the base class still handles that message.
            if (message is SetSpeakerVolumeResult)
            {
                success = true;
            }
            // The base call runs for every message, whether or not it matched, so the base class's
            // own handling is never skipped.
            base.getResult(message);
        }
    }

    /// <summary>
    /// Class which holds the response received from the SetSpeakerVolume request
    /// </summary>
    public class SetSpeakerVolumeResult : Result
    {
        #region internal constructor
        /// <summary>
        /// internal constructor of this message
        /// </summary>
        /// <param name="tlvList"></param>
        internal SetSpeakerVolumeResult(List<TLV> tlvList)
        {
            this.Populate(tlvList);
        }
        #endregion

        /// <summary>
        /// returns a description about the information contained in the message
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            // The text is joined before string.Format runs, so any braces inside it are read as
            // format items.
            return string.Format(base.GetMessageDescription() + "\n Set Speaker Volume Succeeded");    
        }
    }
}
