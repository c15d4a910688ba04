/*
 * Lamp display modes numbered 0 to 4, with off as 2.
 */
namespace CSTAHandler
{
    public enum LampMode
    {
        brokenFlutter = 0,
        flutter       = 1,
        off           = 2,
        steady        = 3,
        wink          = 4
    }
}
