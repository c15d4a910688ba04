/*
 * Declares the callback that reports a captured DTMF tone to its subscribers.
 */
using DtmfDetection;
using GlobalTypes;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Log;
using LaNet.TCP.TcpConsole;
using NAudio.Wave;

namespace CallManager.Tools
{
    public delegate void CapturedDtmfTone(DtmfTone phoneKey);
}
