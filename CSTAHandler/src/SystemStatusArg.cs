using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// This service reports the current status of the switch/PABX or of a link to the switch/PABX. 
    /// </summary>
    public class SystemStatusArg : Invoke
    {
        #region variables
        /// <summary>
        /// The server's view of the subject switching function device's operational status
        /// </summary>
        public SystemStatus Status { get; private set; }
        #endregion

        private string replyMessage = "";

        internal SystemStatusArg(ConnectionHandler ch)
            : base(ch)
        {
        }

        /// <summary>
        /// constructor for the system status argument
        /// </summary>
        /// <param name="tlvList"></param>
        /// <param name="ch"></param>
        internal SystemStatusArg(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);
            // The status is read from the argument's value as an enumeration.
            Status = (SystemStatus)UniversalTypes.FromEnumToInt(argument.Value);

            //send the result back
            Reply(ch);
        }

        internal void Reply(ConnectionHandler ch)
        {
            // The reply carries the invoke ID of this query.
            SystemStatusRes sysStatus = new SystemStatusRes(InvokeID);
            ch.pbxHandler.Send(sysStatus.EncodeSystemStatusReply());
            // Appended to the description so the log shows that the query was answered.
            replyMessage = "(Replied)";
        }

        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription() + "\n System status:" + Status.ToString() + replyMessage);            
        }

    }
}
