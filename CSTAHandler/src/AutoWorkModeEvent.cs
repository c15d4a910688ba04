using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// The Auto work mode event indicates a change in Auto work mode on an agent login.
    /// </summary>
    public class AutoWorkModeEvent : CSTAEventReportArgument
    {
        /// <summary>
        /// The extension where Auto work mode is set.
        /// </summary>
        public DeviceObject invokingDevice { get; private set; }
        /// <summary>
        /// On (true) / Off(false) state of the Device.
        /// </summary>
        public bool autoWorkOn { get; private set; }
        /// <summary>
        /// The auto work interval.
        /// </summary>
        public int autoWorkInterval { get; private set; }


        /// <summary>
        /// Children are matched by tag number in any order; ones that do not appear keep their
        /// defaults of null, false and 0.
        /// </summary>
        internal AutoWorkModeEvent(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);

            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                   
                    case 3:
                        this.invokingDevice = new DeviceObject(tlv,false);
                        break;
                    case 1:
                        // The whole element is passed here, while the interval is read from the
                        // element's value.
                        autoWorkOn = UniversalTypes.FromByteArrayToBool(tlv);
                        break;
                    case 2:
                        autoWorkInterval = UniversalTypes.FromByteArrayToInt(tlv.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Throws when no device element was decoded, since invokingDevice is read without a check.
        /// </summary>
        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription() + "\n Auto Work Mode Event:(" + argument.TLVList.Count.ToString() + ")\n" +
              "      Device:" + invokingDevice.Number + "\n"+ "      Auto Work On:" + autoWorkOn.ToString()+"\n"+"      Interval:"+autoWorkInterval.ToString());
        }
    }
}
