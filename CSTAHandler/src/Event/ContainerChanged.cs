/*
 * Takes over the delegate field passed by reference and forwards only
 * SolbetorContainerServiceChangedEntity messages to ContainerChangedEvent.
 */
using System;
using System.Linq;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents;
using CSTAHandler.Protocol;

namespace CSTAHandler.Event
{
    public class ContainerChanged
    {
        public ContainerChanged(ref CSTAEventReportDelegate  SolbetorContainerChangedEvents)
        {
            // Delete any other notification on this event from this object
            foreach (CSTAEventReportDelegate eventHandler in SolbetorContainerChangedEvents?.GetInvocationList() ?? new Delegate[] { null })
            {
                // Clears all existing handlers, so this object's HandleEvent becomes the field's
                // sole subscriber.
                SolbetorContainerChangedEvents -= eventHandler;
            }
            SolbetorContainerChangedEvents += HandleEvent;
        }

        private void HandleEvent(CSTAEventReportArgument message)
        {
            // Messages of other types are ignored.
            if (message is SolbetorContainerServiceChangedEntity)
            {
                ContainerChangedEvent?.Invoke(message as SolbetorContainerServiceChangedEntity);
            }

        }

        public event SolbetorContainerChangedEventDlg ContainerChangedEvent;


       
    }


}
