using System;
using System.ServiceProcess;

namespace OCM_Manager.Helpers
{
    /// <summary>
    /// Stops or restarts the SyroNix service through the Windows service controller. Where the
    /// service is not installed, or there is no service controller, the call fails and returns
    /// false.
    /// </summary>
    public class StopRunService
    {
        // The name the service runs under (SyroNix Starter and SyroNixSvcInstaller).
        private const string serviceName = "SyroNixsvc";
        private static readonly TimeSpan timeout = TimeSpan.FromSeconds(30);

        public bool StopService()
        {
            try
            {
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    if (sc.Status != ServiceControllerStatus.Stopped)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool RestartService()
        {
            if (!StopService())
                return false;

            try
            {
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
