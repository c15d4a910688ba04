/*
 * Types for running IVR scenarios: callbacks raised when an IvrAction completes or its body
 * starts, enums for an action's exit, inputs, failures, states and functions, the value-lookup
 * methods, phone keys, the gender and case of spoken numbers and the action kinds, and two
 * callbacks that check entered keys for a user id.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;

namespace GlobalTypes
{
    namespace IVR
    {


        public delegate void IvrActionCompleted(IvrAction action);
        public delegate void IvrActionBodyStarted(IvrAction action);

        /// <summary>
        /// Disconnect and ApprovedExit are aliases, so a switch cannot tell Disconnect from Cancel,
        /// and an unset ExitInstructions is Cancel, not NoInstruction.
        /// </summary>
        public enum ExitInstructions { Cancel, CancelConfirmed, CancelCollected, ContinueIVR, IvrTransfer, Menu, NoInstruction,
            Continue = ContinueIVR, Disconnect = Cancel, ApprovedExit = CancelConfirmed }

        public enum InputParameters { CallerID, PIN, CollectedKeys, Datetime }
        public enum FailureCodes { ScnFileNotExists, IncorrectWavFormat, IncorrectScnFileFormat, AWS_KeysNotFound, WavFileNotExists, TTS_IsNotSelectedWhileScenarioUseTTS, NodeLanguageIsNotInVoiceList, VoicesNotSet, NoError}
        public enum IvrActionState { none, sequenceCorrect, sequenceIncorrect, keysCollected, playResult, continueCollecting, ready, error }
        public enum IvrActionFunctions { waitCall, playMessage, waitOneDigit, waitDigitSequence, record, runApplication, transferCall, getDataFromExcel, getDataFromDB }


        public enum Methods { InQueueNumber, DB_Engine, FileSearch, CustomScript, GetPlayPointValue, GetHTTPRequestValue,
            GetInQueueNumberValue = InQueueNumber, GetFileValue = FileSearch }

        /// <summary>
        /// Digit keys carry their own value, so (int)PhoneKey.Seven is 7; Star is 10, Hash 11, A to
        /// D 12 to 15, None 16 and Unknown 17, and KEY_0, KEY_9 and numeric_asterisk reuse Zero,
        /// Nine and Star.
        /// </summary>
        public enum PhoneKey
        { Zero = 0, One = 1, Two = 2, Three = 3, Four = 4, Five = 5, Six = 6, Seven = 7, Eight = 8, Nine = 9, Star = 10, Hash = 11, A = 12, B = 13, C = 14, D = 15, None = 16,
            Unknown = 17, KEY_0 = Zero, KEY_9 = Nine, numeric_asterisk = Star }

        /// <summary>
        /// Grammatical gender of a spoken number: feminine, masculine, neuter.
        /// </summary>
        public enum Males { f, m, n, Female = f, So = f, Male = m, Ma = m, Ro = n, undefined = n }
        public enum TextCase { Nominative, Genitive, Dative, Accusative, Instrumental, Prepositional }

        /// <summary>
        /// Dial, GetVariableValue and Record are only hidden from editor completion; they keep
        /// their numbers (7, 9, 10), still compile, and RecordMessageNow still names Record.
        /// </summary>
        public enum IvrActions { Cancel, CheckSequence, CollectKeys, CheckPIN, CollectKeysTillEndKey, PlayVariable, Continue,[EditorBrowsable(EditorBrowsableState.Never)] Dial, Transfer,
            [EditorBrowsable(EditorBrowsableState.Never)]
            GetVariableValue ,
            [EditorBrowsable(EditorBrowsableState.Never)]
            Record,
            TransferTo, INCOMING, None, PlayText, SendJson, CollectTimeIn, CollectTimeOut, CollectIncomingKey, SendOutCall, SendToAi,
            Stop, ChangeGreeting, Dtmf, Goto, IncrementPaymentCounter, SendIpc, Set, Until,
            COLLECT_KEYS = CollectKeys, CollectDigits = CollectKeys, VALIDATION = CheckPIN, LISTEN_IVR_BACK = CollectKeysTillEndKey,
            RecordMessageNow = Record, VariableMessage = PlayVariable}

        /// <summary>
        /// Both return bool, so with several subscribers, invoking the delegate yields only the
        /// last handler's result.
        /// </summary>
        public delegate bool FileValidationRequestHandler(List<PhoneKey> enteredKeys, string userid);
        public delegate bool DbValidationRequestHandler(List<PhoneKey> enteredKeys, string userid);

    }

}
