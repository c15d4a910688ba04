/*
 * Event category codes numbered 0 to 7, one per event group, from call control through device
 * features and maintenance to vendor-specific events.
 */
namespace CSTAHandler
{
    public enum EventSpecificInfo
    {
        callControlEvents        = 0,
        callAssociatedEvents     = 1,
        mediaAttachmentEvents    = 2,
        physicalDeviceFeatureEvents = 3,
        logicalDeviceFeatureEvents  = 4,
        deviceMaintenanceEvents     = 5,
        voiceUnitEvents             = 6,
        vendorSpecEvents            = 7
    }
}
