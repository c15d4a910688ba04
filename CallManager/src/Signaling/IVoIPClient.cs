/*
 * Defines the signaling operations a VoIP client offers: placing, cancelling, answering,
 * rejecting, redirecting and hanging up calls, and shutting down.
 */
using CallManager.Media;
using System;

namespace CallManager.Signaling
{




    public interface IVoIPClient
    {
        string Call(string destination, bool callHeld, Replaces replaces = null);
        void Cancel();
        void Answer(MediaManager mediaManager);
        void Reject();
        void Redirect(string destination);
        void Hangup(string callID);
        void Hangup();
        void Shutdown();
    }
}
