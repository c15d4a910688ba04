/*
 * Takes over a device-event delegate field by reference and re-raises only
 * SolbetorActiveDeviceChangedEvt messages on ContainerActiveDeviceChangedEvent.
 */
using System;
using System.Linq;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents;
using CSTAHandler.Protocol;

namespace CSTAHandler.Event
{
    public class ContainerADchanged
    {
        public ContainerADchanged(ref CSTAEventReportDelegate SolbetorContainerEvents)
        {
            // Delete any other notification on this event from this object
            foreach (CSTAEventReportDelegate eventHandler in SolbetorContainerEvents?.GetInvocationList() ?? new Delegate[] { null })
            {
                // Strips every handler already on the caller's field, so afterwards it carries
                // only HandleEvent.
                SolbetorContainerEvents -= eventHandler;
            }
            SolbetorContainerEvents += HandleEvent;
        }

        private void HandleEvent(CSTAEventReportArgument message)
        {
            // Any other message type is dropped, as is a match with no subscriber.
            if (message is SolbetorActiveDeviceChangedEvt)
            {
                ContainerActiveDeviceChangedEvent?.Invoke(message as SolbetorActiveDeviceChangedEvt);
            }

        }

        public event SolbetorContainerActiveDeviceChangedEventDlg ContainerActiveDeviceChangedEvent;


        
      
    }

   
}
