/*
 * Raises typed events for the vendor's system-data, device-data, device-basic-info and
 * reconfiguration change reports. The constructor replaces every handler on the referenced
 * CSTAEventReportDelegate with this instance's dispatcher, which then checks each incoming report
 * against four event classes.
 */
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents;
using System;

namespace CSTAHandler.Event
{
    public class SystemDataChanged
    {
        public event SolbetorSystemdatChanged_SYSTEM_dlg SystemDataChangedEvent;
        public event SolbetorSystemDataChanged_DEVICE_dlg DeviceChangedEvent;
        public event SolbetorSystemDataChanged_DEVICEBASICINFO_dlg DeviceBasicInfoChangedEvent;
        public event SolbetorSystemDataChanged_RECONFIGURATION_dlg ReconfigurationEvent;

        /// <summary>
        /// The ref parameter is overwritten: after construction it holds only
        /// HandleSolbetorSysDataChangedEvent, and any handler it held before is gone.
        /// </summary>
        public SystemDataChanged(ref CSTAEventReportDelegate SolbetorSystemDataChangedDlg)
        {
            if (SolbetorSystemDataChangedDlg != null)
            {
                foreach (var invocation in SolbetorSystemDataChangedDlg.GetInvocationList())
                {
                    SolbetorSystemDataChangedDlg = (CSTAEventReportDelegate)Delegate.Remove(SolbetorSystemDataChangedDlg, (CSTAEventReportDelegate)invocation);
                }
            }
            SolbetorSystemDataChangedDlg = (CSTAEventReportDelegate)Delegate.Combine(SolbetorSystemDataChangedDlg, new CSTAEventReportDelegate(HandleSolbetorSysDataChangedEvent));
        }
        private void HandleSolbetorSysDataChangedEvent(CSTAEventReportArgument message)
        {
            // Unlike the other dispatchers, these are independent if statements rather than an
            // else-if chain, so a report matching more than one class would raise each matching
            // event in turn, in this order.
            if (message is CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents.SolbetorSystemDataChangedEvt)
                { if (SystemDataChangedEvent != null) SystemDataChangedEvent(message as SolbetorSystemDataChangedEvt); }

            if (message is CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents.SolbetorDeviceDataChanged)
                { if (DeviceChangedEvent != null) DeviceChangedEvent(message as SolbetorDeviceDataChanged); }

            if (message is CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents.SolbetorDeviceBasicInfoChanged)
                { if (DeviceBasicInfoChangedEvent != null) DeviceBasicInfoChangedEvent(message as SolbetorDeviceBasicInfoChanged); }

            if (message is CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents.SolbetorReconfigurationEvt)
                { if (ReconfigurationEvent != null) ReconfigurationEvent(message as SolbetorReconfigurationEvt); }
        }
    }
}
