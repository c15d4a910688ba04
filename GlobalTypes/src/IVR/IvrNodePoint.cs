/*
 * Places a node by step number and node number, with an action key and a readable description that
 * is kept in step with both numbers. Points compare by step first and node second, and
 * EqualToPoint ignores the action key.
 */
using System.Xml.Serialization;

namespace GlobalTypes.IVR
{
    [System.Serializable()]
    public class IvrNodePoint
    {
        private readonly string s = "Step :";

        private readonly string n = " Node: ";

        private int stepNumber;
        /// <summary>
        /// Each number setter rebuilds PointDescription from both current numbers, so step 2, node
        /// 3 gives "Step :2 Node: 3". A value set directly on PointDescription is overwritten by
        /// the next number change.
        /// </summary>
        public int StepNumber
        {
            get { return stepNumber; }
            set
            {
                stepNumber = value;
                PointDescription = s + StepNumber.ToString() + n + NodeNumber.ToString();
            }
        }

        private int nodeNumber;
        public int NodeNumber
        {
            get { return nodeNumber; }
            set
            {
                nodeNumber = value;
                PointDescription = s + StepNumber.ToString() + n + NodeNumber.ToString();
            }
        }

        public PhoneKey ActionKey { get; set; }

        public string PointDescription { get; set; }

        #region Constructors

        /// <summary>
        /// PointDescription stays null until a number or the description itself is set.
        /// </summary>
        public IvrNodePoint()
        {
        }

        public IvrNodePoint(int step, int nodeNumber, PhoneKey action)
        {
            StepNumber = step;
            NodeNumber = nodeNumber;
            ActionKey = action;
            PointDescription = s + StepNumber.ToString() + n + NodeNumber.ToString();
        }

        #endregion Constructors

        public bool EqualToPoint(IvrNodePoint toCompare)
        {
            return StepNumber == toCompare.StepNumber && NodeNumber == toCompare.NodeNumber;
        }

        public int CompareByStep(IvrNodePoint toCompare)
        {
            if (StepNumber < toCompare.StepNumber)
                return -1;
            else if (StepNumber > toCompare.StepNumber)
                return 1;
            else return 0;
        }

        public int CompareByNode(IvrNodePoint toCompare)
        {
            if (NodeNumber < toCompare.NodeNumber)
                return -1;
            else if (NodeNumber > toCompare.NodeNumber)
                return 1;
            else return 0;
        }

        /// <summary>
        /// Returns -1, 0 or 1, with the step deciding first: (1,9) sorts before (2,0), and the node
        /// number only breaks ties.
        /// </summary>
        public int Compare(IvrNodePoint toCompare)
        {
            if (CompareByStep(toCompare) == 0)
                return CompareByNode(toCompare);
            else return CompareByStep(toCompare);
        }
    }
}
