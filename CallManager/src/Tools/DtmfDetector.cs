/*
 * Detects in-band DTMF tones in audio and raises EventCapturedDtmfTone with each tone once it
 * ends. Audio comes either from a WASAPI loopback capture of a device found by its friendly name,
 * or from the DTMF wave provider of a SIP client's audio channel. CaptureDtmf starts or stops
 * buffer reading on the analyzer, and Dispose unsubscribes and releases the capture.
 * HighResolutionTimerElapsedEventArgs is a small event argument that carries a delay value.
 */
using System;
using System.Timers;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Dsp;
using DtmfDetection;
using DtmfDetection.NAudio;
using LaNet.TCP.TcpConsole;
using GlobalTypes;
using AppData = GlobalTypes.AppData;
using Log = GlobalTypes.Log;
using CallManager.Media;
using CallManager.Signaling;

namespace CallManager.Tools
{
    public class DtmfDetector: IDisposable
    {
        LiveAudioDtmfAnalyzer analyzer = null;
        WasapiLoopbackCapture loopback = null;
        /// <summary>
        /// Because this field is static, every detector shares the device found last; if no
        /// friendly name matches, it keeps whatever value it already held.
        /// </summary>
        public static MMDevice mmDevice = null;

        public string accountName;

        public DtmfDetector(string audioDeviceFriendlyName)
        {
            //select device
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
            // Endpoints are searched across every data flow and every state, so disabled or
            // unplugged devices can match too; the first match wins.
            MMDeviceCollection deviceCollection = enumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.All);
            foreach(MMDevice device in deviceCollection)
            {
                if(device.FriendlyName == audioDeviceFriendlyName)
                {
                    mmDevice = device;
                    break;
                }
            }
             loopback = new WasapiLoopbackCapture(mmDevice) { ShareMode = AudioClientShareMode.Shared };
             MMDevice mm = WasapiCapture.GetDefaultCaptureDevice();
             MMDevice mm2 = WasapiLoopbackCapture.GetDefaultLoopbackCaptureDevice();

             analyzer = new LiveAudioDtmfAnalyzer(loopback, true);
             analyzer.DtmfToneStopped += On_EventCapturedDtmfTone;
             analyzer.StartCapturing();
        }

        public DtmfDetector(Signaling.SIPClient sipClient)
        {
            try
            {
                accountName = sipClient.callManager.accountName;
                // accountName is set before the analyzer is built, so the failure message can
                // still name the account when a later step throws.
                analyzer = new LiveAudioDtmfAnalyzer(sipClient.mediaManager._audioChannel.dtmf_waveProvider, true);
                analyzer.DtmfToneStopped += On_EventCapturedDtmfTone;
                analyzer.StartBufferReading();
            }
            catch (Exception ex)
            {
                // A failed start is only logged; analyzer may then stay null, which is why
                // CaptureDtmf uses null-conditional calls.
                TcpConsole.WriteLine("Inband DTMF detector could not start at SipClient of " + accountName + " Call Manager: " + ex.Message);
            }
        }

        public event CapturedDtmfTone EventCapturedDtmfTone;

        /// <summary>
        /// Passing true resumes reading from the analyzer's buffer and false pauses it; if the
        /// analyzer was never created, nothing happens.
        /// </summary>
        public void CaptureDtmf(bool startStop)
        {
            if(startStop == true)
            {
                analyzer?.StartBufferReading();
            }
            else
            {
                analyzer?.StopBufferReading();
            }
        }

        protected virtual void On_EventCapturedDtmfTone(DtmfToneEnd phoneKey)
        {
            // The log line appears only when LogLevel is above 4 or the VERBOSE category is
            // enabled, but subscribers are notified either way.
            if((AppData.RegistrationData.LogLevel > 4) || AppData.RegistrationData.LogCategories.Contains(Log.LogCategory.VERBOSE))
                TcpConsole.WriteLine("Inband DTMF Decoded: " + phoneKey.ToString() + " at SipClient of " + accountName + " Call Manager.");
            EventCapturedDtmfTone?.Invoke(phoneKey.DtmfTone);
        }

        /// <summary>
        /// Errors while stopping are swallowed, so the loopback is still released even if the
        /// analyzer fails to stop; loopback is set to null so a second call skips it.
        /// </summary>
        public void Dispose()
        {
            if(analyzer != null)
            {
                analyzer.DtmfToneStopped -= On_EventCapturedDtmfTone;
                try
                {
                    analyzer.StopBufferReading();
                }
                catch
                {

                }
            }
            if(loopback != null)
            {
                try
                {
                    loopback.StopRecording();
                    loopback.Dispose();
                }
                catch
                {

                }
                loopback = null;
            }
        }

        /// <summary>
        /// The finalizer runs the same cleanup, in case Dispose was never called.
        /// </summary>
        ~DtmfDetector()
        {
            Dispose();
        }


    }//class DtmfDetector

    /// <summary>
    /// The constructor is internal, so only this assembly can create these args; Delay is read-only
    /// once set.
    /// </summary>
    public class HighResolutionTimerElapsedEventArgs : EventArgs
    {
        internal HighResolutionTimerElapsedEventArgs(double delay)
        {
            Delay = delay;
        }

        public double Delay { get; }
    }
}//namespace
