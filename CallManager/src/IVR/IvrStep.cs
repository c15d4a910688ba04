/*
 * Turns one configured IVR step into live nodes and moves a call through them. The constructor
 * copies the step settings, builds an IvrNode for each configured node, and marks the nodes that
 * other nodes in the step point to. StartStep or StartStepFromPoint starts one node and subscribes
 * NodeCompleted to it. When that node finishes, NodeCompleted records its keys on the call. It
 * then either restarts this step at the next node or passes the exit through EventStepPassed when
 * the next point belongs to another step.
 */
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.IVR;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Runtime.CompilerServices;
using LaNet.TCP.TcpConsole;
using GlobalTypes.Log;
using GlobalTypes.AppData;
using AppData = GlobalTypes.AppData;
using GlobalTypes.Call;

namespace CallManager.IVR
{
    [Serializable]
    public class IvrStep : IvrStepBase
    {
        /// <summary>
        /// Back-reference to the owning IVR; PopulateNodes reads its ivrConfig and call, and every
        /// start method writes this step into its CurrentStep.
        /// </summary>
        IVR ivr;  
        public List<IvrNode> Nodes { get; set; }
        /// <summary>
        /// Holds one entry per node that has at least one INCOMING action, keyed by the node's
        /// point, with Attempts starting at 0.
        /// </summary>
        internal List<TransferAttepmts> TransferAttempts { get; set; }
        /// <summary>
        /// The node most recently started by StartStep, StartStepFromPoint or the key handler.
        /// </summary>
        public IvrNode currentNode;
        

        /// <summary>
        /// Leaves Nodes, TransferAttempts and ivr unset, so the start, stop and completion methods
        /// need an instance built by the other constructor.
        /// </summary>
        public IvrStep()
        {

        }

        /// <summary>
        /// ivr must be assigned before PopulateNodes, which reads its config and call.
        /// SetMultiplyUsedNodes must run after PopulateNodes, because it scans the finished Nodes
        /// list.
        /// </summary>
        public IvrStep(IVR ivr, IvrStepBase step)
        {
            Nodes = new List<IvrNode>();
            TransferAttempts = new List<TransferAttepmts>();
            this.ivr = ivr;
            Name = step.Name;
            stepNumber = step.stepNumber;
            stepTimeOut = step.stepTimeOut;

            StepStartNodePoint = step.StepStartNodePoint;
            PopulateNodes(step.Nodes);            
            SetMultiplyUsedNodes();
        }

        private void PopulateNodes(List<IvrNodeBase> nodes)
        {
            foreach (var item in nodes)
            {
                // Writes the value back onto the configured item as well; -1 is used whenever the
                // IVR config requires DTMF, otherwise the call's MinimumPercent is used.
                if (ivr.ivrConfig.IsDtmfRequired)
                    item.MinimumListenedPercent = -1;
                else
                    item.MinimumListenedPercent = ivr.call.MinimumPercent;

                item.RecordRequired = ivr.call.RecordRequired;
                
                
                                
                // With null NodeActions the null-conditional comparison is false, so the node gets
                // no transfer entry.
                if (item.NodeActions?.Count > 0)
                {                   

                    // Several INCOMING actions on one node still add only a single entry.
                    if (item.NodeActions.Where(a => a.actionType == IvrActions.INCOMING).Count() > 0)
                    {
                        TransferAttempts.Add(new TransferAttepmts()
                        {
                            NodeID = item.NodePoint,
                            Attempts = 0
                        });
                    }
                }

                IvrNode node = new IvrNode(ivr,item.RecordRequired,item.NodePoint,
                                    item.MessageFile, item.TtsMessage, item.NodeActions, item.NodeName,
                                    item.NodeIgnoreIncorrectDigit, item.NodeKeyWaitTime, item.MinimumListenedPercent,item.language, item.NodeExitPointers, item.UseTTS, false);

               

                Nodes.Add(node);                
            }
        }

        /// <summary>
        /// Recomputes IsMultiplyUse for every node against the whole list, so a node added later
        /// would need this to run again.
        /// </summary>
        private void SetMultiplyUsedNodes()
        {
            foreach (var item in Nodes)
            {
                item.IsMultiplyUse = IsMultiplyUsage(item);
            }
        }


