using CallManager.Tools;
using GlobalTypes;
using AppData = GlobalTypes.AppData;
using Log = GlobalTypes.Log;
using GlobalTypes.Call;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.IVR;
using LaNet.TCP.TcpConsole;
using NAudio.Wave;
using SIPSorcery.Net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi;
using DtmfDetection;
using System.Timers;


namespace CallManager.IVR
{
    /// <summary>
    /// Runs one IVR scenario for a single call: it owns the steps, routes detected keys to the
    /// current node, and relays audio samples outward.
    /// </summary>
    public class IVR
    {
        #region public properties

        public CallManager callManager;

        public Call call;
        public List<IvrStep> steps;
        public IvrStep CurrentStep { get; set; }

        public IvrNode CurrentNode { get; set; }

        public string LocalVariable { get; set; } = null;
        public Dictionary<string, string> LocalVariables { get; set; }

        private float masterVolume;
        float masterVolumeScalar;

        private PlayMessage SilenceToPlay { get; set; }

        public string currentDestination = string.Empty;
        #endregion

        #region DTMF Detectors

        public RTP_PayloadTypeResolver DtmfRFC_Detector;
        public global::CallManager.Tools.DtmfDetector dtmfInBandDetector;
        #endregion

        #region constructors
        public GlobalTypes.Configurations.IVR.IvrConfiguration ivrConfig;
        #endregion

        #region restart constructor

        /// <summary>
        /// Is used for creating a dummy IVR to be used for SIP Register authentication issues
        /// </summary>
        /// <param name="testVariable"></param>
        public IVR(bool testVariable, GlobalTypes.Call.Call call)
        {
            ivrConfig = new GlobalTypes.Configurations.IVR.IvrConfiguration();
            // SetNewDefault returns the configuration to use, so its result replaces the instance
            // created on the line above.
            ivrConfig = ivrConfig.SetNewDefault("default", PhoneKey.numeric_asterisk, null);
        }

        public IVR(CallManager callManager, string currentDestination, GlobalTypes.Call.Call call)
        {
            this.callManager = callManager;
            this.call = call;
            // The currentDestination parameter is never used; the field always takes the callee
            // phone number.
            this.currentDestination = call.Phone;

            LocalVariables = new Dictionary<string, string>(20);

            // The scenario cache is shared by all calls, and it is created lazily by the first IVR
            // that finds it null.
            if (InMemoryScenarioCollection.ScenarioCollection == null)
            {
                InMemoryScenarioCollection.ScenarioCollection = new ConcurrentDictionary<string, GlobalTypes.Configurations.IVR.IvrConfiguration>();
            }


            if (InMemoryScenarioCollection.ScenarioCollection.ContainsKey(call.IvrScenario))
            {
                ivrConfig = InMemoryScenarioCollection.ScenarioCollection[call.IvrScenario];
                if (callManager?.settings.LogLevel >= 1)
                {
                    TcpConsole.WriteLine("Scenario " + call.IvrScenario + " read from in memory collection. Callee: " + call.Phone);
                }
            }
            else
            {
                // On a cache miss the scenario is read from Scenarios/<name>.scn relative to the
                // working directory.
                ivrConfig = (GlobalTypes.Configurations.IVR.IvrConfiguration)GlobalTypes.Configurations.IVR.Serializaton.DeserializeXmlToObj(@"Scenarios/" + call.IvrScenario + ".scn");


                // Another call may have cached the same scenario since the check above. TryAdd
                // then fails, and this call keeps its own freshly read copy.
                if (!InMemoryScenarioCollection.ScenarioCollection.ContainsKey(call.IvrScenario))
                {
                    // A null result from deserialization is cached as well, so later calls for
                    // this scenario also get null and fall through to the default below.
                    InMemoryScenarioCollection.ScenarioCollection.TryAdd(call.IvrScenario, ivrConfig);
                    if (callManager?.settings.LogLevel >= 1)
                    {
                        TcpConsole.WriteLine("Scenario " + call.IvrScenario + " read from file. Callee: " + call.Phone);
                    }
                }
            }
            
            // Falls back to a default configuration when neither the cache nor the file yields
            // one, so ivrConfig is never null past this point.
            if (ivrConfig == null)
            {
                ivrConfig = new GlobalTypes.Configurations.IVR.IvrConfiguration();
                ivrConfig = ivrConfig.SetNewDefault("default", PhoneKey.numeric_asterisk, null);
            }

            if (ivrConfig.IsDtmfRequired)
            {
                // The RFC 2833 resolver is only created when the scenario needs keys; otherwise
                // DtmfRFC_Detector stays null, and Close checks for that.
                DtmfRFC_Detector = new RTP_PayloadTypeResolver();
                DtmfRFC_Detector.Reset();

                DtmfRFC_Detector.OnRemoteDtmfToneReceived += RFC_DtmfToneReceived;
            }
        }

