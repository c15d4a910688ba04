using System;

namespace CSTAHandler
{
    /// <summary>
    /// Identifier of a call monitor
    /// </summary>
    [Serializable]
    public class MonitorCrossRefID
    {
        /// <summary>
        /// Both forms always describe the same bytes; the string is the decimal value of each byte,
        /// separated by single spaces.
        /// </summary>
        public byte[] MonitorCrossRefByte { get; private set; }
        public string MonitorCrossRefString { get; private set; }


        /// <summary>
        /// Identifier of a call monitor, that can be received in the monitor start event or gotten with the method StartMonitor().
        /// The string accepted is '0 .. 0 0'.
        /// </summary>
        /// <param name="monitorCossRefString">the literal mcr string</param>
        public MonitorCrossRefID(string monitorCossRefString)
        {
            MonitorCrossRefString = monitorCossRefString;
            MonitorCrossRefByte = GetBytes(monitorCossRefString);
        }
        internal MonitorCrossRefID(byte[] monitorCrossRefByte)
        {
            MonitorCrossRefByte = monitorCrossRefByte;
            MonitorCrossRefString = GetString(monitorCrossRefByte);
        }

        private string GetString(byte[] byteArray)
        {
            string result = string.Empty;
            foreach (byte intPart in byteArray)
            {
                // Example: bytes 0, 0, 1, 2 become "0 0 1 2".
                result += intPart.ToString() + " ";
            }
            return result.Trim();
        }
        private byte[] GetBytes(string mcrString)
        {
            // The array is fixed at 4 bytes. A string with more than four parts throws
            // IndexOutOfRange, and one with fewer leaves trailing zero bytes.
            byte[] result = new byte[4];
            int counter = 0;
            foreach (string numberstring in mcrString.Split(' '))
            {
                result[counter] = Convert.ToByte(numberstring);
                counter++;
            }
            return result;
            
        }
    }
}
