/*
 * Wraps a System.Timers.Timer that calls the given action every period milliseconds between Start
 * and Stop. IsRunning only reflects which of those two methods was called last.
 */
using System;
using System.Timers;

namespace ValriRex.Devices.Universals.Commoms
{
    public class Watcher
    {
        private readonly Timer _watcher;
        private bool _isRunning;

        private event Action Work;

        public bool IsRunning => _isRunning;

        public Watcher(int period, Action work)
        {
            _watcher = new Timer(period);
            _watcher.Elapsed += OnEvent;
            // AutoReset makes the timer fire repeatedly, and Elapsed runs on a thread-pool thread,
            // so the work must tolerate being called off the caller's thread.
            _watcher.AutoReset = true;
            Work = work;
        }

        public void Start()
        {
            _watcher.Start();
            _isRunning = true;
        }

        public void Stop()
        {
            _watcher.Stop();
            _isRunning = false;
        }

        public void OnEvent(object state, ElapsedEventArgs e)
        {
            Work?.Invoke();
        }
    }
}
