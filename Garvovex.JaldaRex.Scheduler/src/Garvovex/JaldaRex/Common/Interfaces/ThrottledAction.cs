using System;
using System.Threading;

namespace Garvovex.JaldaRex.Common.Interfaces
{
    /// <summary>
    /// Runs an action at most once per interval: calls that come while a run is pending are folded
    /// into that run, which starts when the interval since the last run has passed.
    /// </summary>
    public class ThrottledAction
    {
        private readonly Action _action;
        private readonly TimeSpan _interval;
        private readonly object _lock = new object();
        private readonly Timer _timer;
        private bool _pending;
        private DateTime _lastRun = DateTime.MinValue;

        public ThrottledAction(Action action, TimeSpan interval)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            _action = action;
            _interval = interval;
            _timer = new Timer(_ => Run(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Invoke()
        {
            lock (_lock)
            {
                if (_pending)
                    return;
                _pending = true;
                var wait = _lastRun + _interval - DateTime.UtcNow;
                _timer.Change(wait > TimeSpan.Zero ? wait : TimeSpan.Zero, Timeout.InfiniteTimeSpan);
            }
        }

        private void Run()
        {
            lock (_lock)
            {
                _pending = false;
                _lastRun = DateTime.UtcNow;
            }
            _action();
        }
    }
}
