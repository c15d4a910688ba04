namespace CSTAHandler
{
    /// Physical Device Feature Events.
    /// 
    /// Events              Description 
    /// ------              ----------- 
    /// buttonInformation:  An event sent to monitoring applications when labels on some buttons of a device have been changed. 
    /// buttonPress:        An event sent to monitoring applications when a button of a device is pressed. 
    /// displayUpdated:     An event sent to monitoring applications when a display of a device has been updated. 
    /// hookswitch:         An event sent to monitoring applications when a hookswitch of a device has been changed. 
    /// lampMode,           An event sent to monitoring applications when a lamp of a device has been changed. 
    /// messageWaiting:     An event sent to monitoring applications when a messagewaiting lamp of a device has been changed. 
    /// microphoneGain:     An event sent to monitoring applications when a microphone of a device has been changed. 
    /// microphoneMute:     An event sent to monitoring applications when a mute of a microphone of a device has been changed. 
    /// ringerStatus:       An event sent to monitoring applications when a ringer of a device has been changed. 
    /// speakerMute:        An event sent to monitoring applications when a mute of a speaker of a device has been changed. 
    /// speakerVolume       An event sent to monitoring applications when a speaker of a device has been changed
    internal enum PhysicalDeviceFeatureEvents
    {
        /// <summary>
        /// The values 0 to 10 have no gaps and follow the order of the summary above.
        /// </summary>
        buttonInformation           = 0,
        buttonPress                 = 1,
        displayUpdated              = 2,
        hookswitch                  = 3,
        lampMode                    = 4,
        messageWaiting              = 5,
        microphoneGain              = 6,
        microphoneMute              = 7,
        ringerStatus                = 8,
        speakerMute                 = 9,
        speakerVolume               = 10
    }
}
