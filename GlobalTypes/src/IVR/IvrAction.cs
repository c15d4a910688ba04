/*
 * Describes one step of an IVR call flow: the action type, the key sequence and end key it
 * expects, where to go next, transfer and wait limits, and the settings for fetching a variable.
 * Persisted settings are XML-serialized, while members marked XmlIgnore hold per-call runtime
 * state such as collected keys, message text and an audio MemoryStream. The full constructor
 * copies its arguments and then builds the default input-parameter and method lists. Close,
 * Dispose and the finalizer all end in the same cleanup, which closes the variable's stream.
 */
using GlobalTypes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace GlobalTypes.IVR
{
    [Serializable]
    public class IvrAction : IDisposable
    {
        /// <summary>
        /// Runtime state only; XmlIgnore leaves it out of saved flows, so it is default after
        /// deserialization.
        /// </summary>
        [XmlIgnore]
        public IvrActionState actionState;
        public List<PhoneKey> actionKeySequence { get; set; }
        public bool IsMaximumCallsBeforeQueueUsed { get; set; }
        public int MaximumTransferAttempts { get; set; }
        public int MaximumNimerOfCollectedKeys { get; set; }
        public bool HasToSaveToLocalVariable { get; set; }
        public PhoneKey sequenceEndKey { get; set; }
        public IvrActions actionType { get; set; }

        /// <summary>
        /// Getter-only, so XmlSerializer skips it; it gives the enum name of actionType for
        /// display.
        /// </summary>
        public String actionTypeHuman
        {
            get
            {
                return actionType.ToString();
            }
        }
        public ExitPointer exitPointer { get; set; }
        public List<InputParameter> GetVariableInputParams { get; set; }
        public List<Method> GetVariableMethods { get; set; }
        public int TransferAttempts { get; set; }
        public bool IsTransferSuccessful { get; set; }
        [XmlIgnore]
        public string messFileName { get; set; }
        [XmlIgnore]
        public string messTtsText { get; set; }
        public string ActionVariable { get; set; }
        [XmlIgnore]
        public string ActionVariableValue { get; set; }
        public bool UseTts { get; set; }
        public int ActionWaitTime { get; set; }
        public Males VariableMale { get; set; }
        [XmlIgnore]
        public bool IsVariablePlayed { get; set; }
        [XmlIgnore]
        public MemoryStream VariableMemoryStream {get;set;}
        [XmlIgnore]
        public List<PhoneKey> ActionCollectedKeys { get; set; }


        /// <summary>
        /// XmlSerializer needs this; it leaves the lists null unless the XML supplies them or the
        /// Set methods are called.
        /// </summary>
        public IvrAction()
        {
        }

        /// <summary>
        /// Defaults are a Hash end key, a 5000 wait time, 10 keys at most and Males.m.
        /// </summary>
        public IvrAction(String messFileName, List<PhoneKey> actionKeySequence, IvrActions actionType, ExitPointer exitPointer, PhoneKey sequenceEndKey = PhoneKey.Hash, IvrNodeBase ownerNode = null, String actionVariable = "", int actionWaitTime = 5000, int maxkeys = 10, bool useTts = false, Males variableMale = Males.m, int tranferAttemps = 2)
        {
            this.actionKeySequence = actionKeySequence;
            this.messFileName = messFileName;
            this.actionType = actionType;
            this.exitPointer = exitPointer;
            this.sequenceEndKey = sequenceEndKey;
            this.ActionVariable = actionVariable;
            this.MaximumNimerOfCollectedKeys = maxkeys;
            this.MaximumTransferAttempts = 1;
            this.ActionWaitTime = actionWaitTime;            
            messFileName = String.Empty;
            messTtsText = String.Empty;
            UseTts = useTts;
            TransferAttempts = tranferAttemps;
            IsVariablePlayed = false;
            this.VariableMale = variableMale;
            this.HasToSaveToLocalVariable = false;
            this.IsTransferSuccessful = false;
            // Both calls replace any existing lists with fresh defaults, so the order between them
            // does not matter.
            SetInputParameters();
            SetGetVariableMethods();
        }


        /// <summary>
        /// Builds four parameters, each unselected; the Datetime entry holds the time of this call,
        /// not the time the action later runs.
        /// </summary>
        public void SetInputParameters()
        {
            GetVariableInputParams = new List<InputParameter>(4) {
            new InputParameter(){Name = InputParameters.CallerID, IsSelected=false},
            new InputParameter(){Name = InputParameters.CollectedKeys, CollectedKeys= new List<PhoneKey>(), IsSelected=false},
            new InputParameter(){Name = InputParameters.PIN, CollectedKeys= new List<PhoneKey>(), IsSelected = false},
            new InputParameter(){ Name = InputParameters.Datetime, Datetime = DateTime.Now, IsSelected=false}
            };
        }

        /// <summary>
        /// Returns the same list it stores, so changes made through the returned list also change
        /// GetVariableMethods.
        /// </summary>
        public List<Method> SetGetVariableMethods()
        {
            GetVariableMethods = new List<Method>(4) {
            new Method() { MethodID= Methods.InQueueNumber, Name = "In Queue Number" },
            new Method() { MethodID = Methods.DB_Engine, Name ="DB Engine" },
            new Method() { MethodID = Methods.FileSearch, Name = "Search In File"},
            new Method() { MethodID = Methods.CustomScript, Name = "Custom Script"}
            };
            return GetVariableMethods;
        }

        /// <summary>
        /// Puts a dot after each key's enum name, so [Hash, Hash] gives "Hash.Hash." and an empty
        /// list gives an empty string.
        /// </summary>
        public static string KeyListToString(List<PhoneKey> collectedKeys)
        {
            string ret = string.Empty;
            foreach (var key in collectedKeys)
            {
                ret += key.ToString() + ".";
            }
            return ret;
        }

        public void Close()
        {
            this.Dispose();
        }

        /// <summary>
        /// Only the stream needs releasing; the other members are plain values and lists.
        /// </summary>
        public void Dispose()
        {
            if (VariableMemoryStream != null)
            {
                VariableMemoryStream.Close();
            }

        }

        /// <summary>
        /// Runs the same cleanup if the object is collected without Close or Dispose being called.
        /// </summary>
        ~IvrAction()
        {
            this.Dispose();
        }
    }
}
