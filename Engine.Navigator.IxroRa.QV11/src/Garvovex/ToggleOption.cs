using System;

namespace Garvovex
{
    /// <summary>
    /// The state of a running toggle, handed to the code it wraps.
    /// </summary>
    public interface IToggleStatus
    {
        /// <summary>Switches the option back off now; the end of the toggle does not switch it again.</summary>
        void Restore();

        void TemporaryUntoggleAndExecute(Action code);

        T TemporaryUntoggleAndExecute<T>(Func<T> code);
    }

    /// <summary>
    /// An option switched on for the length of a block of code (for example: drawing disabled).
    /// Blocks nest and may run on several threads at once: the option is switched on when the
    /// first block starts and off when the last one ends. The on action is told whether it
    /// switches on again after a temporary switch-off.
    /// </summary>
    public class ToggleOption
    {
        private readonly Action<bool> _on;
        private readonly Action _off;
        private readonly object _sync = new object();
        private int _count;
        private bool _restored;

        public ToggleOption(Action<bool> on, Action off)
        {
            _on = on;
            _off = off;
        }

        public ToggleOption(Action on, Action off)
            : this(on == null ? (Action<bool>)null : temporary => on(), off)
        {
        }

        /// <summary>How many blocks are running (0 when the option is off).</summary>
        public int Count
        {
            get { return _count; }
        }

        public void Begin()
        {
            lock (_sync)
            {
                if (_count++ == 0)
                {
                    _restored = false;
                    _on?.Invoke(false);
                }
            }
        }

        public void End()
        {
            lock (_sync)
            {
                if (--_count == 0 && !_restored)
                {
                    _off?.Invoke();
                }
            }
        }

        public T Toggle<T>(Func<IToggleStatus, T> code)
        {
            Begin();
            try
            {
                return code(new Status(this));
            }
            finally
            {
                End();
            }
        }

        public void Toggle(Action<IToggleStatus> code)
        {
            Toggle<object>(status => { code(status); return null; });
        }

        public T Toggle<T>(Func<T> code)
        {
            return Toggle(status => code());
        }

        public void Toggle(Action code)
        {
            Toggle<object>(status => { code(); return null; });
        }

        /// <summary>
        /// Runs code with the option off; when blocks are running, the option is switched off
        /// before and on again after.
        /// </summary>
        public T OutsideOfToggle<T>(Func<T> code)
        {
            lock (_sync)
            {
                if (_count == 0 || _restored) return code();
                _off?.Invoke();
                try
                {
                    return code();
                }
                finally
                {
                    _on?.Invoke(true);
                }
            }
        }

        public void OutsideOfToggle(Action code)
        {
            OutsideOfToggle<object>(() => { code(); return null; });
        }

        private class Status : IToggleStatus
        {
            private readonly ToggleOption _option;

            public Status(ToggleOption option)
            {
                _option = option;
            }

            public void Restore()
            {
                lock (_option._sync)
                {
                    if (_option._restored) return;
                    _option._restored = true;
                    _option._off?.Invoke();
                }
            }

            public void TemporaryUntoggleAndExecute(Action code)
            {
                _option.OutsideOfToggle(code);
            }

            public T TemporaryUntoggleAndExecute<T>(Func<T> code)
            {
                return _option.OutsideOfToggle(code);
            }
        }
    }
}
