/*
 * Describes when a trigger fires within a day, either once at a set time or repeatedly between a
 * start and an end time, and turns that into the seconds, minutes and hours fields of cron
 * expressions. ToCronLeftExpressions picks the builder from TriggerDailyFrequencyType. The
 * periodic builder emits one expression for the start hour, up to hoursCount expressions for the
 * middle hours, and one for the end hour, with help from FirstMinuteAfter, PeriodicCronPart and
 * GCD. The setters reject times of 24 hours or more, and the builders check that the fields they
 * need are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class TriggerDailyFrequency
    {
        public virtual Guid Id { get; set; }

        public virtual TimeSpan? Time { get; set; }

        private int? _periodMillis;
        public virtual int? PeriodMillis
        {
            get { return _periodMillis; }
            set
            {
                // A null value passes, because both comparisons are false for null; otherwise only
                // 1 to 86,399,999 ms is kept.
                if (value <= 0 || value >= 24 * 60 * 60 * 1000)
                {
                    throw new ArgumentOutOfRangeException("PeriodMillis must be in [0, 24*60*60*1000] exclusive range");
                }
                _periodMillis = value;
            }
        }

        private TimeSpan? _startTime;
        public virtual TimeSpan? StartTime
        {
            get { return _startTime; }
            set 
            { 
                if(value.HasValue)
                {
                    if (value.Value.TotalHours >= 24) throw new ArgumentOutOfRangeException("Start time must be between 00:00:00 and 23:59:59");                
                }

                _startTime = value;
            }
        }

        private TimeSpan? _endTime;
        public virtual TimeSpan? EndTime
        {
            get { return _endTime; }
            set {
                if (value.HasValue)
                {
                    if (value.Value.TotalHours >= 24) throw new ArgumentOutOfRangeException("Start time must be between 00:00:00 and 23:59:59");
                }

                _endTime = value; 
            }
        }

        public virtual TriggerDailyFrequencyType TriggerDailyFrequencyType { get; set; }

        /// <summary>
        /// Any type other than Once or Periodic throws.
        /// </summary>
        public virtual string[] ToCronLeftExpressions()
        {
            switch (TriggerDailyFrequencyType)
            {
                case TriggerDailyFrequencyType.Once:
                    return OnceToCronLeftExpressions();
                case TriggerDailyFrequencyType.Periodic:
                    return PeriodicToCronLeftExpressions();
                default:
                    throw new Exception(String.Format("{0} is not supported", (TriggerDailyFrequencyType).GetType()));
            }
        }

        /// <summary>
        /// Gives the seconds, minutes and hours of Time in that order, so 08:30:15 becomes "15 30
        /// 8"; days in the TimeSpan are ignored.
        /// </summary>
        protected internal virtual string[] OnceToCronLeftExpressions()
        {
            TimeSpan time = Time ?? throw new InvalidOperationException("Time must be not null");

            var seconds = time.Seconds;

            var result = string.Format("{0} {1} {2}", seconds, time.Minutes, time.Hours);
         
            return new string[] { result };
        }

        protected internal virtual string[] PeriodicToCronLeftExpressions()
        {
            if (!StartTime.HasValue)
            {
                throw new InvalidOperationException("StartTime must be not null");
            }

            if (!EndTime.HasValue)
            {
                throw new InvalidOperationException("EndTime must be not null");
            }

            if (!_periodMillis.HasValue)
            {
                throw new InvalidOperationException("PeriodMillis must be not null");
            }

            if (_periodMillis >= 24 * 60 * 60 * 1000)
            {
                throw new InvalidOperationException("period must be less than 24h");
            }

            if (_periodMillis < 60000)
            {
                throw new InvalidOperationException("period must be at least one minute");
            }

          
            var startHour = StartTime.Value.Hours;
            var endHour = EndTime.Value.Hours;
            var startMinute = StartTime.Value.Minutes;
            var endMinute = EndTime.Value.Minutes;

            // This holds whole minutes, and any part of a minute is dropped. For
            // example, 2,700,000 ms gives 45, and a value under 60000 gives 0.
            var periodMinutes = _periodMillis.Value / 60000;
            var startSum = startHour * 60 + startMinute;
            var endSum = endHour * 60 + endMinute;

            // Within a single hour, a span shorter than the period fires once at the start, so
            // 9:00 to 9:10 every 15 minutes gives "0 0 9"; otherwise 9:00 to 9:40 gives "0 0-40/15
            // 9".
            if (startHour == endHour)
            {
                if (endSum - startSum < periodMinutes)
                    return new string[] { string.Format("0 {0} {1}", startMinute, startHour) };
                else
                    return new string[] { string.Format("0 {0}-{1}/{2} {3}", startMinute, endMinute, periodMinutes, startHour) };
            }

            // Covers the start hour from startMinute to 59; for 9:10 to 12:20 every 45 minutes
            // this is "0 10-55/45 9".
            var result = new List<string>() { string.Format("0 {0} {1}", PeriodicCronPart(startMinute, 59, periodMinutes), startHour) };

            
            // The minute pattern repeats after hoursCount hours. With 45 minutes, GCD(60,45)=15,
            // so combineLength=4, cycleMinutes=180 and hoursCount=3. One line per offset hour, each
            // stepping by hoursCount hours, covers every middle hour.
            var combineLength = 60 / GCD(60, periodMinutes % 60);
            var cycleMinutes = periodMinutes * combineLength;
            var hoursCount = cycleMinutes / 60;

            var startTimeMinutes = startHour * 60 + startMinute;

            // j caps the loop at hoursCount lines, because each line's hour field repeats every
            // hoursCount hours up to endHour - 1.
            for (int i = startHour + 1, j = 0; i < endHour && j < hoursCount; ++i, ++j)
            {
                var nextMinutesForCurrrentHour = FirstMinuteAfter(startTimeMinutes, periodMinutes, i * 60);

                // FirstMinuteAfter can be 60 or more when the period exceeds an hour, which means
                // no firing falls in this hour. In the 9:10 example, hour 10 gives 40, so the line
                // is "0 40 10", and hour 11 gives "0 25 11".
                if (nextMinutesForCurrrentHour < 60)
                {
                    result.Add(string.Format("0 {0} {1}", PeriodicCronPart(nextMinutesForCurrrentHour, 59, periodMinutes), PeriodicCronPart(i, endHour - 1, hoursCount)));
                }
            }

            // The end hour is handled on its own so that firings stop at endMinute; in the
            // example, 12:10 is within 12:20, so the line is "0 10 12".
            var nextMinutes = FirstMinuteAfter(startTimeMinutes, periodMinutes, endHour * 60);
            if (nextMinutes <= endMinute)
            {
                result.Add(string.Format("0 {0} {1}", PeriodicCronPart(nextMinutes, endMinute, periodMinutes), endHour));
            }

            return result.ToArray();
        }


        /// <summary>
        /// Returns the minutes from `after` to the next point on the grid start + k*period, and 0
        /// when `after` lies on the grid. The caller must pass after &gt;= start. For example,
        /// start 550, period 45 and after 600 give (45 - 5) % 45 = 40.
        /// </summary>
        public virtual int FirstMinuteAfter(int start, int period, int after)
        {
            return (period - (after - start) % period) % period;
        }


        /// <summary>
        /// A period of 1 gives a plain range with no step. Otherwise end is cut back to the last
        /// value reached from start, so (10, 59, 45) gives "10-55/45", and a range with a single
        /// value, such as (40, 59, 45), gives just "40".
        /// </summary>
        static string PeriodicCronPart(int start, int end, int period)
        {
            if (period == 1)
                return start + "-" + end;

            end -= (end - start) % period;

            if (start == end)
                return start.ToString(System.Globalization.CultureInfo.InvariantCulture);

            return start + "-" + end + "/" + period;

        }

        /// <summary>
        /// Euclid's algorithm; GCD(60, 0) returns 60, which is what the caller gets when the period
        /// is a whole number of hours.
        /// </summary>
        static int GCD(int a, int b)
        {
            while (b != 0)
            {
                var temp = b;
                b = a % b;
                a = temp;
            }
            return a;
        }

    }

    class TriggerDailyFrequencyNewMap : FluentNHibernate.Mapping.ClassMap<TriggerDailyFrequency>
    {
        public TriggerDailyFrequencyNewMap()
        {
            Id(x => x.Id);
            Map(x => x.Time).Nullable();
            Map(x => x.StartTime).Nullable();
            Map(x => x.EndTime).Nullable();
            Map(x => x.PeriodMillis).Nullable();
            Map(x => x.TriggerDailyFrequencyType);
        }
    }
}
