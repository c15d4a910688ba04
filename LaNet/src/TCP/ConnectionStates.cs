namespace LaNet.TCP
{
    /// <summary>
    /// State of a connection to a server (the integration server, a monitored link).
    /// </summary>
    public enum ConnectionStates
    {
        Disconnected,
        Opened,
        Connected,
        connected = Connected,
        ConnectionLost,
        ServerClosed,
        ServerCollecting
    }
}
