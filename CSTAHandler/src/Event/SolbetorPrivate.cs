/*
 * Takes over a private-data event delegate field by reference and fans its reports out to three
 * typed events: unconferenced, digits report and PDF status.
 */
using System;
using System.Linq;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents;
using CSTAHandler.Protocol;
using CSTAHandler;

namespace CSTAHandler.Event
{
    public class SolbetorPrivate
    {
        public SolbetorPrivate(ref CSTAEventReportDelegate SolbetorPrivateEvents)
        {
            // Delete any other notification on this event from this object
            foreach (CSTAEventReportDelegate eventHandler in SolbetorPrivateEvents?.GetInvocationList() ?? new Delegate[] { null })
            {
                // Drops every handler on the field. Any other dispatcher that later clears this
                // same field will in turn detach this one.
                SolbetorPrivateEvents -= eventHandler;
            }
            SolbetorPrivateEvents += HandleSolbetorPrivateEvent;
        }


        #region Solbetor Unconference Event Service

        /// <summary>
        /// Uses separate if tests rather than else-if, so a message that passes more than one type
        /// test raises every matching event, in the order written.
        /// </summary>
        void HandleSolbetorPrivateEvent(CSTAEventReportArgument message)
        {
            if (message is SolbetorUnconferencedEvt)
            {
                SolbetorUnconferencedEvent?.Invoke(message as SolbetorUnconferencedEvt);
            }
            if (message is SolbetorDigitsReportEvt)
            {
                SolbetorDigitsReport?.Invoke(message as SolbetorDigitsReportEvt);
            }
            if (message is SolbetorPDFStatusEntity)
            {
                SolbetorPDF_StatusEvent?.Invoke(message as SolbetorPDFStatusEntity);
            }

        }

        public event SolbetorUnconferencedEvent SolbetorUnconferencedEvent;
        public event SolbetorDigitsReportdEvent SolbetorDigitsReport;

        #endregion

        #region SolbetorPDF Event
        public event SolbetorPDF_StatusEventDlg SolbetorPDF_StatusEvent;



        #endregion
    }

}
