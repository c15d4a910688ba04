/*
 * Each delegate takes one decoded vendor event object and returns nothing, so a handler gets all
 * its data from that object.
 */
namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    /// <summary>
    /// Signatures of the typed vendor events raised by the Event dispatchers; each receives the
    /// decoded vendor event of its own type.
    /// </summary>
    public delegate void SolbetorContainerActiveDeviceChangedEventDlg(SolbetorActiveDeviceChangedEvt message);
    /// <summary>
    /// The container delegates correspond by name to the service-changed and active-device-changed
    /// kinds of SolbetorContainerSrvEvtTypes, plus a status event.
    /// </summary>
    public delegate void SolbetorContainerChangedEventDlg(SolbetorContainerServiceChangedEntity message);
    public delegate void ContainerStatusChangedEventDlg(SolbetorContainerStatusEntity message);
    public delegate void SolbetorRoomStatusEventDlg(SolbetorRoomStatusEvt message);
    /// <summary>
    /// The unconferenced, digits-report and PDF-status delegates correspond by name to the three
    /// SolbetorPrivateEvents members.
    /// </summary>
    public delegate void SolbetorUnconferencedEvent(SolbetorUnconferencedEvt message);
    public delegate void SolbetorDigitsReportdEvent(SolbetorDigitsReportEvt message);
    public delegate void SolbetorPDF_StatusEventDlg(SolbetorPDFStatusEntity message);
    /// <summary>
    /// These four correspond by name to the four SolbetorSystemDataChangedTypes members, from
    /// systemData through reconfiguration.
    /// </summary>
    public delegate void SolbetorSystemdatChanged_SYSTEM_dlg(SolbetorSystemDataChangedEvt message);
    public delegate void SolbetorSystemDataChanged_DEVICE_dlg(SolbetorDeviceDataChanged message);
    public delegate void SolbetorSystemDataChanged_DEVICEBASICINFO_dlg(SolbetorDeviceBasicInfoChanged message);
    public delegate void SolbetorSystemDataChanged_RECONFIGURATION_dlg(SolbetorReconfigurationEvt message);
    public delegate void SolbetorSystemDATA_REVISION_dlg(SolbetorSystemDataRevisionEntity message);
    public delegate void SolbetorSystemSTATUS_dlg(SolbetorSystemDataStatusEvt message);
}
