/*
 * Parses an incoming report that the switching function's devices changed and logs the first TLV's
 * raw bytes to the console as hex; the description adds a fixed line to the base text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ASN1;

namespace CSTAHandler
{
    /// <summary>
    /// Reports that the devices of the switching function have changed.
    /// </summary>
    public class SwitchingFunctionsDevicesChanged : Invoke
    {
        internal SwitchingFunctionsDevicesChanged(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {
            Populate(tlvList);
            StringBuilder sb = new StringBuilder();

            // Each byte prints as two lowercase hex digits, so bytes 0x0A, 0xFF give "0aff".
            foreach (byte b in tlvList[0].message)
                sb.AppendFormat("{0:x2}", b);

            string hexString = sb.ToString();
            Console.WriteLine("Switching Functions Device Changed.\r\nReceived Invoke Hex: " + hexString);
        }

        public override string GetMessageDescription()
        {
            return string.Format(base.GetMessageDescription() + "\n Switching Function Devices Changed");
        }
    }
}
