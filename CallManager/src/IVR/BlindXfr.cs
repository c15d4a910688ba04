/*
 * Puts the caller's call on hold and, if that SIP connection supports REFER, sends a blind REFER
 * to the configured destination. Completion is reported at once: OnSuccess right after the REFER
 * is sent, with no wait for a NOTIFY, or OnError when REFER is unavailable.
 */
using GlobalTypes.IVR;
using System;
using System.Linq;

namespace CallManager.IVR
{
	class BlindXfr : IDisposable
	{
		IvrNode node;
		string destination;

		public event TransferModuleCompletedHandler EventTransferCompleted;

		internal BlindXfr(IvrNode node, int attempts)
		{
			this.node = node;
			// Spaces are removed, so "10 20" is dialled as "1020".
			destination = node.ivr.call.TransferDestination.Replace(" ", "");
		}

		public void StartTransfer()
		{
			string held;

			// When HoldCall returns null or empty, nothing more happens and EventTransferCompleted
			// is never raised.
			if (!string.IsNullOrEmpty(held = HoldCall()))//(3) | (2)
				ReferCall(held, destination);
		}

		string HoldCall()
		{
			if (node.ivr.callManager.sipAccount.TransferMode == GlobalTypes.Configurations.SIP.TransferMode.BlindXfr)
			{
				Console.WriteLine("\r\nCall held: " + node.ivr.call.SipCallId);

				return node.ivr.callManager.sipClient.Hold(node.ivr.call.SipCallId); //(3)
			}
			else if (node.ivr.callManager.sipAccount.TransferMode == GlobalTypes.Configurations.SIP.TransferMode.AttendedXfr)
			{
				Console.WriteLine("\r\nCall held: " + node.ivr.call.SipCallId);

				return node.ivr.callManager.sipClient.Hold(node.ivr.call.SipCallId); //(2)
			}

			// Any transfer mode other than BlindXfr or AttendedXfr leaves the call unheld.
			return null;
		}

		void ReferCall(string call_id, string destination)
		{
			// The connection is looked up by the ID that Hold returned.
			if (node.ivr.callManager.sipClient.sipConnections[call_id].IsReferAvailable)
			{
				node.ivr.callManager.sipClient.ReferCall(destination); //Send REFER
				node.ivr.callManager.RunningItem.QueueItemCall.IsTransfered = true;

				node.NodeActions.FirstOrDefault(a => a.actionType == IvrActions.Transfer).IsTransferSuccessful = true;
				EventTransferCompleted?.Invoke(ExitModes.OnSuccess, null);
			}
			else
			{
				Console.WriteLine("Server not supports REFER.");
				EventTransferCompleted?.Invoke(ExitModes.OnError, null);
			}
		}

		public void Dispose()
		{
		}
		~BlindXfr()
		{
			Dispose();
		}
	}
}
