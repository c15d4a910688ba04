/*
 * Declares shared integer limits and two static settable flags that are read and written
 * process-wide.
 */
namespace GlobalTypes
{
    public class Constants
    {
        public const int CSTA_MISSED_STATUS_COUNT = 10;
        public const int CSTA_NO_ANSWER_COUNT = 15;
        public const int CSTA_CONNECT_ATTEMPTS = 20;
        public const int BUSY_ATTEMPS = 3;
        public const int WRAP_UP_COUNT = 3;
    }

    public class CstaStatus
    {
        /// <summary>
        /// Static, so every reader sees one shared value.
        /// </summary>
        public static bool IsCstaConnected { get; set; }
        public static bool IsCarmonaConnected { get; set; }
    }
}
