namespace CSTAHandler
{
    /// Specifies the participation type for 'conference' operations.
    public enum ParticipationType
    {
        /// <summary>
        /// The values 0 to 2 are fixed codes.
        /// </summary>
        silent  = 0,
        active  = 1,
        none    = 2
    }
}
