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
            RegistrationInProgress
        }
        /// <summary>
        /// Register and Unregister are the only two actions offered.
        /// </summary>
        public enum AvailableRegisterAction { Register, Unregister }
        /// <summary>
        /// Transfer flavours for two PBX families; blind and attended apply only to the Asterisk
        /// modes.
        /// </summary>
        public enum TransferMode { AsteriskBlind, AsteriskAttended, Panasonic }
    }
    public delegate void ItemAddedHandler(string[] itemDescriptions);
}
