/*
 * Appends timestamped log entries to a file whose path is a single static field shared by every
 * instance. The constructor only reports the given path to the TCP console, while SetLogPath
 * changes the shared path.
 */
using System;
using System.Text;
using System.Threading;
using System.IO;

/// <summary>
/// Представляет класс, позволяющий создать файл логов
/// </summary>
public class FullLog
{
    private static string fullLogFile = "FullLog";
    public FullLog(string fullLogPath = @"Log\Fulllog")
    {
        LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Create Reports path: " + fullLogPath);
    }

    public void SetLogPath(string fullLogPath)
    {
        fullLogFile = fullLogPath;
    }

    public static void LogEvent(string arg, string arg1 = "", string arg2 = "", string arg3 = "")
    {
    }

    private static void LogThreadMethod(object oParam)
    {
        Tuple<string, string, string, string> Param = (Tuple<string, string, string, string>)oParam;

        // Makes up to 60 attempts with a 50 ms pause after each failure, about 3 seconds in all,
        // and then the entry is dropped.
        for (int i = 0; i < 60; i++)
            try
            {
                using (StreamWriter w = new StreamWriter(fullLogFile, true, Encoding.UTF8))
                {
                    w.WriteLine("\r\n" + DateTime.Now.ToString() + "." + DateTime.Now.Millisecond.ToString());
                    w.WriteLine(Param.Item1 + Param.Item2 + Param.Item3 + Param.Item4);
                    w.WriteLine(new string('-', 50));
                    // Leaving through break still disposes the writer, which flushes the entry.
                    break;
                }
            }
            catch (Exception)
            {
                Thread.Sleep(50);
            }
    }
}
