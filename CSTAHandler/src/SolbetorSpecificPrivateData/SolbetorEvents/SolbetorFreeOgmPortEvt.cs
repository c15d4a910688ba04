/*
 * Declares an empty internal event class holding only a parameterless constructor.
 */
namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    class SolbetorFreeOgmPortEvt
    {
        public SolbetorFreeOgmPortEvt()
        {
        }



    }
}
