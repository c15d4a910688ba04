/*
 * Writes a reflection dump of one queue item to an hourly debug log in the application's
 * Logs\Debug folder. The constructor builds the file name and creates the folder if needed, then
 * hands off to LogThreadMethod. That method formats the item on a background thread and appends
 * the text under a process-wide lock, so concurrent dumps do not interleave in the shared file.
 */
using GlobalTypes.Queue.Item;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using GlobalTypes;
using System.Threading;

namespace SyroNix
{
    public class DebugUtility
    {
        private static readonly object fileLock = new object();

        public DebugUtility(QueueItem item)
        {
            // The name is year-month-day_hour, with month, day and hour padded to two digits (hour
            // 7 becomes "07"), so all dumps made within one hour go to the same file.
            string dateFilter = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Day.ToString().PadLeft(2, '0') + "_" + DateTime.Now.Hour.ToString().PadLeft(2, '0');
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs" + "\\Debug", dateFilter + ".txt");

            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Logs" + "\\Debug"))
            {
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\Logs" + "\\Debug");
            }

            LogThreadMethod(fileName, item);
        }

        private void LogThreadMethod(string fileName, QueueItem item)
        {
            Thread buildThread = new Thread(() =>
                {
                    StringBuilder tempStr = new StringBuilder();
                    // Formatting is tried up to 60 times. Any exception clears the partial text,
                    // waits 50 ms and starts over, and the break leaves after the first full pass.
                    // If all 60 tries fail (about 3 s of waiting), the buffer is empty and only a
                    // blank line is written.
                    for (int i = 0; i < 60; i++)
                    {
                        try
                        {
                            FieldInfo[] fields = item.GetType().GetFields();
                            PropertyInfo[] attributes = item.GetType().GetProperties();
                            // These three properties are left out of the top-level list because
                            // each is dumped property by property in its own section below.
                            List<string> excluded = new List<string>() { "QueueItemInfo", "QueueItemOptions", "QueueItemCall" };
                            tempStr.Append("\r\nGENERAL ITEM INFORMATION" + DateTime.Now.ToString() + "." + DateTime.Now.Millisecond);
                            List<PropertyInfo> facs = attributes.Where(ft => ft.GetType() == typeof(string) || ft.GetType() == typeof(int) || ft.GetType() == typeof(bool)).ToList();
                            foreach (PropertyInfo f in attributes)
                            {
                                if (excluded.Contains(f.Name))
                                    continue;
                                // Names are padded to 60 columns to line up the values, and a null
                                // value prints as an empty string through ?.ToString().
                                tempStr.Append("\r" + f.Name.PadRight(60, ' ') + f.GetValue(item)?.ToString());
                            }

                            {
                                List<PropertyInfo> attri = item.QueueItemInfo.GetType().GetProperties().ToList();
                                tempStr.Append("\r\nQUEUE ITEM INFO");
                                foreach (PropertyInfo f in attri)
                                {
                                    tempStr.Append("\r" + f.Name.PadRight(60, ' ') + f.GetValue(item.QueueItemInfo)?.ToString());
                                }
                            }

                            {
                                List<PropertyInfo> attri = item.QueueItemOptions.GetType().GetProperties().ToList();
                                tempStr.Append("\r\nQUEUE ITEM OPTIONS");
                                foreach (PropertyInfo f in attri)
                                {
                                    tempStr.Append("\r" + f.Name.PadRight(60, ' ') + f.GetValue(item.QueueItemOptions)?.ToString());
                                }
                            }

                            {
                                List<PropertyInfo> attri = item.QueueItemCall.GetType().GetProperties().ToList();
                                tempStr.Append("\r\nQUEUE CALL INFO");
                                foreach (PropertyInfo f in attri)
                                {
                                    tempStr.Append("\r" + f.Name.PadRight(60, ' ') + f.GetValue(item.QueueItemCall)?.ToString());
                                }
                            }

                            tempStr.Append("\n\n");
                        }
                        catch (Exception ex) { tempStr.Clear(); Thread.Sleep(50); continue; }
                        break;
                    }
                    // Writers from different threads share the hourly file, so they write one at a
                    // time.
                    lock (fileLock)
                    using (StreamWriter sw = new StreamWriter(fileName, true, Encoding.UTF8))
                    {
                        sw.WriteLine(tempStr.ToString());
                    }
                });
            // As a background thread it does not keep the process alive, so a dump still running
            // when the process exits may not be written; the constructor itself returns right
            // away.
            buildThread.IsBackground = true;
            buildThread.Start();
        }

    }
}
