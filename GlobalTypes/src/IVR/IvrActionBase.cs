/*
 * Holds one IVR action: the key sequence that triggers it, an optional end key, its type, its exit
 * pointers and its message file. The parameterless constructor leaves every member at its default,
 * while the other sets all five, with the end key defaulting to None.
 */
using System.Collections.Generic;

namespace GlobalTypes.IVR
{
    public class IvrActionBase
    {
        public List<PhoneKey> actionKeySequence { get; set; }
        public PhoneKey sequenceEndKey { get; set; }

        public IvrActions actionType { get; set; }

        public ExitPointer exitPointer { get; set; }

        public string messFileName { get; set; }

        public IvrActionBase()
        {
        }

        public IvrActionBase(string messFileName, List<PhoneKey> actionKeySequence, IvrActions actionType, ExitPointer exitPointer, PhoneKey sequenceEndKey = PhoneKey.None)
        {
            this.actionKeySequence = actionKeySequence;
            this.messFileName = messFileName;
            this.actionType = actionType;
            this.exitPointer = exitPointer;
            this.sequenceEndKey = sequenceEndKey;
        }
    }
}
