/*
 * Holds what is stored about one monitored PBX device: its numbers, category, cross-reference ID,
 * class of service, forwards, name, state, agent and group settings, trunk group and container
 * details. The constructor fills defaults so the list and phone-property objects start non-null.
 * Equals compares two instances by their binary serialization.
 */
using System.Collections.Generic;
using CSTAHandler;
using BinaryObjectSerialization = GlobalTypes.Configurations.BinaryObjectSerialization;
using SolbetorSpecificPrivateData = CSTAHandler.SolbetorSpecificPrivateData;

namespace SyroNix
{
    public class MonitorObject
    {
        #region Properties/events
        public string DirectoryNumber { get; set; }
        public int DeviceNumber { get; set; }
        public int location { get; set; }
        public DeviceCategory deviceCategory { get; set; }
        public SolbetorSpecificPrivateData.SolbetorSystemData.SolbetorOtherDevice solbetor_other_dev_category { get; set; }
        public MonitorCrossRefID monitorCrossRefID { get; set; }
        public int cos { get; set; }
        public SolbetorSpecificPrivateData.SolbetorSystemData.SolbetorPhoneProperty phoneProperties { get; set; }
        public List<ForwardListEntry> forwardsList { get; set; }
        public string DeviceName { get; set; }
        public string state { get; set; }
        public AgentStates? agtState { get; set; }
        public string solbetor_category { get; set; }
        public SolbetorSpecificPrivateData.SolbetorSystemData.SolbetorGroupType GroupType { get; set; }
        public bool ACD_Mode { get; set; }
        public string FloatingNr { get; set; }
        public int GroupNr { get; set; }
        public int CTI_WaitTime { get; set; }
        public bool agent { get; set; }
        public int trunkGroupNr { get; set; }
        public string trunkGroupName { get; set; }
        public DeviceObject DeviceID { get; set; }
        public bool IsContainer { get; set; }
        public bool IsContainerDevice { get; set; }
        public SolbetorSpecificPrivateData.SolbetorServices.SolbetorContainerInfo ContainerInfo { get; set; }
        #endregion
        public bool IsSavedName;
        public MonitorObject()
        {
            #region Default
            agent = false;
            // Both category fields start as 99 cast to their enum types, so an object whose
            // category was never assigned still carries that value.
            deviceCategory = (DeviceCategory)99;
            solbetor_other_dev_category = (SolbetorSpecificPrivateData.SolbetorSystemData.SolbetorOtherDevice)99;
            phoneProperties = new SolbetorSpecificPrivateData.SolbetorSystemData.SolbetorPhoneProperty();
            forwardsList = new List<ForwardListEntry>();
            DeviceName = string.Empty;
            FloatingNr = string.Empty;
            ContainerInfo = null;
            IsSavedName = false;
            #endregion
        }

        /// <summary>
        /// This is an overload taking MonitorObject, not an override of object.Equals, so
        /// collections and the == operator still use reference equality. Two objects match when the
        /// == comparison of their Serialization results holds, so every serialized member takes
        /// part, forwardsList included.
        /// </summary>
        public bool Equals(MonitorObject toCompare)
        {
            return BinaryObjectSerialization.Serialization(toCompare) == BinaryObjectSerialization.Serialization(this);
        }
    }
}
