/*
 * Both public writers build one timestamped text block and hand it to Write, which resolves the
 * path, serializes file access through one static lock and discards any failure.
 */
using System;
using System.IO;
using System.Text;

namespace LaNet.Log
{
    /// <summary>
    /// Text logs. A bare file name is written beside the program; logging never throws.
    /// </summary>
    public static class LogUtils
    {
        private static readonly object fileLock = new object();

        public static void WriteErrLog(Exception ex, string message, bool append, string file)
        {
            // The entry is a millisecond timestamp line, the message line and ex.ToString() (empty
            // when ex is null), each ended by CRLF.
            Write(file, append, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\r\n" + message + "\r\n" + (ex == null ? string.Empty : ex.ToString()) + "\r\n");
        }

        public static void WriteErrLog(Exception ex, string message, string file)
        {
            WriteErrLog(ex, message, true, file);
        }

        public static void WriteLog(string title, string text, bool append, string file)
        {
            Write(file, append, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + title + text + "\r\n");
        }

        private static void Write(string file, bool append, string text)
        {
            try
            {
                // Path.Combine returns file unchanged when it is rooted, so an absolute path is
                // written where it points.
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
                // The lock is static, so it orders writers within this process only.
                lock (fileLock)
                {
                    // With append false the file's previous contents are replaced.
                    using (var sw = new StreamWriter(path, append, Encoding.UTF8))
                        sw.Write(text);
                }
            }
            catch
            {
            }
        }
    }
}
