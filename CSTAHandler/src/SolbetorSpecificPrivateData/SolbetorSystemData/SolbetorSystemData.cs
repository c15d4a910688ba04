/*
 * Base escape-service message for system data: Decode picks the concrete message from the type
 * tag, Populate records that tag and unwraps the argument, and the description appends a
 * type-specific part supplied by subclasses. For sending, SetEscapeArgs wraps
 * SolbetorSystemDataArgs in constructed context tag 4.
 */
using System.Collections.Generic;
using ASN1;
using LaNet.TCP.TcpConsole;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorSystemData : EscapeService
    {
        public byte[] SolbetorSystemDataArgs;
        internal SolbetorSystemDataTypes solbetorSystemDataType;

        internal SolbetorSystemData(ConnectionHandler ch)
            : base(ch)
        {
        }

        internal override void Populate(List<TLV> tlvList)
        {
            base.Populate(tlvList);
            // The argument's tag is the data type; the argument is then replaced by its first
            // child, so subclasses read the inner content.
            solbetorSystemDataType = (SolbetorSystemDataTypes)this.argument.Tag.TagValue;
            this.argument = this.argument.TLVList[0];

        }

        internal static Message Decode (List<TLV> tlvList, ConnectionHandler ch)
        {
            TLV commonargs = tlvList[2];
            commonargs = commonargs.TLVList[0];

            // The type tag is three levels into the third top-level element.
            SolbetorSystemDataTypes solbetorSystemDataType = (SolbetorSystemDataTypes)commonargs.TLVList[0].Tag.TagValue;
            switch (solbetorSystemDataType)
            {
                case SolbetorSystemDataTypes.systemDataLinkedReply:
                    return new SolbetorSystemDataLinkedReply(tlvList, ch);

                default:
                    // Other types get an object built from the connection only, with no decoding.
                    return new SolbetorSystemData(ch);
            }

        }

        public override string GetMessageDescription()
        {
            string message = string.Format(base.GetMessageDescription() + "\n System Data:" + solbetorSystemDataType.ToString() + DisplaySolbetorSysytemData());
            return message;
        }

        internal virtual string DisplaySolbetorSysytemData()
        {
            return "";
        }

        internal virtual void SetSolbetorSystemDataArgs()
        {
        }

        internal override void SetEscapeArgs()
        {
            EscapeArgList = new List<byte[]>() {UniversalTypes.EncodeTLV(SolbetorSystemDataArgs,TagClass.CONTEXT_SPECIFIC ,TagForm.constructed , 4)}; ;
        }

    }
}