        /// <summary>
        /// Must run before StartIVR, because StartFromPoint and StartStepFromAnyPoint only search
        /// this list. Calling it again builds new step objects.
        /// </summary>
        public void PopulateSteps()
        {
            steps = new List<IvrStep>();

            foreach (var step in ivrConfig.steps)
            {
                IvrStep station = new IvrStep(this, step);
                station.EventStepPassed += Step_EventStepPassed;

                steps.Add(station);
            }

            EventScenarioLoaded?.Invoke();
        }

        public void SetupDtmfDetector()
        {
            // if RFC2833 is not used set up the WaveStream to be watched for the DTMF live analysis
            if (!callManager.sipClient.IsRFC2833Used)
            {
                // additionaly, activate MediaChannel routine so it can start feading the dtmf_waveProvider buffer to be watched by The Dtmf Tone Detector
                if (callManager.ivr.ivrConfig.IsDtmfRequired)
                {
                    // The in-band buffer is only created on the first setup. It uses 8 kHz, 16-bit
                    // mono, the format of narrowband telephony audio.
                    if (callManager.ivr.dtmfInBandDetector == null)
                    {
                        callManager.sipClient.mediaManager._audioChannel.dtmf_waveProvider = new BufferedWaveProvider(new WaveFormat(8000, 16, 1));
                        // BufferedWaveProvider throws when its buffer is full by default.
                        // Discarding keeps the media path running if the detector falls behind.
                        callManager.sipClient.mediaManager._audioChannel.dtmf_waveProvider.DiscardOnBufferOverflow = true; // we need to do some custom since the default is to throw an exception
                    }
                }

                // A new detector is created on every call to this method, even when one already
                // exists.
                dtmfInBandDetector = new global::CallManager.Tools.DtmfDetector(callManager.sipClient);

                dtmfInBandDetector.EventCapturedDtmfTone += InBandDtmfToneCaptured;
                // start watching for dtmf analysis
                if (AppData.RegistrationData.LogLevel >  4 || AppData.RegistrationData.LogCategories.Contains(Log.LogCategory.Debug))
                {
                    TcpConsole.WriteLine("Live DTMF analyser started for SIP Account " + callManager.accountName);
                }
            }
        }

        /// <summary>
        /// Mutes the audio output device with the given friendly name and remembers its volume levels.
        /// </summary>
        /// <param name="audioDeviceFriendlyName"></param>
        private void MuteAudioOut(string audioDeviceFriendlyName)
        {
            MMDeviceEnumerator deviceEnumerator = new MMDeviceEnumerator();
            MMDeviceCollection devices = deviceEnumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.All);

