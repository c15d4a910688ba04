namespace GlobalTypes
{
    namespace Log
    {
        /// <summary>
        /// Categories used to separate log output by subsystem.
        /// </summary>
        public enum LogCategory { dtmf, nodeTimerEvents, nodeEvents, callStateResolving, calls, itemStateResolving, itemStates, itemTimerEvents, queueChanges, timespans }
    }
}
