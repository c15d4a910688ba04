/*
 * Routes physical-device-feature reports (button press, message waiting, microphone mute, ringer
 * status, speaker volume) to typed events. As in LogicalDeviceFeature, the constructor clears
 * every handler on the caller's delegate, passed by reference, and installs its own dispatcher as
 * the only one. The dispatcher raises the first event whose class matches the report's runtime
 * type and drops all other reports.
 */
using System;

namespace CSTAHandler.Event
{
    public class PhysicalDeviceFeature
    {
        public event ButttonPressEventDelegate ButtonPressEvent;
        public event MessageWaitingEventDelegate MessageWaitingEvent;
        public event MicrophoneMuteEventDelegate MicrophoneMuteEvent;
        public event RingerStatusEventDelegate RingerStatusEvent;
        public event SpeakerVolumeEventDelegate SpeakerVolumeEvent;

        /// <summary>
        /// Building a second instance over the same variable detaches this instance's dispatcher,
        /// so its events stop firing.
        /// </summary>
        public PhysicalDeviceFeature(ref CSTAEventReportDelegate PhysicalDeviceFeatureEvents)
        {

            if (PhysicalDeviceFeatureEvents != null)
            {
                foreach (var invocation in PhysicalDeviceFeatureEvents.GetInvocationList())
                {
                    PhysicalDeviceFeatureEvents = (CSTAEventReportDelegate)Delegate.Remove(PhysicalDeviceFeatureEvents, (CSTAEventReportDelegate)invocation);
                }
            }
            PhysicalDeviceFeatureEvents = (CSTAEventReportDelegate)Delegate.Combine(PhysicalDeviceFeatureEvents, new CSTAEventReportDelegate(HandlePhysicalDeviceFeatureEvents));
        }
        private void HandlePhysicalDeviceFeatureEvents(CSTAEventReportArgument message)
        {
            // A matching event with no subscribers causes the report to be discarded without
            // error.
            if (message is ButtonPressEvent)
                { if (ButtonPressEvent != null) ButtonPressEvent(message as ButtonPressEvent); }
            else if (message is MessageWaitingEvent)
                { if (MessageWaitingEvent != null) MessageWaitingEvent(message as MessageWaitingEvent); }
            else if (message is MicrophoneMuteEvent)
                { if (MicrophoneMuteEvent != null) MicrophoneMuteEvent(message as MicrophoneMuteEvent); }
            else if (message is RingerStatusEvent)
                { if (RingerStatusEvent != null) RingerStatusEvent(message as RingerStatusEvent); }
            else if (message is SpeakerVolumeEvent)
                { if (SpeakerVolumeEvent != null) SpeakerVolumeEvent(message as SpeakerVolumeEvent); }
        }
    }
}
