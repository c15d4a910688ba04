/*
 * Groups the keys collected for each action of one node, which is identified by number and name.
 * Each action's keys are kept as a string, and the constructor starts the per-action list empty so
 * entries can be added at once.
 */
using System.Collections.Generic;

namespace GlobalTypes.IVR
{
    public class NodeActionsWithCollectedKeys
    {
        public int NodeNumber { get; set; }
        public string NodeName { get; set; }
        public List<ActionCollectedKeys> NodeActionCollectedKeys { get; set; }
        public NodeActionsWithCollectedKeys(int nodeNumber, string name)
        {
            NodeName = name;
            NodeNumber = nodeNumber;
            NodeActionCollectedKeys = new List<ActionCollectedKeys>();
        }
    }
    public class ActionCollectedKeys
    {
        public int ActionNumber { get; set; }
        public string CollectedKeys { get; set; }
    }
}
