using System;
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// This service requests a new state for an agent.
    /// </summary>
    public class SetAgentState : Invoke
    {
        #region variables
        private DeviceObject _device;//The subject agentDevice for which the AgentState status is to be updated
        private ReqAgentState _reqAgentState;//The new agent state to be set
        private DeviceObject _group;//A device identifier that represents the skill group for which the agent state is requested. 
        private byte[] encodedMessage;//encoded message to be sent across
        /// <summary>
        /// Stays null unless a SetAgentStateResult arrives with an argument list. Callers must
        /// handle a null return.
        /// </summary>
        Nullable<PendingAgentState> pendingAgentState = null;//information if the AgentState for the device has been set
        #endregion

        /// <summary>
        /// Constructor for SetAgentState
        /// </summary>
        /// <param name="device"></param>
        /// <param name="reqAgentState"></param>
        /// <param name="group"></param>
        /// <param name="ch"></param>
        public SetAgentState(DeviceObject device, ReqAgentState reqAgentState, DeviceObject group, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            this.device = device;
            this.reqAgentState = reqAgentState;
            this.group = group;

            // The requested state is encoded as an enumerated value from its byte cast. The group
            // goes last, after the device and the state.
            List<byte[]> list = new List<byte[]>() { device.ByteArray, UniversalTypes.EncodeEnum((byte)reqAgentState), group.ByteArray };

            encodedMessage = UniversalTypes.EncodeSequence(list);
            encodedMessage = EncodeInvoke(encodedMessage, 312);
        }

        #region Properties

        /// <summary>
        /// Device from which to change the agent state
        /// </summary>
        public DeviceObject device
        {
            get { return _device; }
            private set { _device = value; }
        }

        /// <summary>
        /// The new agent state to be set
        /// </summary>
        public ReqAgentState reqAgentState
        {
            get { return _reqAgentState; }
            private set { _reqAgentState = value; }
        }

        /// <summary>
        /// Skill group for which the agent state is requested
        /// </summary>
        public DeviceObject group
        {
            get { return _group; }
            private set { _group = value; }
        }

        #endregion

        /// <summary>
        /// Makes the SetAgentState request and gets the respomse back
        /// </summary>
        /// <returns></returns>
        public Nullable<PendingAgentState> MakeSetAgentState()
        {
            // The return value of Reply is ignored here. A null result can mean either that no
            // result arrived or that the reply carried no pending state.
            Reply(encodedMessage, ch, false);
            return pendingAgentState;
        }

        /// <summary>
        /// This class needs to check wether the Invoke ID sent was received back as a result or not.
        /// </summary>
        /// <param name="message"></param>
        internal override void getResult(Message message)
        {
            if (message is SetAgentStateResult)
            {
                // Copies the value, which may itself be null when the switch sent no argument
                // list.
                pendingAgentState = (message as SetAgentStateResult).pendingAgentState;
            }
            base.getResult(message);
        }
    }

    /// <summary>
    /// Class which holds the response received from the SetAgentState request
    /// </summary>
    public class SetAgentStateResult : Result
    {
        /// <summary>
        /// pending AgentState
        /// </summary>
        public Nullable<PendingAgentState> pendingAgentState { get; set; }

        #region internal constructor
        /// <summary>
        /// internal constructor of this message
        /// </summary>
        /// <param name="tlvList"></param>
        internal SetAgentStateResult(List<TLV> tlvList)
        {
            Populate(tlvList);

            // Only the first element of the argument list is read, as an integer cast to
            // PendingAgentState. Any further elements are ignored.
            if(argument.TLVList != null)
            pendingAgentState = (PendingAgentState)UniversalTypes.FromByteArrayToInt(argument.TLVList[0].Value);
            else
            pendingAgentState = null;
        }
        #endregion

        /// <summary>
        /// returns a description about the information contained in the message
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            string displayMessage = string.Format(base.GetMessageDescription() + "\n Set Agent State Succeeded");
            if (argument.TLVList != null)
                displayMessage += string.Format("Pending Agent State:" + this.pendingAgentState.ToString());
            return displayMessage;
        }
    }
}
