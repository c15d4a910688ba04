/*
 * SIP registration states, the register actions and the transfer modes, each with alias names that
 * share the number of the member they point to, plus a callback taking an array of item
 * descriptions.
 */
namespace GlobalTypes.Configurations
{
    namespace SIP
    {
        public enum RegisterStates
        {
            RegistrationRemoved,
            Registered,
            RegistrationFailed,
            RegistrationTemporaryFailed,
            RegistrationInProgress,
            Idle, Offline, UNDEFINED,
            /// <summary>
            /// UNREGISTERED shares zero with RegistrationRemoved, so an unset RegisterStates reads
            /// as removed, not Idle or UNDEFINED.
            /// </summary>
            REGISTERED = Registered, UNREGISTERED = RegistrationRemoved,
            RegisterFailed = RegistrationFailed, FAILED = RegistrationFailed,
            RegisterFaildTemporariry = RegistrationTemporaryFailed,
            IN_PROGRESS = RegistrationInProgress, INPROCCESS = RegistrationInProgress
        }
        public enum AvailableRegisterAction { Register, Unregister, REGISTER = Register }
        public enum TransferMode { AsteriskBlind, AsteriskAttended, Panasonic,
            BlindXfr = AsteriskBlind, AttendedXfr = AsteriskAttended, HoldForPanasonicTransfer = Panasonic }
    }
    public delegate void ItemAddedHandler(string[] itemDescriptions);
}
