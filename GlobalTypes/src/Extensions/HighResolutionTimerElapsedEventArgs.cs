/*
 * Event data that carries a single Delay value, set once through the constructor.
 */
using System;
namespace GlobalTypes.Extensions
{
    public class HighResolutionTimerElapsedEventArgs : EventArgs
    {
        public double Delay { get; }

        public HighResolutionTimerElapsedEventArgs(double delay)
        {
            Delay = delay;
        }
    }
}
