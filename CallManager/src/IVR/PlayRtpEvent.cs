/*
 * Sends one phone key as five 4-byte payloads tagged 101, one per tick of the shared packet timer
 * after StartEvent. The first two ticks send second byte 0x0a and the next three send 0x8a. After
 * that the instance only signals completion.
 */
using System;

namespace CallManager.IVR
{
    public class PlayRtpEvent : IDisposable
    {
        int tickCount = 0;
        private byte[] sample = new byte[320];
        public int phoneKey = 15;

        private ushort sequenseNumber;
        private uint timesatamp;
        private uint sscrId;

        public event MessageSampleReady EventRTP_EventSampleReady;
        public event RTP_EventPlayComplete EventPlayComplete;
        public PlayRtpEvent(int phoneKey)
        {
            this.phoneKey = phoneKey;
        }

        public void StartEvent()
        {
            GlobalEvents.EventPacketTimerTick += PacketTimer_Elapsed;
        }

        private void PacketTimer_Elapsed(object sender, GlobalTypes.Extensions.HighResolutionTimerElapsedEventArgs e)
        {
            // tickCount stops at 5, so from the sixth tick on nothing is sent, but
            // EventPlayComplete fires on every tick until Dispose unsubscribes.
            if (tickCount >= 5)
            {
                EventPlayComplete?.Invoke(this);
            }

            if (tickCount >= 2 && tickCount < 5)
            {
                byte[] sample = new byte[] { Convert.ToByte(phoneKey), 0x8a, 0x0, 0xA0 };
                tickCount++;
                EventRTP_EventSampleReady?.Invoke(this, new NAudio.Wave.WaveInEventArgs(sample, 0), 101);
            }
            else if (tickCount >= 0 && tickCount < 2)
            {
                // Convert.ToByte throws OverflowException for a phoneKey outside 0–255, which
                // stops that tick before tickCount advances.
                byte[] sample = new byte[] { Convert.ToByte(phoneKey), 0x0a, 0x0, 0xA0 };
                tickCount++;
                EventRTP_EventSampleReady?.Invoke(this, new NAudio.Wave.WaveInEventArgs(sample, 0), 101);
            }
        }

        public void Dispose()
        {
            GlobalEvents.EventPacketTimerTick -= PacketTimer_Elapsed;
        }
        ~PlayRtpEvent()
        {
            Dispose();
        }
    }
}
