using LaNet.TCP.TcpConsole;

namespace LaNet.Logger
{
    /// <summary>
    /// Information lines for the program's log (log.txt beside the program), written only when the
    /// detailed log is on; optionally echoed to the console.
    /// </summary>
    public static class CLog
    {
        public static void Info(string text, bool toConsole, bool detailedLog)
        {
            if (!detailedLog)
                return;

            LaNet.Log.LogUtils.WriteLog("INFO: ", text, true, "log.txt");
            if (toConsole)
                TcpConsole.WriteLine(text);
        }
    }
}
