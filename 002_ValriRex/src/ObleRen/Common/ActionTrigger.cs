/*
 * Runs a callback on the thread pool after an optional delay, and merges activations. Any number
 * of Activate calls made while a run is waiting or in progress lead to just one more run. All
 * state changes happen under a lock on this instance.
 */
using System;
using System.Threading.Tasks;


namespace ObleRen.Common
{
    public class ActionTrigger
    {
        private readonly Action action;
        private bool running;
        private bool pending;

        private int delay;

        public ActionTrigger(Action action, int delay = 0)
        {
            this.action = action;
            this.delay = delay;
        }

        public void Activate()
        {
            lock (this)
            {
                pending = true;
                if (!running)
                {
                    StartTask();
                }
            }
        }

        private void TaskProc()
        {
            try
            {
                action();
            }
            finally
            {
                lock (this)
                {
                    // Starts one more run if Activate was called while the action ran. Being in
                    // finally stops running from staying true if the action throws.
                    StartTask();
                }
            }
        }

        /// <summary>
        /// Callers must already hold the lock on this.
        /// </summary>
        private void StartTask()
        {
            if (pending)
            {
                running = true;
                Task.Delay(delay).ContinueWith(t => TaskProc());
                pending = false;
            }
            else
            {
                running = false;
            }
        }
    }
}
