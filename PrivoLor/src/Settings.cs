/*
 * Holds the UI and connection settings that App loads from and saves to settings.xml. RestoreZero
 * and ConvertSoundByFfmpeg also write the static RegistrationData flags, so assigning them changes
 * global state.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace PrivoLor
{
    public class Settings
    {
        //UI
        public string locale { get; set; }
        public List<string> loginsList { get; set; }
        public string lastLogin { get; set; }
        public string lastIp { get; set; }
        public int lastPort { get; set; }
        public List<string> validIPs { get; set; }
        public List<int> validPorts { get; set; }
        public bool useLastLogin { get; set; }
        public string lastPsw { get; set; }
        private bool restoreZero;
        public bool RestoreZero
        {
            get
            {
                return restoreZero;
            }
            set
            {
                restoreZero = value;
                GlobalTypes.AppData.RegistrationData.RestoreZero = value;
            }
        }

        public bool ConvertSoundByFfmpeg
        {
            get
            {
                // There is no backing field: the value lives only in RegistrationData, so reading
                // it reports whatever the global flag holds at that moment.
                return GlobalTypes.AppData.RegistrationData.ConvertSoundByFfmpeg;
            }
            set
            {
                GlobalTypes.AppData.RegistrationData.ConvertSoundByFfmpeg = value;
            }
        }

        public int Strategy { get; set; }


        public string Hot1 { get; set; }
        public string Hot2 { get; set; }
        public string Hot3 { get; set; }

        public string svrIP = "192.168.1.4";
        public string svrPort = "8022";
        /// <summary>
        /// Every new instance sets both global RegistrationData flags to true through the property
        /// setters, before any loaded values are assigned.
        /// </summary>
        public Settings()
        {
            locale = "en";
            loginsList = new List<string>();
            validIPs = new List<string>();
            validPorts = new List<int>();
            useLastLogin = false;
            RestoreZero = true;
            ConvertSoundByFfmpeg = true;
            Hot1 = Hot2 = Hot3 = string.Empty;
        }
    }
}
