/*
 * Declares only enums, two small classes and delegate signatures, with no logic: a two-value
 * authorization result, a web event that wraps its kind and one string argument, and handlers
 * whose parameters carry queue items, file intents, requests or a MuxWebEvent, two of them also
 * the client's endpoint as a string.
 */
using System.Collections.Generic;
using GlobalTypes.Interaction;
using GlobalTypes.Queue.Item;

namespace WebSockets.Server
{
    public enum AuthResult
    {
        accepted,
        rejected
    }

    /// <summary>
    /// Kinds of web events handed to the core.
    /// </summary>
    public enum EvtTypes
    {
        /// <summary>
        /// The only member, and the default value of EvtTypes, since it is 0.
        /// </summary>
        activate
    }

    public class MuxWebEventArgs
    {
        public EvtTypes EventType { get; set; }
        public string EventStringArg { get; set; }
    }

    public class MuxWebEvent
    {
        /// <summary>
        /// A public field with no initializer, so it is null until whoever creates the event sets
        /// it.
        /// </summary>
        public MuxWebEventArgs args;
    }

    public delegate void QueueChangesReceived(Jqueue jqueue, List<QueueItem> items, Jheader jheader, string clientEndpoint);
    public delegate void FileIntentReceivedHandler(JfileIntent jfileIntent);
    public delegate void FileIntentAcknowledgeReceivedHandler(JfileIntent jfileIntent);
    public delegate void FileReceivedAcknowledgeHandler(JfileIntent jfileIntent);
    public delegate void RequestRecievedHandler(Jrequest jrequest);
    public delegate void ForceQueueSendAcknowledgeHandler();
    public delegate void FileDownloadeHandler(JfileIntent jfileIntent, string clientEndpoint);
    public delegate void EvenForCoreFired(MuxWebEvent mwevent);
    public delegate void RestartServiceRequest();
    public delegate void ForceBanHandler();
}
