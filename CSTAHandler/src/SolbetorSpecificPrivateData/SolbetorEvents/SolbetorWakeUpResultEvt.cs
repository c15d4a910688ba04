/*
 * Declares an empty internal event class with only a parameterless constructor.
 */
namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    class SolbetorWakeUpResultEvt
    {
        public SolbetorWakeUpResultEvt()
        {
        }


    }
}
