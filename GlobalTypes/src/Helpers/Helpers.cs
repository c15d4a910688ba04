/*
 * Static helpers that build dated report directories, format per-attempt call state text, measure
 * how long a call has been listened to and find the centre of a parent's bounds.
 */
using GlobalTypes.Call;
using GlobalTypes.Queue.Item;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GlobalTypes.Helpers
{
    public class Helpers
    {
        /// <summary>
        /// Seteaza directoarele ce vor fi create pentru rapoartele din dataProvider
        /// </summary>
        public static string SetDatedDirectiories(string reportsPath=null)
        {
            // Month and day are zero-padded so the folders sort correctly; for example, month 3
            // becomes "03".
            String year = DateTime.Now.Year.ToString();
            String month = DateTime.Now.Month.ToString().PadLeft(2, '0');
            String day = DateTime.Now.Day.ToString().PadLeft(2, '0');

            // The folder path is reportsPath, then year, month and day. It is created only when
            // missing, and the combined path is returned either way.
            if (!Directory.Exists(Path.Combine(reportsPath, year, month, day)))
            {
                Directory.CreateDirectory(Path.Combine(reportsPath, year, month, day));
            }

            return Path.Combine(reportsPath, year, month, day);
        }

        public static string GetCallStatesByAttempt(QueueItem item)
        {
            string result = string.Empty;
            foreach (var state in item.CallStateByAttempts)
            {
                result += state + "; ";
            }

            // States "A" and "B" give "A; B; ", which the two trims reduce to "A; B".
            return result.TrimEnd(' ').TrimEnd(';');
        }

        public static string GetCallStateByAttemptNr(QueueItem item,int nr)
        {
            if (item.CallStateByAttempts.Count > 0)
            {
                // Only the last attempt is read. The text after the first ':' is kept up to and
                // including the first '.', so "2:No answer. 10s" yields "No answer.".
                string call = item.CallStateByAttempts.LastOrDefault();
                var index = call.IndexOf(":");
                call=call.Remove(0,index+1);
                index = call.IndexOf(".");
                return call.Remove(index+1);
            }
            else return string.Empty;
        }

        public static int GetListenedTime(Call.Call call)
        {
            // Returns milliseconds since the call was answered. The span ends at the end time if
            // the call has ended and at the current time otherwise. Unanswered calls give 0.
            int listenedTime = 0;
            if (call.CallEndTime != null)
            {
                if (call.CallAnswerTime != null)
                {
                    listenedTime = Convert.ToInt32((call.CallEndTime.Value - call.CallAnswerTime.Value).TotalMilliseconds);
                }
            }
            else
            {
                if (call.CallAnswerTime != null)
                {
                    listenedTime = Convert.ToInt32((DateTime.Now - call.CallAnswerTime.Value).TotalMilliseconds);
                }
            }
            return listenedTime;
        }
        public static double[] GetCenterOfParent(double pw, double ph, double px, double py)
        {
            // Returns the parent's centre as [x, y]; a width of 200 at left 10 gives x = 110.
            return new double[2] { pw / 2 + px, ph / 2 + py };
        }
    }
}