            foreach (MMDevice device in devices)
            {
                if (device.FriendlyName == audioDeviceFriendlyName)
                {
                    // Both the dB level and the scalar are saved so UnmuteAudioOut can restore the
                    // exact volume. Only the first device whose name matches is affected.
                    masterVolume = device.AudioEndpointVolume.MasterVolumeLevel;
                    masterVolumeScalar = device.AudioEndpointVolume.MasterVolumeLevelScalar;
                    device.AudioEndpointVolume.Mute = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Unmutes the audio output device with the given friendly name and restores its remembered volume levels.
        /// </summary>
        /// <param name="audioDeviceFriendlyName"></param>
        private void UnmuteAudioOut(string audioDeviceFriendlyName)
        {
            MMDeviceEnumerator deviceEnumerator = new MMDeviceEnumerator();
            MMDeviceCollection devices = deviceEnumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.All);

            foreach (MMDevice device in devices)
            {
                if (device.FriendlyName == audioDeviceFriendlyName)
                {
                    // Restores the levels saved by MuteAudioOut; if mute never ran, the fields
                    // still hold their default of zero.
                    device.AudioEndpointVolume.MasterVolumeLevel = masterVolume;
                    device.AudioEndpointVolume.MasterVolumeLevelScalar = masterVolumeScalar;
                    device.AudioEndpointVolume.Mute = false;
                    break;
                }
            }
        }
        #endregion

        #region start methods from starting node

        /// <summary>
        /// Starts the IVR scenario from the starting point.
        /// </summary>
        /// <param name="startPoint"></param>
        public void StartIVR(IvrNodePoint startPoint = null)
        {
            {
                // the normal start
                if (startPoint == null)
                {
                    // Only the first step whose start point equals the scenario start point is
                    // started. If none matches, nothing runs and no error is raised.
                    StartFromPoint(ivrConfig.startNodePoint);
                }
                // from middleware restart
                else
                {
                    // A restart point selects its step by step number rather than by node point,
                    // so the step can resume partway through.
                    StartStepFromAnyPoint(startPoint);
                }
                
            }
        }

        #endregion

        /// <summary>
        /// Is used for playing the silence in order to avoid not sending any RTP samples during the running IVR  (needed at least for Asterisk)
        /// </summary>
        public void StartPlaySilence()
        {
            // A new player is created on every call, and the reference to any earlier player is
            // overwritten.
            SilenceToPlay = new PlayMessage();
            SilenceToPlay.EventMessageSampleReady += PassActionAudioSample;
            
            SilenceToPlay.PlaySilence();
        }


        public void StopPlaySlilence()
        {
            // Unsubscribing before stopping keeps any sample that arrives late from being passed
            // on into the call stream.
            if(SilenceToPlay != null)
            {
                SilenceToPlay.EventMessageSampleReady -= PassActionAudioSample;
                SilenceToPlay.StopPlaySilence();
            }
        }

        #region private methods

        /// <summary>
        /// Is used for running the full scenario.
        /// </summary>
        /// <param name="point"></param>
        private void StartFromPoint(IvrNodePoint point)
        {
            foreach (IvrStep step in steps)
            {
                if (step.StepStartNodePoint.EqualToPoint(point))
                {
                    if (AppData.RegistrationData.LogLevel > 4 || AppData.RegistrationData.LogCategories.Contains(Log.LogCategory.IvrSteps))
                    {
                        TcpConsole.WriteLine("Trying to start IVR from step " + step.Name);
                    }
                    step.StartStep();
                    break;
                }
            }
        }

        /// <summary>
        /// Is used in re-try last step case when middleware restart is done or UDP signalling was broken for any reason.
        /// </summary>
        /// <param name="point"></param>
        private void StartStepFromAnyPoint(IvrNodePoint point)
        {
            foreach (IvrStep step in steps)
            {
                if (step.stepNumber == point.StepNumber)
                {
                    step.StartStepFromPoint(point);
                    break;
                }
            }
        }


        #endregion

        /// <summary>
        /// Event handler for IvrStep complited event
        /// </summary>
        /// <param name="nodeExitPointer"></param>
        private void Step_EventStepPassed(ExitPointer nodeExitPointer)
        {
            // Whenever any step passes, the whole IVR is reported as completed with that step's
            // exit instruction.
            On_EventIvrCompleted(nodeExitPointer.workinExitInstruction);
        }



        /// <summary>
        /// Event handler for processing Dtmf object sent by IVR Dtmf Tone Detector
        /// </summary>
        /// <param name="phoneKey"></param>
        private void RFC_DtmfToneReceived(PhoneKey phoneKey)
        {
            On_EventDtmfToneDetected(phoneKey);
        }

        /// <summary>
        /// Event handler for processing InBand Dtmf object sent by IVR Dtmf Tone Detector
        /// </summary>
        /// <param name="phoneKey"></param>
        private void InBandDtmfToneCaptured(DtmfTone phoneKey)
        {
            On_EventDtmfToneDetected((PhoneKey)phoneKey.Key);
        }

        /// <summary>
        /// This event handler is used for passing Audio data from any MediaChannel instance source to the Audio Channel Stream (for instance playback recorded audio (per example voicemail) or 
        /// playback silence to avoid not sending any RTP samples during the interaction with an IVR Detector object (IRequiresRtp_interface) - events are RequireRTP_SourceActivation / RequireRTP_SourceSuspend 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void PassRtpEvent(object sender, WaveInEventArgs e, int payloadType = -1)
        {
            On_EventMessageSampleReady(sender, e, payloadType);
        }

        #region Events

        public event DtmfToneDetected EventDtmfToneDetected;
        protected virtual void On_EventDtmfToneDetected(PhoneKey phoneKey)
        {
            // External listeners are notified first; the key is then passed to the active node, if
            // there is one.
            EventDtmfToneDetected?.Invoke(phoneKey);

            CurrentNode?.ProcessPhoneKeySequence(phoneKey);
        }


        /// <summary>
        /// This event handler is used for passing Audio data from any MediaChannel instance source to the Audio Channel Stream (for instance playback recorded audio (per example voicemail) or 
        /// playback silence to avoid not sending any RTP samples during the interaction with an IVR Detector object (IRequiresRtp_interface) - events are RequireRTP_SourceActivation / RequireRTP_SourceSuspend 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void PassActionAudioSample(object sender, WaveInEventArgs e, int payloadType = -1)
        {
            On_EventMessageSampleReady(sender, e, payloadType);
        }
        public event MessageSampleReady EventMessageSampleReady;
        protected virtual void On_EventMessageSampleReady(object sender, WaveInEventArgs e, int payloadType = -1)
        {
            EventMessageSampleReady?.Invoke(sender, e, payloadType);
        }


        /// <summary>
        /// Is used for passing Mute - event  outside IVR in order to mute microphone in Call Window
        /// </summary>
        public event MuteSipClientMicrophone EventMuteSipClientMicrophone;
        protected virtual void On_EventMuteSipClientMicrophone()
        {
            EventMuteSipClientMicrophone?.Invoke();
        }

        /// <summary>
        /// Is used for passing Mute - event  outside IVR in order to unmute microphone in Call Window
        /// </summary>
        public event UnmuteSipClientMicrophone EventUnmuteSipClientMicrophone;
        protected virtual void On_EventUnmuteSipClientMicrophone()
        {
            EventUnmuteSipClientMicrophone?.Invoke();
        }


        public event IVR_ClosedHandler EventIvrClosed;

        public event IvrCompleted EventIvrCompleted;
        protected virtual void On_EventIvrCompleted(ExitInstructions finalAction)
        {
            EventIvrCompleted?.Invoke(finalAction);
        }

        public event ScenarioLoaded EventScenarioLoaded;
        #endregion

        /// <summary>
        /// Unsubscribes the DTMF sources, stops every step, and only then raises EventIvrClosed.
        /// </summary>
        public void Close()
        {
            // stop watching for dtmf
            if (DtmfRFC_Detector != null)
            {
                DtmfRFC_Detector.OnRemoteDtmfToneReceived -= RFC_DtmfToneReceived;
            }
            if (dtmfInBandDetector != null)
            {
                dtmfInBandDetector.EventCapturedDtmfTone -= InBandDtmfToneCaptured;
                dtmfInBandDetector.Dispose();
            }

            // PopulateSteps must have run first; otherwise steps is null and this loop throws.
            foreach (var step in steps)
            {
                step.StopStep();
            }

            // callManager is null for an IVR built with the test constructor, so this line would
            // throw there.
            if (callManager.settings.LogLevel > 3)
            {
                TcpConsole.WriteLine("IVR closed by failed or call ended event.");
            }
            
            EventIvrClosed?.Invoke();
        }
    }
}
