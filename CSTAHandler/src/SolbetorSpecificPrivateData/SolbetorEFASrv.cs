/*
 * Declares an internal class that has only an empty constructor and no members.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData
{
    class SolbetorEFASrv
    {
        public SolbetorEFASrv()
        {
        }
    }
}
