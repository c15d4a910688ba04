namespace CSTAHandler
{
    /// Pending agent state to be reported with agent state change events.
    public enum PendingAgentState
    {
        /// <summary>
        /// Numbering differs from AgentStates in one place. agentWorkingAfterCall is 3 here but 4
        /// there, so the two enums cannot be cast into each other by value.
        /// </summary>
        agentNotReady   = 0,
        agentNull       = 1,
        agentReady      = 2,
        agentWorkingAfterCall= 3
    }
}
