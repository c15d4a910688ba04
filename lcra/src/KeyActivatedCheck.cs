/*
 * Validates an activation by reading a license value and an activation value from two HKLM subkeys
 * whose names are built from the server type's numeric code. It decodes both values and checks
 * that the first 32 characters of the decrypted activation string match a rule applied to the
 * license value and the machine id. The remaining characters give an activation day, and the
 * license type decides whether the state is unlimited or a trial. The result is written to the
 * shared static actState. Every failing step returns null instead of throwing, and errorStr
 * records the last stage reached so a logged error names it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using LaNet.Settings.Lic;
using LaNet.Utilits;
using LaNet.Log;

namespace lcra
{ 
    public class KeyActivatedCheck
    {
        /// <summary>
        /// Shared across all calls and overwritten through ref by CheckKeyIsValid and CheckTrial;
        /// when a check returns null before that point it keeps the value from the previous call.
        /// </summary>
        public static string actState = "NOT_ACTIVATED";

        /// <summary>
        /// Checks if "CSvc" "WinCarSvc" exists in Local Machine and then writes the activation state to the variable state
        /// </summary>
        public static Tuple<string, int[], Options[]> CheckRegKey(string serverType, string mid, string appLogFile = null, string errorLogFile = null)
        {
            new LicOptions();
            return CheckKeyExists(serverType, mid, appLogFile, errorLogFile);
        }

        private static Tuple<string, int[], Options[]> CheckKeyExists(string serverType, string mid, string appLogFile = null, string errorLogFile = null)
        {
            string errorStr = string.Empty;
            new Ltypes();
            try
            {
                string licRegKey = string.Empty;
                string activConRegKey = string.Empty;
                string regvalue1;
                int[] decodedValues;
                try
                {
                    //Create license registry key variable 
                    licRegKey = "software\\CSvc" + ((Dictionary<string, int>)Ltypes.serverTypes)[serverType].ToString();
                    activConRegKey = "software\\WinCarSvc" + ((Dictionary<string, int>)Ltypes.serverTypes)[serverType].ToString();
                }
                catch (Exception ex)
                {
                    LogUtils.WriteErrLog(ex, "Check Registry. E1.", true, "lcraErrors.txt");
                    return null;
                }
                // While errorStr is still "Err2" the outer catch skips logging, so failures while
                // first opening the license subkey are not recorded.
                errorStr = "Err2";

                //Input server-type check
                if (Registry.LocalMachine.OpenSubKey(licRegKey) != null)
                {
                    //Get data from registry
                    errorStr = "Err2.1.";
                    // Both subkeys must exist; a missing activation subkey yields null even if the
                    // license subkey is present.
                    if (Registry.LocalMachine.OpenSubKey(activConRegKey) == null)
                        return null;
                    RegistryKey rkey = Registry.LocalMachine.OpenSubKey(licRegKey);
                    // Only the first value name of the license subkey is read and it must contain
                    // "rkey"; a subkey with no values throws here and is logged as stage Err2.1.
                    if (!rkey.GetValueNames()[0].Contains("rkey"))
                        return null;
                    errorStr = "Err2.2.";
                    regvalue1 = rkey.GetValue(rkey.GetValueNames()[0]).ToString();

                    //Check Options-license values
                    new LicOptions();
                    decodedValues = LicOptions.Decode(regvalue1);
                    if (decodedValues == null)
                        return null;
                    errorStr = "Err2.3.";
                    RegistryKey keyl = Registry.LocalMachine.OpenSubKey(activConRegKey);
                    errorStr = "Err2.4.";
                    string[] valueNames = keyl.GetValueNames();

                    //Save only activation data
                    errorStr = "Err2.5.";
                    string keyName = string.Empty;
                    // The loop keeps the last value named "A"; if there is none, keyName stays
                    // empty and GetValue reads the subkey's default value, and a null result
                    // throws on ToString.
                    for (int i = 0; i < valueNames.Length; i++)
                    {
                        if (valueNames[i] == "A")
                        {
                            keyName = valueNames[i];
                        }
                    }
                    string dcrResult = EnrDcr.DcrResult(keyl.GetValue(keyName).ToString());
                    errorStr = "Err2.5.1." + keyl.GetValue(keyName).ToString() + "  " + dcrResult;
                    // The decrypted string is split at 32 characters into lsec and hsec; a result
                    // shorter than 32 characters throws and is logged as stage Err2.5.1.
                    string lsec = dcrResult.Remove(32);
                    string hsec = dcrResult.Remove(0, 32);
                    errorStr = "Err2.5.2." + lsec + "   " + mid;

                    //Check hash-code of mid and license key
                    if (lsec != SetLicense.ApplyRule(regvalue1, mid))
                        return null;

                    //Output status of key
                    errorStr = "Err2.6.";
                    if (!CheckKeyIsValid(ref actState, lsec, hsec, decodedValues))
                        return null;

                    //Output values
                    errorStr = "Err2.7.";
                    // The options array returned is LicOptions.decodedOptionsArray, which
                    // ResetOptionsTrial may already have changed in place during the check.
                    return new Tuple<string, int[], Options[]>(actState, decodedValues, LicOptions.decodedOptionsArray);
                }
                return null;
            }
            catch (Exception x)
            {
                if (errorStr != "Err2")
                {
                    LogUtils.WriteErrLog(x, "CR." + errorStr, errorLogFile == null ? "lcraErrors.txt" : errorLogFile);
                }
                return null;
            }
        }

        /// <summary>
        /// Checks the license type and writes full, trial or expired to the variable state
        /// </summary>
        /// <param name="lsec">Low secret variable</param>
        /// <param name="hsec">High secret variable</param>
        /// <param name="values">Decoded values array from registry</param>
        private static bool CheckKeyIsValid(ref string actState, string lsec, string hsec, int[] values)
        {
            // hsec must parse as an int, compared in day units against
            // DateTimeInt.DateTimeToInt()[0]; a parse failure propagates to the catch in
            // CheckKeyExists.
            int activationDate = Convert.ToInt32(hsec);

            // values[1] selects the license type: 0 is unlimited, 1 to 3 are full trials of 14, 30
            // or 60 days, 4 to 6 are unlimited with trial options, and any other value fails.
            switch (values[1])
            {
                // Check the activation type and output the information message
                case 0:
                    actState = "UNLIMITED";
                    return true;
                case 1:
                    return CheckTrial(ref actState, 14, activationDate);
                case 2:
                    return CheckTrial(ref actState, 30, activationDate);
                case 3:
                    return CheckTrial(ref actState, 60, activationDate);
                case 4:
                    actState = "UNLIMITED. SOME OPTIONS TRIAL 14 DAYS";
                    ResetOptionsTrial(14, activationDate);
                    return true;
                case 5:
                    actState = "UNLIMITED. SOME OPTIONS TRIAL 30 DAYS";
                    ResetOptionsTrial(30, activationDate);
                    return true;
                case 6:
                    actState = "UNLIMITED. SOME OPTIONS TRIAL 60 DAYS";
                    ResetOptionsTrial(60, activationDate);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Check if license key is expired. Shows message about status and days left if any left.
        /// </summary>
        /// <param name="trialPeriod">Trial length in days: 14, 30 or 60.</param>
        /// <param name="activationDate">In int format hsec lcra variable</param>
        private static bool CheckTrial(ref string actState, int trialPeriod, int activationDate)
        {
            // Expiry needs today strictly past activationDate + trialPeriod, so the last day still
            // counts: with activation 1000 and period 14, day 1014 leaves 0 days and is valid,
            // while day 1015 is expired.
            if (DateTimeInt.DateTimeToInt()[0] > activationDate + trialPeriod)
            {
                Console.WriteLine("\n\rLicense expired.\n\r");
                actState = "TRIAL EXPIRED";
            }
            else
            {
                // A trialPeriod other than 14, 30 or 60 leaves actState unchanged here, although
                // the days-left line is still printed.
                switch (trialPeriod)
                {
                    case 14:
                        actState = "TRIAL 14 DAYS. " + ((activationDate + trialPeriod) - DateTimeInt.DateTimeToInt()[0]) + " left.";
                        break;
                    case 30:
                        actState = "TRIAL 30 DAYS. " + ((activationDate + trialPeriod) - DateTimeInt.DateTimeToInt()[0]) + " left.";
                        break;
                    case 60:
                        actState = "TRIAL 60 DAYS. " + ((activationDate + trialPeriod) - DateTimeInt.DateTimeToInt()[0]) + " left.";
                        break;
                }
                Console.WriteLine("\n\rDays left: " + ((activationDate + trialPeriod) - DateTimeInt.DateTimeToInt()[0]) + "\n\r");
            }
            // The result is read back from actState, so only the expired branch returns false.
            return actState == "TRIAL EXPIRED" ? false : true;
        }

        /// <summary>
        /// Resets "trial" parameter to false and "value" to 0 after trial is over
        /// </summary>
        /// <param name="trialPeriod">Number of days</param>
        /// <param name="activationDate">In int format hsec lcra variable</param>
        private static void ResetOptionsTrial(int trialPeriod, int activationDate)
        {
            // This uses the same strictly-after expiry test as CheckTrial; once it is past,
            // options flagged as trial lose the flag and get value 0, non-trial options are
            // untouched, and the state string stays unlimited.
            foreach (Options option in LicOptions.decodedOptionsArray)
            {
                if (option.trial)
                {
                    if (DateTimeInt.DateTimeToInt()[0] > activationDate + trialPeriod)
                    {
                        option.trial = false;
                        option.value = 0;
                    }
                }

            }
        }
    }

    
}
