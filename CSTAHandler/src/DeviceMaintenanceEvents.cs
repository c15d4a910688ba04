/*
 * Internal codes for device maintenance events, numbered 0 to 3.
 */
namespace CSTAHandler
{
    internal enum DeviceMaintenanceEvents
    {
        backInService           = 0,
        deviceCapabilityChanged = 1,
        outOfService            = 2,
        partiallyInService      = 3
    }
}
