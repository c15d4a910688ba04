/*
 * Numeric agent state codes; invalidState uses 255, outside the contiguous range 0 to 4.
 */
namespace CSTAHandler
{
    public enum AgentStates
    {
        agentNotReady       = 0,
        agentNull           = 1,
        agentReady          = 2,
        agentBusy           = 3,
        agentWorkingAfterCall = 4,
        invalidState        = 255
    }
}
