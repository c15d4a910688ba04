/*
 * Routes logical-device-feature event reports to typed events. The constructor takes a
 * CSTAEventReportDelegate by reference, strips every handler already on it and installs this
 * instance's dispatcher as its sole handler, so the caller's variable is rewritten. When a report
 * arrives, the dispatcher tests its runtime type against the agent, auto-answer, auto-work,
 * callback and forwarding event classes in turn and raises the matching public event with the
 * downcast message. Reports of any other type are ignored.
 */
using System;

namespace CSTAHandler.Event
{

    public class LogicalDeviceFeature
    {
        public event AgentBusyEventDelegate AgentBusyEvent;
        public event AgentLoggedOffEventDelegate AgentLoggedOffEvent;
        public event AgentLoggedOnEventDelegate AgentLoggedOnEvent;
        public event AgentNotReadyEventDelegate AgentNotReadyEvent;
        public event AgentReadyEventDelegate AgentReadyEvent;
        public event AgentWorkingAfterCallEventDelegate AgentWorkingAfterCallEvent;
        public event AutoAnswerEventDelegate AutoAnswerEvent;
        public event AutoWorkModeEventDelegate AutoWorkModeEvent;
        public event CallBackEventDelegate CallBackEvent;
        public event CallBackMessageEventDelegate CallBackMessageEvent;
        public event ForwardingEventDelegate ForwardingEvent;
        /// <summary>
        /// Passing by ref is what lets the constructor replace the caller's delegate; creating a
        /// second instance on the same variable removes the first instance's dispatcher, so only
        /// the most recent instance receives reports.
        /// </summary>
        public LogicalDeviceFeature(ref CSTAEventReportDelegate LogicalDeviceFeatureEvents)
        {

            if (LogicalDeviceFeatureEvents != null)
            {
                // GetInvocationList returns a snapshot array, so removing entries from the
                // delegate inside the loop is allowed; once every entry is removed the variable is
                // null.
                foreach (var invocation in LogicalDeviceFeatureEvents.GetInvocationList())
                {
                    LogicalDeviceFeatureEvents = (CSTAEventReportDelegate)Delegate.Remove(LogicalDeviceFeatureEvents, (CSTAEventReportDelegate)invocation);
                }
            }
            // Combine with a null first argument returns just the new delegate, so the variable
            // ends with exactly one handler.
            LogicalDeviceFeatureEvents = (CSTAEventReportDelegate)Delegate.Combine(LogicalDeviceFeatureEvents, new CSTAEventReportDelegate(HandleLogicalDeviceFeatureEvents));
        }
        private void HandleLogicalDeviceFeatureEvents(CSTAEventReportArgument message)
        {
            // The else-if chain raises at most one event per report: if one listed class derived
            // from another, the one tested first would win. A matching event with no subscribers
            // drops the report silently.
            if (message is AgentBusyEvent)
                { if (AgentBusyEvent != null) AgentBusyEvent(message as AgentBusyEvent); }
            else if (message is AgentLoggedOffEvent)
                { if (AgentLoggedOffEvent != null) AgentLoggedOffEvent(message as AgentLoggedOffEvent); }
            else if (message is AgentLoggedOnEvent)
                { if (AgentLoggedOnEvent != null) AgentLoggedOnEvent(message as AgentLoggedOnEvent); }
            else if (message is AgentNotReadyEvent)
                { if (AgentNotReadyEvent != null) AgentNotReadyEvent(message as AgentNotReadyEvent); }
            else if (message is AgentReadyEvent)
                { if (AgentReadyEvent != null) AgentReadyEvent(message as AgentReadyEvent); }
            else if (message is AgentWorkingAfterCallEvent)
                { if (AgentWorkingAfterCallEvent != null) AgentWorkingAfterCallEvent(message as AgentWorkingAfterCallEvent); }
            else if (message is AutoAnswerEvent)
                { if (AutoAnswerEvent != null) AutoAnswerEvent(message as AutoAnswerEvent); }
            else if (message is AutoWorkModeEvent)
                { if (AutoWorkModeEvent != null) AutoWorkModeEvent(message as AutoWorkModeEvent); }
            else if (message is CallBackEvent)
                { if (CallBackEvent != null) CallBackEvent(message as CallBackEvent); }
            else if (message is CallBackMessageEvent)
                { if (CallBackMessageEvent != null) CallBackMessageEvent(message as CallBackMessageEvent); }
            else if (message is ForwardingEvent)
                { if (ForwardingEvent != null) ForwardingEvent(message as ForwardingEvent); }
        }
    }
}
