/*
 * Result codes for opening and using a connection, grouped by numeric range: 0 to 22 for device,
 * I/O and socket errors, 50 for an unknown error, 101 to 133 for sequence errors, and 200 upward
 * for outcomes of the CSTA link. The values are not contiguous, so code converting from an int
 * must not assume every number in a range is defined.
 */
namespace CSTAHandler
{
    public enum ConnectionResult
    {
        NOERROR = 0,
        NODEVICE = 1,
        NOOPEN = 2,
        OPENALLREADY = 3,
        INIT_ERROR = 4,
        ACCOCIATIONERROR = 5,
        DEVICE_REMOVE = 6,
        READ_ERROR = 7,
        WRITE_ERROR = 8,
        READSIZE_ERROR = 9,
        WRITESIZE_ERROR = 10,
        SEQUENCE_ERROR = 11,
        RCV_THREAD_BEGIN_ERROR = 12,
        CLOSE_WAITFOR_ERROR = 13,
        ERROR_NOT_READY = 14,
        ERROR_ACCESS_DENIED = 15,
        CONNECTION_REFUSED_ERROR = 20,
        TIMEOUT_ERROR = 21,
        HOST_UNREACHABLE_ERROR = 22,
        UNKNOWN_ERROR = 50,
        /// <summary>
        /// Each SEQ value is 100 plus the two digits in its name, e.g. SEQ_23_ERROR is 123.
        /// </summary>
        SEQ_01_ERROR = 101,
        SEQ_02_ERROR = 102,
        SEQ_11_ERROR = 111,
        SEQ_12_ERROR = 112,
        SEQ_20_ERROR = 120,
        SEQ_23_ERROR = 123,
        SEQ_30_ERROR = 130,
        SEQ_33_ERROR = 133,
        // Outcomes of PBXHandler.Connect: associated, or the link could not be opened.
        CSTA_CONNECTED = 200,
        CSTA_XML_CSTA_PARSER = 201,
        CSTA_CONNRESET = 202,
        CSTA_WSAECONNREFUSED = 203,
        CSTA_TIMEOUT_ERROR = 204
    }
}
