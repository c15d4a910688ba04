/*
 * Each delegate takes exactly one argument, the decoded event object, and returns nothing, so a
 * handler reads all it needs from that object and cannot pass a result back to the code that
 * raises the event. The declarations fall into four blank-line-separated groups, in the order of
 * the four raisers the summary names: call events, the two service-state events, agent and feature
 * settings, and device-panel events. As with any C# multicast delegate, raising an event calls
 * each subscriber in turn, and an exception thrown by one stops the later ones.
 */
namespace CSTAHandler.Event
{
    /// <summary>
    /// Signatures of the typed events raised by CallControl, DeviceMaintenance, LogicalDeviceFeature
    /// and PhysicalDeviceFeature; each receives the decoded report of its own type.
    /// </summary>
    public delegate void ConferencedEventDelegate(ConferencedEvent message);
    public delegate void ConnectionClearedEventDelegate(ConnectionClearedEvent message);
    public delegate void DeliveredEventDelegate(DeliveredEvent message);
    public delegate void DivertedEventDelegate(DivertedEvent message);
    public delegate void EstablishedEventDelegate(EstablishedEvent message);
    public delegate void FailedEventDelegate(FailedEvent message);
    public delegate void HeldEventDelegate(HeldEvent message);
    public delegate void NetworkReachedEventDelegate(NetworkReachedEvent message);
    public delegate void OriginatedEventDelegate(OriginatedEvent message);
    public delegate void QueuedEventDelegate(QueuedEvent message);
    public delegate void RetrievedEventDelegate(RetrievedEvent message);
    public delegate void ServiceInitiatedEventDelegate(ServiceInitiatedEvent message);
    public delegate void TransferredEventDelegate(TransferredEvent message);

    /// <summary>
    /// Only two service-state delegates exist, one for each direction of the change.
    /// </summary>
    public delegate void BackInServiceEventDelegate(BackInServiceEvent message);
    public delegate void OutOfServiceEventDelegate(OutOfServiceEvent message);

    /// <summary>
    /// Agent-state, auto-answer, auto-work, call-back and forwarding changes share this group, but
    /// each kind still has its own delegate, so subscribing to one does not deliver the others.
    /// </summary>
    public delegate void AgentBusyEventDelegate(AgentBusyEvent message);
    public delegate void AgentLoggedOffEventDelegate(AgentLoggedOffEvent message);
    public delegate void AgentLoggedOnEventDelegate(AgentLoggedOnEvent message);
    public delegate void AgentNotReadyEventDelegate(AgentNotReadyEvent message);
    public delegate void AgentReadyEventDelegate(AgentReadyEvent message);
    public delegate void AgentWorkingAfterCallEventDelegate(AgentWorkingAfterCallEvent message);
    public delegate void AutoAnswerEventDelegate(AutoAnswerEvent message);
    public delegate void AutoWorkModeEventDelegate(AutoWorkModeEvent message);
    public delegate void CallBackEventDelegate(CallBackEvent message);
    public delegate void CallBackMessageEventDelegate(CallBackMessageEvent message);
    public delegate void ForwardingEventDelegate(ForwardingEvent message);

    public delegate void ButttonPressEventDelegate(ButtonPressEvent message);
    public delegate void MessageWaitingEventDelegate(MessageWaitingEvent message);
    public delegate void MicrophoneMuteEventDelegate(MicrophoneMuteEvent message);
    public delegate void RingerStatusEventDelegate(RingerStatusEvent message);
    public delegate void SpeakerVolumeEventDelegate(SpeakerVolumeEvent message);
}
