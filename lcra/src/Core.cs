using System;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using LaNet.Settings.Lic;
using LaNet.Utilits;
using LaNet.Log;

namespace lcra
{
    /// <summary>
    /// The licence of one server type on this machine: reads it through KeyActivatedCheck,
    /// refuses activation (the licence decoding is a stand-in that accepts no key) and clears it.
    /// </summary>
    public class Core
    {
        public string actState = "NOT_ACTIVATED";
        public string activationResult = string.Empty;

        private string serverType;
        private string mid;

        public Core(string serverType, string mid)
        {
            this.serverType = serverType;
            this.mid = mid;
        }

        /// <summary>
        /// Identifies this computer: MD5 of its name and the hardware addresses of its network
        /// cards (loopback and empty addresses left out), in upper-case hex.
        /// </summary>
        public static string GetMachineCode()
        {
            var macs = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(m => m.Trim('0').Length > 0)
                .OrderBy(m => m);
            return EnrMD5.Result(Environment.MachineName + ":" + string.Join(":", macs)).ToUpper();
        }

        /// <summary>
        /// The stored licence of this server type, or null when there is none or it does not hold.
        /// </summary>
        public Tuple<string, int[], Options[]> GetLicenses()
        {
            Tuple<string, int[], Options[]> license = KeyActivatedCheck.CheckRegKey(serverType, mid);
            actState = license == null ? "NOT_ACTIVATED" : license.Item1;
            return license;
        }

        /// <summary>
        /// A key that does not decode is refused. Nothing is ever stored: the licence is read back
        /// as it stands in the registry. oldKey is kept for the caller.
        /// </summary>
        public Tuple<string, int[], Options[]> ActivateKey(string regKey, string appLogFile, string errorLogFile, string oldKey)
        {
            actState = "NOT_ACTIVATED";
            try
            {
                new Ltypes();
                new LicOptions();
                if (LicOptions.Decode(regKey) == null)
                {
                    activationResult = "Wrong Registration Key!";
                    LogUtils.WriteLog("Activation. ", activationResult, true, appLogFile ?? "lcraLog.txt");
                    return null;
                }

                Tuple<string, int[], Options[]> license = GetLicenses();
                activationResult = license == null ? "Key not activated." : "Key activated: " + actState;
                LogUtils.WriteLog("Activation. ", activationResult, true, appLogFile ?? "lcraLog.txt");
                return license;
            }
            catch (Exception ex)
            {
                activationResult = "Activation error: " + ex.Message;
                LogUtils.WriteErrLog(ex, "Activation.", errorLogFile ?? "lcraErrors.txt");
                return null;
            }
        }

        /// <summary>
        /// Removes the licence and activation record of this server type. True when both are gone.
        /// </summary>
        public bool ClearRegistry(string regKey, string appLogFile, string errorLogFile)
        {
            try
            {
                new Ltypes();
                Registry.LocalMachine.DeleteSubKeyTree(LicRegKey(), false);
                Registry.LocalMachine.DeleteSubKeyTree(ActivationRegKey(), false);
                actState = "NOT_ACTIVATED";
                activationResult = "Registry cleared.";
                LogUtils.WriteLog("Clear registry. ", activationResult, true, appLogFile ?? "lcraLog.txt");
                return true;
            }
            catch (Exception ex)
            {
                activationResult = "Registry not cleared: " + ex.Message;
                LogUtils.WriteErrLog(ex, "Clear registry.", errorLogFile ?? "lcraErrors.txt");
                GetLicenses();
                return false;
            }
        }

        // The same keys KeyActivatedCheck reads.
        private string LicRegKey()
        {
            return "software\\CSvc" + Ltypes.serverTypes[serverType].ToString();
        }

        private string ActivationRegKey()
        {
            return "software\\WinCarSvc" + Ltypes.serverTypes[serverType].ToString();
        }
    }
}
