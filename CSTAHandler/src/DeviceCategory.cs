/*
 * Device category codes, compared by number rather than by declaration order.
 */
namespace CSTAHandler
{
    public enum DeviceCategory
    {
        acd             = 0,
        group           = 1,
        networkInterface= 2,
        park            = 3,
        routeingDevice  = 4,
        station         = 5,
        voiceUnit       = 6,
        genericInteractiveVoice = 8,
        listenerInteractiveVoice = 9,
        dtmfInteractiveVoice = 10,
        promptInteractiveVoice = 11,
        promptQueueInteractiveVoice = 12,
        messageInteractiveVoice = 13,
        conference      = 14,
        /// <summary>
        /// other is 7 although it is listed after 14.
        /// </summary>
        other           = 7,
        _null           = 99,
        /// <summary>
        /// STATION shares the value 5 with station, so converting 5 to a string may yield either
        /// name.
        /// </summary>
        STATION         = station
    }
}
