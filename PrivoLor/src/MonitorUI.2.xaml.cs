/*
 * Declares the delegate types behind the monitor's events for queue item changes,
 * acknowledgements, files, info, pings, language and IVR node edits, plus a login result delegate
 * and a few enums.
 */
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.Interaction;
using GlobalTypes.IVR;
using GlobalTypes.Queue;
using GlobalTypes.Queue.Item;
using LaNet.ExtendedTypes;
using LaNet.Utilits;
using Newtonsoft.Json;
using PrivoLor.Helpers;
using PrivoLor.WebSockets;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Reflection.Emit;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using WebSocketSharp;

namespace PrivoLor
{
    /// <summary>
    /// Because it is declared in namespace PrivoLor, this delegate wins over System.EventHandler
    /// for code inside PrivoLor: names in the enclosing namespace are found before those brought in
    /// by using.
    /// </summary>
    public delegate void EventHandler(object sender, ExtendedEventArgs e);
    public delegate void ItemChangesReceivedHandler(List<QueueItem> queueItems);
    /// <summary>
    /// The default of null lets an invoker leave out supplement.
    /// </summary>
    public delegate void QueueTtemsRecieved(List<QueueItem> queueItems, object supplement = null);
    public delegate void ItemDeletedAcknowledgeHandler(List<QueueItem> queueItems);
    public delegate void ItemAddedAcknowledgeHandler(List<QueueItem> queueItems);
    public delegate void FileReceivedAcknowledgeHandler(JfileIntent jfileIntent);
    public delegate void InfoElementReceivedHandler(Jinfo jinfo);
    public delegate void RequestAcktReceivedHandler(Jrequest jrequestAck);
    public delegate void LanguageChangedHandler(CultureInfo language);
    public delegate void PingReceivedHandler(string pinfo);
    public delegate void ActionExitPointSetHandler(IvrNodeBase node, int ExitMode);
    public delegate void ActionTypeChangedHandler(IvrActions actionType, int actionIndex);
    public delegate void NodeExitPointSetHandler(IvrNodeBase node, int ExitMode);
    public delegate void UpdateRequestReceivedHandler(Jupdate jupdate);
    

    public delegate void ViewUI_Loaded();

    namespace WebSockets
    {
        public delegate void LoginResultHandler(Jlogin loginResult);
    }
    /// <summary>
    /// Named by MonitorUI's UpdateQueueSettingHandler and ItemChangeHandler; no code uses a member of them.
    /// </summary>
    public enum UpdateQuequecControls { }
    /// <summary>
    /// An enum with no members can still hold 0, its default value.
    /// </summary>
    public enum QueItemChanged { }
    /// <summary>
    /// idle is 0, so a fresh ConnectionStates field starts as idle.
    /// </summary>
    public enum ConnectionStates { idle, opened, closed };
}
