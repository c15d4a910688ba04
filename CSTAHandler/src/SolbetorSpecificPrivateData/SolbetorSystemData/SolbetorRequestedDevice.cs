/*
 * Encodes a requested device as one of two tagged forms: a device ID under constructed context tag
 * 0, or a device category under tag 1.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    internal class SolbetorRequestedDevice 
    {

        byte[] EncodedByteArray;

        public SolbetorRequestedDevice(DeviceObject deviceID)
        {


            EncodedByteArray = UniversalTypes.EncodeTLV(deviceID.ByteArray, TagClass.CONTEXT_SPECIFIC, TagForm.constructed, 0);

        }

        public SolbetorRequestedDevice(SolbetorDeviceCategory solbetorDeviceCategory)
        {

            EncodedByteArray = UniversalTypes.EncodeTLV(solbetorDeviceCategory.GetEncodedSolbetorDeviceCategory(), TagClass.CONTEXT_SPECIFIC, TagForm.constructed, 1);


        }
        /// <summary>
        /// Returns the bytes built once in the constructor.
        /// </summary>
        internal byte[] GetEncodedSolbetorRequestedDevice()
        {
            return EncodedByteArray;
        }


    }
}
