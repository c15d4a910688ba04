namespace CSTAHandler
{
    /// Logical Device Feature Events.
    /// 
    /// Description 
    /// -----------
    /// agentBusy: 
    ///     An event sent to monitoring applications when an agent's status is changed into the busy status. 
    ///
    /// agentLoggedOn:
    ///     An event sent to monitoring applications when an agent is logged on. 
    ///
    /// agentLoggedOff:
    ///     An event sent to monitoring applications when an agent is logged off. 
    ///
    /// agentNotReady:
    ///     An event sent to monitoring applications when an agent's status is changed into the not ready status. 
    ///
    /// agentReady:
    ///     An event sent to monitoring applications when an agent's status is changed into the ready status. 
    ///
    /// agentWorkingAfterCall:
    ///     An event sent to monitoring applications when an agent's status is changed into the work-after-call status. 
    ///
    /// autoAnswer:
    ///     An event sent to monitoring applications when the autoanswer state of a device is changed. 
    ///
    /// autoWorkMode:
    ///     An event sent to monitoring applications when the autowork mode of an agent is changed. 
    ///
    /// callBack:
    ///     An event sent to monitoring applications when a device has any callback message set or canceld. 
    ///
    /// callBackMessage:
    ///     An event sent to monitoring applications when the device receives a call from the extension having any callback message. 
    ///
    /// callerIDStatus:
    ///     An event sent to monitoring applications when the callerIDStatus is changed. 
    ///   
    /// doNotDisturb:
    ///     An event sent to monitoring applications when the doNotDisturb service is activated or deactivated. 
    ///
    /// forwarding:
    ///     An event sent to monitoring applications when the call forwarding service is activated or deactivated. 
    ///
    /// routeingMode:
    ///     Event sent to a monitoring application when the routeing state is clanged.
    ///
    /// presenceState:
    ///     Event sent to a monitroning app when an SWSD's presence state is changed.
    internal enum LogicalDeviceFeatureEvents
    {
        /// <summary>
        /// The order here differs from the summary above; agentLoggedOn is 1 and agentLoggedOff is
        /// 2. Go by these values. The values 0 to 14 have no gaps.
        /// </summary>
        agentBusy                   = 0,
        agentLoggedOn               = 1,
        agentLoggedOff              = 2,
        agentNotReady               = 3,
        agentReady                  = 4,
        agentWorkingAfterCall       = 5,
        autoAnswer                  = 6,
        autoWorkMode                = 7,
        callBack                    = 8,
        callBackMessage             = 9,
        callerIDStatus              = 10,
        doNotDisturb                = 11,
        forwarding                  = 12,
        routeingMode                = 13,
        presenceState               = 14
    }
}
