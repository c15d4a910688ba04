/*
 * Holds the progress and status of one queue run: its names, identifier, timing, item counts split
 * into successful, unsuccessful and not started, and its state. The constructor sets all three
 * times to one fixed default instead of DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

namespace GlobalTypes.Queue.Queue
{
    public class QueueData
    {
        public string QueueName { get; set; }
        public string RunningQueueName { get; set; }
        public Guid QueueID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime RestartTime { get; set; }
        public int ItemsQty { get; set; }
        public int Successful { get; set; }
        public int Unsuccessful { get; set; }
        public int NotStarted { get; set; }
        public int NrOfUsedCallManagers { get; set; }
        public QueueStates State { get; set; }
        public string UserActionString { get; set; }
        /// <summary>
        /// State starts at idle, the call-manager count at zero and the user action text empty
        /// rather than null.
        /// </summary>
        public QueueData()
        {
            StartTime = new DateTime(2000, 1, 1, 0, 0, 0);
            EndTime = new DateTime(2000, 1, 1, 0, 0, 0);

            RestartTime = new DateTime(2000, 1, 1, 0, 0, 0);
            UserActionString = string.Empty;
            State = QueueStates.idle;
            NrOfUsedCallManagers = 0;
        }
    }
}
