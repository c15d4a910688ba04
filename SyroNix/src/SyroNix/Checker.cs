/*
 * Loads the SyroNix license for this machine, activates or clears keys, and copies licensed option
 * values into the shared Settings object. The constructor reads the machine code, fetches the
 * current license through lcra.Core and applies it. SetLicenseKey and PeriodicalCheck later
 * replace or re-apply the license through that same path. A license is a tuple of a state string,
 * an int array (maximum clients, trial-period code and server-type code at indices 0, 1 and 2) and
 * an Options array read by fixed index. The two text builders turn the same tuple into readable
 * lines.
 */
using System;
using System.Linq;
using System.Text;
using LaNet.Settings.Lic;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.AppData;
using GlobalTypes;

namespace SyroNix
{

    public class Checker
    {
        /// <summary>
        /// Current license, where Item1 is the activation state, Item2 the type codes and Item3 the
        /// option list; it is null after a failed activation or a successful registry clear.
        /// </summary>
        public Tuple<string, int[], Options[]> license;
        /// <summary>
        /// Machine code read once in the constructor and passed to every lcra.Core created here, so
        /// all license lookups use the same identity.
        /// </summary>
        public string mCode;
        /// <summary>
        /// Last activation state text, taken from lcra.Core or from the license state;
        /// "NOT_ACTIVATED" when no usable license was applied.
        /// </summary>
        public string actState;
        /// <summary>
        /// Result text of the last SetLicenseKey call; after a clear request it carries a "?False"
        /// or "?True" suffix.
        /// </summary>
        public string activationResult;

        public Settings settings;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings">settings</param>
        public Checker(Settings settings)
        {
            this.settings = settings;
            mCode = lcra.Core.GetMachineCode();
            lcra.Core license_file_core = new lcra.Core("SyroNix", mCode);
            license = license_file_core.GetLicenses();
            // Applies the license at once, so settings hold licensed values, or the not-activated
            // zeros, as soon as the checker exists.
            SetLicensedSettings(license, settings);
        }

        /// <summary>
        /// Silently creates new license, activates it and returns license object
        /// </summary>
        /// <param name="regKey">activation key</param>
        /// <param name="appLogFile">full path+name to app info log file</param>
        /// <param name="errorLogFile">full path+name to error log file</param>
        /// <returns></returns>
        public Tuple<string, int[], Options[]> SetLicenseKey(string regKey, string appLogFile, string errorLogFile)
        {
            // The key already stored in settings is handed to ActivateKey along with the new one.
            string old_key = settings.LocalBridgePart;
            // A key equal to this special value clears the registry instead of activating
            // anything.
            if (regKey == "CLEAR_REGISTRY_KEY_PLACEHOLDER")
            {
                lcra.Core cres = null;
                bool resultc = false;
                cres = new lcra.Core("SyroNix", this.mCode);
                resultc = cres.ClearRegistry(regKey, appLogFile, errorLogFile);
                // On a successful clear the option values become -1 and the license is dropped;
                // bool concatenation makes the text end in "?False", e.g. "done" + "?" + false
                // gives "done?False".
                if (resultc)
                {

                    settings.ocm = -1;
                    settings.ocmcsta = -1;
                    this.activationResult = cres.activationResult + "?" + false;
                    actState = cres.actState;

                    license = null;
                    return null;
                }
                else
                {
                    // When clearing fails, the result ends in "?True" and the license that is
                    // still stored is read back and returned.
                    this.activationResult = cres.activationResult + "?" + true;
                    actState = cres.actState;

                    license = cres.GetLicenses();
                    return license;
                }
            }

            lcra.Core icore = new lcra.Core("SyroNix", this.mCode);

            //Run key activator
            Tuple<string, int[], Options[]> result = icore.ActivateKey(regKey, appLogFile, errorLogFile, old_key);
            activationResult = icore.activationResult;

            actState = icore.actState;

            // Three cases count as not activated: no result, the state "NOT_ACTIVATED", or a zero
            // value in the option at index 15. The option array must therefore hold at least 16
            // entries.
            if (result == null || result.Item1 == "NOT_ACTIVATED" || result.Item3[15].value == 0)
            {
                // Here ocm becomes -1, which differs from the 0 that SetLicensedSettings writes
                // when no license is found.
                settings.ocm = -1;
                license = null;
                return null;
            }
            else
            {
                // On success only ocm is copied, from option index 9; ocmGws and ocmcsta keep
                // their previous values here.
                settings.ocm = result.Item3[9].value;
                license = result;
                return license;
            }
        }

        /// <summary>
        /// sets application settings to values from license object
        /// </summary>
        /// <param name="license">license object</param>
        /// <param name="settings">settings</param>
        public void SetLicensedSettings(Tuple<string, int[], Options[]> license, Settings settings)
        {
            // A missing license and any state beginning with "TRIAL_EXPIRED" are handled alike:
            // the app is marked unlicensed and ocm and ocmcsta drop to 0.
            if (license == null || license.Item1.StartsWith("TRIAL_EXPIRED"))
            {
                actState = "NOT_ACTIVATED";
                RegistrationData.LicenseFound = false;
                settings.ocm = 0;
                settings.ocmcsta = 0;
            }
            else
            {
                // Any other state, including a trial state that has not expired, is kept as
                // actState and the option values are copied in.
                actState = license.Item1;
                RegistrationData.LicenseFound = true;
                SetSettingsFromLicense(license, settings); // установить в настройки только на время, не менять конфиг
                StringBuilder licenseString = license == null ? new StringBuilder("NOT_ACTIVATED") : LicenseToText(license);
            }
        }

