namespace LaNet.PROTOCOL
{
    /// <summary>
    /// Login and session data of one connection to the integration server.
    /// </summary>
    public class GeneralData
    {
        public string serverIP;
        public string serverPort;
        public string login;
        public string psw;
        public string clientType;
        public string myConnectionName;
        public string localEndpoint;
        public string clientNick;
        public string clientExt;
        public string loCallControll;
        public string rejectCause;
        public long rid;
        public long dbID;
        public bool startJob;
        public bool autoLogin;
    }
}
