/*
 * Starts a WS_Client against a local server and records every message the static MessageHandler
 * raises, so a test can wait for one particular kind of message. The constructor subscribes stored
 * delegates to the static events, and each delegate appends to its own Events collection. Dispose
 * removes those same delegates and closes the client. Because the events are static, an undisposed
 * instance stays subscribed and keeps collecting. Next rescans everything received so far, so a
 * message that arrived before the wait began still matches.
 */
using System;
using System.Collections.Generic;
using GlobalTypes.Interaction;
using PrivoLor.Data;
using PrivoLor.WebSockets;
using PrivoLor.WebSockets.MessageProcessor;

namespace Monitor.Tests
{
    /// <summary>
    /// The Monitor's own client as its connection window starts it (WS_Client with the typed values), with
    /// what its message handler raises collected for the test.
    /// </summary>
    internal sealed class MonitorClient : IDisposable
    {
        /// <summary>
        /// Deadline for each Next call, in milliseconds (10 s).
        /// </summary>
        private const int Timeout = 10000;
        public WS_Client Client { get; private set; }
        public readonly Events<Jlogin> Logins = new Events<Jlogin>();
        public readonly Events<List<GlobalTypes.Queue.Item.QueueItem>> Queues = new Events<List<GlobalTypes.Queue.Item.QueueItem>>();
        public readonly Events<List<GlobalTypes.Queue.Item.QueueItem>> Changes = new Events<List<GlobalTypes.Queue.Item.QueueItem>>();
        public readonly Events<Jinfo> Infos = new Events<Jinfo>();
        public readonly Events<Jrequest> Requests = new Events<Jrequest>();
        public readonly Events<List<GlobalTypes.Queue.Item.QueueItem>> Added = new Events<List<GlobalTypes.Queue.Item.QueueItem>>();
        public readonly Events<JfileIntent> Cached = new Events<JfileIntent>();

        /// <summary>
        /// Kept in fields so Dispose can remove exactly the delegates that were added; the queue
        /// handler is a lambda, which could not be removed by writing it again.
        /// </summary>
        private readonly PrivoLor.WebSockets.MessageProcessor.LoginResultHandler onLogin;
        private readonly QueueTtemsRecieved onQueue;
        private readonly ItemChangesReceivedHandler onChange;
        private readonly InfoElementReceivedHandler onInfo;
        private readonly RequestAcktReceivedHandler onRequest;
        private readonly ItemAddedAcknowledgeHandler onAdded;
        private readonly PrivoLor.WebSockets.MessageProcessor.FileReceivedAcknowledgeHandler onCached;

        public MonitorClient()
        {
            onLogin = Logins.Add;
            // The event's second argument is dropped; only the item list is recorded.
            onQueue = (items, supplement) => Queues.Add(items);
            onChange = Changes.Add;
            onInfo = Infos.Add;
            onRequest = Requests.Add;
            onAdded = Added.Add;
            onCached = Cached.Add;
            MessageHandler.EventLoginResultReceived += onLogin;
            MessageHandler.EventQueueItemsReceived += onQueue;
            MessageHandler.EventItemChangesReceived += onChange;
            MessageHandler.EventInfoElementReceived += onInfo;
            MessageHandler.EventRequestAcknowledgeReceived += onRequest;
            MessageHandler.EventItemAddedAcknowledge += onAdded;
            MessageHandler.EventFileReceivedAcknowledge += onCached;
        }

        /// <summary>
        /// Connects and logs in ("random", then the login the answer asks for); the login result is returned.
        /// </summary>
        public Jlogin Connect(int port, string login, string password)
        {
            // The login result is not returned by the client; it arrives through the login event
            // and is awaited in Logins.
            Client = new WS_Client(new ConnectionArgs { ServerIP = "127.0.0.1", ServerPort = port.ToString(), SelectedLogin = login, Password = password });
            // Matches any login, so it returns the first one recorded since this instance
            // subscribed.
            return Logins.Next(l => true);
        }

        public void Send(Jheader message)
        {
            Client.Send(message.SerializeObjectNoCache());
        }

        public void Dispose()
        {
            // Each handler is removed, because static events would otherwise keep this instance
            // collecting messages meant for later tests.
            MessageHandler.EventLoginResultReceived -= onLogin;
            MessageHandler.EventQueueItemsReceived -= onQueue;
            MessageHandler.EventItemChangesReceived -= onChange;
            MessageHandler.EventInfoElementReceived -= onInfo;
            MessageHandler.EventRequestAcknowledgeReceived -= onRequest;
            MessageHandler.EventItemAddedAcknowledge -= onAdded;
            MessageHandler.EventFileReceivedAcknowledge -= onCached;
            // Client is null if Connect was never called.
            Client?.Close("Job finished");
        }

        internal sealed class Events<T>
        {
            private readonly List<T> received = new List<T>();

            /// <summary>
            /// Runs on whichever thread raises the event.
            /// </summary>
            public void Add(T value)
            {
                lock (received)
                {
                    received.Add(value);
                    // PulseAll wakes every waiting Next so that each one rechecks its own match.
                    System.Threading.Monitor.PulseAll(received);
                }
            }

            /// <summary>
            /// The first received value that matches, waiting for it at most 10 s.
            /// </summary>
            public T Next(Func<T, bool> match)
            {
                // The deadline is fixed before taking the lock, so time spent waiting for the lock
                // also counts.
                DateTime end = DateTime.Now.AddMilliseconds(Timeout);
                lock (received)
                {
                    while (true)
                    {
                        // Values are never removed, so calling Next twice with the same match
                        // returns the same value.
                        foreach (T value in received)
                            if (match(value)) return value;
                        TimeSpan left = end - DateTime.Now;
                        // The count covers all received values, none of which matched.
                        if (left <= TimeSpan.Zero) throw new TimeoutException("not received (" + received.Count + " other messages)");
                        // Wait releases the lock until a pulse or until the time left runs out;
                        // the loop then rescans.
                        System.Threading.Monitor.Wait(received, left);
                    }
                }
            }
        }
    }
}
