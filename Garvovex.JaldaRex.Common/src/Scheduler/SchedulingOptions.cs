/*
 * Holds optional scheduling settings in which null means not set. Each setter checks a non-null
 * value and throws ArgumentException before storing it, so a rejected value leaves the previous
 * one in place.
 */
using System;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    [Serializable]
    public class SchedulingOptions
    {
        private int? _priority;
        private int? _maxRetry;
        private int? _waitBeforeRetry;
        private int? _runTimeout;

        public int? Priority
        {
            get => _priority;

            set
            {
                // Priority accepts 0 through 1000 inclusive: 1000 passes, while 1001 or -1 throws.
                if (value != null && (value < 0 || value > 1000))
                    throw new ArgumentException("Priority must be in [0, 1000] inclusive range");

                _priority = value;
            }
        }

        public int? MaxRetry
        {
            get => _maxRetry;

            set
            {
                // MaxRetry, WaitBeforeRetry and RunTimeout share this rule: zero is allowed and
                // any negative value throws.
                if (value != null && value < 0)
                    throw new ArgumentException("MaxRetry should be greater than or equal to 0");

                _maxRetry = value;
            }
        }

        public int? WaitBeforeRetry
        {
            get => _waitBeforeRetry;

            set
            {
                if (value != null && value < 0)
                    throw new ArgumentException("WaitBeforeRetry should be greater than or equal to 0");

                _waitBeforeRetry = value;
            }
        }

        public int? RunTimeout
        {
            get => _runTimeout;

            set
            {
                if (value != null && value < 0)
                    throw new ArgumentException("RunTimeout should be greater than or equal to 0");

                _runTimeout = value;
            }
        }
    }
}
