/*
 * Decodes a speaker volume event report into the invoking device, the auditory apparatus and the
 * volume, and formats them as text. Tags other than 2, 3 and 4 are ignored.
 */
using System.Collections.Generic;
using ASN1;

namespace CSTAHandler
{
    public class SpeakerVolumeEvent : CSTAEventReportArgument
    {
        public DeviceObject invokingDevice { get; private set; }

        public AuditoryApparatus auditoryApparatus { get; private set; }

        public int speakerVolume { get; private set; }

        internal SpeakerVolumeEvent(List<TLV> tlvList, ConnectionHandler ch)
            : base(ch)
        {

            Populate(tlvList);

            foreach (TLV t in argument.TLVList)
            {

                switch (t.Tag.TagValue)
                {
                    case 3:

                        invokingDevice = new DeviceObject(t);
                        break;

                    case 4:

                        auditoryApparatus = new AuditoryApparatus(t);
                        break;

                    case 2:

                        // Read as a plain integer from the element's value. It stays 0 when tag 2
                        // is absent.
                        speakerVolume = UniversalTypes.FromByteArrayToInt(t.Value);
                        break;
                }
            }

        }

        public override string GetMessageDescription()
        {
            // invokingDevice and auditoryApparatus are dereferenced directly, so a report missing
            // tag 3 or tag 4 throws here.
            return string.Format(base.GetMessageDescription() + "\n Speaker Volume Event:(" + argument.TLVList.Count.ToString()+ ")"
                +"\n      Invoking Device:"+ invokingDevice.Number 
                +"\n      Auditory Apparatus:" +auditoryApparatus.Type.ToString()
                +"\n      Speaker Volume:"+speakerVolume.ToString());
        }

    }
}
