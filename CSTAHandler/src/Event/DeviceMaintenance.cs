/*
 * Takes over a device-maintenance delegate field by reference and splits its reports into two
 * typed events: BackInServiceEvent and OutOfServiceEvent. Messages of any other type are
 * discarded.
 */
using System;
using System.Linq;
using CSTAHandler.CSTAEvent;
using CSTAHandler.Protocol;

namespace CSTAHandler.Event
{
    public class DeviceMaintenance
    {
        public DeviceMaintenance(ref CSTAEventReportDelegate DeviceMaintenanceEvents)
        {
            // Delete any other notification on this event from this object
            foreach (CSTAEventReportDelegate eventHandler in DeviceMaintenanceEvents?.GetInvocationList() ?? new Delegate[] { null })
            {
                // Every prior handler is removed, not only one from this class. A second
                // dispatcher built on the same field therefore silences the first.
                DeviceMaintenanceEvents -= eventHandler;
            }
            DeviceMaintenanceEvents += HandleDeviceMaintenanceEvents;
        }

        #region Device Service Maintenance

        private void HandleDeviceMaintenanceEvents(CSTAEventReportArgument message)
        {
            // The else-if chain means a message raises at most one of the two events.
            if (message is BackInServiceEvent)
            {
                BackInServiceEvent?.Invoke(message as BackInServiceEvent);

            }
            else if (message is OutOfServiceEvent)
            {
                OutOfServiceEvent?.Invoke(message as OutOfServiceEvent);

            }
        }

        public event BackInServiceEventDelegate BackInServiceEvent;
        

        public event OutOfServiceEventDelegate OutOfServiceEvent;


        #endregion

    }
}
