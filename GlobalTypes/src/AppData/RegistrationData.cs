using GlobalTypes.Log;
using System;
using System.Collections.Generic;

namespace GlobalTypes.AppData
{
    /// <summary>
    /// Process-wide run data: how the program was started, logging switches, licence and PBX
    /// state, and flags that the shared types read to decide whether to raise change notices.
    /// </summary>
    public static class RegistrationData
    {
        public static int LogLevel { get; set; }
        public static List<LogCategory> LogCategories { get; set; } = new List<LogCategory>();
        /// <summary>
        /// While set, the queue item classes do not raise PropertyChanged.
        /// </summary>
        public static bool BlockPropertChangedPropagation { get; set; }
        public static bool IsServerSide { get; set; }
        public static bool IsService { get; set; }
        public static bool ConvertSoundByFfmpeg { get; set; }
        /// <summary>
        /// Puts back the leading 0 of phone numbers that a spreadsheet dropped.
        /// </summary>
        public static bool RestoreZero { get; set; }
        public static bool LicenseFound { get; set; }
        public static bool OutToTcp { get; set; }
        public static bool P_Chk { get; set; }
        public static string CstaReady { get; set; }
        public static string startArg0 { get; set; }
        public static string startArg1 { get; set; }
        /// <summary>
        /// Time of this machine less the time of the PBX (or integration server).
        /// </summary>
        public static TimeSpan timeDelta { get; set; }
        /// <summary>
        /// SIP response codes that mean the callee is busy (486 Busy Here, 600 Busy Everywhere).
        /// </summary>
        public static List<int> BusyResponseCodes { get; set; } = new List<int>() { 486, 600 };
        public static int CallManagersInAnsweredState { get; set; }

        /// <summary>
        /// Texts of the Q.850 causes and SIP states per language, keyed by code; filled at start-up.
        /// </summary>
        public static class CallReasons
        {
            public static Dictionary<int, string> enCauses = new Dictionary<int, string>();
            public static Dictionary<int, string> ruCauses = new Dictionary<int, string>();
            public static Dictionary<int, string> roCauses = new Dictionary<int, string>();
            public static Dictionary<int, string> enSipStates = new Dictionary<int, string>();
            public static Dictionary<int, string> ruSipStates = new Dictionary<int, string>();
            public static Dictionary<int, string> roSipStates = new Dictionary<int, string>();
        }
    }
}
