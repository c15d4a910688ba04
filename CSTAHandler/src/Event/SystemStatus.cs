/*
 * Exposes one event for system status reports. The constructor empties the referenced delegate of
 * every handler and leaves this instance's dispatcher as its only entry; the dispatcher raises
 * SystemStatusEvent for SolbetorSystemDataStatusEvt reports and ignores everything else.
 */
using System;

namespace CSTAHandler.Event
{
    public class SystemStatus
    {
        public event CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents.SolbetorSystemSTATUS_dlg SystemStatusEvent;

        public SystemStatus(ref CSTAEventReportDelegate SolbetorSystemStatusdDlg)
        {
            if (SolbetorSystemStatusdDlg != null)
            {
                foreach (var invocation in SolbetorSystemStatusdDlg.GetInvocationList())
                {
                    SolbetorSystemStatusdDlg = (CSTAEventReportDelegate)Delegate.Remove(SolbetorSystemStatusdDlg, (CSTAEventReportDelegate)invocation);
                }
            }
            SolbetorSystemStatusdDlg = (CSTAEventReportDelegate)Delegate.Combine(SolbetorSystemStatusdDlg, new CSTAEventReportDelegate(HandleSolbetorSytemStstusEvent));
        }
        private void HandleSolbetorSytemStstusEvent(CSTAEventReportArgument message)
        {
            // The null check on the event means a report arriving before anyone subscribes is
            // dropped, not queued.
            if (message is CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents.SolbetorSystemDataStatusEvt)
                { if (SystemStatusEvent != null) SystemStatusEvent(message as CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents.SolbetorSystemDataStatusEvt); }
        }
    }
}
