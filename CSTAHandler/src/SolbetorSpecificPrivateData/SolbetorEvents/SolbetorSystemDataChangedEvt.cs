/*
 * Decodes a system data changed event whose changed property is read from a separate data list,
 * and describes it.
 */
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    public class SolbetorSystemDataChangedEvt : SolbetorAnyDataChangedEvent
    {
        /// <summary>
        /// Gets the changed system property.
        /// </summary>
        /// <value>The changed system property.</value>
        public systemDataGhanged ChangedSystemProperty { get; private set; }

        internal SolbetorSystemDataChangedEvt(List<TLV> tlvlist, List<TLV> dataList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvlist);
            // Only a first element tagged 10 sets the property; any other tag leaves it at the
            // enum's zero value, which the description then prints.
            if (dataList[0].Tag.TagValue==10)
            ChangedSystemProperty = (systemDataGhanged )dataList[0].Value[0];

        }

        public override string GetMessageDescription()
        {
            string message = string.Format(base.GetMessageDescription() + "\n System Data Changed Event:()\n      Changed Parameter: " + ChangedSystemProperty.ToString());
            return message;
        }
    }
}
