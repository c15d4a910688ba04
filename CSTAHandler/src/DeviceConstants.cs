/*
 * Holds one shared string constant for an empty container device.
 */
using ASN1;

namespace CSTAHandler
{
    class DeviceConstants
    { 
        public const string EMPTY_CONTAINER_DEVICE = "1 255 255 255";

        
    }
}
