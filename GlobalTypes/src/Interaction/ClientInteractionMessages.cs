/*
 * Defines the JSON message shapes exchanged with clients, serialized through Newtonsoft.Json.
 * Every message class except the dictionary, file info and voice wrappers derives from Jheader, so
 * each one carries a header and a client id alongside its payload. JsonProperty attributes fix the
 * wire names. Renaming a C# property therefore leaves the JSON unchanged, while changing an
 * attribute string changes the wire format.
 */
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations.Users;
using GlobalTypes.Queue.Item;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GlobalTypes.Interaction
{
    /// <summary>
    /// Wraps a string map under the "ADICTIONARY" key and is used as the RESULT payload of login
    /// and queue messages.
    /// </summary>
    public class Jdictionary
    {
        [JsonProperty("ADICTIONARY")] public Dictionary<string, string> ADICTIONARY { get; set; }
    }

    public class Jfileinfo
    {
        [JsonProperty("FILENAME")] public string FILENAME { get; set; }
        [JsonProperty("LASTWRITE")] public DateTime LASTWRITE { get; set; }
    }

    public class JfileIntent : Jheader
    {
        /// <summary>
        /// Each new instance gets a fresh random ID, and deserializing a message that contains "ID"
        /// overwrites it.
        /// </summary>
        [JsonProperty("ID")] public Guid ID { get; set; } = Guid.NewGuid();
        [JsonProperty("FILENAME")] public string FILENAME { get; set; }
        [JsonProperty("FULLORIGINFILENAME")] public string FULLORIGINFILENAME { get; set; }
        [JsonProperty("FILELENGTH")] public int FILELENGTH { get; set; }
        [JsonProperty("INSTRUCTION")] public Jinstructions INSTRUCTION { get; set; }
        [JsonProperty("ARGUMENTS")] public List<string> ARGUMENTS { get; set; }

        /// <summary>
        /// Although it has no JsonProperty attribute, Newtonsoft still serializes this flag under
        /// its C# name "NotAllowed".
        /// </summary>
        public bool NotAllowed { get; set; } = false;
    }

    public class Jinfo : Jheader
    {
        [JsonProperty("INFO")] public string INFO { get; set; }
        [JsonProperty("INFOVALUE")] public string INFOVALUE { get; set; }
        [JsonProperty("INFOARGS")] public List<string> INFOARGS { get; set; }
        [JsonProperty("INFODICTIONARY")] public Dictionary<string, string> INFODICTIONARY { get; set; }
    }

    public class Jlogin : Jheader
    {
        [JsonProperty("SCHECK")] public string SCHECK { get; set; }

        [JsonProperty("SELECTEDLOGIN")] public string SELECTEDLOGIN { get; set; }

        [JsonProperty("PASSWORD")] public string PASSWORD { get; set; }
        [JsonProperty("CLIENTTYPE")] public string CLIENTTYPE { get; set; }
        /// <summary>
        /// The JSON name is "ENDPOINT" whatever the property is called.
        /// </summary>
        [JsonProperty("ENDPOINT")] public string ENDPOIINT { get; set; }

        [JsonProperty("USER")] public User USER { get; set; }

        [JsonProperty("ARGLIST")] public List<string> ARGLIST { get; set; }

        [JsonProperty("SERVER_SETTINGS")] public Settings SERVER_SETTINGS { get; set; }

        [JsonProperty("SCNLIST")] public List<string> SCNLIST { get; set; }

        [JsonProperty("SOUNDSLIST")] public List<string> SOUNDSLIST { get; set; }

        [JsonProperty("RESULT")] public Jdictionary RESULT { get; set; }

        [JsonProperty("SOUND_FILEINFO_LIST")] public List<Jfileinfo> SOUND_FILEINFO_LIST { get; set; }

        [JsonProperty("NOT_SENT_REPORTS")] public List<string> NOT_SENT_REPORTS { get; set; }

        /// <summary>
        /// The lists start empty, so a newly built login never holds null lists, and with
        /// Newtonsoft's default handling, deserialized items are added into these existing lists.
        /// USER, SERVER_SETTINGS and RESULT stay null until set.
        /// </summary>
        public Jlogin()
        {
            this.SCNLIST = new List<string>();
            this.SOUNDSLIST = new List<string>();
            this.NOT_SENT_REPORTS = new List<string>();
            this.ARGLIST = new List<string>();
            this.SOUND_FILEINFO_LIST = new List<Jfileinfo>();
        }
    }

    /// <summary>
    /// Queue message that pairs a file name with its queue items and a result map.
    /// </summary>
    public class Jqueue : Jheader
    {
        [JsonProperty("FILE")] public string FILE { get; set; }
        [JsonProperty("ITEMS")] public List<QueueItem> ITEMS { get; set; }
        [JsonProperty("RESULT")] public Jdictionary RESULT { get; set; }
    }

    public class Jrequest : Jheader
    {
        [JsonProperty("REQUEST")] public string REQUEST { get; set; }
        [JsonProperty("REQUESTOBJECT")] public string REQUESTOBJECT { get; set; }
        [JsonProperty("REQUESTARGS")] public List<string> REQUESTARGS { get; set; }
        [JsonProperty("REQUEST_NOTE")] public string REQUEST_NOTE { get; set; }
    }

    /// <summary>
    /// Update message that carries an instruction together with user, queue item and argument
    /// lists. None of these lists are pre-created, so a list absent from the JSON stays null.
    /// </summary>
    public class Jupdate : Jheader
    {
        [JsonProperty("UPDATE_INSTRUCTION")] public Jinstructions UPDATE_INSTRUCTION { get; set; }
        [JsonProperty("USERS")] public List<User> USERS { get; set; }
        [JsonProperty("ITEMS")] public List<QueueItem> ITEMS { get; set; }
        [JsonProperty("ARGUMENTS")] public List<string> ARGUMENTS { get; set; }
    }

    public class JVoicesDictionary
    {
        [JsonProperty("JVOICEDICTIONARY")] public LaNet.ExtendedTypes.DictionaryX<string, TTS.VoiceProperties> JVOICEDICTIONARY { get; set; }
    }
}
