using GlobalTypes.IVR;
using SIPSorcery.SIP;
using System;
using System.Linq;
using System.Threading;

namespace CallManager.IVR
{
	/// <summary>
	/// Attended transfer: holds the caller, dials the destination with Replaces data, sends REFER
	/// once it answers, and reports the outcome through EventTransferCompleted as OnSuccess,
	/// OnError or OnTimer.
	/// </summary>
	class AttendedXfr : IDisposable
	{
		public IvrNode node;
		string destination;
		Signaling.Replaces replaces;
		Timer pauseTimer;
		int nrInQueue;

		string TransferredConnectionID { get; set; }
		public string TransferringConnectionID { get; set; }

		public event TransferModuleCompletedHandler EventTransferCompleted;

		public int attempts;
		public AutoResetEvent noAnswerWaitEvent;
		public string LastCallID { get; set; }
		bool IsActivated { get; set; }

		internal AttendedXfr(IvrNode node, int attempts)
		{
			this.node = node;
			this.attempts = attempts;
			// Spaces are stripped from the destination, so "20 01" dials as "2001".
			destination = node.ivr.call.TransferDestination.Replace(" ", "");

			// The first connection key at construction is taken as the caller leg; with no
			// connections it stays null.
			if (node.ivr.callManager.sipClient.sipConnections.Count > 0)
				TransferringConnectionID = node.ivr.callManager.sipClient.sipConnections.Keys.First();
		}

		public void StartTransfer()
		{
			string held_id;
			noAnswerWaitEvent = new AutoResetEvent(false);                  // allocate event

			// The destination is dialled only when a hold returns an ID, which happens only in
			// AttendedXfr mode. The no-answer thread below starts either way.
			if (!string.IsNullOrEmpty(held_id = HoldCall()))
				CallTransferDestination(destination);

			// These steps run only when NodeKeyWaitTime expires before REFER was sent; Close and
			// the call-ended handler end the wait by setting the event.
			Thread NoAnswerThread = new Thread(() =>
			{
				if (noAnswerWaitEvent.WaitOne(node.NodeKeyWaitTime))            // set wait event the wait
					return;

				if (node.ivr.callManager.settings.LogLevel > 2)
				    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\n****** No Answer Thread wait expired. Canceled. Exiting. ******");

				node.ivr.callManager.sipClient.EventTransferDestinationIsBusy -= SipUserAgent_EventTransferDestinationIsBusy;
				if (IsActivated)
					return;
				
				// The call-ended handler clears this ID before setting the event, so that path
				// skips this hangup.
				if (!string.IsNullOrEmpty(TransferredConnectionID))
					node.ivr.callManager.sipClient.Hangup(TransferredConnectionID, true, "transfer destination Not Answered");

				if (node.ivr.callManager.sipClient.sipConnections.Keys.Contains(TransferringConnectionID))
					pauseTimer = new Timer(PauseTimerCallBack,new string[]{ TransferringConnectionID,"NA"},500, Timeout.Infinite);
			});

			NoAnswerThread.Name = "TransferWaitForAnswerThread";
			NoAnswerThread.IsBackground = true;
			NoAnswerThread.Start();
		}
	
		string HoldCall()
		{
			if (node.ivr.callManager.sipAccount.TransferMode == GlobalTypes.Configurations.SIP.TransferMode.AttendedXfr)
				return node.ivr.callManager.sipClient.Hold(node.ivr.call.SipCallId);
			else
				return null;
		}

