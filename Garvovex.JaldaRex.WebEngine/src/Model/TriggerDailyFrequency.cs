/*
 * Holds a trigger's time-of-day settings: a single Time, and a repeat period bounded by StartTime
 * and EndTime, tagged by a type that the constructor sets to Once. Only PeriodMillis checks its
 * input.
 */
using Garvovex.JaldaRex.Repo.Model;
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class TriggerDailyFrequency
    {
        #region private fields

        private Guid _id;
        private int? _periodMillis;
        private TimeSpan? _time;
        private TimeSpan? _startTime;
        private TimeSpan? _endTime;
        private TriggerDailyFrequencyType _triggerDailyFrequencyType;

        #endregion

        #region properties

        public TriggerDailyFrequency()
        {
            TriggerDailyFrequencyType = TriggerDailyFrequencyType.Once ;
        }

        public Guid Id { get { return _id; } set { _id = value; } }

        public TimeSpan? Time { get { return _time; } set { _time = value; } }

        public int? PeriodMillis
        {
            get
            {
                return _periodMillis;
            }
            set
            {
                // Accepts 1 to 86,399,999 milliseconds, under one day: 3,600,000 (one hour) is
                // stored, while 0 or 86,400,000 throws before assignment and keeps the old value.
                // Null passes, since lifted comparisons with null are false.
                if (value <= 0 || value >= 24 * 60 * 60 * 1000)
                    throw new ArgumentOutOfRangeException("PeriodMillis must be in [0, 24*60*60*1000] exclusive range");

                _periodMillis = value;
            }
        }

        public TimeSpan? StartTime { get { return _startTime; } set { _startTime = value; } }

        public TimeSpan? EndTime { get { return _endTime; } set { _endTime = value; } }

        public TriggerDailyFrequencyType TriggerDailyFrequencyType { get { return _triggerDailyFrequencyType; } set { _triggerDailyFrequencyType = value; } }

        #endregion
    }
}
