using System;
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// Monitor start request, opcode 71. It is built and sent by StartMonitor, and the cross
    /// reference is filled in from the matching result.
    /// </summary>
    public class MonitorStartArgument : Invoke
    {
        /// <summary>
        /// The Crosss Ref Monitor identifier
        /// </summary>
        public MonitorCrossRefID MonitorCrossRefID;

        internal byte[] encodedMessage;

        internal MonitorStartArgument(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);
        }
        /// <summary>
        /// Constructs the three parameters for a monitorStart: Device object, Monitor filter and Extensions
        /// </summary>
        /// <param name="deviceObject">device object as defined in the specs "DevObj(obj)"</param>
        public MonitorStartArgument(DeviceObject deviceObject, ConnectionHandler ch)
            : base(ch)
        {
            InitializeArguments(deviceObject);
        }
        public MonitorStartArgument(string number, ConnectionHandler ch)
            : base(ch)
        {
            var deviceObject = new DeviceObject(number);
            InitializeArguments(deviceObject);
        }

        private void InitializeArguments(DeviceObject monitorObject)
        {
            // This is an empty context-0 filter element, so no events are filtered out.
            byte[] monitorFilter = new byte[] { 0xA0, 0x00 };//nothing filtered
            List<byte[]> arguments = new List<byte[]>()//monitor start
            {
                monitorObject.ByteArray,
                monitorFilter
            };
            this.encodedMessage = UniversalTypes.EncodeSequence(arguments);
            // Encoding here takes an invoke ID at construction, so each instance stands for one
            // request.
            this.encodedMessage = base.EncodeInvoke(this.encodedMessage, 71);
        }
        /// <summary>
        /// Start Monitor in a given device
        /// </summary>
        /// <returns>Monitor Start Monitor or null if there is an error</returns>
        public MonitorCrossRefID StartMonitor(){
            // MonitorCrossRefID is set by getResult before the wait is released, so it is
            // available when Reply returns.
            if (base.Reply(this.encodedMessage,this.ch) == (int)ResponseCodes.Success)
            {
                return this.MonitorCrossRefID;
            }
            // Null means the send failed or the response timed out.
            return null;
        }

        /// <summary>
        /// The cross reference must be captured before base.getResult releases the waiting caller.
        /// </summary>
        internal override void getResult(Message message)
        {         
            
            if (message is MonitorStartResult)
            {
                this.MonitorCrossRefID = (message as MonitorStartResult).MonitorCrossRefID;
            }
            base.getResult(message);
        }

    }
    public class MonitorStartResult : Result
    {
        /// <summary>
        /// The Crosss Ref Monitor identifier
        /// </summary>
        public MonitorCrossRefID MonitorCrossRefID;

        internal TLV MonitorFilter { get; private set; }

        internal MonitorStartResult(List<TLV> tlvList)
        {
            Populate(tlvList);
            // The monitor start result argument is the cross reference octets, then the monitor
            // filter.
            MonitorCrossRefID = new MonitorCrossRefID(argument.TLVList[0].Value);
            MonitorFilter = argument.TLVList[1];
        }

        public override string GetMessageDescription()
        {
            return String.Format(base.GetMessageDescription() + "\n Monitor Start:" + MonitorCrossRefID.MonitorCrossRefString, new object[0]);
        }

    }

}
