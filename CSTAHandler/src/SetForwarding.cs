using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// This service changes the forwarding state of a device.
    /// </summary>
    public class SetForwarding : Invoke
    {
        #region variables
        private DeviceObject _device;//The agent device for which the forwarding state is to be changed.
        private ForwardingTypes _forwardType;//Forwarding-to-be-changed
        private bool _activateForward;//(new) forwarding state
        private DeviceObject _forwardDN;//(the DN) to which the forwarding is to occur
        private byte[] encodedMessage;//encoded message to be sent across
        private bool success;//to check whether the operation was successful.
        /// <summary>
        /// Kept as a field because the optional private-data element may be appended after the four
        /// fixed arguments.
        /// </summary>
        private List<byte[]> ArgList;
        #endregion

        /// <summary>
        /// Constructor for SetForwarding
        /// </summary>
        /// <param name="device"></param>
        /// <param name="forwardType"></param>
        /// <param name="activateForward"></param>
        /// <param name="forwardDN"></param>
        /// <param name="ch"></param>
        /// <param name="solbetorForwardType"></param>
        public SetForwarding(DeviceObject device, ForwardingTypes forwardType, bool activateForward, DeviceObject forwardDN, ConnectionHandler ch,
            ForwardingTypes solbetorForwardType = ForwardingTypes.forwardDNDInt)
            : base(ch)
        {
            this.ch = ch;
            this.device = device;
            _forwardType = forwardType;
            _activateForward = activateForward;
            _forwardDN = forwardDN;

            // The fixed order is device, forwarding type, activate flag, target DN. The forwardDN
            // must be non-null, because its bytes are read here.
            ArgList = new List<byte[]>() { device.ByteArray, UniversalTypes.EncodeEnum((byte)forwardType), UniversalTypes.EncodeBool(activateForward), forwardDN.ByteArray };
            // Only the two busy/no-answer values add a private-data element. Any other value,
            // including the default forwardDNDInt, adds nothing.
            if (solbetorForwardType == ForwardingTypes.forwardBusyNoAnswerExt)
                ArgList.Add(new SolbetorSpecificPrivateData.SolbetorAdditionalData.SolbetorForwardType(ForwardingTypes.forwardBusyNoAnswerExt).Encode());
            if (solbetorForwardType == ForwardingTypes.forwardBusyNoAnswerInt)
                ArgList.Add(new SolbetorSpecificPrivateData.SolbetorAdditionalData.SolbetorForwardType(ForwardingTypes.forwardBusyNoAnswerInt).Encode());

            encodedMessage = UniversalTypes.EncodeSequence(ArgList);
            encodedMessage = EncodeInvoke(encodedMessage, 317);
        }

        /// <summary>
        /// Constructor for SetForwarding which deactivates the forwarding
        /// </summary>
        /// <param name="device"></param>
        /// <param name="forwardType"></param>
        /// <param name="ch"></param>
        public SetForwarding(DeviceObject device, ForwardingTypes forwardType, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            this.device = device;
            _forwardType = forwardType;

            // The deactivating form sends only three elements, with the flag hard-set to false and
            // no target DN. activateForward stays false and forwardDN stays null.
            List<byte[]> list = new List<byte[]>() { device.ByteArray, UniversalTypes.EncodeEnum((byte)forwardType), UniversalTypes.EncodeBool(false) };

            encodedMessage = UniversalTypes.EncodeSequence(list);
            encodedMessage = EncodeInvoke(encodedMessage, 317);
        }

        #region Properties

        /// <summary>
        /// Device for which the forwarding is to be changed
        /// </summary>
        public DeviceObject device
        {
            get { return _device; }
            private set { _device = value; }
        }

        /// <summary>
        /// Forwarding type to be changed
        /// </summary>
        public ForwardingTypes forwardType
        {
            get { return _forwardType; }
            private set { _forwardType = value; }
        }

        /// <summary>
        /// New forwarding state
        /// </summary>
        public bool activateForward
        {
            get { return _activateForward; }
            private set { _activateForward = value; }
        }

        /// <summary>
        /// DN to which the forwarding is to occur
        /// </summary>
        public DeviceObject forwardDN
        {
            get { return _forwardDN; }
            private set { _forwardDN = value; }
        }

        #endregion

        /// <summary>
        /// Makes the SetForwarding request and gets the respomse back
        /// </summary>
        /// <returns></returns>
        public bool MakeSetForwarding()
        {
            // Both constructors share this send path. The result does not tell a send failure
            // apart from a missing reply.
            Reply(encodedMessage, ch, false);
            return success;
        }

        /// <summary>
        /// This class needs to check wether the Invoke ID sent was received back as a result or not.
        /// </summary>
        /// <param name="message"></param>
        internal override void getResult(Message message)
        {
            // success becomes true only when the matching result type arrives.
            if (message is SetForwardingResult)
            {
                success = true;
            }
            base.getResult(message);
        }
    }

    /// <summary>
    /// Class which holds the response received from the SetForwarding request
    /// </summary>
    public class SetForwardingResult : Result
    {
        #region internal constructor
        /// <summary>
        /// internal constructor of this message
        /// </summary>
        /// <param name="tlvList"></param>
        internal SetForwardingResult(List<TLV> tlvList)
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
            return string.Format(base.GetMessageDescription() + "\n Set Forwarding Succeeded"); ;
        }
    }
}
