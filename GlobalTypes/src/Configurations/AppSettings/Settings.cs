/*
 * Holds the application's configuration, with defaults assigned in the constructor and values
 * persisted as XML by XmlSerializer. XmlSerializer calls the parameterless constructor before
 * reading, so any element missing from a file keeps its default here. Members marked XmlIgnore
 * always keep their constructor or field value after loading. Setters raise nothing:
 * PropertyChanged fires only when NotifyPropertyChanged is called.
 */
using System.ComponentModel;

using GlobalTypes.TTS;
using LaNet.ExtendedTypes;
using System.Xml.Serialization;

namespace GlobalTypes.Configurations.AppSettings
{
    public class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults cover network endpoints, the two database connections, dialing limits, report
        /// and record folders and the RTP base port. Properties not assigned here start at their
        /// type default, such as LogLevel 0 and every Use flag false.
        /// </summary>
        public Settings()
        {
            MyIP = "127.0.0.1";
            SIP_IP = string.Empty;
            SrvIP = "127.0.0.1";
            LocalBridgePart = "192.168.0.";
            SrvPort = 12001;
            AwsLangVoice = new DictionaryX<string, VoiceProperties>();
            WinLangVoice = new DictionaryX<string, VoiceProperties>();
            GoogleLangVoice = new DictionaryX<string, VoiceProperties>();
            WS_IPaddress = "127.0.0.1";
            Port = 8022;
            locale = "en";
            DefaultRingTime = 25;
            DefaultPauseTime = 30;
            DefaultTries = 3;
            StartOnDownload = true;
            FullLogFile = "Reports";
            RecordsPath = "Records";
            CsvDelimiter = ',';
            MS_IP = "192.168.0.1";
            MS_Port = 1234;
            MS_Login = "mssql";
            MS_Psw = "password";
            MS_Auth = "Windows Aunthentication";
            MS_BaseName = "ocm";
            MS_TableName = "ocm_input";

            PG_IP = "192.168.0.1";
            PG_Port = 5432;
            PG_Login = "postgres";
            PG_Psw = "password";
            PG_BaseName = "ocm";
            PG_TableName = "ocm_input";

            IsScenarioHasToBeCreated = true;
            UpdateInterval = 10;
            AlwaysCreateExcelReport = true;
            IsDebugOn = false;
            CstaStatusTickTime = 120000;
            RecordSessionInProgress = false;
            ConvertSoundByFfmpeg = true;
            FirstFastestService = true;
            RtpStartPort = 40000;
        }
        public string AppVersion { get; set; }=  "SyroNix_v1.0";

        public string MyIP { get; set; }
        public string SIP_IP { get; set; }
        public string SrvIP { get; set; }
        public int SrvPort { get; set; }
        /// <summary>
        /// Defaults to false, so IsPbxUsed reads true until this is set.
        /// </summary>
        public bool IsBralerioUsed { get; set; }
        /// <summary>
        /// This is read-only, so XmlSerializer skips it. It is always the inverse of IsBralerioUsed.
        /// </summary>
        public bool IsPbxUsed { get { return !this.IsBralerioUsed; } }
        /// <summary>
        /// Carmona is the other name of the Bralerio integration.
        /// </summary>
        [XmlIgnore]
        public bool IsCarmonaUsed { get { return IsBralerioUsed; } set { IsBralerioUsed = value; } }

        public string LocalBridgePart { get; set; }
        public int LogLevel { get; set; }
        public string FullLogFile { get; set; }
        public string RecordsPath { get; set; }

        public bool UseAwsTTS { get; set; }
        public bool UseGoogleTTS { get; set; }
        public bool UseWinTTS { get; set; }
        public string Akey { get; set; }
        public string Skey { get; set; }
        public string GoogleAkey { get; set; }
        public string GoogleSkey { get; set; }


        /// <summary>
        /// One voice map per text-to-speech provider, keyed by string; each starts empty.
        /// </summary>
        public DictionaryX<string, VoiceProperties> AwsLangVoice { get; set; }
        public DictionaryX<string, VoiceProperties> WinLangVoice { get; set; }
        public DictionaryX<string, VoiceProperties> GoogleLangVoice { get; set; }

        public bool UseDB { get; set; }
        public bool UseMS_DB { get; set; }
        public string PG_IP { get; set; }
        public int PG_Port { get; set; }
        public string PG_Login { get; set; }
        public string PG_Psw { get; set; }
        public string PG_BaseName { get; set; }
        public string PG_TableName { get; set; }
        public string MS_IP { get; set; }
        public int MS_Port { get; set; }
        public string MS_Login { get; set; }
        public string MS_Psw { get; set; }
        public string MS_Auth { get; set; }
        public string MS_BaseName { get; set; }
        public string MS_TableName { get; set; }

        public double UpdateInterval { get; set; }

        public string CertificateFile { get; set; }
        public string CertificatePassword { get; set; }

        public string WS_IPaddress { get; set; }
        public int    Port { get; set; }
        //operator locale
        public string locale { get; set; }
        public int DefaultRingTime { get; set; }
        public int DefaultPauseTime { get; set; }
        public int DefaultTries { get; set; }
        /// <summary>
        /// These public fields carry XmlIgnore, so they are never written to the file and start at
        /// -1 on every load.
        /// </summary>
        [XmlIgnore]
        public int ocm = -1;
        [XmlIgnore]
        public int ocmcsta = -1;
        [XmlIgnore]
        public int ocmGws = -1;
        public bool StartOnDownload { get; set; }
        
        public bool IsDebugOn { get; set; }
        /// <summary>
        /// Alias for IsDebugOn, ignored by XML so the value is stored only once.
        /// </summary>
        [XmlIgnore]
        public bool DetailedLog { get { return IsDebugOn; } set { IsDebugOn = value; } }
        public char CsvDelimiter { get; set; }
        public bool AlwaysCreateExcelReport { get; set; }

        public int CstaStatusTickTime { get; set; }
        public bool RestoreZero { get; set; }
        public bool RecordSessionInProgress { get; set; }
        public bool ConvertSoundByFfmpeg { get; set; }
        public bool FirstFastestService { get; set; }
        public int Strategy { get; set; }

        /// <summary>
        /// String view of RtpStartPort: text that parses replaces the port, so "41000" gives 41000,
        /// while "abc" or an empty string leaves it as before. Both this and RtpStartPort have
        /// public getters and setters, so XmlSerializer writes the port twice.
        /// </summary>
        public string RtpStartPortStr
        {
            get { return RtpStartPort.ToString(); }

            set
            {
                int port = RtpStartPort;
                if (int.TryParse(value,out port))
                {
                    RtpStartPort = port;
                }
            }
        }

        public int RtpStartPort { get; set; }

        /// <summary>
        /// Not persisted, so every loaded Settings starts true from the constructor.
        /// </summary>
        [XmlIgnore]
        public bool IsScenarioHasToBeCreated { get; set; }
        [XmlIgnore]
        public int usedCallManagers { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Must be called explicitly after changes. With no argument, the event carries the name
        /// settings rather than a property name.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName = "settings")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
