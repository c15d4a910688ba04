/*
 * A parameterless callback for when a report record completes.
 */
namespace GlobalTypes
{
    namespace XLSX_Reports
    {
        public delegate void ReportRecordCompletedHandler();
    }
}
