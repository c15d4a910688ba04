/*
 * Runs an IVR call transfer over SIP: it puts the caller's call on hold when the account's
 * transfer mode requires it, dials the destination, and then waits for an outcome. Outcomes come
 * from sipClient event handlers (answer, busy, transfer failure, caller hangup) or from a
 * background thread whose wait on noAnswerWaitEvent times out. Busy and no-answer both go through
 * a one-shot pauseTimer that retrieves the held call and raises EventTransferCompleted with an
 * exit mode. Close removes every handler and sets the wait event, which releases the waiting
 * thread. StartTransfer must run after construction, and the handlers are attached only if the
 * dial returns a connection ID.
 */
using GlobalTypes.Configurations.SIP;
using GlobalTypes.IVR;
using LaNet.TCP.TcpConsole;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace CallManager.IVR
{
  class Transfer : IDisposable 
  {
    /// <summary>
    /// Owning node, through which the ivr, the call, the callManager and the sipClient are all
    /// reached.
    /// </summary>
    public IvrNode node;
    /// <summary>
    /// TransferDestination with every space removed, so "12 34" is dialled as "1234".
    /// </summary>
    private String destination;
    public event TransferModuleCompletedHandler EventTransferCompleted;
    private AutoResetEvent ackWaitEvent;
    /// <summary>
    /// One-shot timer whose state is a string array of { connection ID, "BUSY" | "NA" | "ERROR" }.
    /// </summary>
    private System.Threading.Timer pauseTimer;
    private int nrInQueue; 
    public int attempts;
    /// <summary>
    /// Created in StartTransfer and set by Close and by the call-ended handler to release the
    /// no-answer thread early.
    /// </summary>
    public AutoResetEvent noAnswerWaitEvent;
    bool IsActivated { get; set; }
    /// <summary>
    /// First key of sipConnections at construction time, taken as the caller's leg; it stays null
    /// if there were no connections.
    /// </summary>
    public String TransferringConnectionID { get; set; }
    /// <summary>
    /// Connection ID of the outbound leg to the destination, or null/empty when the dial fails.
    /// </summary>
    private String TransferredConnectionID { get; set; }

    // Estes el costructor
    public Transfer(IvrNode node, int attempts)
    {
      this.node = node;
      this.attempts = attempts;
      destination = node.ivr.call.TransferDestination.Replace(" ", "");

      if (node.ivr.callManager.sipClient.sipConnections.Count > 0)
      {
        TransferringConnectionID = node.ivr.callManager.sipClient.sipConnections.Keys.First();
        nrInQueue = GlobalEvents.On_EventGetInQueueNumberRequest(node.ivr.call.TransferDestination, node.ivr.call.Phone + node.ivr.callManager.sipClient.sipConnections.Keys.First());
      }

    }


    public void StartTransfer()
    {
      // Created before TransferIt so that if TransferIt fails and calls Close, the event is
      // already signalled and the wait below returns at once instead of running the timeout path.
      noAnswerWaitEvent = new AutoResetEvent(false);
      TransferIt();
      // Besides the timeout, Close and the call-ended handler end this wait by setting the event.
      // The code after it runs only when the wait times out.
      Thread thread = new Thread(() =>
      {
        if (noAnswerWaitEvent.WaitOne(node.NodeKeyWaitTime))
          return;
        if (node.ivr.callManager.settings.LogLevel > 2)
          TcpConsole.WriteLine("\r\n****** No Answer Thread wait expired. Canceled. Exiting. ******");

        // Detached first so that a busy report arriving now cannot start a second retrieval timer.
        node.ivr.callManager.sipClient.EventTransferDestinationIsBusy -= SipUserAgent_EventTransferDestinationIsBusy;
        if (!String.IsNullOrEmpty(TransferredConnectionID))
          node.ivr.callManager.sipClient.Hangup(TransferredConnectionID, true, "transfer destination Not Answered");
        // The held call is retrieved only while the caller's leg still exists; the "NA" tag makes
        // the callback exit with OnTimer after 500 ms.
        if (node.ivr.callManager.sipClient.sipConnections.Keys.Contains(TransferringConnectionID))
          pauseTimer = new System.Threading.Timer(PauseTimerCallBack, new string[] { TransferringConnectionID, "NA" }, 500, System.Threading.Timeout.Infinite);

      });
      thread.Name = "TransferWaitForAnswerThread";
      thread.IsBackground = true;
      thread.Start();
    }

    private void TransferIt()
    {
      try
      {
        HoldCall();

        System.Threading.Thread.Sleep(100);  // mandatory, Holding call takes time!!! 

        CallDestination();
        IsActivated = true;
      }
      catch (Exception )
      {
        // Any exception while holding or dialling is reported as OnTimer with no sender, then
        // Close releases the wait thread.
        EventTransferCompleted?.Invoke(ExitModes.OnTimer, null);
        Close();
      }
    }

    private void TestAsyncTask()
    {
      try
      {
        HoldCall();       

        System.Threading.Thread.Sleep(100);  // mandatory, Holding call takes time!!! 

        CallDestination();
        IsActivated = true;
      }
      catch (Exception )
      {
        EventTransferCompleted?.Invoke(ExitModes.OnTimer, null);
        Close();
      }
    }

    void HoldCall()
    {
      // The call is held only in this transfer mode; in every other mode nothing is done before
      // dialling.
      if (node.ivr.callManager.sipAccount.TransferMode == TransferMode.HoldForPanasonicTransfer)
        node.ivr.callManager.sipClient.HoldForPanasonicTransfer(node.ivr.call.SipCallId);
    }

    void CallDestination()
    {
      CallTransferDestination();
    }

    void CallTransferDestination()
    {
      // The caller's SIP call ID is passed with the dial. When no ID comes back, no handlers are
      // attached and only the no-answer timeout can end the transfer.
      TransferredConnectionID = node.ivr.callManager.sipClient.CallTransferDestination(null, destination, node.ivr.call.SipCallId);
      if (!String.IsNullOrEmpty(TransferredConnectionID))
      {
        node.ivr.callManager.sipClient.EventCallAnswer += Uac_CallAnswered;
        node.ivr.callManager.sipClient.EventCallFailed += Uac_CallFailed;
        node.ivr.callManager.sipClient.EventTransferFailed += SipUserAgent_EventTransferFailed;
        node.ivr.callManager.sipClient.EventTransferDestinationIsBusy += SipUserAgent_EventTransferDestinationIsBusy;
        node.ivr.callManager.sipClient.EventSipCallEnded += SipUserAgent_EventCallEnded;
      }
    }

    private void SipUserAgent_EventTransferDestinationIsBusy(string originCallID)
    {
      String transferringCallID = originCallID;
      // The connection is checked against whatever ID the busy report carries, not against
      // TransferringConnectionID; a 50 ms delay then runs the "BUSY" path.
      if (node.ivr.callManager.sipClient.sipConnections.Keys.Contains(originCallID))
        pauseTimer = new System.Threading.Timer(PauseTimerCallBack, new string[]{ transferringCallID, "BUSY" }, 50, System.Threading.Timeout.Infinite);
    }

    private void SipUserAgent_EventCallEnded(String callID)
    {
      // Only the caller's leg ending matters. The destination leg is then hung up, the action is
      // marked unsuccessful, the wait thread is released, and completion is still raised as
      // OnSuccess.
      if (callID == TransferringConnectionID)
      {
        node.ivr.callManager.sipClient.Hangup(TransferredConnectionID, false, "call ended by remote");
        // NodeActions must contain a TransferTo action, because the FirstOrDefault result is used
        // without a null check.
        node.NodeActions.FirstOrDefault(a => a.actionType == IvrActions.TransferTo).IsTransferSuccessful = false;
        if (noAnswerWaitEvent != null)
          noAnswerWaitEvent.Set();
        EventTransferCompleted?.Invoke(ExitModes.OnSuccess, null);
        TransferredConnectionID = null;
        Close();
      }
    }

    private void PauseTimerCallBack(object data)
    {

      // The timer fires only once, so it is disposed on entry.
      pauseTimer.Dispose();
      String sConnKeys = String.Empty;
      foreach (KeyValuePair<String, Signaling.SipConnection> kvp in node.ivr.callManager.sipClient.sipConnections)
        sConnKeys += kvp.Key + "\r\n";

      String transferringCallID = ((String[])data)[0];

      node.NodeActions.FirstOrDefault(a => a.actionType == IvrActions.TransferTo).IsTransferSuccessful = false;
      node.ivr.callManager.sipClient.EventTransferDestinationIsBusy -= SipUserAgent_EventTransferDestinationIsBusy;


      // The held call is taken back before completion is raised, so the IVR resumes with the
      // caller connected.
      node.ivr.callManager.sipClient.RetriveHeldCallOnTransferFail(transferringCallID);

      // Tags map to exit modes as BUSY to OnError, NA to OnTimer and ERROR to OnError, with this
      // instance passed as the sender.
      if (((String[])data)[1] == "BUSY")
        EventTransferCompleted?.Invoke(ExitModes.OnError, this);  // destination busy
      if (((String[])data)[1] == "NA")
        EventTransferCompleted?.Invoke(ExitModes.OnTimer, this);  // destination non answer  
      if (((String[])data)[1] == "ERROR")
        EventTransferCompleted?.Invoke(ExitModes.OnError, this);  // transfer REG ERROR  

      Close();

    }

    private void SipUserAgent_EventTransferFailed(int cause)
    {
      node.NodeActions.FirstOrDefault(a => a.actionType == IvrActions.TransferTo).IsTransferSuccessful = false;
    }

    private void Uac_CallFailed()
    {
    }

    private void Uac_CallAnswered(int responseCode, string callID)
    {
      // The sipClient events are shared across all connections, so answers on other legs are
      // ignored.
      if (callID != TransferredConnectionID)
        return;
      // Detached at once so that a repeated answer report is not processed twice.
      node.ivr.callManager.sipClient.EventCallAnswer -= Uac_CallAnswered;

      node.ivr.callManager.RunningItem.QueueItemCall.IsTransfered = true;

      node.NodeActions.FirstOrDefault(a => a.actionType == IvrActions.TransferTo).IsTransferSuccessful = true;

      // If the destination connection is already gone, only the flags are set, and completion is
      // left to the other paths.
      if (node.ivr.callManager.sipClient.sipConnections.Keys.Contains(TransferredConnectionID))
      {
        node.ivr.callManager.sipClient.Hangup(TransferredConnectionID, false, "transfer destination answered");
        EventTransferCompleted?.Invoke(ExitModes.OnSuccess, null);
        Close();
      }
    }

    /// <summary>
    /// Builds "step:node-key" entries joined by commas, such as "2:1-&lt;key&gt;,2:1-&lt;key&gt;".
    /// It returns after the first node of the first step, and it returns an empty string when there
    /// are no steps or nodes.
    /// </summary>
    public string GetStepCollectedKeys()
    {
      string str = string.Empty;

      foreach (IvrStep iS in node.ivr.steps)
      {
        foreach (IvrNode iN in iS.Nodes)
        {
          foreach (PhoneKey phkey in iN.NodeCollectedKeys)
            str += iN.NodePoint.StepNumber.ToString() + ":" + iN.NodePoint.NodeNumber.ToString() + "-" + PhoneKeyConvertor.PhoneKeyToString(phkey) + ",";
          return str.TrimEnd(',');
        }
      }  

      return String.Empty;
    }
    public void Close()
    {
      // The node's completion handler is removed so that nothing is reported to it after Close.
      EventTransferCompleted -= node.Transfer_EventTransferCompleted;
      node.ivr.callManager.sipClient.EventCallAnswer -= Uac_CallAnswered;
      node.ivr.callManager.sipClient.EventCallFailed -= Uac_CallFailed;
      node.ivr.callManager.sipClient.EventTransferFailed -= SipUserAgent_EventTransferFailed;
      node.ivr.callManager.sipClient.EventTransferDestinationIsBusy -= SipUserAgent_EventTransferDestinationIsBusy;
      node.ivr.callManager.sipClient.EventSipCallEnded -= SipUserAgent_EventCallEnded;
      if (noAnswerWaitEvent != null)
        noAnswerWaitEvent.Set();
    }
    public void Dispose()
    {

    }

    ~Transfer()
    {
      Dispose();
    }

  }
}
