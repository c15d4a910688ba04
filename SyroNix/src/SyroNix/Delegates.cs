using System;
using System.IO;
using GlobalTypes;
using LaNet.PROTOCOL;
using LaNet.TCP;

namespace SyroNix
{
    /// <summary>
    /// QueueNew starts a fresh run (start time, reports, first call); QueueAll resumes the running one.
    /// </summary>
    public enum StartStopModes
    {
        QueueNew,
        QueueAll
    }

    /// <summary>
    /// Why the PBX link is reported unhealthy.
    /// </summary>
    public enum HealthStates
    {
        disconnected,
        systemStatusExpired
    }

    /// <summary>
    /// What happened to a watched queue file.
    /// </summary>
    public enum FileAction
    {
        created,
        changed,
        deleted,
        renamed
    }

    public delegate void QueueFileChangedHandler(string fullPath, FileAction fileAction);
    public delegate void SettingsFileChangedHandler();
    public delegate void AccountsFileChangedHandler();
    public delegate void CustomerKeysFileChangedHandler();
    public delegate void UserSettingsChangedHandler();

    public delegate void QueueManagerReportCompletedHandler(string report, bool isDataBaseReport);
    public delegate void ItemCallCompletelyCanceledHandler(Guid itemID);
    public delegate void ReadyToSendReport();
    public delegate void CallManagersDeactivatedHandler(bool byUser);

    public delegate void CstaHealthHandler(HealthStates healthState);

    public delegate void ConnectionConrollerDisposed();
    public delegate void ConnectionStateChangedHandler(ConnectionStates state);
    public delegate void CoreConnectionStateChangedHandler(ConnectionStates state, bool isRequired);
    public delegate void LoginResultHandler(GeneralData gd);

    public delegate bool DataTickHandler(string message, bool isReport, bool sendAnyway, bool resetOnDemand = false);
    public delegate void FileInfoTickHandler(FileInfo fileInfo);
}
