/*
 * Internal private-data error code set with a single member valued 1.
 */
namespace CSTAHandler
{
    internal enum PrivateDataInfoErrors
    {
        cSTAPrivateDataInfoError = 1
    }
}
