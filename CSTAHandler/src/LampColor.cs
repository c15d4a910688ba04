/*
 * Lamp colour codes; only red (1) and green (3) are defined, so 2 is not a member.
 */
namespace CSTAHandler
{
    public enum LampColor
    {
        red     = 1,
        green   = 3
    }
}
