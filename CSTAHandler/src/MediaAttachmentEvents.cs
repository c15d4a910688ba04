/*
 * Internal codes for media attached (0) and media detached (1) events.
 */
namespace CSTAHandler
{
    internal enum MediaAttachmentEvents
    {
        mediaAttached    = 0,
        mediaDetached    = 1
    }
}
