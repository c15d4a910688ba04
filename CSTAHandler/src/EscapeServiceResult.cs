/*
 * Decodes the reply to an escape request. The vendor tag decides how the payload is read. It is
 * either a system data type, where a data revision record is decoded into an entity, or a
 * container control type, where the active device number is read. A result with no nested content
 * leaves both types at Null. GetMessageDescription prints the vendor tag and whichever type
 * applies.
 */
using System;
using System.Collections.Generic;
using CSTAHandler.Enums;
using ASN1;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorServices;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData;

namespace CSTAHandler
{
    /// <summary>
    /// The EscapeServiceResult class abstracts the vendor specific service data.
    /// </summary>
    public class EscapeServiceResult : Result
    {
        public Byte[] SolbetorSystemDataRevision { get; set; }
        public VendorSpecificPrivateData vSpecificData { get; set; }
        public SolbetorSystemDataTypes systemDataType { get; set; }
        /// <summary>
        /// The container control event/service type.
        /// </summary>
        public SolbetorContainerSrvEvtTypes containerControlData { get; set; }
        /// <summary>
        /// The Solbetor system data revision event object.
        /// </summary>
        public SolbetorSystemDataRevisionEntity solbetorSystemDataRevisionEntity { get; set; }
        /// <summary>
        /// the last device object on the contained device list.
        /// </summary>
        public int activeDevice { get; set; }
        internal EscapeServiceResult(List<TLV> tlvList, ConnectionHandler ch)
        {
            // Set before Populate so the container type reads Null unless the container branch
            // below overwrites it.
            containerControlData = SolbetorContainerSrvEvtTypes.Null;
            Populate(tlvList);
            // The result element at tlvList[1].TLVList[1] carries no nested elements when the
            // reply holds no data; then only the Null types are set and vSpecificData keeps its
            // default.
            if (tlvList[1].TLVList[1].TLVList == null) // Results can be a Null Value
            {
                systemDataType = SolbetorSystemDataTypes.Null;
                containerControlData = SolbetorContainerSrvEvtTypes.Null;
            }
            else
            {
                // tlv is the typed element inside the vendor element: its tag gives the system
                // data or container type, and its first child holds the value bytes.
                TLV tlv = tlvList[1].TLVList[1].TLVList[0].TLVList[0].TLVList[0];
                // The vendor tag comes from the element one level above tlv.
                vSpecificData = (VendorSpecificPrivateData)tlvList[1].TLVList[1].TLVList[0].TLVList[0].Tag.TagValue;
                switch (vSpecificData)
                {

                    case VendorSpecificPrivateData.solbetorSystemData:
                        systemDataType = (SolbetorSystemDataTypes)tlv.Tag.TagValue;
                        switch (systemDataType)
                        {
                            case SolbetorSystemDataTypes.getDataRevisionRecord:
                                // Only a data revision record is decoded; any other system data
                                // type is recorded without its content.
                                solbetorSystemDataRevisionEntity = new SolbetorSystemDataRevisionEntity(tlv.TLVList[0].Value, ch); break;
                        }
                        break;
                    case VendorSpecificPrivateData.solbetorContainerControl:
                        containerControlData = (SolbetorContainerSrvEvtTypes)tlv.Tag.TagValue; 
                        switch (containerControlData)
                        {
                            case SolbetorContainerSrvEvtTypes.activeDevice:
                                // activeDevice is read only for the activeDevice type and
                                // otherwise stays 0.
                                activeDevice = UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].Value);
                                break;
                        }
                        break;
                }
            }
        }

        public override string GetMessageDescription()
        {
            string escapeServiceType = string.Empty;
            // When vSpecificData matches neither case, escapeServiceType stays empty and the text
            // shows only the vendor tag.
            switch (vSpecificData)
            {
                case VendorSpecificPrivateData.solbetorContainerControl:
                    escapeServiceType = containerControlData.ToString();
                    break;
                case VendorSpecificPrivateData.solbetorSystemData:
                    escapeServiceType = systemDataType.ToString();
                    break;
            }

            string details = string.Format(base.GetMessageDescription() + "\n EscapeServiceResult:[" + vSpecificData.ToString() +
            "]  " + escapeServiceType);

            // A decoded revision record replaces the whole text, base description included, with
            // the entity's own printed details.
            if (solbetorSystemDataRevisionEntity != null)
                details = solbetorSystemDataRevisionEntity.GetPrintedDetails();

            return details;
        }
        string PrintDataRevisionMessage(byte[] ByteArray)
        {
            return solbetorSystemDataRevisionEntity.GetMessageDescription();
        }

    }
}
