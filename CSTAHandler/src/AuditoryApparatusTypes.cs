namespace CSTAHandler
{
    /// The supported audible media source/sinks at the end points of media connections, e.g, media calls and extension-to-extension connections.
    /// The audible media sink may be a display on a TV. 
    /// 
    /// CurrentUsedAudio:         Use a media sink currently used by other end points of the media connection.
    /// HandsetHeadset:           a handset
    /// SpeakerPhone:             a speakerphone
    public enum AuditoryApparatusTypes
    {
        /// <summary>
        /// The values start at 0x30, not 0. Mapping the enum by position would give the wrong
        /// codes.
        /// </summary>
        CurrentUsedAudio     = 0x30,
        HandsetHeadset       = 0x31,
        SpeakerPhone         = 0x32
    }
}
