/*
 * Turns RTP telephone-event payloads into DTMF key events. ProcessingTelephonePayloadType takes a
 * lock, asks CheckRFC2833DTMF for a digit, appends the digit to a running string used for logging,
 * and raises OnRemoteDtmfToneReceived. A counter of consecutive packets with the end flag set
 * decides when a digit is taken. Reset clears that string and counter, but not the last digit.
 */
using System;
using System.Linq;

namespace CallManager.IVR
{
    public class RTP_PayloadTypeResolver
    {
        private int dtmf = -1;

        private int rtpEventCount = 0;

        private string receivedDTMFstring = String.Empty;

        public event Action<GlobalTypes.IVR.PhoneKey> OnRemoteDtmfToneReceived;

        public Object locker;
        public RTP_PayloadTypeResolver()
        {
            this.receivedDTMFstring = String.Empty;
            this.rtpEventCount = 0;
            this.locker = new Object();
        }

        public void Reset()
        {
            this.receivedDTMFstring = String.Empty;
            this.rtpEventCount = 0;
        }

        public void ProcessingTelephonePayloadType(byte[] udpPacket)
        {
            lock (this.locker)
            {
                // CheckRFC2833DTMF reads this.dtmf before it is overwritten here. For a run of
                // end-flag packets carrying event 5, the counter goes 1, 2, 3 and the results are
                // -1, 5, -1. So each run reports only one digit.
                this.dtmf = this.CheckRFC2833DTMF(udpPacket);

                if (this.dtmf != -1)
                {
                    if (this.dtmf >= 0 && this.dtmf <= 16)
                    {
                        // Event codes map as follows: 10 becomes "*", 11 becomes "#", and the rest
                        // are written in hex, so 12 becomes "C" and 16 becomes "10".
                        this.receivedDTMFstring += this.dtmf == 10 ? "*" : this.dtmf == 11 ? "#" : this.dtmf.ToString("X");
                        if (GlobalTypes.AppData.RegistrationData.LogLevel > 4 || GlobalTypes.AppData.RegistrationData.LogCategories.Contains(GlobalTypes.Log.LogCategory.IVR))
                            LaNet.TCP.TcpConsole.TcpConsole.WriteLine("\r\nRFC 2833 DTMF Received = " + this.dtmf + "\r\nReceived DTMF string: " + this.receivedDTMFstring);
                        this.OnRemoteDtmfToneReceived((GlobalTypes.IVR.PhoneKey)this.dtmf);
                    }
                }
            }
        }

        /// <summary>
        /// In RFC 2833 event payloads, byte 0 is the event code and the top bit of byte 1 is the
        /// end flag.
        /// </summary>
        private int CheckRFC2833DTMF(byte[] udpPacket)
        {
            int result = -1;

            if (udpPacket.Length >= 2 && (udpPacket[1] & 128) == 128)
            {
                ++this.rtpEventCount;

                if (this.rtpEventCount >= 2 && this.rtpEventCount <= 3)
                {
                    if (this.dtmf == -1)
                    {
                        result = (int)udpPacket[0];
                    }
                }
            }
            else
            {
                this.rtpEventCount = 0;
            }

            return result;
        }
    }
}
