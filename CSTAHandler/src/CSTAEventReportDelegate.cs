/*
 * Handler signature for event reports; the Event classes chain their dispatchers onto delegates of
 * this type.
 */
namespace CSTAHandler
{
    public delegate void CSTAEventReportDelegate(CSTAEventReportArgument message);
}
