/*
 * Declares an empty internal event class holding only a parameterless constructor.
 */
namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    class SolbetorOgmStatusEvt
    {
        public SolbetorOgmStatusEvt()
        {
        }



    }
}
