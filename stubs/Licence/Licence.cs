// Stand-in for the licence decoding and rules of LaNet (their formats are not in the repo, so
// they are not available as a package). IT ALWAYS REFUSES: no licence value decodes, no activation record
// decrypts, no rule yields a secret, so no key is valid and none can be made. The program reports
// itself unlicensed. Compiled into LaNet.dll by LaNet/LaNet.csproj.
using System;

namespace LaNet.Settings.Lic
{
    public partial class LicOptions
    {
        /// <summary>
        /// Refuses: no licence value decodes (null), and the option list stays empty.
        /// </summary>
        public static int[] Decode(string licValue)
        {
            decodedOptionsArray = new Options[0];
            return null;
        }
    }

    public static class SetLicense
    {
        /// <summary>
        /// Refuses: no rule yields a secret, so no activation record ever matches (null).
        /// </summary>
        public static string ApplyRule(string licValue, string machineId)
        {
            return null;
        }
    }
}

namespace LaNet.Utilits
{
    public static class EnrDcr
    {
        /// <summary>
        /// Refuses: nothing is encrypted; the result is empty.
        /// </summary>
        public static string EnrResult(string text)
        {
            return string.Empty;
        }

        /// <summary>
        /// Refuses: nothing decrypts; the result is empty.
        /// </summary>
        public static string DcrResult(string text)
        {
            return string.Empty;
        }
    }

    public static class DateTimeInt
    {
        /// <summary>
        /// [0] is today's day number (days since 0001-01-01, local time).
        /// </summary>
        public static int[] DateTimeToInt()
        {
            return new int[] { (int)(DateTime.Now.Date.Ticks / TimeSpan.TicksPerDay) };
        }
    }
}
