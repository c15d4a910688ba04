using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// This service serves to take a(n instantaneous) "picture" of the connections at a specified device at a certain instant in time.
    /// </summary>
    public class SnapshotDeviceArgument : Invoke
    {
        #region variables
        private ServiceCrossRefID serviceCrossRefID;//The service cross reference id that was used to send this message.
       
        /// <summary>
        /// Filled from the result when the snapshot data comes back directly. It stays null when
        /// the switch answers with a cross-reference instead.
        /// </summary>
        private List<SnapshotDeviceResponseInfo> _snapshotDeviceData;

        #endregion

        #region public properties
        public byte[] encodedMessage { private get; set; }//Encoded message tobe sent across.

        public DeviceObject DeviceID { private get; set; }//The subject device for which information is desired.
        
        public List<SnapshotDeviceResponseInfo> snapshotDeviceData
        {
            get { return _snapshotDeviceData; }
            private set { _snapshotDeviceData = value; }
        }
        #endregion

        /// <summary>
        /// The request carries a single argument, the subject device.
        /// </summary>
        public SnapshotDeviceArgument(DeviceObject device, ConnectionHandler ch)
            : base(ch)
        {
            this.ch = ch;
            DeviceID = device;
            List<byte[]> list = new List<byte[]> {
                                                  device.ByteArray
                                              };
            //encode the whole list
            encodedMessage = UniversalTypes.EncodeSequence(list);
            //encode the whole thing again as an invoke
            encodedMessage = EncodeInvoke(encodedMessage, 74);
        }

        /// <summary>
        /// Fires the snapshot device service to the pbx and gets the results back.
        /// </summary>
        /// <returns></returns>
        public ServiceCrossRefID GetSnapshotDevice()
        {
                // Returns the cross-reference ID, or null when the data came inline. In that case,
                // read snapshotDeviceData instead.
                Reply(encodedMessage, ch, false);
                return serviceCrossRefID;
        }
        /// <summary>
        /// This class needs to check wether the Invoke ID sent was received back as a result or not.
        /// </summary>
        /// <param name="message"></param>
        internal override void getResult(Message message)
        {
            if (message is SnapshotDeviceResult)
            {
                // Only one of these two is normally meaningful. The result holds either a
                // cross-reference or the inline data, depending on the first tag.
                serviceCrossRefID = (message as SnapshotDeviceResult).serviceCrossRefID;

                snapshotDeviceData = (message as SnapshotDeviceResult).snapshotDeviceData;
            }
            base.getResult(message);
        }
    }
    /// <summary>
    /// This class handles asynchronous data for SnapShotDevice
    /// </summary>
    public class SnapShotDeviceData : Invoke
    {
        #region public properties
        /// <summary>
        /// Data sent in segments is matched back to its request through this cross-reference ID.
        /// </summary>
        public ServiceCrossRefID serviceCrossRefID { get; private set; }
        public int SegmentID { get; private set; }
        public bool LastSegment { get; private set; }
        public List<SnapshotDeviceResponseInfo> snapshotDeviceData { get; private set; }
        #endregion

        internal SnapShotDeviceData(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            // Fields are filled by tag and in any order. Tags that are absent leave their
            // defaults: null, 0 or false.
            Populate(tlvList);

            foreach (TLV tlv in argument.TLVList)
            {
                switch (tlv.Tag.TagValue)
                {
                    case 4:
                        serviceCrossRefID = new ServiceCrossRefID(tlv.Value);
                        break;
                    case 2:
                        SegmentID = UniversalTypes.FromByteArrayToInt(tlv.Value);
                        break;
                    case 1:
                        LastSegment = UniversalTypes.FromByteArrayToBool(tlv);
                        break;
                    case 22:
                        // The list is created even when tag 22 has no children, so an empty data
                        // block gives an empty list, not null.
                        snapshotDeviceData = new List<SnapshotDeviceResponseInfo>();
                        if (tlv.TLVList == null)
                        {
                            break;
                        }
                        foreach (TLV subTlv in tlv.TLVList)
                        {
                            snapshotDeviceData.Add(new SnapshotDeviceResponseInfo(subTlv));
                        }
                        break;
                    // Tag 3 is accepted but ignored. Other unknown tags are skipped silently.
                    case 3:
                        break;
                }
            }
        }
        /// <summary>
        /// returns a description of the class
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            // This assumes tags 4 and 22 were both present. If either is missing, the description
            // throws a NullReferenceException.
            string displayMessage = string.Format(base.GetMessageDescription() + "\n Snapshot Device data:\n Servce CrossRefID:" + serviceCrossRefID.ServiceCrossRefString + ";SegmentID:" + SegmentID.ToString() + ";Last Segment:" + LastSegment.ToString());
            foreach (SnapshotDeviceResponseInfo ssdata in snapshotDeviceData)
            {
                displayMessage += ssdata.GetDisplayString();
            }
            return displayMessage;
        }
    }

    /// <summary>
    /// These classes are used to display info about the snapshot device argument
    /// </summary>
    public class SnapshotDeviceResponseInfo
    {
        #region variables
        TLV tlv;
        #endregion

        #region public properties
        public ConnectionID connectionID { get; private set; }
        public List<LocalConnectionState> connectionStates { get; private set; }
        #endregion

        #region internal constructor
        /// <summary>
        /// constructor for a snapshot device response Info
        /// </summary>
        /// <param name="tlv"></param>
        internal SnapshotDeviceResponseInfo(TLV tlv)
        {
            this.tlv = tlv;
            connectionStates = new List<LocalConnectionState>();
            // Expects at least two children: the connection ID first, then a constructed list of
            // connection states. Fewer children make the indexing throw.
            connectionID = new ConnectionID(tlv.TLVList[0]);
            foreach (TLV tmpTlv in tlv.TLVList[1].TLVList)
            {
                connectionStates.Add(new LocalConnectionState(tmpTlv));
            }
        }
        #endregion
        /// <summary>
        /// returns display info for this message
        /// </summary>
        /// <returns></returns>
        public string GetDisplayString()
        {

            // The text is concatenated before string.Format runs, so braces in the call ID or
            // device number would be read as format items.
            string displayMessage = string.Format("     ConnectionID: CallID:" + connectionID.CallID.CallIDString + "; Local Device:" + connectionID.LocalDeviceID.Number);
               foreach (LocalConnectionState lc in connectionStates)
                    displayMessage += string.Format("         ConnectionState:" + lc.State.ToString());
                return displayMessage;
             
        }
    }
    /// <summary>
    /// Class which holds the response received from the snapshot device request
    /// </summary>
    public class SnapshotDeviceResult : Result
    {
        public ServiceCrossRefID serviceCrossRefID;
        public List<SnapshotDeviceResponseInfo> snapshotDeviceData { get; private set; }

        #region internal constructor
        /// <summary>
        /// internal constructor of this message
        /// </summary>
        /// <param name="tlvList"></param>
        internal SnapshotDeviceResult(List<TLV> tlvList)
        {
            this.Populate(tlvList);
            // Starts as an empty list, so that the description can iterate even when a
            // cross-reference came back instead.
            snapshotDeviceData = new List<SnapshotDeviceResponseInfo>();
            // Only the first element decides the form of the result. Tag 22 means the data is
            // inline; any other tag is read as a cross-reference ID.
            switch (argument.TLVList[0].Tag.TagValue)
            {
                case 22:
                    // An empty data block returns early with the list empty and serviceCrossRefID
                    // null.
                    if (argument.TLVList[0].TLVList == null)
                        return;
                    foreach (TLV tlv in argument.TLVList[0].TLVList)
                    {
                        snapshotDeviceData.Add(new SnapshotDeviceResponseInfo(tlv));
                    }
                    break;
                default:
                    serviceCrossRefID = new ServiceCrossRefID(argument.TLVList[0].Value);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// returns a description about the information contained in the message
        /// </summary>
        /// <returns></returns>
        public override string GetMessageDescription()
        {
            string displayMessage = string.Format(base.GetMessageDescription() + "\n Snapshot Device result:");

                if (serviceCrossRefID != null)
                    displayMessage += string.Format("Snapshot Device:" + serviceCrossRefID.ServiceCrossRefString);

                if (snapshotDeviceData != null)
                {
                    foreach (SnapshotDeviceResponseInfo ssdata in snapshotDeviceData)
                    {
                        displayMessage += ssdata.GetDisplayString();
                    }
                }
                return displayMessage;
        }
    }
}
