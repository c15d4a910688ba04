using System.Collections.Generic;
using ASN1;
using CSTAHandler;

namespace CSTAHandler
{
    /// <summary>
    /// Class DigitsReportingCriteria stores the criteria for reporting collected digits.
    /// </summary>
    public class DigitsReportingCriteria
    {
        /// <summary>
        /// The number of collected digits for which dcoll/amfm sevice should report.
        /// </summary>
        public int numChars { get; private set; }
        /// <summary>
        /// Collected DTMF for which dcoll/amfm sevice should report..
        /// </summary>
        public char flushChar { get;private set; }
        /// <summary>
        /// The timeout(tens of seconds) in which dcoll/amfm sevice should report.
        /// </summary>
        public int timeout { get; private set; }

        /// <summary>
        /// Contructor of the DigitsReportingCriteria class. Initializes properties.
        /// </summary>
        /// <param name="_numChars">Amount of collected digits for which dcoll/amfm sevice should report.</param>
        /// <param name="_flushCHar">DTMF for which dcoll/amfm sevice should report.</param>
        /// <param name="_timeout">Timeout(tens of seconds) in which dcoll/amfm sevice should report.</param>
        public DigitsReportingCriteria(int _numChars, char _flushCHar, int _timeout)
        {
            numChars = _numChars;
            flushChar = _flushCHar;
            timeout = _timeout;
        }
        /// <summary>
        /// Encodes the sequence as the count tagged 0, the flush character as an IA5 string, then
        /// the timeout tagged 1; the receiver relies on this order.
        /// </summary>
        internal byte[] Encode()
        {
            List<byte[]> ByteArrayList = new List<byte[]>
            { 
                UniversalTypes.EncodeImplicitInteger(numChars, 0), 
                UniversalTypes.EncodeIA5String(flushChar.ToString()), 
                UniversalTypes.EncodeImplicitInteger(timeout, 1)
            };
            return UniversalTypes.EncodeSequence(ByteArrayList);
        }
    }
}
