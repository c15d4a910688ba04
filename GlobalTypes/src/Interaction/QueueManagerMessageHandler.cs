namespace GlobalTypes.Interaction
{
    /// <summary>
    /// A message of the queue manager for the web clients.
    /// </summary>
    public delegate void QueueManagerMessageHandler(Jinfo jinfo);
}