		void CallTransferDestination(string destination)
		{
			replaces = node.ivr.callManager.sipClient.CallTransferDestinationReplaces(null, destination, node.ivr.call.SipCallId);            //START CallTransferDestinationReplaces

			//Check if has a valid call ID
			TransferredConnectionID = replaces.ReplacesID;
			// An empty Replaces ID means no destination leg, so no handlers are attached.
			if (!string.IsNullOrEmpty(TransferredConnectionID))
			{
				node.ivr.callManager.sipClient.EventCallAnswer += Uac_CallAnswered;                                                     //if invite is answered with 200OK
				node.ivr.callManager.sipClient.EventTransferFailed += SipUserAgent_EventTransferFailed;                                 //No 200Ok Received
				node.ivr.callManager.sipClient.EventTransferDestinationIsBusy += SipUserAgent_EventTransferDestinationIsBusy;           //UAS Failure / BUSY 603
				node.ivr.callManager.sipClient.EventSipCallEnded += SipUserAgent_EventCallEnded;										//UAC Call ended from 3 rd Person
			}
		}

		void ReferCall(string call_id, string destination)
		{
			//Check if Refer is available
			if (node.ivr.callManager.sipClient.sipConnections[call_id].IsReferAvailable)                                                            //START REFER
			{
				node.ivr.callManager.sipClient.EventNotifyOnRefer += EventNotifyOnReferHandler;                                                    //Register to Notify Event
				node.ivr.callManager.sipClient.ReferCallReplaces(destination, TransferringConnectionID, replaces);
				IsActivated = true;
			}
		}

		/// <summary>
		/// Trigger by EventTransferDestinationIsBusy
		/// </summary>
		/// <param name="originCallID"></param>
		void SipUserAgent_EventTransferDestinationIsBusy(string originCallID)
		{
			string BusyCaller = originCallID;

			if (node.ivr.callManager.sipClient.sipConnections.Keys.Contains(originCallID))
				pauseTimer = new Timer(PauseTimerCallBack,new string[]{ BusyCaller,"BUSY"}, 50, Timeout.Infinite);
		}
		
		/// <summary>
		/// Trigger by EventEndCall
		/// </summary>
		/// <param name="callID"></param>
		void SipUserAgent_EventCallEnded(string callID)
		{
			// Only the end of the caller leg counts. The destination leg is hung up and the
			// outcome is reported as success.
			if (callID == TransferringConnectionID)     // its the remote party
			{
				node.ivr.callManager.sipClient.Hangup(TransferredConnectionID, false, "call ended by remote");                              //END TRANSFER, BYE T to U

				TransferredConnectionID = null;
				noAnswerWaitEvent?.Set();

				EventTransferCompleted?.Invoke(ExitModes.OnSuccess, this);
				Close();
			}
		}

		void PauseTimerCallBack(object data)
		{
			pauseTimer.Dispose();

			var call_ids = "";

			foreach (var keyValue in node.ivr.callManager.sipClient.sipConnections)
				call_ids += keyValue.Key + "\r\n";

			string heldID = ((string[])data)[0];

			// The node must hold a Transfer action. Otherwise FirstOrDefault returns null and this
			// assignment throws.
			node.NodeActions.FirstOrDefault(a => a.actionType == IvrActions.Transfer).IsTransferSuccessful = false;
			node.ivr.callManager.sipClient.EventTransferDestinationIsBusy -= SipUserAgent_EventTransferDestinationIsBusy;
			node.ivr.callManager.sipClient.EventNotifyOnRefer -= EventNotifyOnReferHandler;
			node.ivr.callManager.sipClient.EventTransferTargetSaidBye -= EventTransferTargetSaidByeHandler;
			// data[0] is the leg to resume. It is the caller leg for "NA" and the ended call's ID
			// for "BUSY".
			node.ivr.callManager.sipClient.RetriveHeldCallOnTransferFail(heldID);                              //RESUME Held Call after Transfer Fail

			// BUSY and ERROR both map to OnError. NA maps to OnTimer.
			if (((string[])data)[1] == "BUSY")
				EventTransferCompleted?.Invoke(ExitModes.OnError, this);
			if (((string[])data)[1] == "NA")
				EventTransferCompleted?.Invoke(ExitModes.OnTimer, this);
			if (((string[])data)[1] == "ERROR")
				EventTransferCompleted?.Invoke(ExitModes.OnError, this);

			Close();
		}

