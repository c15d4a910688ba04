/*
 * Event-style handler signature taking a sender and an ErrorArgs argument.
 */
namespace CSTAHandler
{
    public delegate void ErrorHandler(object sender, ErrorArgs Args);
}
