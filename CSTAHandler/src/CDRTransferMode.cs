namespace CSTAHandler
{
    /// The supported call detail information transfer mode, i.e, call information transfer 
    /// procedure (call information transfer at the end of call or feature operation, transfer on 
    /// request, or transfer when a threshold has been reached). 
    /// 
    /// Specific values are: 
    ///     transferAtEndOfCall         (0):    Transfer at the end of the call or feature operation 
    ///     transferOnRequest           (1):    Information is transferred on request 
    ///     transferOnThresholdReached  (2):    Information is transferred when a threshold 
    ///                                         has been reached 
    public enum CDRTransferMode
    {
        /// <summary>
        /// The values 0 to 2 match the codes listed in the summary above.
        /// </summary>
        transferAtEndOfCall = 0,
        transferOnRequest = 1,
        transferOnThresholdReached = 2
    }
}
