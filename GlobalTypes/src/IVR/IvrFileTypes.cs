
/*
 * Holds raw WAV data with its length, and describes a sound file failure by file, branch, step and
 * failure code.
 */
namespace GlobalTypes.IVR
{
    internal class WavData
    {
        public int DataLength { get; set; }
        public byte[] Data { get; set; }
    }
    public class WavFileFailure
    {
        public string FileName { get; set; }
        public string BranchName { get; set; }
        public string StepName { get; set; }
        public FailureCodes FailureCode { get; set; }

        /// <summary>
        /// The text fields start empty rather than null.
        /// </summary>
        public WavFileFailure()
        {
            this.FileName = string.Empty;
            this.BranchName = string.Empty;
            this.StepName = string.Empty;
        }
    }
}
