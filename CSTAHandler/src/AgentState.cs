/*
 * Decodes an agent's login flag from a deeply nested element and, only when logged in, the agent
 * state; getDefaultAgentState gives a logged-out instance with invalidState.
 */
using ASN1;

namespace CSTAHandler
{
    public class AgentState
    {
        public bool LoggedIn{ get; private set; }
        public AgentStates agentState { get; private set; }
        private AgentState() { }
        internal AgentState(TLV tlv)
        {
            this.LoggedIn = UniversalTypes.FromByteArrayToBool(tlv.TLVList[0].TLVList[0].TLVList[0]);
            
            // When logged out, agentState keeps the enum's zero value, not invalidState.
            if (LoggedIn)
            {
                agentState = (AgentStates)UniversalTypes.FromByteArrayToInt(tlv.TLVList[0].TLVList[0].TLVList[1].TLVList[0].TLVList[0].Value);
            }
        }

        public static AgentState getDefaultAgentState()
        {
        
            return new AgentState() {
                agentState = AgentStates.invalidState,
                LoggedIn = false
            };
        }
    }
}
