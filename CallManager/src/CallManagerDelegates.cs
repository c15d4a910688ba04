/*
 * Declares the callback signatures the call manager uses to report call changes, call state,
 * registration results, call endings and finished queue items; they hold no state.
 */
using System;
using GlobalTypes.Log;
using GlobalTypes.Call;
using CallManager.Signaling;
using CallManager.Media;
using CallManager.Tools;
using System.Net.Sockets;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.IVR;
using GlobalTypes.Queue.Item;
using CallManager.IVR;
using GlobalTypes.Queue;
using LaNet.TCP.TcpConsole;
using SIPSorcery.Net;

namespace CallManager
{
    public delegate void CallManagerCallChanged();
    /// <summary>
    /// ResponseStatusCode defaults to -1 when the caller supplies no status code.
    /// </summary>
    public delegate void CallStatetHandler(CallStates callState, Guid accountID, Guid itemID, int ResponseStatusCode = -1);
    public delegate void RegistrationResultHandler(string result, Guid accountID);
    /// <summary>
    /// currentCall defaults to null, so handlers must cope with an ending reported without a call
    /// object.
    /// </summary>
    public delegate void CallEndedHandler(string callID, CallStates callStates, CallResults callResult, Guid callManagerID, Call currentCall = null);
    /// <summary>
    /// Событие возникает после завершения вызова
    /// </summary>
    /// <param name="item">Объект вызова</param>
    public delegate void CallManagerCallEndEvent(QueueItem item);
}
