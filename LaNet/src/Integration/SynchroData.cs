/*
 * Holds one call's identifiers and origin as settable properties; the parameterless constructor
 * lets a serializer create an empty instance and fill it, while the five-argument one sets every
 * property in one step.
 */
using System;

namespace LaNet.Integration
{
    /// <summary>
    /// Call synchro data exchanged with the integration server (BinaryFormatter, base64 in XML).
    /// </summary>
    [Serializable]
    public class SynchroData
    {
        public long CallID { get; set; }
        public string Originator { get; set; }
        public string Destination { get; set; }
        public Guid AccountID { get; set; }
        public DateTime OriginatedTimestamp { get; set; }

        /// <summary>
        /// Required so deserializers can create the instance before setting properties.
        /// </summary>
        public SynchroData()
        {
        }

        public SynchroData(long callID, string originator, string destination, Guid accountID, DateTime originatedTimestamp)
        {
            this.CallID = callID;
            this.Originator = originator;
            this.Destination = destination;
            this.AccountID = accountID;
            this.OriginatedTimestamp = originatedTimestamp;
        }
    }
}
