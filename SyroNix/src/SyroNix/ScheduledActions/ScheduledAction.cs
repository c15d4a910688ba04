/*
 * Runs a callback once after a delay in milliseconds, using a System.Timers.Timer on a pool
 * thread. The first elapse disposes the timer, invokes the handler and then marks the action
 * completed.
 */
using System;
using System.Timers;

namespace SyroNix.ScheduledActions
{
    public class ScheduledAction : IDisposable
    {
        public Action<object, object> actionHandler = null;
        private Timer DelayTimer { get; set; }

        public Guid ActionID { set; get; }
        public bool IsCompleted { set; get; }
        public bool IsRunning { set; get; }

        private object param0;
        private object param1;

        public ScheduledAction(int delay, Action<object, object> actionHandler)
        {
            this.actionHandler = actionHandler;
            IsRunning = true;
            IsCompleted = false;
            // With a delay of zero or less no timer is created, so the handler is never invoked
            // here and IsCompleted stays false.
            if (delay > 0)
            {
                DelayTimer = new Timer(delay);
                DelayTimer.AutoReset = true;
                DelayTimer.Elapsed += DelayTimer_Elapsed;
                DelayTimer.Start();
            }
        }

        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is disposed before the handler runs, so the handler does not fire
            // repeatedly even though AutoReset is true.
            DelayTimer.Dispose();
            actionHandler(param0, param1 );
            IsCompleted = true;
        }
        #region destructor

        public void Dispose()
        {
            if (DelayTimer != null) DelayTimer.Dispose();
            actionHandler = null;
        }

        ~ScheduledAction()
        {
            Dispose();
        }
        #endregion
    }
}
