using System;
using System.Linq;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents;
using CSTAHandler.Protocol;

namespace CSTAHandler.Event
{
    /// <summary>
    /// Forwards only room status reports.
    /// </summary>
    public class HotelControl
    {
        /// <summary>
        /// Clearing the delegate also removes any SolbetorPrivate handler if the same field is
        /// passed to both.
        /// </summary>
        public HotelControl(ref CSTAEventReportDelegate SolbetorPrivateEvents)
        {
            // Delete any other notification on this event from this object
            foreach (CSTAEventReportDelegate eventHandler in SolbetorPrivateEvents?.GetInvocationList() ?? new Delegate[] { null })
            {
                SolbetorPrivateEvents -= eventHandler;
            }
            SolbetorPrivateEvents += HandleSolbetorHotelControlEvent;
        }

        #region Solbetor HotelState Event Service
        private void HandleSolbetorHotelControlEvent(CSTAEventReportArgument message)
        {
            if (message is SolbetorRoomStatusEvt)
            {
                RoomStatusEvent?.Invoke(message as SolbetorRoomStatusEvt);
            }

        }

        public event SolbetorRoomStatusEventDlg RoomStatusEvent;


        #endregion

    }


}
