/*
 * Holds one IVR step: its number, timeout, name, language, nodes, start point and any wave-file
 * failures. The full constructor creates an empty failure list and leaves Language and
 * StepStartNodePoint unset, while the parameterless constructor leaves the lists null.
 */
using NAudio.Wave;
using System.Collections.Generic;

namespace GlobalTypes.IVR
{
    public class IvrStepBase
    {
        public int stepTimeOut { get; set; }
        public int stepNumber { get; set; }

        public string Name { get; set; }        

        public string Language { get; set; }

        public List<IvrNodeBase> Nodes { get; set; }

        public List<WavFileFailure> WavFileFailures { get; set; }                

        public IvrNodePoint StepStartNodePoint { get; set; }

        #region Constructors

        public IvrStepBase()
        {
        }

        public IvrStepBase(string name, int stepTimeOut, int stepNumber, List<IvrNodeBase> nodes)
        {
            Name = name;            
            Nodes = nodes;
            this.stepNumber = stepNumber;
            this.stepTimeOut = stepTimeOut;
            WavFileFailures = new List<WavFileFailure>();
        }

        #endregion Constructors
    }
}
