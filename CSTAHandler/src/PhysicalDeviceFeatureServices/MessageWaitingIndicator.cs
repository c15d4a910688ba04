/*
 * Holds a message-waiting on/off flag together with the device the message concerns.
 */
namespace CSTAHandler.PhysicalDeviceFeatureServices
{
    public struct MessageWaitingIndicator
    {
        public bool messageWaitingOn { get; set; }
        public DeviceObject deviceForMessage { get; set; }
    }
}
