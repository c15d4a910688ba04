/*
 * Restrictions on a consultation call, numbered 0 to 3 with unrestricted as 0.
 */
namespace CSTAHandler
{
    public enum ConsultOptions
    {
        unrestricted    = 0,
        consultOnly     = 1,
        transferOnly    = 2,
        conferenceOnly  = 3
    }
}
