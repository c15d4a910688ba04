/*
 * Registers the program as an automatically started Windows service that runs as LocalSystem.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SyroNix
{
    /// <summary>
    /// RunInstaller(true) lets installutil find and run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class SyroNixSvcInstaller : Installer
    {
        public SyroNixSvcInstaller(){

            var processInstaller = new ServiceProcessInstaller();
            var serviceInstaller = new ServiceInstaller();
       

            processInstaller.Account = ServiceAccount.LocalSystem;
            processInstaller.Username = null;
            processInstaller.Password = null;
            serviceInstaller.DisplayName = "SyroNixsvc";
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            // This must match the ServiceName set in Starter, because the service manager
            // identifies the service by that name.
            serviceInstaller.ServiceName = "SyroNixsvc";
            serviceInstaller.Description = "SyroNix service";
            
            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    } 
}
