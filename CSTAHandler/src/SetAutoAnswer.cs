using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// This service switches auto answer on or off for a device.
    /// </summary>
    public class SetAutoAnswer : Invoke
    {
        #region variables
        private DeviceObject _device;//The device for which auto answer is to be changed
        private bool _autoAnswerOn;//Whether auto answer is to be switched on
        private byte[] encodedMessage;//encoded message to be sent across
        /// <summary>
        /// False until a SetAutoAnswerResult arrives for this request.
        /// </summary>
        private bool success;//information if auto answer for the device has been set
        #endregion

        /// <summary>
        /// Constructor for SetAutoAnswer
        /// </summary>
        /// <param name="device"></param>
        /// <param name="autoAnswerOn"></param>
        /// <param name="ch"></param>
        public SetAutoAnswer(DeviceObject device, bool autoAnswerOn, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            this.device = device;
            _autoAnswerOn = autoAnswerOn;

            // The device is followed by one boolean. The same shape is used for auto answer and
            // caller ID, and only the operation value tells them apart.
            List<byte[]> list = new List<byte[]>() { device.ByteArray, UniversalTypes.EncodeBool(autoAnswerOn) };

            encodedMessage = UniversalTypes.EncodeSequence(list);
            encodedMessage = EncodeInvoke(encodedMessage, 313);
        }

        #region Properties

        /// <summary>
        /// Device for which auto answer is to be changed
        /// </summary>
        public DeviceObject device
        {
            get { return _device; }
            private set { _device = value; }
        }

        /// <summary>
        /// Whether auto answer is to be switched on
        /// </summary>
        public bool autoAnswerOn
        {
            get { return _autoAnswerOn; }
            private set { _autoAnswerOn = value; }
        }

        #endregion

        /// <summary>
        /// Makes the SetAutoAnswer request and gets the respomse back
        /// </summary>
        /// <returns></returns>
        public bool MakeSetAutoAnswer()
        {
            // As in the other Set services, the result of Reply is not checked, so false covers
            // both a failure and no reply.
            Reply(encodedMessage, ch, false);
            return success;
        }

        /// <summary>
        /// This class needs to check wether the Invoke ID sent was received back as a result or not.
        /// </summary>
        /// <param name="message"></param>
        internal override void getResult(Message message)
        {
            // Only the type of the result is checked. The result carries no payload that would
            // confirm the new setting.
            if (message is SetAutoAnswerResult)
            {
                success = true;
            }
            base.getResult(message);
        }
    }

    /// <summary>
    /// Class which holds the response received from the SetAutoAnswer request
    /// </summary>
    public class SetAutoAnswerResult : Result
    {
        #region internal constructor
            /// <summary>
        /// internal constructor of this message
        /// </summary>
        /// <param name="tlvList"></param>
        internal SetAutoAnswerResult(List<TLV> tlvList)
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
            // The text is concatenated before string.Format runs, so braces in it would be read as
            // format items.
            return string.Format(base.GetMessageDescription() + "\n Set Auto Answer Succeeded"); ;
        }
    }
}
