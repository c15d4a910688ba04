/*
 * Declares the callbacks for message playback: audio samples as they become ready, the computed
 * message length, and completion of a message or action.
 */
using GlobalTypes;
using GlobalTypes.Configurations;
using GlobalTypes.IVR;
using GlobalTypes.Log;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace CallManager.IVR
{
    public delegate void MessageSampleReady(object sender, WaveInEventArgs e, int payloadType = -1);

    public delegate void MessageTimeCalculatedHandler(double messageTime);

    public delegate void MessagePlayComplete(PlayMessage pm);

    public delegate void MessagePlayed(IvrAction action);
}
