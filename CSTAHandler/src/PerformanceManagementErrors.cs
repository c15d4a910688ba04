/*
 * Internal performance-management error codes, starting at 1 rather than 0.
 */
namespace CSTAHandler
{
    internal enum PerformanceManagementErrors
    {
        generic                 = 1,
        performanceLimitExceeded= 2
    }
}
