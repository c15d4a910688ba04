/*
 * Pairs a device with the new extension number meant for it.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public struct SolbetorChangeExtNo
    {
        public DeviceObject DeviceID { get; set; }
        public string newExtNo { get; set; }
    }
}
