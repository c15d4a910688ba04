/*
 * Declares an empty internal event class that has just a parameterless constructor.
 */
namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    class SolbetorConfGroupStatusEvt
    {
        public SolbetorConfGroupStatusEvt()
        {

        }

    }
}
