using System.Collections.Generic;
using System.Linq;

using ASN1;
using ASN1.Tags;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
     /// <summary>
    /// Publish the status of the System Data Lock whenever the lock state is changed.
    /// </summary>
    public class SolbetorSystemDataStatusEvt : CSTAEventReportArgument
    {

        /// <summary>
        /// Temporary container for the decoded TLVs of the received event.
        /// </summary>
        private List<TLV> args;

        /// <summary>
        /// The device ID of the locking device.
        /// </summary>
        public DeviceObject LockingDevice { get; private set; }

        /// <summary>
        /// The corresponding MonitorCrossRefID of the locking device.
        /// </summary>
        public MonitorCrossRefID LockingDeviceMCRID { get; private set; }

        /// <summary>
        /// Is there a lock or not.
        /// </summary>
        public bool SystemDataLock { get; private set; }

        /// <summary>
        /// Decodes the event received from the server.
        /// </summary>
        internal SolbetorSystemDataStatusEvt(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            // Populate sets argument, which the decoding below reads.
            Populate(tlvList);

            args = argument.TLVList;
            //Decode lock state and locking device
            SystemDataLock = UniversalTypes.FromByteArrayToBool(args[0].TLVList[0].TLVList[0].TLVList[0]);
            // check if the mominal device is present
            if (args[0].TLVList[0].TLVList[0].TLVList.Count == 2)
            {
                // The same value is used both as the device number and as the cross-reference ID
                // of the locking device.
                LockingDevice = new DeviceObject(UniversalTypes.GetOctetString(args[0].TLVList[0].TLVList[0].TLVList[1].TLVList[0].Value).ToString());
                // When there is no second child, LockingDevice stays null and the description
                // falls back to the event's own MonitorCrossRefID.
                LockingDeviceMCRID = new MonitorCrossRefID(args[0].TLVList[0].TLVList[0].TLVList[1].TLVList[0].Value);
            }
            else
            {
                // if not then use the MCRID
                LockingDeviceMCRID = MonitorCrossRefID;
            }
        }

        /// <summary>
        /// Return a string with all details about the event.
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            string details = string.Format(base.GetMessageDescription() + "\n System Data Status Event:()"
                                            + "\n     Locking Device: " + (LockingDevice == null ? MonitorCrossRefID.MonitorCrossRefString : LockingDevice.Number)
                                            + "\n     Locking Device Monitor Cross Ref ID: " + (LockingDeviceMCRID == null ? MonitorCrossRefID.MonitorCrossRefString : LockingDeviceMCRID.MonitorCrossRefString)
                                            + "\n     Lock Status: " + (SystemDataLock ? "Locked" : "Unlocked")
                                            );
            return details;
        }
    }
}
