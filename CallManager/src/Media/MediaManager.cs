using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using NAudio.Wave;
using SIPSorcery.Net;
using GlobalTypes.Call;
using CallManager.Signaling;

namespace CallManager.Media
{
    /// <summary>
    /// The media of one call leg: its RTP session and audio channel, the SDP offered for it, and
    /// the recordings taken from it. A leg placed for a transfer (firstCallID set) only carries
    /// audio; it takes no keys and records nothing.
    /// </summary>
    public class MediaManager
    {
        private readonly global::CallManager.CallManager callManager;
        private readonly string firstCallID;

        public RTPManager _rtpManager;
        public AudioChannel _audioChannel;

        /// <summary>
        /// True when the leg's audio must be kept: the call is recorded, or a customer message may
        /// be recorded.
        /// </summary>
        public bool IsRemoteAudioRequired { get; set; }

        /// <summary>
        /// Records/&lt;queue&gt;/&lt;destination&gt;_&lt;time&gt;.wav when the running call asks
        /// for a recording; empty otherwise.
        /// </summary>
        public string RecordFileName { get; set; }

        private string sessionInProgressFileName;
        private WaveFileWriter sessionInProgressWriter;
        private byte[] lastSessionInProgressSample;
        private readonly object sessionInProgressLocker = new object();

        public MediaManager(global::CallManager.CallManager callManager) : this(callManager, null)
        {
        }

        public MediaManager(global::CallManager.CallManager callManager, string firstCallID)
        {
            this.callManager = callManager;
            this.firstCallID = firstCallID;
            RecordFileName = string.Empty;
        }

        /// <summary>
        /// Opens the RTP session on the first free port from the configured start port, and for a
        /// caller leg prepares the recording names.
        /// </summary>
        public void NewCall(string destination, bool recordSessionInProgress)
        {
            int startPort = callManager.settings.RtpStartPort > 0 ? callManager.settings.RtpStartPort : RTPManager.DEFAULT_START_RTP_PORT;
            _rtpManager = new RTPManager(global::CallManager.CallManager.DefaultLocalAddress, startPort);
            _audioChannel = new AudioChannel(_rtpManager);

            if (firstCallID == null)
            {
                _rtpManager.OnRemoteTelephoneEvent += RemoteTelephoneEventReceived;

                Call call = callManager.RunningItem?.QueueItemCall;
                if (call != null && call.RecordRequired)
                {
                    RecordFileName = GetRecordFileName(destination, string.Empty);
                    call.RecordFileName = RecordFileName;
                }
                IsRemoteAudioRequired = !string.IsNullOrEmpty(RecordFileName) || (call != null && call.CustomerMessageRecordRequired);

                if (recordSessionInProgress)
                {
                    sessionInProgressFileName = GetRecordFileName(destination, "_progress");
                }
            }
        }

        private string GetRecordFileName(string destination, string suffix)
        {
            string folder = Path.Combine(callManager.settings.RecordsPath, callManager.queueName);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, Regex.Replace(destination, "[^0-9A-Za-z+]", "_") + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + suffix + ".wav");
        }

        /// <summary>
        /// The offer of Helpers.GetSDP with this leg's own RTP port.
        /// </summary>
        public SDP GetSDP(bool usePublicIP)
        {
            SDP sdp = new Helpers().GetSDP(usePublicIP);
            sdp.Media[0].Port = _rtpManager.LocalPort;
            return sdp;
        }

        /// <summary>
        /// Sends to the address and port of the answer, with the first G.711 law it lists and its
        /// telephone-event payload type.
        /// </summary>
        public void SetRemoteSDP(SDP sdp)
        {
            bool lawChosen = false;
            foreach (SDPMediaAnnouncement announcement in sdp.Media)
            {
                if (announcement.Media != SDPMediaTypesEnum.audio)
                    continue;
                foreach (SDPMediaFormat format in announcement.MediaFormats)
                {
                    if (!lawChosen && (format.FormatID == 0 || format.FormatID == 8))
                    {
                        _rtpManager.AudioPayloadType = format.FormatID;
                        lawChosen = true;
                    }
                    else if (format.FormatAttribute != null && format.FormatAttribute.StartsWith("telephone-event"))
                    {
                        _rtpManager.EventPayloadType = format.FormatID;
                    }
                }
            }

            _rtpManager.SetRemoteEndPoint(SDP.GetSDPRTPEndPoint(sdp.ToString()));
        }

        /// <summary>
        /// Handler of RTPManager.OnRemoteAudioSampleReady for the call recording.
        /// </summary>
        public void RemoteAudioSampleReceived(byte[] sample)
        {
            if (callManager.sipClient.IsReadyToRecord)
            {
                _audioChannel.Record(sample);
            }
        }

        /// <summary>
        /// Handler of RTPManager.OnRemoteAudioSampleReady for the early media: written until the
        /// call is answered. One packet reaches it once however many times it is subscribed.
        /// </summary>
        public void SessionInProgressAudioSampleReceived(byte[] sample)
        {
            if (sessionInProgressFileName == null || callManager.RunningItem?.QueueItemCall?.CallAnswerTime != null)
                return;

            lock (sessionInProgressLocker)
            {
                if (ReferenceEquals(sample, lastSessionInProgressSample) || sessionInProgressFileName == null)
                    return;
                lastSessionInProgressSample = sample;

                if (sessionInProgressWriter == null)
                {
                    sessionInProgressWriter = new WaveFileWriter(sessionInProgressFileName, new WaveFormat(8000, 16, 1));
                }
                sessionInProgressWriter.Write(sample, 0, sample.Length);
            }
        }

        private void RemoteTelephoneEventReceived(byte[] payload)
        {
            callManager.ivr?.DtmfRFC_Detector?.ProcessingTelephonePayloadType(payload);
        }

        /// <summary>
        /// Stops the RTP session and finishes the recordings.
        /// </summary>
        public void EndCall()
        {
            _rtpManager?.Close();
            _audioChannel?.Close();

            lock (sessionInProgressLocker)
            {
                sessionInProgressFileName = null;
                if (sessionInProgressWriter != null)
                {
                    sessionInProgressWriter.Dispose();
                    sessionInProgressWriter = null;
                }
            }
        }

        public void Close()
        {
            EndCall();
        }
    }
}
