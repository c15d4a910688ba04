/*
 * Takes over the delegate field passed by reference and forwards only
 * SolbetorContainerStatusEntity messages to ContainerStatusChangedEvent.
 */
using System;
using System.Linq;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents;
using CSTAHandler.Protocol;

namespace CSTAHandler.Event
{
    public class ContainerStatus
    {
        public ContainerStatus(ref CSTAEventReportDelegate SolbetorContainerEvents)
        {
            // Delete any other notification on this event from this object
            foreach (CSTAEventReportDelegate eventHandler in SolbetorContainerEvents?.GetInvocationList() ?? new Delegate[] { null })
            {
                // Clears all existing handlers, so this object's HandleEvent becomes the field's
                // sole subscriber.
                SolbetorContainerEvents -= eventHandler;
            }
            SolbetorContainerEvents += HandleEvent;
        }

        private void HandleEvent(CSTAEventReportArgument message)
        {
            // Messages of other types are ignored.
            if (message is SolbetorContainerStatusEntity)
            {
                ContainerStatusChangedEvent?.Invoke(message as SolbetorContainerStatusEntity);
            }

        }

        public event ContainerStatusChangedEventDlg ContainerStatusChangedEvent;


        

    }

   
}
