/*
 * Describes one IVR node: its message as a file or TTS text, its actions, key timing, variables
 * and exit pointers, and the node point that places it in a step. The update methods keep a
 * scenario consistent when a node moves or is removed. UpdateNodePoint and DecreaseNodePoint
 * renumber this node along with the number prefix of its name. UpdateActionNodePoints and
 * UpdateExitPointers clear pointers aimed at an old point and shift later pointers in the same
 * step back by one.
 */
using NAudio.Wave;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GlobalTypes.IVR
{
    [System.Serializable()]
    public class IvrNodeBase
    {
        public string language { get; set; }

        /// <summary>
        /// The XML serializer writes NodeName and ActionsNumber as attributes of the node element,
        /// not as child elements.
        /// </summary>
        [XmlAttribute("NodeName")]
        public string NodeName { get; set; }

        [XmlAttribute("ActionsNumber")]
        public string ActionsNumber { get; set; }

        public IvrNodePoint NodePoint { get; set; }

        public bool UseTTS { get; set; }

        public string MessageFile { get; set; }

        /// <summary>
        /// Not written to XML; the full constructor sets it to the same path as MessageFile.
        /// </summary>
        [XmlIgnore]
        public string TempMessageFile { get; set; }

        public string TtsMessage { get; set; }

        public List<IvrAction> NodeActions { get; set; }

        public bool NodeIgnoreIncorrectDigit { get; set; }

        public bool ContinuePlayOnDigitReceived { get; set; }

        public bool RecordRequired { get; set; }

        public int NodeKeyWaitTime { get; set; }

        public ExitPointer NodeExitPointers { get; set; }

        public List<string> NodeVariables { get; set; }

        public string VariableUsageRule { get; set; }

        public double MinimumListenedPercent { get; set; }

        public bool HasToRunTimerImmediately { get; set; }

        /// <summary>
        /// Created empty by the full constructor; the parameterless constructor leaves it null.
        /// </summary>
        public List<PhoneKey> NodeCollectedKeys { get; set; }

        public bool IsRemoved { get; set; }

        #region Constructors

        public IvrNodeBase()
        {
        }

        /// <summary>
        /// Defaults: incorrect digits ignored, key wait 5000, 80 percent listened, language "en".
        /// ContinuePlayOnDigitReceived, HasToRunTimerImmediately and IsRemoved are left false.
        /// </summary>
        public IvrNodeBase(bool recordRequired, IvrNodePoint nodePoint, string FilePath, string TextToSpeech, List<IvrAction> actions, string nodeName, bool ignoreIncorrect = true, int keyWaitTime = 5000, List<string> nodeVariables = null, string variablesUsageRule = null, double minimumListenedPercent = 80, string language= "en", ExitPointer exitPointers = null, bool useTTs = false)
        {
            RecordRequired = recordRequired;
            MessageFile = FilePath;
            TempMessageFile = FilePath;
            TtsMessage = TextToSpeech;
            NodeIgnoreIncorrectDigit = ignoreIncorrect;
            NodePoint = nodePoint;
            NodeActions = actions;
            NodeName = nodeName;
            NodeKeyWaitTime = keyWaitTime;
            NodeCollectedKeys = new List<PhoneKey>();
            NodeVariables = nodeVariables;
            VariableUsageRule = variablesUsageRule;
            MinimumListenedPercent = minimumListenedPercent;
            this.language = language;
            NodeExitPointers = exitPointers;
            UseTTS = useTTs;
        }

        /// <summary>
        /// The form the scenario builders use: description is the node name and waitDtmfTimout the
        /// key wait time. The node keeps no wait-for-sound time, so TimeWhileWaitForSounFileFinish
        /// is not stored.
        /// </summary>
        public IvrNodeBase(bool recordRequired, IvrNodePoint nodePoint, string FilePath, string TextToSpeech, List<IvrAction> actions, string description, int waitDtmfTimout, int TimeWhileWaitForSounFileFinish = 0, ExitPointer exitPointer = null, string language = "en")
            : this(recordRequired, nodePoint, FilePath, TextToSpeech, actions, description, keyWaitTime: waitDtmfTimout, language: language, exitPointers: exitPointer)
        {
        }

        #endregion Constructors

        /// <summary>
        /// The name prefix is checked against the current number before the numbers are copied, so
        /// this order matters. Example: name "3.Menu" with node 3 and new node 5 becomes "5.Menu",
        /// and a name without that prefix is kept as it is. The existing NodePoint object is
        /// updated in place, and its ActionKey is kept.
        /// </summary>
        public void UpdateNodePoint(IvrNodePoint nodePoint)
        {
            if (NodeName.StartsWith(NodePoint.NodeNumber.ToString() + "."))
            {
                int index = NodeName.IndexOf('.');
                NodeName = NodeName.Remove(0, index);
                NodeName = nodePoint.NodeNumber.ToString() + NodeName;
            }

            NodePoint.StepNumber = nodePoint.StepNumber;
            NodePoint.NodeNumber = nodePoint.NodeNumber;
        }

        /// <summary>
        /// Here the name prefix is one more than the node number. Example: NodeNumber 4 with name
        /// "5.Menu" gives name "4.Menu" and NodeNumber 3, so the prefix stays one above the new
        /// number.
        /// </summary>
        public void DecreaseNodePoint()
        {
            if (NodeName.StartsWith((NodePoint.NodeNumber + 1).ToString() + "."))
            {
                int index = NodeName.IndexOf('.');
                NodeName = NodeName.Remove(0, index);
                NodeName = (NodePoint.NodeNumber - 1 + 1).ToString() + NodeName;
            }

            NodePoint.NodeNumber -= 1;
        }

        /// <summary>
        /// Checks the success, timer and error pointers of each action, so every action's
        /// exitPointer and its three points must be non-null. Example with old point step 2, node
        /// 3: (2,3) becomes (-1,-1), (2,5) becomes (2,4), and (1,5) is unchanged. A null or empty
        /// action list changes nothing.
        /// </summary>
        public void UpdateActionNodePoints(IvrNodePoint oldNodePoint, IvrNodePoint newNodePoint)
        {
            if (NodeActions != null && NodeActions.Count > 0)
            {
                foreach (var action in NodeActions)
                {
                    if (action.exitPointer.OnSuccessPoint.NodeNumber == oldNodePoint.NodeNumber && action.exitPointer.OnSuccessPoint.StepNumber == oldNodePoint.StepNumber)
                    {
                        action.exitPointer.OnSuccessPoint.StepNumber = -1;
                        action.exitPointer.OnSuccessPoint.NodeNumber = -1;
                    }

                    if (action.exitPointer.OnTimerPoint.NodeNumber == oldNodePoint.NodeNumber && action.exitPointer.OnTimerPoint.StepNumber == oldNodePoint.StepNumber)
                    {
                        action.exitPointer.OnTimerPoint.StepNumber = -1;
                        action.exitPointer.OnTimerPoint.NodeNumber = -1;
                    }

                    if (action.exitPointer.OnErrorPoint.NodeNumber == oldNodePoint.NodeNumber && action.exitPointer.OnErrorPoint.StepNumber == oldNodePoint.StepNumber)
                    {
                        action.exitPointer.OnErrorPoint.StepNumber = -1;
                        action.exitPointer.OnErrorPoint.NodeNumber = -1;
                    }
                }

                // The clearing pass runs first so that a pointer equal to the old point is set to
                // -1 and not shifted. Only pointers in the same step with a greater node number
                // move back by one node.
                foreach (var action in NodeActions)
                {
                    if (action.exitPointer.OnSuccessPoint.NodeNumber > oldNodePoint.NodeNumber && action.exitPointer.OnSuccessPoint.StepNumber == oldNodePoint.StepNumber)
                    {
                        action.exitPointer.OnSuccessPoint.NodeNumber += -1;
                    }

                    if (action.exitPointer.OnTimerPoint.NodeNumber > oldNodePoint.NodeNumber && action.exitPointer.OnTimerPoint.StepNumber == oldNodePoint.StepNumber)
                    {
                        action.exitPointer.OnTimerPoint.NodeNumber += -1;
                    }

                    if (action.exitPointer.OnErrorPoint.NodeNumber > oldNodePoint.NodeNumber && action.exitPointer.OnErrorPoint.StepNumber == oldNodePoint.StepNumber)
                    {
                        action.exitPointer.OnErrorPoint.NodeNumber += -1;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same rule to the node's own exit pointers; NodeExitPointers must be set,
        /// since the constructors default it to null. A cleared pointer has step -1, so the shift
        /// checks below leave it alone whenever the old step is anything other than -1.
        /// </summary>
        public void UpdateExitPointers(IvrNodePoint oldNodePoint)
        {
            if (NodeExitPointers.OnSuccessPoint.NodeNumber == oldNodePoint.NodeNumber && NodeExitPointers.OnSuccessPoint.StepNumber == oldNodePoint.StepNumber)
            {
                NodeExitPointers.OnSuccessPoint.StepNumber = -1;
                NodeExitPointers.OnSuccessPoint.NodeNumber = -1;
            }

            if (NodeExitPointers.OnTimerPoint.NodeNumber == oldNodePoint.NodeNumber && NodeExitPointers.OnTimerPoint.StepNumber == oldNodePoint.StepNumber)
            {
                NodeExitPointers.OnTimerPoint.StepNumber = -1;
                NodeExitPointers.OnTimerPoint.NodeNumber = -1;
            }

            if (NodeExitPointers.OnErrorPoint.NodeNumber == oldNodePoint.NodeNumber && NodeExitPointers.OnErrorPoint.StepNumber == oldNodePoint.StepNumber)
            {
                NodeExitPointers.OnErrorPoint.StepNumber = -1;
                NodeExitPointers.OnErrorPoint.NodeNumber = -1;
            }

            if (NodeExitPointers.OnSuccessPoint.NodeNumber > oldNodePoint.NodeNumber && NodeExitPointers.OnSuccessPoint.StepNumber == oldNodePoint.StepNumber)
                NodeExitPointers.OnSuccessPoint.NodeNumber += -1;

            if (NodeExitPointers.OnTimerPoint.NodeNumber > oldNodePoint.NodeNumber && NodeExitPointers.OnTimerPoint.StepNumber == oldNodePoint.StepNumber)
                NodeExitPointers.OnTimerPoint.NodeNumber += -1;

            if (NodeExitPointers.OnErrorPoint.NodeNumber > oldNodePoint.NodeNumber && NodeExitPointers.OnErrorPoint.StepNumber == oldNodePoint.StepNumber)
                NodeExitPointers.OnErrorPoint.NodeNumber += -1;
        }
    }
}
