using CallManager.Media;
using System;

namespace CallManager.Signaling
{
    /// <summary>
    /// Raised with the account Id once the client is initialized.
    /// </summary>
    public delegate void SipClientInitialized(Guid accountId);
    /// <summary>
    /// Gives the unique Id assigned to a call.
    /// </summary>
    public delegate void UniqueIDAvailableHandler(string uniqueID);
    /// <summary>
    /// This event fires when the call on hold
    /// Pass unique call id for filter
    /// </summary>
    public delegate void HoldConfirmed(string callID);
    /// <summary>
    /// This event fires when while connect call REFER method present for call certain call abonent
    /// Pass unique call id for filter
    /// </summary>
    public delegate void NotifyOnRefer(string callID);




    /// <summary>
    /// Signalling operations that a VoIP client must provide for the call manager.
    /// </summary>
    public interface IVoIPClient
    {
        /// <summary>
        /// Returns a string for the started call; replaces is optional and defaults to null.
        /// </summary>
        string Call(string destination, bool callHeld, Replaces replaces = null);
        void Cancel();
        /// <summary>
        /// Answering takes the media manager that will carry the call audio.
        /// </summary>
        void Answer(MediaManager mediaManager);
        void Reject();
        void Redirect(string destination);
        /// <summary>
        /// One overload ends a given call by Id, the other takes no Id.
        /// </summary>
        void Hangup(string callID);
        void Hangup();
        void Shutdown();
    }
}
