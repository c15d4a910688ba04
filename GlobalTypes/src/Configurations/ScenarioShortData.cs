namespace GlobalTypes.Configurations
{
    /// <summary>
    /// The result of checking one scenario, kept so later rows of a queue file that use the same
    /// scenario need not check it again.
    /// </summary>
    public class ScenarioShortData
    {
        public string ScenarioErrorTooltip { get; set; }
        public string ConfirmationButtons { get; set; }
        public string PercentsToListen { get; set; }
        public int ErrorCode { get; set; }
    }
}
