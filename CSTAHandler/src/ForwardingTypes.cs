namespace CSTAHandler
{
    /// Describes the type of forwarding for which the forwarding destination is applicable. 
    public enum ForwardingTypes
    {
        /// <summary>
        /// The values are not contiguous. Codes 9 and 12 are unused, and each kind has an internal
        /// and external variant with consecutive values, for example busy uses 3 and 4.
        /// </summary>
        forwardBusyInt      = 3,
        forwardBusyExt      = 4,
        forwardNoAnsInt     = 5,
        forwardNoAnsExt     = 6,
        forwardImmInt       = 7,
        forwardImmExt       = 8,
        forwardDNDInt       = 10,
        forwardDNDExt       = 11,
        forwardBusyNoAnswerInt= 13,
        forwardBusyNoAnswerExt= 14
    }
}
