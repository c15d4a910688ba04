using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// This service enables and disables the use of the callerID of an agent. 
    /// </summary>
    public class SetCallerIDStatus : Invoke
    {
        #region variables
        private DeviceObject _device;//(an ACD-group),The agent device for which the caller Id status is to be changed
        private bool _callerIDProvided;//enables and disables the use of the callerID of an agent.
        private byte[] encodedMessage;//encoded message to be sent across
        private bool success;//to check if the operation was successful
        #endregion

        /// <summary>
        /// Constructor for SetCallerIDStatus
        /// </summary>
        /// <param name="device"></param>
        /// <param name="callerIDProvided"></param>
        /// <param name="ch"></param>
        public SetCallerIDStatus(DeviceObject device, bool callerIDProvided, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            this.device = device;
            _callerIDProvided = callerIDProvided;

            // The device, followed by one boolean that enables or disables presenting the agent's
            // caller ID.
            List<byte[]> list = new List<byte[]>() {device.ByteArray, UniversalTypes.EncodeBool(callerIDProvided)};

            encodedMessage = UniversalTypes.EncodeSequence(list);
            encodedMessage = EncodeInvoke(encodedMessage, 315);
        }

        /// <summary>
        /// Device for which the caller ID status is to be changed
        /// </summary>
        public DeviceObject device
        {
            get { return _device; }
            private set { _device = value; }
        }

        /// <summary>
        /// Whether the caller ID is to be provided
        /// </summary>
        public bool callerIDProvided
        {
            get { return _callerIDProvided; }
            private set { _callerIDProvided = value; }
        }

        /// <summary>
        /// Makes the SetCallerIDStatus request and gets the respomse back
        /// </summary>
        /// <returns></returns>
        public bool MakeSetCallerIDStatus()
        {
            // This is the only Set service here that checks Reply's return value. Any nonzero
            // value yields false, even if success was set.
            int retval = Reply(encodedMessage, ch, false);
            if (retval == 0)
                return success;
            return false;
        }
        /// <summary>
        /// This class needs to check wether the Invoke ID sent was received back as a result or not.
        /// </summary>
        /// <param name="message"></param>
        internal override void getResult(Message message)
        {
            // Sets success only for the matching result type. The base class still processes every
            // message.
            if (message is SetCallerIDStatusResult)
            {
                success = true;
            }
            base.getResult(message);
        }
    }

    /// <summary>
    /// Class which holds the response received from the SetCallerIDStatus request
    /// </summary>
    public class SetCallerIDStatusResult : Result
    {
        #region internal constructor
        /// <summary>
        /// internal constructor of this message
        /// </summary>
        /// <param name="tlvList"></param>
        internal SetCallerIDStatusResult(List<TLV> tlvList)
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
            // The base description comes first, followed by a fixed success line.
            return string.Format(base.GetMessageDescription() + "\n Set CallerID Status Succeeded");
             
        }
    }
}