        /// <summary>
        /// re-reads the license and applies it to the settings
        /// </summary>
        public void PeriodicalCheck()
        {
            // A fresh lcra.Core reads the license anew on each call instead of reusing the license
            // field.
            lcra.Core license_file_core = new lcra.Core("SyroNix", this.mCode);
            Tuple<string, int[], Options[]> checkedLicense;
            Tuple<string, int[], Options[]> currentLicense = license;
            checkedLicense = license_file_core.GetLicenses();

            SetLicensedSettings(checkedLicense, settings);
        }

        /// <summary>
        /// set settings according to license object
        /// </summary>
        /// <param name="license">license object</param>
        /// <param name="settings">application settings</param>
        private static void SetSettingsFromLicense(Tuple<string, int[], Options[]> license, Settings settings)
        {
            // Fixed indices: option 9 goes to ocm, option 8 to ocmGws and option 12 to ocmcsta, so
            // Item3 needs at least 13 entries.
            settings.ocm = license.Item3[9].value;
            settings.ocmGws = license.Item3[8].value;
            settings.ocmcsta = license.Item3[12].value;
        }

        /// <summary>
        /// returns true if license objects are equal
        /// </summary>
        /// <param name="checkedLicense"></param>
        /// <param name="currentLicense"></param>
        /// <returns></returns>
        private static bool CheckLicsensesEquality(Tuple<string, int[], Options[]> checkedLicense, Tuple<string, int[], Options[]> currentLicense)
        {
            // Exactly one null makes the licenses unequal, while both null makes them equal.
            if ((currentLicense != null && checkedLicense == null) || (checkedLicense != null && currentLicense == null))
                return false;

            if (currentLicense == null && checkedLicense == null)
                return true;

            bool result = false;

            // Different state strings give false without looking at the arrays.
            if (currentLicense.Item1 == checkedLicense.Item1)
            {
                result = true;

                // Both loops run over the current license's array lengths and read the checked
                // license at the same positions.
                for (int i = 0; i < currentLicense.Item2.Length; i++)
                {
                    if (currentLicense.Item2[i] != checkedLicense.Item2[i])
                    {
                        result = false;
                        break;
                    }
                }

                if (result)
                {
                    for (int i = 0; i < currentLicense.Item3.Length; i++)
                    {
                        // Options are compared with Equals, and the loop stops at the first
                        // mismatch.
                        if (!currentLicense.Item3[i].Equals(checkedLicense.Item3[i]))
                        {
                            result = false;
                            break;
                        }
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// generates string representation of license object
        /// </summary>
        /// <param name="license">license object</param>
        /// <returns></returns>
        private static StringBuilder LicenseToText(Tuple<string, int[], Options[]> license)
        {
            int[] types = license.Item2;
            var sb = new StringBuilder("License Main Options:\r\n");

            // A null type array yields only the header and a wrong-key line.
            if (types == null)
                sb.AppendLine("Wrong Registration Key!");
            else
            {
                // The codes in Item2[2] and Item2[1] are converted to Int16 and matched by value
                // against the Ltypes tables. With no match, FirstOrDefault returns a default pair,
                // so that pair's default key is printed after the label.
                sb.AppendLine("Activation State: " + license.Item1)
                    .AppendLine("Server Type: " + Ltypes.serverTypes.FirstOrDefault(x => x.Value == Convert.ToInt16(types[2])).Key)
                    .AppendLine("Trial period: " + Ltypes.trialPeriods.FirstOrDefault(x => x.Value == Convert.ToInt16(types[1])).Key)
                    .AppendLine("Maximum Clients: " + types[0].ToString());

                for (int a = 0; a < license.Item3.Length; a++)
                    sb.AppendLine(license.Item3[a].name + ": " + license.Item3[a].value + (license.Item3[a].trial ? "\tTrial" : null));
            }

            return sb;
        }

        /// <summary>
        /// returns pretty string
        /// </summary>
        /// <param name="license">license object</param>
        /// <returns></returns>
        public static string PrintLicense(Tuple<string, int[], Options[]> license)
        {
            // Uses the same layout as LicenseToText, but puts the state line first in the returned
            // string and marks trials with " - Trial"; Item2 needs at least three entries.
            var sb = new StringBuilder("License options:\r\n");
            string state = license.Item1;
            int[] types = license.Item2;
            Options[] options = license.Item3;

            sb.AppendLine("Server Type: " + Ltypes.serverTypes.FirstOrDefault(x => x.Value == Convert.ToInt16(types[2])).Key)
                .AppendLine("Trial period: " + Ltypes.trialPeriods.FirstOrDefault(x => x.Value == Convert.ToInt16(types[1])).Key)
                .AppendLine("Maximum Clients: " + types[0].ToString());

            for (int i = 0; i < options.Length; i++)
                sb.AppendLine(options[i].name + ": " + options[i].value + (options[i].trial ? " - Trial" : ""));

            return "Activation state: " + state + "\r\n" + sb.ToString();
        }

    }

}
