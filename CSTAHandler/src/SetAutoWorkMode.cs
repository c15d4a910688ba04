using System.Collections.Generic;
using ASN1;
using CSTAHandler.SolbetorSpecificPrivateData;

namespace CSTAHandler
{
    /// <summary>
    /// This service switches the auto work mode of an agent on or off.
    /// </summary>
    public class SetAutoWorkMode : Invoke
    {
        #region variables
        private DeviceObject _device;//The agent device for whom the auto work mode is to be set
        private bool _autoWorkOn;//Specifies whether auto work mode is to be switched on
        private int _interval;//The auto work interval
        /// <summary>
        /// This field is not assigned in the constructor. The group passed in is encoded only into
        /// the private-data element.
        /// </summary>
        private DeviceObject _group;//A device identifier that represents the skill group for which the auto work mode is requested. 
        private byte[] encodedMessage;//encoded message to be sent across
        private bool success;//to track if the operation was successful
        #endregion

        /// <summary>
        /// Constructor for SetAutoWorkMode
        /// </summary>
        /// <param name="device"></param>
        /// <param name="autoWorkOn"></param>
        /// <param name="interval"></param>
        /// <param name="group"></param>
        /// <param name="ch"></param>
        public SetAutoWorkMode(DeviceObject device, bool autoWorkOn, int interval, DeviceObject group, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            this.device = device;
            _autoWorkOn = autoWorkOn;
            _interval = interval;

            // Four elements, in this order: device, on/off flag, interval, and a private-data
            // element that carries the group. The interval is encoded as a plain integer with no
            // range check.
            List<byte[]> list = new List<byte[]>() 
            {   this.device.ByteArray, 
                UniversalTypes.EncodeBool(_autoWorkOn),
                UniversalTypes.EncodeInteger(_interval),
                new SolbetorSpecificPrivateData.SolbetorAdditionalData.SolbetorAdditionalDataDevice(group).Encode()
            };
            encodedMessage = UniversalTypes.EncodeSequence(list);
            encodedMessage = EncodeInvoke(encodedMessage, 314);
        }

        #region Properties

        /// <summary>
        /// Device for which the auto work mode is to be changed
        /// </summary>
        public DeviceObject device
        {
            get { return _device; }
            private set { _device = value; }
        }

        /// <summary>
        /// Whether auto work mode is to be switched on
        /// </summary>
        public bool autoWorkOn
        {
            get { return _autoWorkOn; }
            private set { _autoWorkOn = value; }
        }

        /// <summary>
        /// The auto work interval
        /// </summary>
        public int interval
        {
            get { return _interval; }
            private set { _interval = value; }
        }

        /// <summary>
        /// Skill group for which the auto work mode is requested
        /// </summary>
        public DeviceObject group
        {
            get { return _group; }
            private set { _group = value; }
        }
        #endregion

        /// <summary>
        /// Makes the SetAutoWorkMode request and gets the respomse back
        /// </summary>
        /// <returns></returns>
        public bool MakeSetAutoWorkMode()
        {
            // success is still false if no SetAutoWorkModeResult reaches getResult.
            Reply(encodedMessage, ch, false);
            return success;
        }

        /// <summary>
        /// This class needs to check wether the Invoke ID sent was received back as a result or not.
        /// </summary>
        /// <param name="message"></param>
        internal override void getResult(Message message)
        {
            // Any other message, such as an error, leaves success false, but it is still passed to
            // the base class.
            if (message is SetAutoWorkModeResult)
            {
                success = true;
            }
            base.getResult(message);
        }
    }

    /// <summary>
    /// Class which holds the response received from the SetAutoWorkMode request
    /// </summary>
    public class SetAutoWorkModeResult : Result
    {
        #region internal constructor
        /// <summary>
        /// internal constructor of this message
        /// </summary>
        /// <param name="tlvList"></param>
        internal SetAutoWorkModeResult(List<TLV> tlvList)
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
            return string.Format(base.GetMessageDescription() + "\n Set Auto Work Mode Succeeded"); ;
        }
    }
}
