/*
 * Holds a room with its checked status and clean-up status as plain settable properties, with no
 * decoding.
 */
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorServices;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorRoomStatusListEntry
    {
        public DeviceObject Room { set; get; }
        public SolbetorRoomStatus CheckedStatus { get; set; }
        public SolbetorCleanUpStatus CleanUpStatus { get; set; }

    }
}
