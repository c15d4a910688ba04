/*
 * Callback signature that receives one CDRReport message and returns nothing.
 */
namespace CSTAHandler
{
    public delegate void CDRReportDelegate(CDRReport message); 
}
