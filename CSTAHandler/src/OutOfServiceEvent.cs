/*
 * Decodes an out-of-service event report, keeping only the device from tag 3 and ignoring every
 * other element. Its description reads Device.Number directly, so a report without tag 3 throws
 * there.
 */
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    public class OutOfServiceEvent : CSTAEventReportArgument
    {
        public DeviceObject Device { get; private set; }

        internal OutOfServiceEvent(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);

            foreach (TLV t in argument.TLVList)
            {
                switch (t.Tag.TagValue)
                {
                    case 3:

                        Device = new DeviceObject(t);
                        break;
                }
            }
        }

        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription()+ "\n Out Of Service Event:(" + argument.TLVList.Count.ToString()+ ")"
                +"\n      Device:"+ Device.Number);
        }
    }
}
