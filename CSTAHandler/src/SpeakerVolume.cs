/*
 * Plain holder pairing an auditory apparatus with a volume number, with no behaviour of its own.
 */
namespace CSTAHandler
{
    public class SpeakerVolume
    {
        public AuditoryApparatus auditoryApparatus { get; set; }

        public int Volume { get; set; }
    }
}
