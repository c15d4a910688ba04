using System.Collections.Generic;

namespace LaNet.Settings.Lic
{
    /// <summary>
    /// Names of the licensed server types and trial periods with their numbers in a licence.
    /// The constructor fills the two tables.
    /// </summary>
    public class Ltypes
    {
        public static Dictionary<string, int> serverTypes = new Dictionary<string, int>();
        public static Dictionary<string, int> trialPeriods = new Dictionary<string, int>();

        public Ltypes()
        {
            lock (serverTypes)
            {
                serverTypes["SyroNix"] = 1;
            }
            lock (trialPeriods)
            {
                trialPeriods["Unlimited"] = 0;
                trialPeriods["Trial 14 days"] = 1;
                trialPeriods["Trial 30 days"] = 2;
                trialPeriods["Trial 60 days"] = 3;
                trialPeriods["Unlimited. Some options trial 14 days"] = 4;
                trialPeriods["Unlimited. Some options trial 30 days"] = 5;
                trialPeriods["Unlimited. Some options trial 60 days"] = 6;
            }
        }
    }
}
