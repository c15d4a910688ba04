/*
 * Appends the lines of one UTF-8 text file to another, dropping the appended file's first line.
 * The constructor does all the work, reading both files fully and then overwriting the origin
 * file.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GlobalTypes.Configurations
{
    public class FileConcatenation
    {
        public FileConcatenation(string originFileName, string appendedFileName)
        {
            // Read appended file

            var appendedStrList = new List<string>();

            using (StreamReader r = new StreamReader(appendedFileName, Encoding.UTF8))
            {
                while (!r.EndOfStream)
                {
                    appendedStrList.Add(r.ReadLine());
                }

                if (appendedStrList.Count > 0)
                {
                    // Dropping the first line means an appended file with a single line adds
                    // nothing.
                    appendedStrList.RemoveAt(0);
                }
            }

            // Read origin file
            var originStrList = new List<string>();

            // The whole origin file is read into memory before anything is written, because the
            // same path is opened again below for overwriting.
            using (StreamReader r = new StreamReader(originFileName, Encoding.UTF8))
            {
                while (!r.EndOfStream)
                {
                    originStrList.Add(r.ReadLine());
                }
            }

            foreach (string s in appendedStrList)
            {
                originStrList.Add(s);
            }

            // Write origin file
            using (StreamWriter w = new StreamWriter(originFileName, false, Encoding.UTF8))
            {
                foreach (string s in originStrList)
                {
                    // WriteLine ends every line with the writer's newline, so the result always
                    // ends with one. Encoding.UTF8 also makes the writer emit a byte-order mark.
                    w.WriteLine(s);
                }
            }
        }
    }
}
