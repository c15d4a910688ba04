/*
 * Polls a condition every 50 ms until it holds or the time runs out, and then checks it once more
 * so that a late success still counts.
 */
using System;
using System.Threading;

namespace Shared
{
    internal static class Wait
    {
        public static bool Until(Func<bool> condition, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
