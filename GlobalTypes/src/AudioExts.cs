/*
 * Holds two static listings of audio file extensions: a list of bare names for matching and one
 * pipe-separated string for display.
 */
using System.Collections.Generic;

namespace GlobalTypes
{
    /// <summary>
    /// Represents Supported by NAudio Media Foundation Reader
    /// </summary>
    public class AudioExts
    {
        /// <summary>
        /// Entries have no leading dot.
        /// </summary>
        public static List<string> Exts = new List<string>() { "wav", "wma", "mp3", "ogg", "oga", "mogg", "aac", "aif", "cda", "m4a", "m4b", "opus", "gsm", "flac", "weba", "sln" };

        public static string AudioExtsFilter = ".wav | .wma | .mp3 | .ogg | .oga | .mogg | .aac | .aif | .cda | .m4a | .m4b | .opus | .gsm | .flac | .weba |.sln";
    }
}
