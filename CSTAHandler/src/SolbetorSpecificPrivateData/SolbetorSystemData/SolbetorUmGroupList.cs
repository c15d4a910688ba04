/*
 * Declares an empty public class with only a parameterless constructor.
 */
namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorUmGroupList
    {
        public SolbetorUmGroupList()
        {
        }
    }
}
