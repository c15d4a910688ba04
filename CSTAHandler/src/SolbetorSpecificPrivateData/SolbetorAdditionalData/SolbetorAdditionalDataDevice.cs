/*
 * Encodes a DeviceObject as additional data. Its ByteArray is wrapped in a universal, primitive
 * TLV with tag 6, and the base class then wraps that in tag 6 again.
 */
using ASN1;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorAdditionalData
{
    class SolbetorAdditionalDataDevice : SolbetorAdditionalData
    {
        public  DeviceObject Device { get; set; }

        public SolbetorAdditionalDataDevice(DeviceObject _device)
        {
            Device = _device;
        }

        protected sealed override byte[] GetAdditionalDataArgument()
        {
            return UniversalTypes.EncodeTLV(Device.ByteArray, TagClass.UNIVERSAL, TagForm.Primitive,
                6);
        }
    }
}
