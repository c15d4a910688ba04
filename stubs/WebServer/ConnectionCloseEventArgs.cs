// Stand-in for the WebSockets.Server web framework (not available as a package): raised once when a web socket connection ends.
using System;

namespace WebSockets.Events
{
    public class ConnectionCloseEventArgs : EventArgs
    {
    }
}
