/*
 * Manages SIP signalling for one account over a single SIPSorcery transport. It places outbound
 * calls and transfer legs, sends REFER requests and hold/retrieve re-INVITEs, answers in-dialogue
 * requests, and turns library callbacks into the events the rest of the call manager listens to.
 * The constructor starts InitialiseSIP without awaiting it, and Call blocks on that task, so the
 * transport and the sipConnections dictionary exist before a call is placed. Each outbound leg is
 * stored in sipConnections under its SIP Call-ID with its user agent and media manager. The
 * CallFinished overloads remove that entry, end its media and raise EventSipCallEnded. m_uac is
 * replaced by each Call, and several methods act on it rather than on a dictionary entry.
 */
namespace CallManager.Signaling
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Xml;
	using SIPSorcery.Net;
	using SIPSorcery.Sys;
	using SIPSorcery.Sys.Net;
	using SIPSorcery.SIP;
	using SIPSorcery.SIP.App;    
	using System.Diagnostics;
	using GlobalTypes.Call;
	using LaNet.TCP.TcpConsole;    
	#endregion

	/// <summary>
	/// Raised once initialisation has built the transport, carrying the account's ID.
	/// </summary>
	public delegate void SipClientInitialized(Guid accountID);
	/// <summary>
	/// Raised with the Call-ID when a re-INVITE gets a 2xx carrying a To tag; Hold waits on it.
	/// </summary>
	public delegate void HoldConfirmed(string call_id);
	/// <summary>
	/// Raised with the Call-ID when a NOTIFY arrives for a tracked leg.
	/// </summary>
	public delegate void NotifyOnRefer(string call_id);

	/// <summary>
	/// Raised after a new outbound leg is started, carrying its Call-ID, or null when no
	/// transaction was obtained.
	/// </summary>
	public delegate void UniqueIDAvailableHandler(string UID);

	public class SIPClient : IVoIPClient, IDisposable
	{
		#region Public reasons for room offline call

		public const int CAUSE_UNDEFINED			= 0;

		#endregion
		
		public CallManager callManager;
		/// <summary>
		/// Credentials and identity are copied from the call manager once, in the constructor;
		/// later reassignments there are not picked up.
		/// </summary>
		private string m_sipUsername;
		private string m_sipPassword;
		private string m_sipServer;
		private string m_sipFromName;
		private string m_sipFromExt;
		private Guid m_accountID;
		
		/// <summary>
		/// When set, its protocol selects the local contact for REFER and re-INVITE requests, and a
		/// loopback proxy becomes the re-INVITE destination; when null, the UDP contact is used.
		/// </summary>
		private SIPEndPoint m_outboundProxy;
		private SIPTransport m_sipTransport;
		public SIPTransport SIPClientTransport
		{
			get { return m_sipTransport; }
		}
		/// <summary>
		/// When the soft-phone state supplies a sockets node, channels are built from it and the
		/// UDP port logic is skipped.
		/// </summary>
		private XmlNode m_sipSocketsNode = SIPSoftPhoneState.SIPSocketsNode;
		private IPAddress defaultLocalAddress = CallManager.DefaultLocalAddress;

		/// <summary>
		/// Starting UDP port for the local channel; the constructor overrides it per account, and
		/// InitialiseSIP passes it to FindNextAvailableUDPPort.
		/// </summary>
		public int defaultSIPUdpPort = 5060;
		/// <summary>
		/// Port used when a re-INVITE is sent to the dialogue's ProxySendFrom address.
		/// </summary>
		private static readonly int m_defaultSIPPort = 5060;

		private ManualResetEvent m_dnsLookupComplete = new ManualResetEvent(false);

		/// <summary>
		/// Completes once the transport and dictionary exist; Call waits on it before touching
		/// either.
		/// </summary>
		private Task initialisationTask;
		/// <summary>
		/// Passed to Call's wait, and cancelled by Cancel and by two of the CallFinished overloads.
		/// </summary>
		private CancellationTokenSource cancelCallTokenSource;
		
		/// <summary>
		/// User agent of the latest leg placed by Call; Cancel, ReferCall, Hangup() and the
		/// BYE-response check use it rather than a dictionary entry.
		/// </summary>
		private SIPClientUserAgent m_uac;
		private static string sdpMimeContentType = "application/sdp";
		/// <summary>
		/// Outbound legs keyed by SIP Call-ID; null until InitialiseSIP runs past its delay.
		/// </summary>
		public Dictionary<string, SipConnection> sipConnections;

		private SIPDialogue heldDialogue;

		/// <summary>
		/// Static, so one list is shared by every SIPClient in the process; each constructor
		/// appends PCMA and PCMU.
		/// </summary>
		public static List<SDPMediaFormatsEnum> availableCodecs = new List<SDPMediaFormatsEnum>();
		
		/// <summary>
		/// Server user agent of an incoming call; Answer, Redirect and Reject dereference it, and
		/// CallFinished clears it.
		/// </summary>
		private SIPServerUserAgent m_uas;
		/// <summary>
		/// Media manager of the latest call from Call or Answer; legs created by the transfer
		/// methods keep their own in their SipConnection.
		/// </summary>
		public global::CallManager.Media.MediaManager mediaManager;
		/// <summary>
		/// Static address that, when set, is written into a re-INVITE's SDP if mangling applies.
		/// </summary>
		public static IPAddress PublicIPAddress;

		/// <summary>
		/// Set by CheckMediaArguments from the telephone-event format in an answer or progress SDP;
		/// left unchanged when no such format is found.
		/// </summary>
		public bool IsRFC2833Used { get; set; }
		public bool IsReadyToRecord { get; set; }

		public event SipClientInitialized EventSipClientInitialized;
		public event HoldConfirmed EventHoldConfirmed;
		public event NotifyOnRefer EventNotifyOnRefer;

		public event Action<int, string> EventCallAnswer;
		public event Action<SIPResponse> EventAttendedTargetAnswered;
		
		public event Action<SIPRequest> EventTransferTargetSaidBye;
		
		public event Action<string> EventSipCallEnded;
		
		public event Action EventCallFailed;
		
		public event Action SessionInProgressReceived;
		
		/// <summary>
		/// Arguments are the message text, the Call-ID (may be null), the call state, the SIP
		/// status code or -1 when there is none, and a reason value (parsed from a remote BYE,
		/// otherwise 0).
		/// </summary>
		public event Action<string, string, CallStates, int, int> EventStatusMessage;
		
		public event Action<int> EventTransferFailed;

		public event Action<string> EventTransferDestinationIsBusy;

		public event UniqueIDAvailableHandler EventUniqueIDIsAvailable;

		public bool isTranfering = false;

		/// <summary>
		/// Gates Debug output of the outgoing SDP and of re-INVITE answer bodies.
		/// </summary>
		public bool consoleEnabled = true;

		#region Constructor
		/// <summary>
		/// Copies account data, fills the shared codec list, chooses the listening port and starts
		/// initialisation. Any exception is logged and not rethrown.
		/// </summary>
		public SIPClient(CallManager callManager)
		{
			try
			{
				this.callManager = callManager;
				m_sipUsername = callManager.m_sipUsername;
				m_sipPassword = callManager.m_sipPassword;
				m_sipServer = callManager.m_sipServer;
				m_sipFromName = callManager.m_sipFromName;
				m_sipFromExt = callManager.sipAccount.Ext;
				m_accountID = callManager.sipAccount.accountID;

				availableCodecs.Add(SDPMediaFormatsEnum.PCMA);
				availableCodecs.Add(SDPMediaFormatsEnum.PCMU);
				
				cancelCallTokenSource = new CancellationTokenSource();

				// Multichannel accounts that accept OPTIONS use their configured ListenPort when
				// it is positive. Other accounts get ports two apart by account index, e.g. index
				// 3 gives 5060 + 3 × 2 = 5066, so accounts in one process start on different
				// ports.
				if (callManager.sipAccount.IsMultichannel && callManager.sipAccount.IsOptionsAllowed)
				{
					if (callManager.sipAccount.ListenPort > 0)
						defaultSIPUdpPort = callManager.sipAccount.ListenPort;
				}
				else
				{
					defaultSIPUdpPort = 5060 + (callManager.sipAccount.AccountIndex * 2);
				}
				
				IsReadyToRecord = false;

				// The task is stored, not awaited. The async method returns at its first await, so
				// the constructor finishes before the transport exists.
				initialisationTask = InitialiseSIP();
			}
			catch (Exception exc)
			{
				FullLog.LogEvent(exc.Message, exc.StackTrace, "", "");
			}
		}



		/// <summary>
		/// Detaches the call handlers from the latest user agent, shuts down the transport and
		/// stops the DNS manager; Dispose calls it.
		/// </summary>
		public void Shutdown()
		{
			if (m_uac != null)
			{
				m_uac.CallTrying -= new SIPCallResponseDelegate(CallTrying);
				m_uac.CallRinging -= new SIPCallResponseDelegate(CallRinging);
				m_uac.CallAnswered -= new SIPCallResponseDelegate(CallAnswered);
				m_uac.CallFailed -= new SIPCallFailedDelegate(CallFailed);
			}

			if (m_sipTransport != null) m_sipTransport.Shutdown();

			DNSManager.Stop();
		}

		/// <summary>
		/// Like Shutdown, but it leaves the transport and DNS manager running and closes only the
		/// current media manager.
		/// </summary>
		public void PartialShutdown()
		{
			if (m_uac != null)
			{
				m_uac.CallTrying -= new SIPCallResponseDelegate(CallTrying);
				m_uac.CallRinging -= new SIPCallResponseDelegate(CallRinging);
				m_uac.CallAnswered -= new SIPCallResponseDelegate(CallAnswered);
				m_uac.CallFailed -= new SIPCallFailedDelegate(CallFailed);
			}

			if (mediaManager != null) mediaManager.Close();
		}


		#endregion


		#region Initialisation


		/// <summary>
		/// The 50 ms delay makes the rest of the method run after the constructor has returned. It
		/// then creates one transport and binds channels, either from the XML sockets node or on
		/// the default local address at a port from FindNextAvailableUDPPort starting at
		/// defaultSIPUdpPort. Finally it wires the transport's request, response and trace events
		/// to the handlers below and raises EventSipClientInitialized.
		/// </summary>
		private async Task InitialiseSIP()
		{
			await Task.Delay(50);

			sipConnections = new Dictionary<string, SipConnection>();

			// Use a single transport object to manage all SIP channels.
			m_sipTransport = new SIPTransport(SIPDNSManager.ResolveSIPService, new SIPTransactionEngine());

			// Initialise the SIP Channels (for protocols like UDP which are connectionless sockets rather than connections the
			// port is bound immediately).
			if (m_sipSocketsNode != null)
			{
				List<SIPChannel> sipChannels = SIPTransportConfig.ParseSIPChannelsNode(m_sipSocketsNode, 0);
				m_sipTransport.AddSIPChannel(sipChannels);
			}
			else
			{
				int port = FreePort.FindNextAvailableUDPPort(defaultSIPUdpPort);

				SIPUDPChannel sipChannel = new SIPUDPChannel(new IPEndPoint(this.defaultLocalAddress, port));
				TcpConsole.WriteLine("SIP UDP Channel instantinated on " + defaultLocalAddress.ToString() + ":" + port.ToString());
				m_sipTransport.AddSIPChannel(sipChannel);
			}

			// Requests and responses not owned by a user agent reach the handlers below through
			// these subscriptions.
			m_sipTransport.SIPTransportRequestReceived += (localSIPEndPoint, remoteEndPoint, sipRequest) => SIPTransportRequestReceived(localSIPEndPoint, remoteEndPoint, sipRequest);
			m_sipTransport.SIPTransportResponseReceived += (localSIPEndPoint, remoteEndPoint, sipResponse) => SIPTransportResponseReceived(localSIPEndPoint, remoteEndPoint, sipResponse);
			m_sipTransport.SIPResponseInTraceEvent += (localEP, remoteEP, sipResp) => M_sipTransport_SIPResponseInTraceEvent(localEP, remoteEP, sipResp);
			// Raised last, so subscribers see a transport with its channels and handlers already
			// attached.
			this.EventSipClientInitialized?.Invoke(m_accountID);
		}

		#endregion


		#region Actions


		/// <summary>
		/// Places an outbound call and returns its SIP Call-ID, or null when the user agent
		/// produced no transaction. It waits for initialisation and creates a fresh media manager,
		/// also stored in mediaManager. It then builds the request URI and From header, registers
		/// the four call handlers on a new m_uac, offers the media manager's SDP and records the
		/// leg in sipConnections. The flag passed to GetSDP is false only when the request host is
		/// a private IP literal; a host name or a public IP gives true.
		/// </summary>
		public string Call(string destination, bool callHeld, Replaces replaces = null)
		{
			initialisationTask.Wait(cancelCallTokenSource.Token);

			mediaManager = new global::CallManager.Media.MediaManager(callManager);
			mediaManager.NewCall(destination, callManager.settings.RecordSessionInProgress);

			var sipConnection = new SipConnection(null, mediaManager, m_sipTransport);
			
			SIPURI uri = null;
			string username = null;
			string password = null;
			string destinationNameValuePair = null;


			// A destination containing "@", or any destination when no server is configured, is
			// dialled as given with an anonymous From and no credentials. Otherwise "1001" becomes
			// "1001@" plus the server name, sent with the account's credentials and a From of the
			// extension at that server.
			if (destination.Contains("@") || m_sipServer == null)  //Using local area network or full address destination
			{
				uri = SIPURI.ParseSIPURIRelaxed(destination);
				SIPFromHeader from = new SIPFromHeader(m_sipFromName, SIPURI.ParseSIPURI("sip:thisis@anonymous.invalid"), null);
				destinationNameValuePair = "" + from;
			}
			else //Using auxiliary server
			{
				uri = SIPURI.ParseSIPURIRelaxed(destination + "@" + m_sipServer);
				
				username = m_sipUsername;
				password = m_sipPassword;
				
				SIPFromHeader from = new SIPFromHeader(m_sipFromName, new SIPURI(m_sipFromExt, m_sipServer, null), null);
				destinationNameValuePair = "" + from;
			}
			
			// Raised before the INVITE is sent, with no Call-ID yet and status -1.
			this.EventStatusMessage.Invoke("Starting call to " + uri.ToString() + ".", null, CallStates.Trying, -1, 0);

			// Create a client user agent to place a call to a remote SIP endpoint.
			m_uac = new SIPClientUserAgent(m_sipTransport, null, null, null, null);
			m_uac.CallTrying += CallTrying;
			m_uac.CallRinging += CallRinging;
			m_uac.CallAnswered += CallAnswered;
			m_uac.CallFailed += CallFailed;
			
			// Check whether the destination is on the LAN or needs to send via public IP.
			SDP sdp = mediaManager.GetSDP(!SIPSorcery.Sys.IPSocket.IsIPAddress(uri.Host) || !SIPSorcery.Sys.IPSocket.IsPrivateAddress(uri.Host));

			if (consoleEnabled)
			{
				Debug.WriteLine(sdp.ToString());
			}

			List<string> headers = null;
			// With replaces set, the INVITE carries a Replaces header from ReplacesToString plus a
			// Supported header, so the callee can swap an existing dialogue for this one.
			if (replaces != null)
			{
				headers = new List<string> { "Supported: replaces, tdialog", "Replaces: " + replaces.ReplacesToString() };
			}

			// Username and password stay null on the LAN path, so that INVITE carries no
			// credentials for authentication challenges.
			SIPCallDescriptor callDescriptor = new SIPCallDescriptor(
						username,
						password,
						uri.ToString(),
						destinationNameValuePair,
						null,
						null,
						headers,
						callManager.sipAccount.Id,
						SIPCallDirection.Out,
						sdpMimeContentType,
						sdp.ToString(),
						null);

			// The Call-ID is read straight after Call from the user agent's ServerTransaction
			// request; a null transaction is treated as a failed start.
			m_uac.Call(callDescriptor);

			sipConnection.uac = m_uac;
			sipConnection.mediaManager = mediaManager;
            
			string CALL_ID = m_uac.ServerTransaction == null ? null : m_uac.ServerTransaction.TransactionRequest.Header.CallId;
			
			// An existing entry with the same Call-ID is not overwritten, so it keeps its user
			// agent and media.
			if (CALL_ID != null && !sipConnections.ContainsKey(CALL_ID))
			{
				sipConnections.Add(CALL_ID, sipConnection);
				
				if (callManager.settings.LogLevel > 2)
				{
					TcpConsole.WriteLine("\r\nNew call initiated. CallID: " + CALL_ID);
				}
			}
			
			// Without a Call-ID the attempt is cancelled, which also cancels
			// cancelCallTokenSource; the event below still fires, and null is returned.
			if (CALL_ID == null)
			{
				Cancel();
				TcpConsole.WriteLine("\r\nNew call initiatialization error!");
			}

			this.EventUniqueIDIsAvailable?.Invoke(CALL_ID);

			return CALL_ID;
		}


		/// <summary>
		/// Starts the consult leg of a transfer, and only when firstCallID is tracked. It dials
		/// destination at the configured server with the account's credentials, shows the first
		/// call's queue phone as From display name, and stores the new leg with
		/// TransferConnectionCallID pointing back at firstCallID. It returns the new Call-ID,
		/// string.Empty when firstCallID is unknown, or null when no transaction was created.
		/// </summary>
		public string CallTransferDestination(global::CallManager.Media.MediaManager mediaManager, string destination, string firstCallID)
		{
			// generating new sip connection for transfer target
			string CALL_ID = string.Empty;
			
			if (sipConnections.Keys.Contains(firstCallID))
			{
				// The leg gets its own media manager tied to firstCallID, and NewCall is told not
				// to record session progress.
				var transferTargetMediaManager = new global::CallManager.Media.MediaManager(callManager, firstCallID);
				transferTargetMediaManager.NewCall(destination, false);

				SIPURI uri = SIPURI.ParseSIPURIRelaxed(destination + "@" + m_sipServer);
				string destinationNameValuePair = "" + new SIPFromHeader(callManager.RunningItem.QueueItemCall.Phone, new SIPURI(m_sipUsername, m_sipServer, null), null);

				var transferTarget = new SipConnection();
				transferTarget.uac = new SIPClientUserAgent(m_sipTransport, null, null, null, null);
				transferTarget.uac.CallTrying += CallTrying;
				transferTarget.uac.CallRinging += CallRinging;
				transferTarget.uac.CallAnswered += CallAnswered;
				transferTarget.uac.CallFailed += CallFailed;
				transferTarget.mediaManager = transferTargetMediaManager;
				transferTarget.sipTransport = m_sipTransport;
				
				// Check whether the destination is on the LAN or needs to send via public IP.
				SDP sdp = transferTargetMediaManager.GetSDP(!SIPSorcery.Sys.IPSocket.IsIPAddress(uri.Host) || !SIPSorcery.Sys.IPSocket.IsPrivateAddress(uri.Host));

				SIPCallDescriptor callDescriptor = new SIPCallDescriptor(
							m_sipUsername,
							m_sipPassword,
							uri.ToString(),
							destinationNameValuePair,
							null,
							null,
							null,
							callManager.sipAccount.Id,
							SIPCallDirection.Out,
							sdpMimeContentType,
							sdp.ToString(),
							null);

				transferTarget.uac.Call(callDescriptor);

				CALL_ID = transferTarget.uac.ServerTransaction == null ? null : transferTarget.uac.ServerTransaction.TransactionRequest.Header.CallId;
				
				if (CALL_ID != null && !sipConnections.ContainsKey(CALL_ID))
				{
					// This back-reference lets CallAnswered report a rejected consult leg against
					// the call being transferred.
					transferTarget.TransferConnectionCallID = firstCallID;
					
					sipConnections.Add(CALL_ID, transferTarget);

					if (callManager.settings.LogLevel > 2)
					{
						TcpConsole.WriteLine("\r\nNew call to transfer destination initiated. CallID: " + CALL_ID);
					}
				}

				if (CALL_ID == null)
				{
					Cancel();
					TcpConsole.WriteLine("\r\nNew call to transfer destination failed!");
				}
				
				this.EventUniqueIDIsAvailable?.Invoke(CALL_ID);
			}

			else
			{
				// existing instance of Peer's media manager not found
			}

			return CALL_ID;
		}


		/// <summary>
		/// Same consult-leg setup as CallTransferDestination, but the INVITE requires replaces
		/// support. The method returns a Replaces built from the new request's Call-ID, To tag and
		/// From tag, for use in ReferCallReplaces. When firstCallID is unknown, the Replaces is
		/// returned as constructed; when no transaction exists, all three fields are null.
		/// EventUniqueIDIsAvailable is not raised here.
		/// </summary>
		public Replaces CallTransferDestinationReplaces(global::CallManager.Media.MediaManager mediaManager, string destination, string firstCallID)
		{
			// generating new sip connection for transfer target
			string CALL_ID = string.Empty;
			Replaces replaces = new Replaces();

			if (sipConnections.Keys.Contains(firstCallID))
			{
				var transferTargetMediaManager = new global::CallManager.Media.MediaManager(callManager, firstCallID);
				transferTargetMediaManager.NewCall(destination, false);

				SIPURI uri = SIPURI.ParseSIPURIRelaxed(destination + "@" + m_sipServer);
				string destinationNameValuePair = "" + new SIPFromHeader(callManager.RunningItem.QueueItemCall.Phone, new SIPURI(m_sipUsername, m_sipServer, null), null);

				var transferTarget = new SipConnection();
				transferTarget.uac = new SIPClientUserAgent(m_sipTransport, null, null, null, null);
				transferTarget.uac.CallTrying += CallTrying;
				transferTarget.uac.CallRinging += CallRinging;
				transferTarget.uac.CallAnswered += CallAnswered;
				transferTarget.uac.CallFailed += CallFailed;
				transferTarget.mediaManager = transferTargetMediaManager;
				transferTarget.sipTransport = m_sipTransport;

				// Check whether the destination is on the LAN or needs to send via public IP.
				SDP sdp = transferTargetMediaManager.GetSDP(!SIPSorcery.Sys.IPSocket.IsIPAddress(uri.Host) || !SIPSorcery.Sys.IPSocket.IsPrivateAddress(uri.Host));

				// Under Require, a far end without the replaces extension answers 420 Bad
				// Extension rather than setting up the call.
				List<string> headers = new List<string> { "Supported: replaces, tdialog", "Require: Replaces" };

				SIPCallDescriptor callDescriptor = new SIPCallDescriptor(
							m_sipUsername,
							m_sipPassword,
							uri.ToString(),
							destinationNameValuePair,
							null,
							null,
							headers,
							callManager.sipAccount.Id,
							SIPCallDirection.Out,
							sdpMimeContentType,
							sdp.ToString(),
							null);

				transferTarget.uac.Call(callDescriptor);

				CALL_ID = transferTarget.uac.ServerTransaction == null ? null : transferTarget.uac.ServerTransaction.TransactionRequest.Header.CallId;
				replaces.ReplacesID = CALL_ID;

				replaces.ReplacesToTag = transferTarget.uac.ServerTransaction == null ? null : transferTarget.uac.ServerTransaction.TransactionRequest.Header.To.ToTag;
				replaces.ReplacesFromTag = transferTarget.uac.ServerTransaction == null ? null : transferTarget.uac.ServerTransaction.TransactionRequest.Header.From.FromTag;

				if (CALL_ID != null && !sipConnections.ContainsKey(CALL_ID))
				{
					transferTarget.TransferConnectionCallID = firstCallID;
					sipConnections.Add(CALL_ID, transferTarget);

					if (callManager.settings.LogLevel > 2)
					{
						TcpConsole.WriteLine("\r\nNew call to transfer destination initiated. CallID: " + CALL_ID);
					}
				}

				if (CALL_ID == null)
				{
					Cancel();
					TcpConsole.WriteLine("\r\nNew call to transfer destination failed!");
				}
			}

			else
			{
				// existing instance of Peer's media manager not found
			}

			return replaces;
		}


		/// <summary>
		/// Sends a blind-transfer REFER on m_uac's dialogue, so the latest Call leg must be
		/// established; a null SIPDialogue throws NullReferenceException. The request reuses the
		/// dialogue's From, To, Call-ID and route set, asks the peer to call destination at the
		/// configured server, and marks the dialogue for blind transfer. NOTIFYs that follow are
		/// acknowledged in SIPTransportRequestReceived.
		/// </summary>
		public void ReferCall(string destination)
		{
			SIPRequest referRequest = new SIPRequest(SIPMethodsEnum.REFER, m_uac.SIPDialogue.RemoteTarget);
			
			SIPHeader referHeader = new SIPHeader(SIPFromHeader.ParseFromHeader(m_uac.SIPDialogue.LocalUserField.ToString()), SIPToHeader.ParseToHeader(m_uac.SIPDialogue.RemoteUserField.ToString()), m_uac.SIPDialogue.CSeq, m_uac.SIPDialogue.CallId);

			SIPEndPoint localEndPoint = (m_outboundProxy != null) ? m_sipTransport.GetDefaultTransportContact(m_outboundProxy.Protocol) : m_sipTransport.GetDefaultTransportContact(SIPProtocolsEnum.udp);

			SIPURI contactURI = new SIPURI(m_uac.SIPDialogue.RemoteTarget.Scheme, localEndPoint);
			
			referHeader.Contact = SIPContactHeader.ParseContactHeader("<" + contactURI.ToString() + ">");
			
			// A request in a dialogue needs a CSeq above the last one used, so one above the
			// dialogue's stored value is taken.
			referHeader.CSeq += 1;
			referHeader.CSeqMethod = SIPMethodsEnum.REFER;
			referRequest.Header = referHeader;
			referRequest.Header.Routes = m_uac.SIPDialogue.RouteSet;
			SIPViaHeader viaHeader = new SIPViaHeader(localEndPoint, CallProperties.CreateBranchId());
			referRequest.Header.Vias.PushViaHeader(viaHeader);
			referRequest.Header.ContentLength = 0;

			referHeader.ReferTo = "sip:" + destination + "@" + m_sipServer;

			referHeader.ReferredBy = referHeader.From.FromURI.CanonicalAddress;
			referHeader.Event = "refer";
			referHeader.Expires = 30;
			m_uac.SIPDialogue.TransferMode = SIPDialogueTransferModesEnum.BlindPlaceCall;

			((SIPTransaction)m_uac.ServerTransaction).SendRequest(referRequest);
		}


		/// <summary>
		/// Attended-transfer REFER on the first call's dialogue: the peer of firstCallID is asked
		/// to call destination and replace the consult dialogue that replaces describes.
		/// firstCallID must be a tracked key with an established dialogue, or the indexer or
		/// dialogue access throws.
		/// </summary>
		public void ReferCallReplaces(string destination, string firstCallID, Replaces replaces)
		{
			SIPClientUserAgent _uac = sipConnections[firstCallID].uac;
			SIPRequest referRequest = new SIPRequest(SIPMethodsEnum.REFER, _uac.SIPDialogue.RemoteTarget);
			SIPHeader referHeader = new SIPHeader(SIPFromHeader.ParseFromHeader(_uac.SIPDialogue.LocalUserField.ToString()), SIPToHeader.ParseToHeader(_uac.SIPDialogue.RemoteUserField.ToString()), _uac.SIPDialogue.CSeq, _uac.SIPDialogue.CallId);
			SIPEndPoint localEndPoint = (m_outboundProxy != null) ? m_sipTransport.GetDefaultTransportContact(m_outboundProxy.Protocol) : m_sipTransport.GetDefaultTransportContact(SIPProtocolsEnum.udp);
			
			// Contact is the first call's username at the local end point text with its "udp:"
			// prefix removed, so "udp:" followed by host:port becomes host:port.
			SIPURI contactURI = new SIPURI(_uac.CallDescriptor.Username, localEndPoint.ToString().Replace("udp:", ""), null);
			
			referHeader.Contact = SIPContactHeader.ParseContactHeader("<" + contactURI.ToString() + ">");

			referHeader.CSeq += 1;
			referHeader.CSeqMethod = SIPMethodsEnum.REFER;
			referRequest.Header = referHeader;
			referRequest.Header.Routes = _uac.SIPDialogue.RouteSet;
			SIPViaHeader viaHeader = new SIPViaHeader(localEndPoint, CallProperties.CreateBranchId());
			referRequest.Header.Vias.PushViaHeader(viaHeader);
			referRequest.Header.ContentLength = 0;
			
			// The Replaces value sits inside the Refer-To URI as a header parameter, so its @, ;
			// and = are percent-encoded; "abc@h;to-tag=1" becomes "abc%40h%3Bto-tag%3D1". Angle
			// brackets are needed because the URI then contains "?".
			referHeader.ReferTo = "<sip:" + destination + "@" + m_sipServer + "?Replaces=" + replaces.ReplacesToString().Replace("@", "%40").Replace(";", "%3B").Replace("=", "%3D") + ">";
			referHeader.ReferredBy = "<" + referHeader.From.FromURI.CanonicalAddress + ">";
			referHeader.Event = "refer";
			
			((SIPTransaction)_uac.ServerTransaction).SendRequest(referRequest);
		}
		
		
		#endregion
		
		
		/// <summary>
		/// Reports the cancellation as the end of a call through the single-string CallFinished
		/// overload with an empty ID.
		/// </summary>
		private void UASCallCancelled(ISIPServerUserAgent uas)
		{
			if (callManager.settings.LogLevel > 3)
			{
				TcpConsole.WriteLine("Firing CallFinihsed event from [UASCallCanceled] method.");
			}

			CallFinished(string.Empty);
		}


		/// <summary>
		/// Cancels the latest Call leg, if there is one, and always cancels the shared token; the
		/// status message uses the dialogue's Call-ID, which may be null.
		/// </summary>
		public void Cancel()
		{
			if (m_uac != null)
			{
				EventStatusMessage.Invoke("Cancelling SIP call to " + m_uac.CallDescriptor.Uri + " by this side command.", m_uac.SIPDialogue?.CallId, CallStates.Hangup, -1, 0);
				m_uac.Cancel();
			}
			
			cancelCallTokenSource.Cancel();
		}
		
		
		/// <summary>
		/// Answers the pending incoming call held in m_uas. The offer in its INVITE body becomes
		/// the remote SDP, and the media manager's SDP, built with the public-address flag false,
		/// is the answer. Transfer is marked not allowed on the dialogue, and the given media
		/// manager replaces the client's current one.
		/// </summary>
		public void Answer(global::CallManager.Media.MediaManager mediaManager)
		{
			this.mediaManager = mediaManager;
			this.mediaManager.NewCall("incoming", false);
			SDP uasAnswerSDP = SDP.ParseSDPDescription(m_uas.CallRequest.Body);
            
			this.mediaManager.SetRemoteSDP(uasAnswerSDP);

			SDP sdpAnswer = this.mediaManager.GetSDP(false);
			
			m_uas.Answer(sdpMimeContentType, sdpAnswer.ToString(), null, SIPDialogueTransferModesEnum.NotAllowed);
		}


		/// <summary>
		/// Puts an answered outbound leg on hold and waits up to 300 ms for the re-INVITE's 2xx.
		/// The stored local SDP gets its version raised and is saved back to the dialogue, and
		/// ReInvite sends it with a=sendrecv changed to a=sendonly. Returns the Call-ID delivered
		/// to EventHoldConfirmed, or null on timeout, an unknown ID, a missing user agent or an
		/// unanswered leg.
		/// </summary>
		public string Hold(string callID)
		{
			string cid = null;

			if (sipConnections.ContainsKey(callID))
			{
				if (sipConnections[callID].uac != null)
				{
					if (sipConnections[callID].uac.IsUACAnswered)
					{
						SIPDialogue substitudeCall = new SIPDialogue();

						var sdp = SDP.ParseSDPDescription(sipConnections[callID].uac.SIPDialogue.SDP);
						var originalAudioWays = sdp.Connection.ConnectionAddress;
						// Peers treat an offer whose o= version is unchanged as the same session,
						// so the version is raised before the direction changes.
						sdp.AnnouncementVersion++;

						sipConnections[callID].uac.SIPDialogue.SDP = sdp.ToString();

						substitudeCall.RemoteSDP = sipConnections[callID].uac.SIPDialogue.RemoteSDP;
						substitudeCall.SDP = sdp.ToString();

						// Set by the confirmation handler below; WaitOne gives up after 300 ms
						// when no confirmation arrives, and cid then stays null.
						var reinvitResponseEvent = new AutoResetEvent(false);

						this.EventHoldConfirmed += (call_id) =>
						{
							cid = call_id;
							reinvitResponseEvent.Set();
						};

						ReInvite(sipConnections[callID].uac.SIPDialogue, substitudeCall, "a=sendrecv", "a=sendonly", originalAudioWays);
						reinvitResponseEvent.WaitOne(300);
					}
				}
			}

			return cid;
		}


		/// <summary>
		/// Sends the same hold re-INVITE as Hold, but returns at once without waiting for or
		/// reporting confirmation.
		/// </summary>
		public void HoldForPanasonicTransfer(string callID)
		{
			if (sipConnections.ContainsKey(callID))
			{
				if (sipConnections[callID].uac != null)
				{
					if (sipConnections[callID].uac.IsUACAnswered)
					{
						SIPDialogue substitudeCall = new SIPDialogue();

						var sdp = SDP.ParseSDPDescription(sipConnections[callID].uac.SIPDialogue.SDP);
						var originalAudioWays = sdp.Connection.ConnectionAddress;
						sdp.AnnouncementVersion++;

						sipConnections[callID].uac.SIPDialogue.SDP = sdp.ToString();

						substitudeCall.RemoteSDP = sipConnections[callID].uac.SIPDialogue.RemoteSDP;
						substitudeCall.SDP = sdp.ToString();

						ReInvite(sipConnections[callID].uac.SIPDialogue, substitudeCall, "a=sendrecv", "a=sendonly", originalAudioWays);
					}	
				}
			}
		}


		/// <summary>
		/// Takes an answered leg off hold. The stored SDP's version is raised and saved, and
		/// ReInvite sends it with a=sendonly replaced by a=sendrecv. Unknown IDs, legs without a
		/// user agent and unanswered legs are ignored.
		/// </summary>
		public void Retrieve(string callID)
		{
			if (sipConnections.ContainsKey(callID))
			{
				if (sipConnections[callID].uac != null)
				{
					if (sipConnections[callID].uac.IsUACAnswered)
					{
						string mediaDestinationIpAddress;
						
						SIPDialogue substitudeCall = new SIPDialogue();

						mediaDestinationIpAddress = "a=sendonly";
						
						SDP sdp = SDP.ParseSDPDescription(sipConnections[callID].uac.SIPDialogue.SDP);
						sdp.AnnouncementVersion++;

						sipConnections[callID].uac.SIPDialogue.SDP = sdp.ToString();

						substitudeCall.RemoteSDP = sipConnections[callID].uac.SIPDialogue.RemoteSDP;
						substitudeCall.SDP = sdp.ToString();
						substitudeCall.RemoteSDP = sipConnections[callID].uac.SIPDialogue.RemoteSDP;

						ReInvite(sipConnections[callID].uac.SIPDialogue, substitudeCall, mediaDestinationIpAddress, "a=sendrecv", null);
					}
				}
			}
		}

		/// <summary>
		/// Re-INVITEs the first call after a transfer fails. Unlike Retrieve, it skips the answered
		/// check and replaces a=sendrecv with itself, so the body sent is the stored SDP with only
		/// its version raised. The leg's user agent must be non-null, or the dialogue access
		/// throws.
		/// </summary>
		public void RetriveHeldCallOnTransferFail(string callID)
		{
			if (sipConnections.ContainsKey(callID))
			{
				SIPDialogue substitudeCall = new SIPDialogue();

				var originalAudioWays = "a=sendrecv";
				var sdp = SDP.ParseSDPDescription(sipConnections[callID].uac.SIPDialogue.SDP);
				sdp.AnnouncementVersion++;
				sipConnections[callID].uac.SIPDialogue.SDP = sdp.ToString();
				substitudeCall.RemoteSDP = sipConnections[callID].uac.SIPDialogue.RemoteSDP;
				substitudeCall.SDP = sdp.ToString();
				substitudeCall.RemoteSDP = sipConnections[callID].uac.SIPDialogue.RemoteSDP;

				ReInvite(sipConnections[callID].uac.SIPDialogue, substitudeCall, originalAudioWays, "a=sendrecv", null);
			}
		}


		#region transferring methods

		/// <summary>
		/// Sends a re-INVITE on dialogue. The body is substituteDialogue.SDP after every occurrence
		/// of originalAudioWays is replaced by replacementAudioWays. It raises the dialogue's CSeq,
		/// builds the request with GetInviteRequest, picks a destination and registers
		/// ReInviteTransactionFinalResponseReceived for the final answer. Any exception, including
		/// a destination that cannot be found, is caught and logged only above log level 2, so
		/// callers see no error.
		/// </summary>
		public void ReInvite(SIPDialogue dialogue, SIPDialogue substituteDialogue, string originalAudioWays, string replacementAudioWays, string ca)
		{
			try
			{
				string body = substituteDialogue.SDP;
				// String.Replace changes every occurrence, so each media line with that direction
				// attribute is switched.
				body = body.Replace(originalAudioWays, replacementAudioWays);
				IPEndPoint existingDialogDestinationEndPoint = SDP.GetSDPRTPEndPoint(dialogue.RemoteSDP);
				IPEndPoint substituteDialogueDestinationEndPoint = SDP.GetSDPRTPEndPoint(substituteDialogue.RemoteSDP);

				bool mangled = false;

				SIPEndPoint localSIPEndPoint;
				SIPRequest reInviteRequest;
				SIPEndPoint sendFromSocket;

				// Mangling applies only when the existing dialogue's remote RTP end point is
				// public and the substitute's is private. The SDP address is then rewritten to
				// PublicIPAddress, or, when that is unset, to the host of the substitute's remote
				// target.
				if (!SIPSorcery.Sys.IPSocket.IsPrivateAddress(existingDialogDestinationEndPoint.Address.ToString()) && SIPSorcery.Sys.IPSocket.IsPrivateAddress(substituteDialogueDestinationEndPoint.Address.ToString()))
				{
					// We're party to both dialogues, the reinvite being sent should include the correct end point and be in the correct direction.
					string addressToRedirect = null;

					if (PublicIPAddress != null)
					{
						addressToRedirect = PublicIPAddress.ToString();
					}
					else if (substituteDialogue.RemoteTarget != null)
					{
						addressToRedirect = SIPSorcery.Sys.IPSocket.ParseHostFromSocket(substituteDialogue.RemoteTarget.Host);
					}

					if (addressToRedirect != null)
					{
						body = SIPPacketMangler.MangleSDP(body, addressToRedirect, out mangled);
					}
				}

				if (mangled)
				{
					if (callManager.settings.LogLevel > 2)
					{
						TcpConsole.WriteLine("The SDP being used in a re-INVITE was mangled to " + SDP.GetSDPRTPEndPoint(body) + ".");
					}
				}

				if (callManager.settings.LogLevel > 2)
				{
					TcpConsole.WriteLine("Reinvite SDP being sent to " + dialogue.RemoteTarget.ToString() + ":\r\n" + body);
				}

				// Advanced before the request is built, because GetInviteRequest copies the CSeq
				// straight from the dialogue and a re-INVITE needs a higher number than the last
				// request.
				dialogue.CSeq = dialogue.CSeq + 1;

				localSIPEndPoint = (m_outboundProxy != null) ? m_sipTransport.GetDefaultTransportContact(m_outboundProxy.Protocol) : m_sipTransport.GetDefaultTransportContact(SIPProtocolsEnum.udp);
				reInviteRequest = GetInviteRequest(dialogue, localSIPEndPoint, body);

				sendFromSocket = null;

				// A loopback outbound proxy becomes the destination, a non-blank ProxySendFrom
				// then overrides it, and only without one does a DNS lookup decide. A lookup error
				// leaves the destination as it was, which is null unless the proxy branch set it.
				if (m_outboundProxy != null && IPAddress.IsLoopback(m_outboundProxy.Address))
				{
					reInviteRequest.Header.ProxySendFrom = dialogue.ProxySendFrom;
					sendFromSocket = m_outboundProxy;
				}

				if (!dialogue.ProxySendFrom.IsNullOrBlank())
				{
					reInviteRequest.Header.ProxySendFrom = dialogue.ProxySendFrom;
					// Only the address of ProxySendFrom is kept; the port is always 5060, from
					// m_defaultSIPPort.
					sendFromSocket = new SIPEndPoint(SIPProtocolsEnum.udp, new IPEndPoint(SIPEndPoint.ParseSIPEndPoint(dialogue.ProxySendFrom).Address, m_defaultSIPPort));
				}
				else
				{
					SIPDNSLookupResult lookupResult = m_sipTransport.GetRequestEndPoint(reInviteRequest, m_outboundProxy, false);
					if (lookupResult.LookupError != null)
					{
					}
					else
					{
						sendFromSocket = lookupResult.GetSIPEndPoint();
					}
				}

				if (sendFromSocket != null)
				{
					UACInviteTransaction reInviteTransaction = m_sipTransport.CreateUACTransaction(reInviteRequest, sendFromSocket, localSIPEndPoint, sendFromSocket, false);
					reInviteTransaction.CDR = null;
					// Removing before adding leaves exactly one subscription even if the
					// transaction already had this handler.
					reInviteTransaction.UACInviteTransactionFinalResponseReceived -= ReInviteTransactionFinalResponseReceived;
					reInviteTransaction.UACInviteTransactionFinalResponseReceived += ReInviteTransactionFinalResponseReceived;
					reInviteTransaction.SendInviteRequest(sendFromSocket, reInviteRequest);
				}
				else
				{
					throw new ApplicationException("Could not forward re-invite as request end point could not be determined.\r\n" + reInviteRequest.ToString());
				}
			}
			catch (Exception excp)
			{
				if (callManager.settings.LogLevel > 2)
				{
					TcpConsole.WriteLine("Exception CallManager ReInvite. " + excp.Message);
				}
			}
		}

		/// <summary>
		/// Builds an in-dialogue INVITE. From, To, Call-ID, CSeq and the route set come from the
		/// dialogue, the Contact and a new Via branch come from the local end point, and the body
		/// is declared as SDP with its length.
		/// </summary>
		private SIPRequest GetInviteRequest(SIPDialogue dialogue, SIPEndPoint localSIPEndPoint, string body)
		{
			SIPRequest inviteRequest = new SIPRequest(SIPMethodsEnum.INVITE, dialogue.RemoteTarget);

			SIPHeader inviteHeader = new SIPHeader(SIPFromHeader.ParseFromHeader(dialogue.LocalUserField.ToString()), SIPToHeader.ParseToHeader(dialogue.RemoteUserField.ToString()), dialogue.CSeq, dialogue.CallId);

			SIPURI contactURI = new SIPURI(dialogue.RemoteTarget.Scheme, localSIPEndPoint);

			inviteHeader.Contact = SIPContactHeader.ParseContactHeader("<" + contactURI.ToString() + ">");
			inviteHeader.CSeqMethod = SIPMethodsEnum.INVITE;
			inviteRequest.Header = inviteHeader;
			inviteRequest.Header.Routes = dialogue.RouteSet;
			SIPViaHeader viaHeader = new SIPViaHeader(localSIPEndPoint, CallProperties.CreateBranchId());
			inviteRequest.Header.Vias.PushViaHeader(viaHeader);
			inviteRequest.Body = body;
			inviteRequest.Header.ContentLength = body.Length;
			inviteRequest.Header.ContentType = sdpMimeContentType;

			return inviteRequest;
		}

		/// <summary>
		/// Answers the pending incoming call with 302 Moved Temporarily pointing at destination.
		/// </summary>
		public void Redirect(string destination)
		{
			m_uas.Redirect(SIPResponseStatusCodesEnum.MovedTemporarily, SIPURI.ParseSIPURIRelaxed(destination));
		}

		/// <summary>
		/// Answers the pending incoming call with 486 Busy Here.
		/// </summary>
		public void Reject()
		{
			m_uas.Reject(SIPResponseStatusCodesEnum.BusyHere, null, null);
		}

		/// <summary>
		/// Sends BYE on the tracked leg with this Call-ID through that leg's own transport. It also
		/// hangs up any incoming dialogue in m_uas regardless of ID, then runs the single-string
		/// CallFinished overload.
		/// </summary>
		public void Hangup(string callID)
		{
			foreach (KeyValuePair<string, SipConnection> kvp in sipConnections)
			{
				if (kvp.Key == callID)
				{
					if (kvp.Value.uac != null)
					{
						if (kvp.Value.uac.SIPDialogue != null)
						{
							kvp.Value.uac.SIPDialogue.Hangup(kvp.Value.sipTransport, null);

							if (callManager.settings.LogLevel > 2)
							{
								TcpConsole.WriteLine("\r\nCall Hang Up. CallID: " + callID);
							}
						}
					}
				}
			}

			if (m_uas != null)
			{
				if (m_uas.SIPDialogue != null)
				{
					m_uas.SIPDialogue.Hangup(m_sipTransport, null);
				}
			}

			if (callManager.settings.LogLevel > 2)
			{
				TcpConsole.WriteLine("\r\nFiring CallFinished event from hangup(callID) method. UniqueID: " + callID);
			}

			CallFinished(callID);
		}

		/// <summary>
		/// Hangs up the latest Call leg and the incoming dialogue where each is established, then
		/// finishes with an empty ID. Inside CallFinished the lookup for that key throws and is
		/// logged, while the token, m_uas and the end events are still handled.
		/// </summary>
		public void Hangup()
		{
			if (m_uac != null)
			{
				if (m_uac.SIPDialogue != null)
				{
					m_uac.SIPDialogue.Hangup(m_sipTransport, null);
				}
			}

			if (m_uas != null)
			{
				if (m_uas.SIPDialogue != null)
				{
					m_uas.SIPDialogue.Hangup(m_sipTransport, null);
				}
			}

			if (callManager.settings.LogLevel > 2)
			{
				TcpConsole.WriteLine("Firing CallFinihsed event from [Hangup] method.");
			}

			CallFinished(string.Empty);
		}

		/// <summary>
		/// Reached only when extra arguments are given, because a one-argument Hangup(id) binds to
		/// the overload without optional parameters. For a tracked leg with a user agent it sends
		/// BYE once, with IsHangingup blocking repeats, or CANCEL when no dialogue exists yet, and
		/// returns without finishing the call locally. Otherwise it finishes through the bool
		/// overload, where doNotCloseCall suppresses the end events.
		/// </summary>
		public void Hangup(string callID, bool doNotCloseCall = false, string reason = "")
		{
			if (sipConnections.ContainsKey(callID))
			{
				if (sipConnections[callID].uac != null)
				{
					if (sipConnections[callID].uac.SIPDialogue != null)
					{
						if (!sipConnections[callID].uac.IsHangingup)
						{
							sipConnections[callID].uac.IsHangingup = true;
							sipConnections[callID].uac.SIPDialogue.Hangup(m_sipTransport, null);
						}
					}

					else
					{
						sipConnections[callID].uac.Cancel();
					}

					return;
				}
			}

			if (callManager.settings.LogLevel > 2)
			{
				TcpConsole.WriteLine("\r\nFiring CallFinished event from hangup(callID) method. Reason: " + reason + ".  UniqueID: " + callID);
			}

			CallFinished(callID, doNotCloseCall);
		}

		/// <summary>
		/// Sends BYE for an established leg or CANCEL for one still being set up; it leaves the
		/// dictionary entry, media and handlers as they are.
		/// </summary>
		public void HangupAndRemoveConnection(string callID)
		{
			if (sipConnections.ContainsKey(callID))
			{
				if (sipConnections[callID].uac != null)
				{
					if (sipConnections[callID].uac.SIPDialogue != null)
					{
						sipConnections[callID].uac.SIPDialogue.Hangup(m_sipTransport, null);
					}
					else
					{
						sipConnections[callID].uac.Cancel();
					}
				}
			}
		}

		public void CloseAndRemoveConnection(string callID)
		{
			// END CALL and REMOVE SIPConnection without sending Bye Request

			if (sipConnections.ContainsKey(callID))
			{
				// Entries without a user agent are left in the dictionary untouched.
				if (sipConnections[callID].uac != null)
				{
					try
					{
						if (sipConnections[callID].mediaManager != null)
						{
							sipConnections[callID].mediaManager.EndCall();
							sipConnections[callID].mediaManager = null;
						}
					}
					catch (Exception exc)
					{
						if (callManager.settings.LogLevel > 2)
						{
							TcpConsole.WriteLine("\r\nSIP CLIENT: \r\nMedia Manager END CALL error: " + exc.Message);
						}
					}

					// Handlers are detached before the user agent is dropped, so later responses
					// on it no longer reach this client.
					sipConnections[callID].uac.CallAnswered -= new SIPCallResponseDelegate(CallAnswered);
					sipConnections[callID].uac.CallFailed -= new SIPCallFailedDelegate(CallFailed);
					sipConnections[callID].uac.CallRinging -= new SIPCallResponseDelegate(CallRinging);
					sipConnections[callID].uac.CallTrying -= new SIPCallResponseDelegate(CallTrying);
					sipConnections[callID].uac = null;
					sipConnections.Remove(callID);
				}
			}
		}

		/// <summary>
		/// Stops at the first connection that has a user agent, sending BYE if it is established
		/// and CANCEL otherwise, then returns. Only when no connection has a user agent does it
		/// finish with an empty ID.
		/// </summary>
		public void HangupAllConnections()
		{
			string UID = string.Empty;
			
			foreach (KeyValuePair<string, SipConnection> kvp in sipConnections)
			{
				if (kvp.Value.uac != null)
				{
					if (kvp.Value.uac.SIPDialogue != null)
					{
						kvp.Value.uac.SIPDialogue.Hangup(m_sipTransport, null);
					}
					else
					{
						kvp.Value.uac.Cancel();
					}

					return;
				}
			}

			if (callManager.settings.LogLevel > 2)
			{
				TcpConsole.WriteLine("\r\nFiring CallFinished event from hangupAllConnections(callID) method. UniqueID: " + UID);
			}

			CallFinished(UID);
		}

		#endregion


		#region Event Handlers


		#region SIPTransport Handler
		/// <summary>
		/// Handles requests that arrive outside a user agent. BYE, CANCEL, OPTIONS and NOTIFY are
		/// answered here, and unknown methods get 405.
		/// </summary>
		private void SIPTransportRequestReceived(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPRequest sipRequest)
		{
			// A BYE is matched first against tracked outbound legs, then against the incoming
			// dialogue, and gets 481 when neither matches.
			if (sipRequest.Method == SIPMethodsEnum.BYE)
			{
				if (sipConnections.ContainsKey(sipRequest.Header.CallId) && sipConnections[sipRequest.Header.CallId].uac != null && sipConnections[sipRequest.Header.CallId].uac.SIPDialogue != null)
				{
					// The reason parsed from the BYE is passed as the last status argument.
					var r = new Helpers().ParseReason(sipRequest);

					EventStatusMessage.Invoke("Call hungup by remote end.", sipRequest.Header.CallId, CallStates.Terminating, -1, r);

					SIPNonInviteTransaction bye200OkTransaction = m_sipTransport.CreateNonInviteTransaction(sipRequest, remoteEndPoint, localSIPEndPoint, null);
					SIPResponse bye200Ok = SIPTransport.GetResponse(sipRequest, SIPResponseStatusCodesEnum.Ok, null);
					bye200OkTransaction.SendFinalResponse(bye200Ok);

					if (callManager.settings.LogLevel > 2)
					{
						TcpConsole.WriteLine("Sent response to Bye Request: " + bye200Ok.StatusCode + "\r\nFiring CallFinihsed event from SIPTransportRequestReceived method.");
					}

					// During an attended transfer, a BYE from the consult leg closes only that
					// leg, with no BYE of our own, and the transfer logic is told through
					// EventTransferTargetSaidBye instead of ending the call.
					if (sipConnections[sipRequest.Header.CallId].AttendedXferInProgress)
					{
						CloseAndRemoveConnection(sipRequest.Header.CallId);
						this.EventTransferTargetSaidBye?.Invoke(sipRequest);
					}

					else
					{
						// Binds to the SIPResponse overload, which takes the Call-ID from the 200
						// OK and raises EventSipCallEnded.
						CallFinished(bye200Ok);
					}

					return;
				}

				else if (m_uas != null && m_uas.SIPDialogue != null && sipRequest.Header.CallId == m_uas.SIPDialogue.CallId)
				{
					EventStatusMessage.Invoke("Call hungup.", sipRequest.Header.CallId, CallStates.Hangup, -1, 0);

					SIPNonInviteTransaction bye200OkTransaction = m_sipTransport.CreateNonInviteTransaction(sipRequest, remoteEndPoint, localSIPEndPoint, null);
					SIPResponse bye200Ok = SIPTransport.GetResponse(sipRequest, SIPResponseStatusCodesEnum.Ok, null);
					bye200OkTransaction.SendFinalResponse(bye200Ok);
					CallFinished(bye200Ok);
					return;
				}

				SIPResponse bye481NotExistResponse = SIPTransport.GetResponse(sipRequest, SIPResponseStatusCodesEnum.CallLegTransactionDoesNotExist, null);
				m_sipTransport.SendResponse(bye481NotExistResponse);

				return;
			}


			else if (sipRequest.Method == SIPMethodsEnum.INVITE)
			{
				// A request without a To tag opens a new dialogue, and new incoming calls are
				// declined here with 603.
				if (String.IsNullOrEmpty(sipRequest.Header.To.ToTag))
				{
					SIPResponse just603Response = SIPTransport.GetResponse(sipRequest, SIPResponseStatusCodesEnum.Decline, null);
					m_sipTransport.SendResponse(just603Response);
					return;
				}

				// An INVITE within a tracked call (hold, session refresh) is answered with the
				// call's current SDP; one within no known call gets 481.
				UASInviteTransaction reInviteTransaction = m_sipTransport.CreateUASTransaction(sipRequest, remoteEndPoint, localSIPEndPoint);
				// The ?. makes inCall false when the leg has no user agent; a hold re-INVITE for a
				// tracked, established leg gets 200 with that leg's stored SDP.
				bool inCall = sipConnections.ContainsKey(sipRequest.Header.CallId) && sipConnections[sipRequest.Header.CallId].uac?.SIPDialogue != null;
				SIPResponse reInviteResponse = SIPTransport.GetResponse(sipRequest, inCall ? SIPResponseStatusCodesEnum.Ok : SIPResponseStatusCodesEnum.CallLegTransactionDoesNotExist, null);

				if (inCall)
				{
					reInviteResponse.Header.ContentType = sdpMimeContentType;
					reInviteResponse.Body = sipConnections[sipRequest.Header.CallId].uac.SIPDialogue.SDP;
				}

				reInviteTransaction.SendFinalResponse(reInviteResponse);
				return;
			}

			else if (sipRequest.Method == SIPMethodsEnum.CANCEL)
			{
				string calIDtoHit = string.Empty;
				// The CANCEL's top Via branch identifies the INVITE it targets, so the INVITE
				// server transaction is looked up by that branch.
				UASInviteTransaction uas = (UASInviteTransaction)m_sipTransport.GetTransaction(SIPTransaction.GetRequestTransactionId(sipRequest.Header.Vias.TopViaHeader.Branch, SIPMethodsEnum.INVITE));

				if (uas != null)
				{
					// Inform UAS that call has been cancelled.
					EventStatusMessage.Invoke("Call was cancelled by remote end.", sipRequest.Header.CallId, CallStates.Cancelled, -1, 0);
					SIPCancelTransaction cancelTransaction = m_sipTransport.CreateCancelTransaction(sipRequest, remoteEndPoint, localSIPEndPoint, uas);
					calIDtoHit = sipRequest.Header.CallId;
					cancelTransaction.GotRequest(localSIPEndPoint, remoteEndPoint, sipRequest);
				}
				
				else
				{
					SIPResponse sipResponse = SIPTransport.GetResponse(sipRequest, SIPResponseStatusCodesEnum.CallLegTransactionDoesNotExist, null);
					calIDtoHit = sipResponse.Header.CallId;
					m_sipTransport.SendResponse(sipResponse);
				}
				
				if (callManager.settings.LogLevel > 2)
				{
					TcpConsole.WriteLine("Firing CallFinished event from SIPTransportRequestReceived method.");
				}
				
				// Both branches end here with the request's Call-ID, so even an unmatched CANCEL
				// ends a tracked leg with that ID through the single-string overload.
				CallFinished(calIDtoHit);
				return;
			}

			
			else if (sipRequest.Method == SIPMethodsEnum.OPTIONS)
			{
				// OPTIONS are answered 200 only for multichannel accounts that allow them, and
				// only from the account's server IP; everything else gets 405. A missing To tag is
				// filled with a new one.
				if (callManager.sipAccount.IsMultichannel && callManager.sipAccount.IsOptionsAllowed && sipRequest.RemoteSIPEndPoint.Address.Equals(callManager.sipAccount.ServerIP))
				{
					SIPResponse optionsResponse = SIPTransport.GetResponse(sipRequest, SIPResponseStatusCodesEnum.Ok, null);
					optionsResponse.Header.Accept = "application/sdp";

					if (String.IsNullOrEmpty(sipRequest.Header.To.ToTag))
					{
						optionsResponse.Header.To.ToTag = CallProperties.CreateNewTag();
					}

					optionsResponse.Header.UserAgent = "Bralerio OCM 2.1.5";
					
					m_sipTransport.SendResponse(optionsResponse);

					if (callManager.settings.LogLevel > 1)
					{
						TcpConsole.Write("\r\nSIP CLIENT: OPTIONS received ");
					}
				}

				else
				{
					SIPResponse optionsResponse	= SIPTransport.GetResponse(sipRequest, SIPResponseStatusCodesEnum.MethodNotAllowed, null);
					m_sipTransport.SendResponse(optionsResponse);
				}

				return;
			}
			
			else if (sipRequest.Method == SIPMethodsEnum.NOTIFY)
			{
				// Only NOTIFYs for tracked legs are acknowledged and reported; others get no
				// response.
				var call_id = sipRequest.Header.CallId;

				if (sipConnections.ContainsKey(call_id))
				{
					SIPResponse resp200 = SIPTransport.GetResponse(sipRequest, SIPResponseStatusCodesEnum.Ok, null);
					m_sipTransport.SendResponse(resp200);
					EventNotifyOnRefer?.Invoke(call_id);
				}

				return;
			}

			

			else
			{
				// Every method not handled above gets 405 Method Not Allowed.
				SIPResponse notAllownedResp = SIPTransport.GetResponse(sipRequest, SIPResponseStatusCodesEnum.MethodNotAllowed, null);
				m_sipTransport.SendResponse(notAllownedResp);
			}
		}


		/// <summary>
		/// Final-response handler for re-INVITEs sent by ReInvite. For a 2xx to an INVITE, it
		/// records whether the peer's Allow header lists REFER. When the response carries a To tag,
		/// it raises EventHoldConfirmed, which releases Hold's wait. Non-2xx responses are ignored.
		/// </summary>
		private void ReInviteTransactionFinalResponseReceived(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPTransaction sipTransaction, SIPResponse sipResponse)
		{
			try
			{
				if ((int)sipResponse.StatusCode >= 200 && (int)sipResponse.StatusCode <= 299)
				{
					if (sipResponse.Header.CSeqMethod == SIPMethodsEnum.INVITE)
					{
						// check availability of the "REFER" method
						SipConnection connection;
						if (!string.IsNullOrEmpty(sipResponse.Header.Allow) && sipResponse.Header.CallId != null && sipConnections.TryGetValue(sipResponse.Header.CallId, out connection))
						{
							// A substring test, so an Allow of "INVITE, REFER, BYE" sets true.
							connection.IsReferAvailable = sipResponse.Header.Allow.Contains("REFER");
						}

						if (!sipResponse.Header.To.ToTag.IsNullOrBlank())
						{
							this.EventHoldConfirmed?.Invoke(sipResponse.Header.CallId);
						}
					}

					if (consoleEnabled) { Debug.WriteLine(sipResponse.Body); }
				}
			}
			catch (Exception excp)
			{
				throw excp;
			}
		}


		#endregion

		#region Call events

		/// <summary>
		/// Relays a trying response as a Trying status with its code.
		/// </summary>
		private void CallTrying(ISIPClientUserAgent uac, SIPResponse sipResponse)
		{
			EventStatusMessage.Invoke("Call trying: " + sipResponse.StatusCode + " " + sipResponse.ReasonPhrase + ".", sipResponse.Header.CallId, GlobalTypes.Call.CallStates.Trying, (int)sipResponse.StatusCode, 0);
		}


		/// <summary>
		/// Handles provisional ringing. When the response carries SDP (early media), the DTMF mode
		/// is checked, the SDP becomes the leg's remote SDP and SessionInProgressReceived fires;
		/// the leg must be tracked, or the indexer throws.
		/// </summary>
		private void CallRinging(ISIPClientUserAgent uac, SIPResponse sipResponse)
		{
			EventStatusMessage.Invoke("Call ringing: " + sipResponse.StatusCode + " " + sipResponse.ReasonPhrase + ".", sipResponse.Header.CallId, GlobalTypes.Call.CallStates.DestinationRinging, (int)sipResponse.StatusCode, 0);
			
			if (sipResponse.Header.ContentType == "application/sdp")
			{
				SDP sdpAnswer = SDP.ParseSDPDescription(sipResponse.Body);

				if (sdpAnswer != null)
				{
					CheckMediaArguments(sdpAnswer);
				}

				SDP sdp = SDP.ParseSDPDescription(sipResponse.Body);

				if (sdp != null)
				{
					sipConnections[sipResponse.Header.CallId].mediaManager.SetRemoteSDP(sdp);
				}

				SessionInProgressReceived.Invoke();
			}
		}

		/// <summary>
		/// A failure with a final response finishes through that response. Without one, but with a
		/// transaction, it finishes through the CDR's Call-ID; with no transaction, nothing is
		/// cleaned up.
		/// </summary>
		private void CallFailed(ISIPClientUserAgent uac, string errorMessage)
		{
			EventStatusMessage.Invoke("Call failed: " + errorMessage + ".", uac.SIPDialogue?.CallId, CallStates.Cancelled, -1, 0);

			if (uac.ServerTransaction != null && uac.ServerTransaction.TransactionFinalResponse != null)
			{
				CallFinished(uac.ServerTransaction.TransactionFinalResponse);
			}
			else
			{
				if (uac.ServerTransaction == null)
				{ }
				else
				{
					// Binds to the SIPResponse overload with a null response, which then takes the
					// ID from CdrCallID.
					CallFinished(null, uac.ServerTransaction.CDR.CallId);
				}
			}
		}

		/// <summary>
		/// Handles final responses for every leg. A 2xx must carry non-empty SDP, or the leg is
		/// hung up and finished. Otherwise the answer SDP drives the DTMF check and the leg's
		/// media, and EventCallAnswer and EventAttendedTargetAnswered fire. Any other final
		/// response is reported and finishes the call.
		/// </summary>
		private void CallAnswered(ISIPClientUserAgent uac, SIPResponse sipResponse)
		{
			if (callManager.settings.LogLevel > 2)
			{
				TcpConsole.Write("\r\nSIP CLIENT:\r\nSIP TRANSPORT: Response received for call " + sipResponse.Header.CallId + "\r\nFor method " + sipResponse.Header.CSeqMethod);
			}

			if ((int)sipResponse.StatusCode >= 200 && (int)sipResponse.StatusCode <= 299)
			{
				EventStatusMessage.Invoke("Call answered: " + sipResponse.StatusCode + " " + sipResponse.ReasonPhrase + ".\r\nSip Connections Count: "+sipConnections.Count.ToString(), sipResponse.Header.CallId, CallStates.DestinationAnswer, (int)sipResponse.StatusCode, 0);
				
				if (sipResponse.Header.ContentType != sdpMimeContentType)
				{
					EventStatusMessage.Invoke("Call was hungup as the answer response content type was not recognised: " + sipResponse.Header.ContentType + ". :(", sipResponse.Header.CallId, CallStates.Cancelled, (int)sipResponse.StatusCode, 0);
					HangupAndRemoveConnection(sipResponse.Header.CallId);
					CallFinished(sipResponse);
				}

				else if (sipResponse.Body.IsNullOrBlank())
				{
					EventStatusMessage.Invoke("Call was hungup as the answer response had an empty SDP payload. :(", sipResponse.Header.CallId, CallStates.Cancelled, (int)sipResponse.StatusCode, 0);
					HangupAndRemoveConnection(sipResponse.Header.CallId);
					CallFinished(sipResponse);
				}

				else
				{
					SDP sdpAnswer = SDP.ParseSDPDescription(sipResponse.Body);
					
					if (sdpAnswer != null)
					{
						CheckMediaArguments(sdpAnswer);
					}

					sipConnections[sipResponse.Header.CallId].mediaManager.SetRemoteSDP(sdpAnswer);
					EventCallAnswer.Invoke((int)sipResponse.StatusCode, sipResponse.Header.CallId);
					EventAttendedTargetAnswered?.Invoke(sipResponse);
				}
			}

			else
			{
				EventStatusMessage.Invoke("Call Declined: " + sipResponse.StatusCode + " " + sipResponse.ReasonPhrase + ".\r\nSip Connections Count: "+sipConnections.Count.ToString(), sipResponse.Header.CallId, CallStates.Cancelled, (int)sipResponse.StatusCode, 0);

				// Check if callers was declined by attended transferred destination. If so notify main process
				if ((int)sipResponse.StatusCode >= 400 && (int)sipResponse.StatusCode != 487)
				{
					// Every 4xx–6xx except 487 Request Terminated, which follows a CANCEL, is
					// reported as busy against the leg's TransferConnectionCallID; only the
					// transfer methods here set that value.
					EventTransferDestinationIsBusy?.Invoke(sipConnections[sipResponse.Header.CallId].TransferConnectionCallID);
				}

				CallFinished(sipResponse);
			}
		}
		#endregion


		#region New dialogue


		/// <summary>
		/// Sees every incoming response but acts only on 183 Session Progress with SDP. The DTMF
		/// mode is checked for any such response. The remote SDP is applied only to tracked legs
		/// with a media manager, and SessionInProgressReceived fires only for tracked legs.
		/// </summary>
		private void M_sipTransport_SIPResponseInTraceEvent(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPResponse sipResponse)
		{
			// check DTMF strategy on session progress

			if ((int)sipResponse.StatusCode == 183)
			{
				if (sipResponse.Header.ContentType == "application/sdp")
				{
					SDP sdpAnswer = SDP.ParseSDPDescription(sipResponse.Body);

					if (sdpAnswer != null)
					{
						CheckMediaArguments(sdpAnswer);
					}

					SipConnection connection;
					if (sipResponse.Header.CallId != null && sipConnections.TryGetValue(sipResponse.Header.CallId, out connection))
					{
						SDP sdp = SDP.ParseSDPDescription(sipResponse.Body);

						if (sdp != null && connection.mediaManager != null)
						{
							connection.mediaManager.SetRemoteSDP(sdp);
						}

						this.SessionInProgressReceived();
					}
				}
			}
		}


		/// <summary>
		/// Runs the DTMF check on the SDP of a 200 OK to an INVITE.
		/// </summary>
		private void CheckTelefonyEventIsAvailable(SIPResponse sipResponse)
		{
			if ((int)sipResponse.StatusCode == 200)
			{
				if (sipResponse.Header.CSeqMethod == SIPMethodsEnum.INVITE)
				{
					// check availability of RFC2833
					SDP sdpAnswer = SDP.ParseSDPDescription(sipResponse.Body);

					if (sdpAnswer != null)
					{
						CheckMediaArguments(sdpAnswer);
					}
				}
			}
		}

		/// <summary>
		/// Decides IsRFC2833Used from the first media format named "event" with
		/// telephone-event/8000 at payload type 101. Parameters 0-15 or 0-16 set it true. Other
		/// parameters set it false when any media line has a=nortpproxy:yes, and true otherwise.
		/// Scanning stops at that first match; without one, the flag keeps its earlier value.
		/// </summary>
		private void CheckMediaArguments(SDP sdpAnswer)
		{
			if (sdpAnswer.Media != null && sdpAnswer.Media.Count > 0)
			{
				bool exitFlag = false;

				foreach (SDPMediaAnnouncement ma in sdpAnswer.Media)
				{
					if (ma.MediaFormats.Count > 0)
					{
						foreach (SDPMediaFormat mf in ma.MediaFormats)
						{
							if (mf.Name == "event" && mf.FormatAttribute == "telephone-event/8000" && mf.FormatID == 101 && (mf.FormatParameterAttribute == "0-15" || mf.FormatParameterAttribute == "0-16"))
							{
								IsRFC2833Used = true;
								exitFlag = true;
								break;
							}
							else if (mf.Name == "event" && mf.FormatAttribute == "telephone-event/8000" && mf.FormatID == 101)
							{
								// check extra attributes
								if (this.CheckExtraAttributes(sdpAnswer))
									IsRFC2833Used = false;
								else
									IsRFC2833Used = true;

								exitFlag = true;
								break;
							}
						}
					}

					if (exitFlag)
						break;
				}
			}
		}

		/// <summary>
		/// True when any media announcement's extra attributes include exactly "a=nortpproxy:yes".
		/// </summary>
		private bool CheckExtraAttributes(SDP sdpAnswer)
		{
			foreach (SDPMediaAnnouncement ma in sdpAnswer.Media)
			{
				if (ma.ExtraAttributes != null && ma.ExtraAttributes.Count > 0)
				{
					foreach (string ea in ma.ExtraAttributes)
						if ("a=nortpproxy:yes" == ea)
							return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A BYE response for the latest Call leg finishes that leg, and a 200 to an INVITE records
		/// REFER support the same way the re-INVITE handler does.
		/// </summary>
		private void SIPTransportResponseReceived(SIPEndPoint localSIPEndPoint, SIPEndPoint remoteEndPoint, SIPResponse sipResponse)
		{
			if (sipResponse.Header.CSeqMethod == SIPMethodsEnum.BYE)
			{
				if (m_uac != null && m_uac.SIPDialogue != null && sipResponse.Header.CallId == m_uac.SIPDialogue.CallId)
				{
					CallFinished(sipResponse);
				}
			}

			if ((int)sipResponse.StatusCode == 200)
			{
				if (sipResponse.Header.CSeqMethod == SIPMethodsEnum.INVITE)
				{
					// check availability of the "REFER" method
					SipConnection connection;
					if (!string.IsNullOrEmpty(sipResponse.Header.Allow) && sipResponse.Header.CallId != null && sipConnections.TryGetValue(sipResponse.Header.CallId, out connection))
					{
						connection.IsReferAvailable = sipResponse.Header.Allow.Contains("REFER");
					}
				}
			}
		}
		#endregion


		#region Media events


		#region Call Finished
		/// <summary>
		/// Finish path for endings driven by a response. The ID comes from the response's Call-ID
		/// when that leg is tracked, otherwise from CdrCallID when no response is given. If neither
		/// yields one, the ID stays empty and the dictionary access throws inside the try and is
		/// logged. It ends the leg's media, cancels the token, drops the user agent without
		/// detaching handlers, clears m_uas and removes the entry. Then it raises EventSipCallEnded
		/// and, for 486 Busy Here, EventTransferFailed(486).
		/// </summary>
		private void CallFinished(SIPResponse response = null, string CdrCallID = "")
		{
			string ID = string.Empty;

			if (response != null)
			{
				if (CheckSipConnectionExists(response.Header.CallId))
				{
					ID = response.Header.CallId;
					if (callManager.settings.LogLevel > 2)
					{
						TcpConsole.Write("\r\nSIP CLIENT:\r\nGet call ID " + ID + " from response header.");
					}
				}
			}

			if (response == null)
			{
				if (!string.IsNullOrEmpty(CdrCallID))
				{
					ID = CdrCallID;

					if (callManager.settings.LogLevel > 2)
					{
						TcpConsole.Write("\r\nSIP CLIENT:\r\nGet call ID " + ID + " from CDR.");
					}
				}
			}

			try
			{
				if (sipConnections[ID].mediaManager != null)
				{
					sipConnections[ID].mediaManager.EndCall();
					sipConnections[ID].mediaManager = null;

					if (callManager.settings.LogLevel > 2)
					{
						TcpConsole.Write("\r\nSIP CLIENT:\r\nMedia Manager for call "+ID+" end call.");
					}
				}

				cancelCallTokenSource.Cancel();

				sipConnections[ID].uac = null;

				m_uas = null;

				sipConnections.Remove(ID);

				if (callManager.settings.LogLevel > 2)
				{
					TcpConsole.Write("\r\nSIP CLIENT:\r\nSip Connection  with ID " + ID + " removed from dictionary.");
				}
			}
			catch (Exception exc)
			{
				if (callManager.settings.LogLevel > 2)
				{
					TcpConsole.WriteLine("Destroying call error: " + exc.Message);
				}
			}

			this.EventSipCallEnded(ID);
            
			if (response != null && response.StatusCode == (int)SIPResponseStatusCodesEnum.BusyHere)
			{
				this.EventTransferFailed(486);
			}
		}


		/// <summary>
		/// Chosen for one-string calls. It ends the media, where a missing key throws and is
		/// logged, then cancels the token, detaches and drops the user agent, clears m_uas, removes
		/// the entry and raises the "Call ended" status and EventSipCallEnded.
		/// </summary>
		private void CallFinished(string callID = null)
		{
			try
			{
				if (sipConnections[callID].mediaManager != null)
				{
					sipConnections[callID].mediaManager.EndCall();
					sipConnections[callID].mediaManager = null;
				}
			}

			catch (Exception exc)
			{
				if (callManager.settings.LogLevel > 2)
				{
					TcpConsole.WriteLine("\r\nSIP CLIENT: \r\nMedia Manager END CALL error: " + exc.Message);
				}
			}

			cancelCallTokenSource.Cancel();

			if (CheckSipConnectionExists(callID) && sipConnections[callID].uac != null)
			{
				sipConnections[callID].uac.CallAnswered -= new SIPCallResponseDelegate(CallAnswered);
				sipConnections[callID].uac.CallFailed -= new SIPCallFailedDelegate(CallFailed);
				sipConnections[callID].uac.CallRinging -= new SIPCallResponseDelegate(CallRinging);
				sipConnections[callID].uac.CallTrying -= new SIPCallResponseDelegate(CallTrying);
				sipConnections[callID].uac = null;
			}

			m_uas = null;

			sipConnections.Remove(callID);

			if (callManager.settings.LogLevel > 2)
			{
				TcpConsole.WriteLine("\r\nSIP CLIENT:\r\nSip Connection  with ID " + callID + " removed from dictionary.");
			}

			EventStatusMessage.Invoke("Call ended.", callID, CallStates.Hangup, -1, 0);
			this.EventSipCallEnded(callID);
		}
		#endregion


		#region New Call Finisher
		/// <summary>
		/// Chosen when a bool is passed explicitly. Unlike the overload above, it checks the key
		/// before each access and leaves the token and m_uas untouched. With doNotCloseCall true,
		/// the leg is removed without a status message or EventSipCallEnded.
		/// </summary>
		private void CallFinished(string callID = null, bool doNotCloseCall = false)
		{
			try
			{
				if (sipConnections.ContainsKey(callID))
				{
					if (sipConnections[callID].mediaManager != null)
					{
						sipConnections[callID].mediaManager.EndCall();
						sipConnections[callID].mediaManager = null;
					}
				}
			}

			catch (Exception exc)
			{
				if (callManager.settings.LogLevel > 2)
				{
					TcpConsole.WriteLine("\r\nSIP CLIENT: \r\nMedia Manager END CALL error: " + exc.Message);
				}
			}


			if (sipConnections.ContainsKey(callID))
			{
				if (sipConnections[callID].uac != null)
				{
					sipConnections[callID].uac.CallAnswered -= new SIPCallResponseDelegate(CallAnswered);
					sipConnections[callID].uac.CallFailed -= new SIPCallFailedDelegate(CallFailed);
					sipConnections[callID].uac.CallRinging -= new SIPCallResponseDelegate(CallRinging);
					sipConnections[callID].uac.CallTrying -= new SIPCallResponseDelegate(CallTrying);
					sipConnections[callID].uac = null;
				}
			}

			if (sipConnections.ContainsKey(callID))
			{
				sipConnections.Remove(callID);
			}

			if (!doNotCloseCall)
			{
				EventStatusMessage.Invoke("Call ended.", callID, CallStates.Hangup, -1, 0);
				this.EventSipCallEnded(callID);
			}
		}
		#endregion
		

		/// <summary>
		/// Gives the same answer as ContainsKey for any non-null ID; for null it returns false
		/// where ContainsKey would throw.
		/// </summary>
		private bool CheckSipConnectionExists(string callID)
		{
			bool result = false;
			
			foreach (KeyValuePair<string, SipConnection> kvp in sipConnections)
			{
				if (kvp.Key == callID)
				{
					result = true;
					break;
				}
			}
			return result;
		}
		#endregion


		#endregion Event Handlers
	
		/// <summary>
		/// Disposing shuts the client down fully through Shutdown.
		/// </summary>
		public void Dispose()
		{
			Shutdown();
		}
	}
}
