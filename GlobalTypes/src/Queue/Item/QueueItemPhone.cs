namespace GlobalTypes.Queue.Item
{
    /// <summary>
    /// One phone number of a queue item, with the attempts made on it and whether it is the one
    /// being dialled.
    /// </summary>
    public class QueueItemPhone
    {
        public string Phone { get; set; }
        public int Attempts { get; set; }
        public bool IsCurrent { get; set; }
    }
}
