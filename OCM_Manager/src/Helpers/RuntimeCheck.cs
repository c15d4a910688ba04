/*
 * Reports whether at least one process with the given name is running.
 */
using System.Diagnostics;

namespace OCM_Manager.Helpers
{
    public class RuntimeCheck
    {
        public static bool IsServiceRun()
        {
            var process = Process.GetProcessesByName("syronix");
            return process.Length > 0;
        }
    }
}
