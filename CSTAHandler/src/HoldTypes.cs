namespace CSTAHandler
{
    /// Specifies the type of hold for a held call.
    public enum HoldTypes
    {
        /// <summary>
        /// The values start at 1; 0 is not defined.
        /// </summary>
        consultation    = 1,
        normal          = 2,
        exclusive       = 3
    }
}
