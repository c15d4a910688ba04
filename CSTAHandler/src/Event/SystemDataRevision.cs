/*
 * Exposes one event for system data revision reports. The constructor clears all handlers from the
 * referenced delegate and installs a dispatcher that forwards only
 * SolbetorSystemDataRevisionEntity reports, downcast, to SystemDataRevisionEvent; other report
 * types, and reports with no subscriber, are dropped.
 */
using System;

namespace CSTAHandler.Event
{
    public class SystemDataRevision
    {
        public event CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents.SolbetorSystemDATA_REVISION_dlg SystemDataRevisionEvent;

        public SystemDataRevision(ref CSTAEventReportDelegate SolbetorSystemDataRevisionDlg)
        {
            if (SolbetorSystemDataRevisionDlg != null)
            {
                foreach (var invocation in SolbetorSystemDataRevisionDlg.GetInvocationList())
                {
                    SolbetorSystemDataRevisionDlg = (CSTAEventReportDelegate)Delegate.Remove(SolbetorSystemDataRevisionDlg, (CSTAEventReportDelegate)invocation);
                }
            }
            // Because the caller's variable ends up holding exactly this dispatcher, constructing
            // another instance on it detaches this one.
            SolbetorSystemDataRevisionDlg = (CSTAEventReportDelegate)Delegate.Combine(SolbetorSystemDataRevisionDlg, new CSTAEventReportDelegate(HandleSolbetorSytemDataRevisionEvent));
        }
        private void HandleSolbetorSytemDataRevisionEvent(CSTAEventReportArgument message)
        {
            if (message is CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents.SolbetorSystemDataRevisionEntity)
                { if (SystemDataRevisionEvent != null) SystemDataRevisionEvent(message as CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents.SolbetorSystemDataRevisionEntity); }
        }
    }
}
