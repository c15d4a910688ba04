/*
 * Serializable pair of a step number and the phone key of an action in that step.
 */
using System.Xml.Serialization;

namespace GlobalTypes.IVR
{
    [System.Serializable()]
    public class IvrActionPointer
    {
        public int StepNumber { get; set; }
        public PhoneKey ActionKey { get; set; }

        public IvrActionPointer()
        {
        }

        public IvrActionPointer(int step, PhoneKey action)
        {
            StepNumber = step;
            ActionKey = action;
        }
    }
}
