using System;

namespace CSTAHandler
{
    /// <summary>
    /// Provides access to the arguments of an Error / SocketException event.
    /// </summary>
    public class ErrorArgs : EventArgs
    {
        /// <summary>
        /// Type of the universal failure / Error.
        /// </summary>
        public UniversalFailure ErrorType { get; set; }
        /// <summary>
        /// Error description.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
