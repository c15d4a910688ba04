/*
 * Log categories numbered by position from dtmf at zero, so Calls and CALL share the value 4 with
 * calls, and Debug shares 19 with DEBUG_MESSAGE.
 */
namespace GlobalTypes
{
    namespace Log
    {
        public enum LogCategory { dtmf, nodeTimerEvents, nodeEvents, callStateResolving, calls, itemStateResolving, itemStates, itemTimerEvents, queueChanges, timespans,
            ALL, COMMANDS, ITEM, RECEIVED, SENDING, SIGNAL_0, SIGNAL_1, SIGNAL_2, SIGNAL_3, DEBUG_MESSAGE,
            EVENT, QUEUEMANAGER, INTEGRATION, Diagnostics, IVR, Instances, IvrSteps, VERBOSE,
            Calls = calls, CALL = calls, Debug = DEBUG_MESSAGE }
    }
}