		/// <summary>
		/// Trigger by EventTransferFailed
		/// </summary>
		/// <param name="cause"></param>
		void SipUserAgent_EventTransferFailed(int cause)
		{
			node.NodeActions.FirstOrDefault(a => a.actionType == IvrActions.Transfer).IsTransferSuccessful = false;
		}

		/// <summary>
		/// Trigger by Call Answered for Transferee Invite, when the call is answered, then is sent REFER
		/// </summary>
		/// <param name="responseCode"></param>
		/// <param name="callID"></param>
		void Uac_CallAnswered(int responseCode, string callID)
		{
			if (callID != TransferredConnectionID)
				return;
			// Unsubscribing first means only the first answer triggers a REFER.
			node.ivr.callManager.sipClient.EventCallAnswer -= Uac_CallAnswered;                                                         // UNSUBSCRIBE CallResponse event

			if (node.ivr.callManager.sipClient.sipConnections.Keys.Contains(TransferredConnectionID))
			{
				//Parses ToTag received from phone
				var totag = node.ivr.callManager.sipClient.sipConnections[TransferredConnectionID].uac.ServerTransaction.TransactionFinalResponse.Header.To.ToTag;
				replaces.ReplacesToTag = totag;

				ReferCall(TransferringConnectionID, destination);
			}
		}

		/// <summary>
		/// Trigger by ReceiveReferResponse after send Refer Method
		/// Set Internals
		/// Wait for Transferee to send BYE back
		/// </summary>
		/// <param name="callID"></param>
		void EventNotifyOnReferHandler(string callID)
		{
			// One-shot: only the first NOTIFY marks the transfer successful.
			node.ivr.callManager.sipClient.EventNotifyOnRefer -= EventNotifyOnReferHandler;                                             //First REFER NOTIFY

			if (node.ivr.callManager.sipClient.sipConnections.ContainsKey(callID))
			{
				node.ivr.callManager.sipClient.sipConnections.Last().Value.AttendedXferInProgress = true;
				node.NodeActions.FirstOrDefault(a => a.actionType == IvrActions.Transfer).IsTransferSuccessful = true;
				node.ivr.callManager.RunningItem.QueueItemCall.IsTransfered = true;

				//Prepare for BYE from Transferee
				node.ivr.callManager.sipClient.EventTransferTargetSaidBye += EventTransferTargetSaidByeHandler;
			}
		}

		/// <summary>
		/// Trigger by Last NOTIFY, Refer success
		/// Wait for Call Transferee Send BYE to Transferring
		/// </summary>
		/// <param name="sipRequest"></param>
		void EventTransferTargetSaidByeHandler(SIPRequest sipRequest)
		{
			node.ivr.callManager.sipClient.EventTransferTargetSaidBye -= EventTransferTargetSaidByeHandler;

			Console.WriteLine("Send BYE to transferee... Call ID: " + TransferringConnectionID);
			// Detaching here keeps a later BYE on the caller leg from reporting success a second
			// time.
			node.ivr.callManager.sipClient.EventSipCallEnded -= SipUserAgent_EventCallEnded;
			EventTransferCompleted?.Invoke(ExitModes.OnSuccess, this);

			Close();
		}
		public void Close()
		{
			// The node's completion handler is removed, so later invokes do not reach it.
			EventTransferCompleted -= node.Transfer_EventTransferCompleted;
			node.ivr.callManager.sipClient.EventCallAnswer -= Uac_CallAnswered;
			node.ivr.callManager.sipClient.EventTransferDestinationIsBusy -= SipUserAgent_EventTransferDestinationIsBusy;
			node.ivr.callManager.sipClient.EventSipCallEnded -= SipUserAgent_EventCallEnded;
			noAnswerWaitEvent?.Set();                               //event exit noAnswerWaitEvent
		}
		public void Dispose()
		{

		}

		~AttendedXfr()
		{
			Dispose();
		}
	}
}
