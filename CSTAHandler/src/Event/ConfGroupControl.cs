/*
 * Declares a class whose only member is an empty, parameterless constructor.
 */
namespace CSTAHandler.Event
{
    class ConfGroupControl
    {
        public ConfGroupControl()
        {
            
        }
    }
}