        /// <summary>
        /// Returns true when any node in the step, including ivrNode itself, targets ivrNode's
        /// NodeNumber through an action's success point, its error point or its timer point. Only
        /// NodeNumber is compared, not StepNumber. For example, if node 3 has
        /// OnErrorPoint.NodeNumber 5, node 5 is marked.
        /// </summary>
        private bool IsMultiplyUsage(IvrNode ivrNode)
        {
            foreach (var item in Nodes)
            {
                if (item.NodeActions != null && item.NodeActions.Count > 0)
                {
                    foreach (var action in item.NodeActions)
                    {
                        if (action.exitPointer.OnSuccessPoint.NodeNumber == ivrNode.NodePoint.NodeNumber)
                            return true;
                    }
                }
                if (item.NodeExitPointers != null)
                {
                    if (item.NodeExitPointers.OnErrorPoint.NodeNumber == ivrNode.NodePoint.NodeNumber)
                        return true;
                }
                if (item.NodeExitPointers != null)
                {
                    if (item.NodeExitPointers.OnTimerPoint.NodeNumber == ivrNode.NodePoint.NodeNumber)
                        return true;
                }
                
            }
            return false;
        }


        /// <summary>
        /// Starts the first node whose point equals StepStartNodePoint; if none matches, no node
        /// starts, though CurrentStep is still set.
        /// </summary>
        public void StartStep()
        {
            ivr.CurrentStep = this;
            foreach (var item in Nodes)
            {
                if (item.NodePoint.EqualToPoint(StepStartNodePoint))
                {
                    // The handler is removed before it is added, so starting a node again leaves
                    // exactly one NodeCompleted subscription on it.
                    item.EventeNodeCompleted -= new NodeCompleted(NodeCompleted);
                    currentNode = item;
                    // Logs when the log level is above 4 or when the IVR category is enabled.
                    if (AppData.RegistrationData.LogLevel > 4 || AppData.RegistrationData.LogCategories.Contains(LogCategory.IVR))
                        TcpConsole.WriteLine("Trying to start IVR node " + item.NodeName);
                    item.EventeNodeCompleted += new NodeCompleted(NodeCompleted); 
                    item.StartNode(true);
                    break;
                }
            }
        }


        /// <summary>
        /// Same as StartStep but begins at an arbitrary point and does not log; NodeCompleted uses
        /// it to move to the next node inside this step.
        /// </summary>
        public void StartStepFromPoint(IvrNodePoint entryPoint )
        {
            ivr.CurrentStep = this;
            foreach (var item in Nodes)
            {
                if (item.NodePoint.EqualToPoint(entryPoint))
                {
                    item.EventeNodeCompleted -= new NodeCompleted(NodeCompleted);
                    currentNode = item;
                    item.EventeNodeCompleted += new NodeCompleted(NodeCompleted);
                    item.StartNode(true);
                    break;
                }
            }
        }


       


        /// <summary>
        /// A key first goes to the first node still waiting for more digits, and nothing else runs.
        /// Otherwise the first node whose ActionKey equals the key is started after every node is
        /// closed with false. This path does not subscribe NodeCompleted to the node it starts.
        /// </summary>
        private void IVR_EventDtmfToneDetected(PhoneKey phoneKey)
        {
            foreach (var item in Nodes)
            {
                if (item.IsWaitMoreDigits)
                {
                    item.ProcessPhoneKeySequence(phoneKey);                    
                    return;
                }
            }
            
            foreach (var item in Nodes)
            {
                if (item.NodePoint.ActionKey == phoneKey)
                {
                    foreach (var node in Nodes)
                    {                        
                        node.Close(false);
                    }
                    currentNode = item;                    
                    item.StartNode(true);
                    break;                    
                }
            }

            

        }

