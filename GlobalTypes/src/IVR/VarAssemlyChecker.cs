/*
 * Runs message combination for every node of a queue item's scenario and collects each node's
 * wavCombineResult into one string.
 */
using System.Collections.Generic;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.Queue.Item;

namespace GlobalTypes.IVR
{
    public class VarAssemlyChecker
    {
        public string wavCombineResult;
         
        public VarAssemlyChecker(QueueItem item)
        {
            IvrConfiguration actConfiguration = new IvrConfiguration();
            // Reads the scenario from "Scenarios/<ScenarioName>.scn". If deserialization returns
            // null, wavCombineResult stays null.
            actConfiguration = (IvrConfiguration)Serializaton.DeserializeXmlToObj("Scenarios/" + item.QueueItemOptions.ScenarioName + ".scn");
            if (actConfiguration != null)
            {
                foreach (IvrStepBase step in actConfiguration.steps)
                {
                    foreach (IvrNodeBase node in step.Nodes)
                    {
                        // Results are appended in step-then-node order, with true as the final
                        // argument.
                        var comb = new CombineVariableMessages(node, item.QueueItemInfo.VariablesString, (string)null, (Dictionary<string, string>)null, true);
                        wavCombineResult += comb.wavCombineResult;
                    }
                }
            }
        }
    }
}
