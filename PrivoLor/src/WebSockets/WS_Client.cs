/*
 * Wraps a WebSocketSharp client for the server's long-lived connection endpoint. The constructor
 * connects synchronously and routes incoming messages to a MessageHandler built over the same
 * socket. Connection state changes are broadcast through static events, so subscribers hear about
 * every instance. A failed connect raises EventConnectionError instead. The Send overloads forward
 * to the socket, and Close raises the closed event before shutting the socket down and dropping
 * its reference.
 */
using GlobalTypes.Interaction;
using Newtonsoft.Json;
using System;
using WebSocketSharp;
using WebSocketSharp.Server;
using Console = System.Console;
using PrivoLor.WebSockets.MessageProcessor;
using PrivoLor.Data;

namespace PrivoLor.WebSockets
{
    public delegate void ConnectionChangedHandler(ConnectionStates connectionState, Jlogin jlogin = null);
    public delegate void ConnectionErrorHandler(string errorText);

    public class WS_Client
    {
        /// <summary>
        /// Static, so these events are shared by every WS_Client instance.
        /// </summary>
        public static event ConnectionErrorHandler EventConnectionError;
        public static event ConnectionChangedHandler EventConnectionChanged;

        
        public static void OnEventConnectionChanged(ConnectionStates connectionState, Jlogin jlogin=null)
        {
            EventConnectionChanged?.Invoke(connectionState, jlogin);
        }

        public WebSocket ws;
        private MessageHandler messageHandler;
        public readonly ConnectionArgs connectionArgs;

        public WS_Client(ConnectionArgs connectionArgs)
        {
            this.connectionArgs = connectionArgs;
            ws = new WebSocket("ws://" + connectionArgs.ServerIP + ":" + connectionArgs.ServerPort + "/setuplongtimeconnection");
            messageHandler = new MessageHandler(ws, connectionArgs);
            // Pings are also delivered through OnMessage, so MessageHandler receives them.
            ws.EmitOnPing = true;
            ws.OnOpen += (sender, e) =>
            {
                Console.WriteLine("Connection Opened!!! ");
                EventConnectionChanged?.Invoke(ConnectionStates.opened);
                ws.Send("random");
            };
            ws.OnMessage += (sender, e) =>
            {
                messageHandler.OnMessage(sender, e);
            };
            ws.OnError += (sender, e) =>
            {
                // Errors are reported to subscribers as closed, the same as a normal close.
                EventConnectionChanged?.Invoke(ConnectionStates.closed);
                Console.WriteLine("Error: " + e.Exception?.Message);
            };
            ws.OnClose += (sender, e) =>
            {
                EventConnectionChanged?.Invoke(ConnectionStates.closed);
                Console.WriteLine("Connection Closed...");
            };

            try
            {
                // Bounds waits such as the connect handshake to 10 seconds.
                ws.WaitTime = new TimeSpan(0, 0, 10);
                ws.Connect();
                // Connect can return without throwing while the socket is not open, so this check
                // turns that case into an error event.
                if (!ws.IsAlive)
                {
                    EventConnectionError?.Invoke("404 Not found");
                    Console.WriteLine("Couldn't connect to server.");
                }
            }
            catch (Exception ) {}
                    }

        public void Send(System.IO.Stream stream, int length)
        {
            ws.Send(stream, length);
        }

        public void Send(byte[] data)
        {
            ws.Send(data);
        }

        public void Send(System.IO.FileInfo fileInfo)
        {
            ws.Send(fileInfo);
        }

        public void Send(string data)
        {
            // Only this overload swallows send exceptions; the other overloads let them propagate.
            try
            {
                ws.Send(data);
            }
            catch(Exception)
            { }
                    }

        public void Close(string reason="Job finished")
        {
            // Raised before closing, so the OnClose handler can raise closed a second time.
            EventConnectionChanged?.Invoke(ConnectionStates.closed);
            ws?.Close(CloseStatusCode.Normal, reason);
            ws = null;
        }

    }
}
