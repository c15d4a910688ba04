using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GlobalTypes.Interaction;
using PrivoLor.Data;
using PrivoLor.WebSockets;
using PrivoLor.WebSockets.MessageProcessor;
using Xunit;

// The Monitor's message handler and SyroNix's core raise static events, so these tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Monitor.Tests
{
    /// <summary>
    /// SyroNix built past the licence check, with its web server started as the service starts it, on a free
    /// port of 127.0.0.1. The test output folder is the service's folder (settings.xml, ocmusers.xml).
    /// </summary>
    internal sealed class Server : IDisposable
    {
        public SyroNix.Core Core { get; }
        public int Port { get; }

        static Server()
        {
            // A program's folder name ends with a separator, and the web code adds names straight to it.
            AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain)
                .GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(AppDomain.CurrentDomain);
            if (!setup.ApplicationBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                setup.ApplicationBase += Path.DirectorySeparatorChar;
        }

        public Server()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Core = new SyroNix.Core("", true, false);
            SyroNix.Starter.xCore = Core;
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Core.settings.WS_IPaddress = "127.0.0.1";
            Core.settings.Port = Port;
            typeof(SyroNix.Core).GetMethod("StartWebServer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Core, null);
        }

        public void Dispose()
        {
            SyroNix.Starter.xCore = null;
            Core.Dispose();
        }
    }

    /// <summary>
    /// The Monitor's own client as its connection window starts it (WS_Client with the typed values), with
    /// what its message handler raises collected for the test.
    /// </summary>
    internal sealed class MonitorClient : IDisposable
    {
        private const int Timeout = 10000;
        public WS_Client Client { get; private set; }
        public readonly Events<Jlogin> Logins = new Events<Jlogin>();
        public readonly Events<List<GlobalTypes.Queue.Item.QueueItem>> Queues = new Events<List<GlobalTypes.Queue.Item.QueueItem>>();
        public readonly Events<List<GlobalTypes.Queue.Item.QueueItem>> Changes = new Events<List<GlobalTypes.Queue.Item.QueueItem>>();
        public readonly Events<Jinfo> Infos = new Events<Jinfo>();
        public readonly Events<Jrequest> Requests = new Events<Jrequest>();

        private readonly PrivoLor.WebSockets.MessageProcessor.LoginResultHandler onLogin;
        private readonly QueueTtemsRecieved onQueue;
        private readonly ItemChangesReceivedHandler onChange;
        private readonly InfoElementReceivedHandler onInfo;
        private readonly RequestAcktReceivedHandler onRequest;

        public MonitorClient()
        {
            onLogin = Logins.Add;
            onQueue = (items, supplement) => Queues.Add(items);
            onChange = Changes.Add;
            onInfo = Infos.Add;
            onRequest = Requests.Add;
            MessageHandler.EventLoginResultReceived += onLogin;
            MessageHandler.EventQueueItemsReceived += onQueue;
            MessageHandler.EventItemChangesReceived += onChange;
            MessageHandler.EventInfoElementReceived += onInfo;
            MessageHandler.EventRequestAcknowledgeReceived += onRequest;
        }

        /// <summary>
        /// Connects and logs in ("random", then the login the answer asks for); the login result is returned.
        /// </summary>
        public Jlogin Connect(int port, string login, string password)
        {
            Client = new WS_Client(new ConnectionArgs { ServerIP = "127.0.0.1", ServerPort = port.ToString(), SelectedLogin = login, Password = password });
            return Logins.Next(l => true);
        }

        public void Send(Jheader message)
        {
            Client.Send(message.SerializeObjectNoCache());
        }

        public void Dispose()
        {
            MessageHandler.EventLoginResultReceived -= onLogin;
            MessageHandler.EventQueueItemsReceived -= onQueue;
            MessageHandler.EventItemChangesReceived -= onChange;
            MessageHandler.EventInfoElementReceived -= onInfo;
            MessageHandler.EventRequestAcknowledgeReceived -= onRequest;
            Client?.Close("Job finished");
        }

        internal sealed class Events<T>
        {
            private readonly List<T> received = new List<T>();

            public void Add(T value)
            {
                lock (received)
                {
                    received.Add(value);
                    System.Threading.Monitor.PulseAll(received);
                }
            }

            /// <summary>
            /// The first received value that matches, waiting for it at most 10 s.
            /// </summary>
            public T Next(Func<T, bool> match)
            {
                DateTime end = DateTime.Now.AddMilliseconds(Timeout);
                lock (received)
                {
                    while (true)
                    {
                        foreach (T value in received)
                            if (match(value)) return value;
                        TimeSpan left = end - DateTime.Now;
                        if (left <= TimeSpan.Zero) throw new TimeoutException("not received (" + received.Count + " other messages)");
                        System.Threading.Monitor.Wait(received, left);
                    }
                }
            }
        }
    }
}
