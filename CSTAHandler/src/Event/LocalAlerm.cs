namespace CSTAHandler.Event
{
    /// <summary>
    /// Has no members and subscribes to nothing.
    /// </summary>
    internal class LocalAlerm
    {
        public LocalAlerm()
        {
            
        }
    }
}
