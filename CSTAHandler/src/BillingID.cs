/*
 * Billing identifiers for call charging, numbered contiguously from 0 (normalCharging) to 6
 * (other).
 */
namespace CSTAHandler
{
    public enum BillingID
    {
        normalCharging  = 0,
        reverseCharging = 1,
        creditCardCharging = 2,
        callForwarding  = 3,
        callDeflection  = 4,
        callTransfer    = 5,
        other           = 6
    }
}
