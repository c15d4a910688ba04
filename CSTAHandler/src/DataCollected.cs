using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// The DataCollected represents the Dcoll / Amfm notification events.
    /// </summary>
    public class DataCollected : Invoke
    {
        /// <summary>
        /// Collected digits data.
        /// </summary>
        public string digitsData {get;private set;}
        /// <summary>
        /// ID of the original data collection request.
        /// </summary>
        public OctetString dcollCrossRefID { get; private set; }
        /// <summary>
        /// Element 0 is the cross reference ID; the digits are the first child of element 1.
        /// </summary>
        internal DataCollected(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);
            dcollCrossRefID = new OctetString(argument.TLVList[0].Value);
            // The collected digits are shown as hex characters of the octet string.
            digitsData = UniversalTypes.GetOctetStringHexCHar(argument.TLVList[1].TLVList[0].Value);

        }
        /// <summary>
        /// The Data Collected Event description to be displayed..
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            // The cross reference is shown here as characters, not as hex.
            return base.GetMessageDescription() + "\n Data Collected\n" +
                " Dcoll CrossRefID:"+dcollCrossRefID.Chars+"\n"+" Digits Collected:"+digitsData;
        }
    }
}
