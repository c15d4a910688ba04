/*
 * A completion callback that receives a report's data table name.
 */
namespace GlobalTypes
{
    namespace DB
    {
        public delegate void DataBaseReportCompletedHandler(string dataTableReportName);
    }
}
