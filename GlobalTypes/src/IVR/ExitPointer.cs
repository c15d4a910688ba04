using System;
using System.Xml.Serialization;

namespace GlobalTypes.IVR
{
    /// <summary>
    /// Where a node or action goes next and with which instruction, for success, for the key-wait
    /// timer running out and for an error. The working point and instruction are the exit taken at
    /// run time.
    /// </summary>
    [Serializable]
    public class ExitPointer
    {
        public IvrNodePoint OnSuccessPoint { get; set; }
        public IvrNodePoint OnTimerPoint { get; set; }
        public IvrNodePoint OnErrorPoint { get; set; }
        public ExitInstructions SuccessExitInstruction { get; set; }
        public ExitInstructions TimerExitInstruction { get; set; }
        public ExitInstructions ErrorExitInstruction { get; set; }
        [XmlIgnore]
        public IvrNodePoint workingExitPoint { get; set; }
        [XmlIgnore]
        public ExitInstructions workinExitInstruction { get; set; }

        public ExitPointer()
        {
        }

        public ExitPointer(IvrNodePoint onSuccessPoint, IvrNodePoint onTimerPoint, IvrNodePoint onErrorPoint,
            ExitInstructions successExitInstruction, ExitInstructions timerExitInstruction, ExitInstructions errorExitInstruction)
        {
            OnSuccessPoint = onSuccessPoint;
            OnTimerPoint = onTimerPoint;
            OnErrorPoint = onErrorPoint;
            SuccessExitInstruction = successExitInstruction;
            TimerExitInstruction = timerExitInstruction;
            ErrorExitInstruction = errorExitInstruction;
        }
    }
}