        /// <summary>
        /// Unsubscribes first so a node cannot report completion twice through this step. It then
        /// stores the node's collected data on the call and routes to the node's working exit
        /// point.
        /// </summary>
        private void NodeCompleted(IvrNode completedNode)
        {                        
            completedNode.EventeNodeCompleted -= new NodeCompleted(NodeCompleted);
           
            ivr.call.CallNodeActionsWithCollectedKeys.Add(completedNode.ActionsWithCollectedKeys);

            // Call Entered Buttons parameter update
            string callEnteredButtons = PhoneKeyConvertor.GetKeysString(completedNode.NodeCollectedKeys);
            // For a node named Menu whose keys string is 12, this appends "Step: Menu. Keys: 12";
            // successive entries are joined with no separator, and nodes with no keys append
            // nothing.
            ivr.call.EnteredButtons += !string.IsNullOrEmpty(callEnteredButtons) ? "Step: " + completedNode.NodeName + ". Keys: " + callEnteredButtons + "" : "";


            // An exit point in a different step leaves this step; one with the same step number
            // continues here.
            if (completedNode.NodeExitPointer.workingExitPoint.StepNumber != stepNumber)
            {
                // The exit point and instruction are copied into a new ExitPointer before the node
                // is closed, and that copy is what subscribers receive.
                ExitPointer exit = new ExitPointer();
                exit.workingExitPoint = new IvrNodePoint();
                exit.workingExitPoint.StepNumber = completedNode.NodeExitPointer.workingExitPoint.StepNumber;
                exit.workingExitPoint.NodeNumber = completedNode.NodeExitPointer.workingExitPoint.NodeNumber;
                exit.workingExitPoint.ActionKey = completedNode.NodeExitPointer.workingExitPoint.ActionKey;                
                exit.workinExitInstruction = completedNode.NodeExitPointer.workinExitInstruction;
               
                completedNode.Close(false);

                if (AppData.RegistrationData.LogLevel > 4 || AppData.RegistrationData.LogCategories.Contains(LogCategory.IVR))
                    TcpConsole.WriteLine("IVR STEP " + Name + ".Node " + completedNode.NodePoint.StepNumber + ":" + completedNode.NodePoint.NodeNumber + " Completed.\r\nInstruction: " + completedNode.NodeExitPointer.SuccessExitInstruction.ToString() + "\r\nNext point: " + completedNode.NodeExitPointer.workingExitPoint.StepNumber + ":" + completedNode.NodeExitPointer.workingExitPoint.NodeNumber);
                // Hands the copy to EventStepPassed subscribers; this step starts nothing further
                // itself.
                On_EventStepPassed(exit);
            }
            else
            {
                // For example, in step 2 an exit to 2:4 builds point 2:4, closes the finished node
                // and restarts this step at node 4.
                IvrNodePoint sameStepPoint = new IvrNodePoint(completedNode.NodeExitPointer.workingExitPoint.StepNumber, completedNode.NodeExitPointer.workingExitPoint.NodeNumber, completedNode.NodeExitPointer.workingExitPoint.ActionKey);
                completedNode.Close(false);

                if (AppData.RegistrationData.LogLevel > 4 || AppData.RegistrationData.LogCategories.Contains(LogCategory.IVR))
                    TcpConsole.WriteLine("The Same IVR STEP " + Name + ".Node " + completedNode.NodePoint.StepNumber + ":" + completedNode.NodePoint.NodeNumber + " Completed.\r\nInstruction: " + completedNode.NodeExitPointer.SuccessExitInstruction.ToString() + "\r\nNext point: " + completedNode.NodeExitPointer.workingExitPoint.StepNumber + ":" + completedNode.NodeExitPointer.workingExitPoint.NodeNumber);
                StartStepFromPoint(sameStepPoint);
            }
            
        }
        /// <summary>
        /// Closes every node with true, unlike the false used when moving between nodes.
        /// </summary>
        public void StopStep()
        {
            
            
            foreach (var item in Nodes)
            {
                item.Close(true);
            }
           
            
        }

        public event StepPassed EventStepPassed;
        protected virtual void On_EventStepPassed(ExitPointer nodeExitPointer)
        {
            // Copying to a local means a subscriber removed between the null check and the call
            // cannot cause a null invocation.
            StepPassed handler = EventStepPassed;
            if (handler != null) handler(nodeExitPointer);
        }

        
        

    }
}
