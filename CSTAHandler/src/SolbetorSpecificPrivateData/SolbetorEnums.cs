// Vendor (Solbetor) values. The code names these values but not their numbers, so the numbers are
// chosen here once; the PBX stand-in (stubs/PbxStandIn) encodes with these same enums. Enums whose
// members the code never names are read and passed by number only.
namespace CSTAHandler.Enums
{
    /// <summary>
    /// Kind of vendor private data: the tag inside an escape argument, result or vendor event.
    /// solbetorSystemData is 4, the tag SolbetorSystemData.SetEscapeArgs wraps its arguments in.
    /// </summary>
    public enum VendorSpecificPrivateData
    {
        solbetorSystemData = 4,
        solbetorHotelControl = 5,
        solbetorPrivateEvent = 6,
        solbetorContainerControl = 7,
        solbetorDeviceStatus = 8
    }

    /// <summary>
    /// System-data events; one numbering with SolbetorSystemDataTypes (lock [5], revision [8]).
    /// </summary>
    public enum VendorSpecificPrivateDataSubtypes
    {
        lockSystemData = 5,
        systemDataChanged = 6,
        systemDataStatus = 7,
        dataRevisionRecord = 8
    }

    /// <summary>
    /// Outgoing private services; hotel and container services share the numbers of
    /// VendorSpecificPrivateData.
    /// </summary>
    public enum SolbetorPrivateServices
    {
        hotelSrv = VendorSpecificPrivateData.solbetorHotelControl,
        containerControl = VendorSpecificPrivateData.solbetorContainerControl,
        callControl = 9,
        confControl = 10,
        pCFContrl = 11,
        resourceControl = 12,
        systemProgSrv = 13
    }
}

namespace CSTAHandler.SolbetorSpecificPrivateData
{
    public enum SolbetorHotelSrvTypes { }
}

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorServices
{
    /// <summary>
    /// Container service and event kinds, numbered as SolbetorContainerControlDataTypes; Null
    /// matches no tag.
    /// </summary>
    public enum SolbetorContainerSrvEvtTypes
    {
        Null = 0,
        serviceChanged = SolbetorContainerControlData.SolbetorContainerControlDataTypes.serviceChanged,
        activeDevice = SolbetorContainerControlData.SolbetorContainerControlDataTypes.activeDevice,
        activeDeviceChanged = SolbetorContainerControlData.SolbetorContainerControlDataTypes.activeDeviceChanged
    }

    public enum SolbetorDeviceLock { }

    /// <summary>
    /// Tags of the private call-control, hoteling/programming, PDF and resource (OGM) requests.
    /// </summary>
    public enum SolbetorCallControlTypes
    {
        interuptCall = 0
    }

    public enum PrivateServiceRequest
    {
        hotelingStatus = 0,
        featureProg = 1
    }

    public enum SolbetorPDF_ControlTypes
    {
        startPDF = 0,
        stopPDF = 1
    }

    public enum SolbetorResourceControlTypes
    {
        startOG = 0,
        stopOG = 1
    }
}

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    /// <summary>
    /// System-data CHOICE tags: get [0], linked reply [2], lock [5], revision [8]. Null matches no
    /// tag.
    /// </summary>
    public enum SolbetorSystemDataTypes
    {
        Null = -1,
        systemDataLinkedReply = 2,
        getDataRevisionRecord = 8
    }

    /// <summary>
    /// Tag of each response in a system-data linked reply. Tags above 30 take the high-tag-number
    /// form on the wire.
    /// </summary>
    public enum SolbetorGetSystemDataRspType
    {
        timeStamp = 0,
        featureList = 1,
        trunkGroup = 2,
        extGroup = 3,
        pickGroup = 4,
        pagingGroup = 5,
        incomingGroup = 6,
        dayNightMode = 7,
        doorPhone = 8,
        manufacturerName = 9,
        subdomainName = 10,
        softwareVersion = 11,
        ctiVersion = 12,
        regionCode = 13,
        systemTime = 14,
        numberOfMsgPort = 15,
        psGroup = 16,
        broadcastGroup = 17,
        pbxType = 18,
        svm = 19,
        pbxNumber = 20,
        cosSetting = 21,
        tenantSetting = 22,
        wakeUp = 23,
        remoteLock = 24,
        callLogLock = 25,
        absentMessage = 26,
        forwardDnd = 27,
        cos = 28,
        phoneProperty = 29,
        assocIncomGroup = 30,
        messageWaiting = 31,
        assocExtGroup = 32,
        extName = 33,
        fcoKeyList = 34,
        sxdpMaster = 35,
        extGMembers = 36,
        trkGMembers = 37,
        incomGMembers = 38,
        vmGMembers = 39,
        deviceList = 40,
        speedDial = 41,
        broadcastGMembers = 42,
        guestCheckStatus = 43,
        umGroup = 44,
        umGMembers = 45
    }

    /// <summary>
    /// System-wide items asked for with getSystemData [0]; each is answered with the response of
    /// the same number.
    /// </summary>
    public enum Solbetor_systemData
    {
        regionCode = SolbetorGetSystemDataRspType.regionCode,
        systemTime = SolbetorGetSystemDataRspType.systemTime
    }

    /// <summary>
    /// Device kinds other than the standard categories; Undefined asks for every device.
    /// </summary>
    public enum SolbetorOtherDevice
    {
        Undefined = 0
    }

    public enum SolbetorWakeUpSchedule
    {
        none = 0
    }

    public enum SolbetorGroupType { }
    public enum SolbetorDeviceState { }
    public enum SolbetorDnMode { }
    public enum PortType { }
    public enum SolbetorCleanUpStatus { }
    public enum SolbetorRoomStatus { }
    public enum Solbetor_getSystemDataDeviceSubcategories { }
    public enum SOLBETOR_getSystemDataCategories { }
    public enum groupType { }
    public enum pbxType { }
    public enum SolbetorSystemSettingValue1 { }
    public enum SolbetorSystemSettingValue2 { }
    public enum SolbetorRevisionType { }
}

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents
{
    public enum SolbetorSystemDataChangedTypes
    {
        systemData = 0,
        device = 1,
        deviceBasicInfo = 2,
        reconfiguration = 3
    }

    public enum SolbetorPrivateEvents
    {
        unconferenced = 0,
        digitsReport = 1,
        pDFStatus = 2
    }

    public enum PrivateEvtArguments
    {
        connection = 0,
        connectionInfo = 1,
        device1 = 2,
        device2 = 3,
        digits = 4
    }

    public enum SolbetorContainerStatus { }
    public enum deviceDataChanged { }
    public enum systemDataGhanged { }
}

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorAdditionalData
{
    public enum SOLBETORCdrConditionCode
    {
        none = 0
    }

    public enum ForcedAlerting { }
}
