namespace CSTAHandler
{
    /// <summary>
    /// ROSE APDU tags used when encoding: an invoke is [1], a return result is [2].
    /// </summary>
    public enum Types
    {
        Invoke = 1,
        Return = 2
    }

    /// <summary>
    /// Send status codes; 0 is a successful send.
    /// </summary>
    public enum ResponseCodes
    {
        Success = 0
    }

    /// <summary>
    /// CSTA operation codes named by the services.
    /// </summary>
    public enum CSTAOpCode
    {
        EscapeService = 51
    }

    /// <summary>
    /// Category of a CSTA error: the tag of the failure element in a return error.
    /// </summary>
    public enum UniversalFailure
    {
        OperationErrors = 0,
        SecurityErrors = 1,
        StateIncompatibilityErrors = 2,
        SystemResourceAvailabilityErrors = 3,
        SubscribedResourceAvailabilityErrors = 4,
        PerformanceManagementErrors = 5,
        PrivateDataInfoErrors = 6,
        UnspecifiedErrors = 7
    }

    /// <summary>
    /// Codes within the security, state, system resource and subscribed resource categories; read
    /// by number only.
    /// </summary>
    internal enum SecurityErrors { }
    internal enum StateIncompatibilityErrors { }
    internal enum SystemResourceAvailabilityErrors { }
    internal enum SubscribedResourceAvailabilityErrors { }

    /// <summary>
    /// Problem code of a reject; read by number only.
    /// </summary>
    public enum RejectProblem { }

    /// <summary>
    /// Status the switch reports in a system status request. The code names the values but not
    /// their numbers; these numbers are used by the PBX stand-in too.
    /// </summary>
    public enum SystemStatus
    {
        Ready = 1,
        ShutdownSucceded = 2
    }

    /// <summary>
    /// Ringer, agent-state, tone, volume and currency values; passed and read by number only.
    /// </summary>
    public enum RingerMode { }
    public enum ReqAgentState { }
    public enum TelephonyTone { }
    public enum VolInc { }
    public enum VolAbs { }
    public enum currencyMultiplier { }

    /// <summary>
    /// TCPConnector results. ConnectionHandler.Connect casts them to ConnectionResult, so each
    /// takes the ConnectionResult number of the same meaning.
    /// </summary>
    internal enum RetVal
    {
        RET_SUCCESS = ConnectionResult.NOERROR,
        RET_ALREADY_CONNECTED = ConnectionResult.OPENALLREADY,
        RET_SMP_FAILED_TO_SEND_MESSAGE = ConnectionResult.NOOPEN,
        RET_SERVER_ERROR = ConnectionResult.WRITE_ERROR,
        RET_CSTA_COULD_NOT_CONNECT_OVERALL_SERVER = ConnectionResult.CONNECTION_REFUSED_ERROR,
        RET_CSTA_APP_LINK_TIMER_EXPIRED = ConnectionResult.TIMEOUT_ERROR,
        RET_CSTA_DISCONNECTED_FROM_SERVER = ConnectionResult.HOST_UNREACHABLE_ERROR,
        RET_TRANSPORT_ERROR = ConnectionResult.CLOSE_WAITFOR_ERROR,
        RET_FAILED = ConnectionResult.UNKNOWN_ERROR
    }

    /// <summary>
    /// Error code passed with a link-down callback; it must not be 0, which means data arrived.
    /// </summary>
    internal enum LinkDownReasons
    {
        LINK_NORMAL = 1
    }
}
