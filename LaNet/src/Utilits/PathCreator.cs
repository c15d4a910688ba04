/*
 * Builds date-stamped locations from the local clock: a dir/yyyy/MM/dd directory made on demand,
 * and a file name with the time of day put in before its extension.
 */
using System;
using System.IO;

namespace LaNet.Utilits
{
    public static class PathCreator
    {
        /// <summary>
        /// Creates (if missing) and returns dir/yyyy/MM/dd.
        /// </summary>
        public static string SetDatedDirectiories(string dir)
        {
            // The clock is read once, so year, month and day come from the same instant even at
            // midnight.
            DateTime now = DateTime.Now;
            string dated = Path.Combine(dir, now.ToString("yyyy"), now.ToString("MM"), now.ToString("dd"));
            Directory.CreateDirectory(dated);
            return dated;
        }

        /// <summary>
        /// name.ext becomes name_HH-mm-ss.fff.ext.
        /// </summary>
        public static string GetTimedFileName(string name)
        {
            return Path.GetFileNameWithoutExtension(name) + "_" + DateTime.Now.ToString("HH-mm-ss.fff") + Path.GetExtension(name);
        }
    }
}
