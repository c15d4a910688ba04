using System;
using System.Diagnostics;
using System.Threading;
using GlobalTypes.Extensions;

namespace SyroNix.HR_Timer
{
    /// <summary>
    /// Packet timer: raises Elapsed every Interval milliseconds from its own thread, measured by a
    /// Stopwatch, so RTP packets are paced more finely than System.Timers allows.
    /// </summary>
    public class HighResolutionTimer
    {
        private volatile bool isRunning;
        private Thread thread;

        /// <summary>
        /// Tick interval in milliseconds.
        /// </summary>
        public float Interval { get; set; } = 1f;

        public bool IsRunning
        {
            get { return isRunning; }
        }

        public event EventHandler<HighResolutionTimerElapsedEventArgs> Elapsed;

        public void Start()
        {
            if (isRunning)
                return;

            isRunning = true;
            thread = new Thread(ExecuteTimer);
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Highest;
            thread.Name = "High Resolution Timer";
            thread.Start();
        }

        public void Stop(bool joinThread = true)
        {
            isRunning = false;

            // The timer thread itself must not wait for itself.
            if (joinThread && thread != null && Thread.CurrentThread != thread)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// Stops the timer and lets its thread end.
        /// </summary>
        public void Dispose()
        {
            Stop();
            thread = null;
        }

        private void ExecuteTimer()
        {
            float nextTrigger = 0f;
            Stopwatch stopwatch = Stopwatch.StartNew();

            while (isRunning)
            {
                nextTrigger += Interval;
                double elapsed;

                while (true)
                {
                    elapsed = ElapsedHiRes(stopwatch);
                    double diff = nextTrigger - elapsed;
                    if (diff <= 0f)
                        break;

                    if (diff < 1f)
                        Thread.SpinWait(10);
                    else if (diff < 5f)
                        Thread.SpinWait(100);
                    else if (diff < 15f)
                        Thread.Sleep(1);
                    else
                        Thread.Sleep(10);

                    if (!isRunning)
                        return;
                }

                double delay = elapsed - nextTrigger;
                Elapsed?.Invoke(this, new HighResolutionTimerElapsedEventArgs(delay));
            }

            stopwatch.Stop();
        }

        private static double ElapsedHiRes(Stopwatch stopwatch)
        {
            return stopwatch.ElapsedTicks * (1000.0 / Stopwatch.Frequency);
        }
    }
}
