/*
 * Connection states numbered 0 to 6; _null carries an underscore because null is a C# keyword.
 */
namespace CSTAHandler
{
    public enum LocalConnectionStates
    {
        _null        = 0,
        initiated    = 1,
        alerting     = 2,
        connected    = 3,
        hold         = 4,
        queued       = 5,
        fail         = 6
    }
}
