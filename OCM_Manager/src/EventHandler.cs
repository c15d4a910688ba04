/*
 * Declares a callback type for events that carry extended event arguments.
 */
using LaNet.Utilits;

namespace OCM_Manager
{
    public delegate void EventHandler(object sender, ExtendedEventArgs e);
}
