namespace CSTAHandler.Event
{
    /// <summary>
    /// Has no members and subscribes to nothing.
    /// </summary>
    class LocationStatus
    {
        public LocationStatus()
        {
            
        }
    }
}
