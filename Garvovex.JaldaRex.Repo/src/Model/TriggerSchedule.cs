/*
 * Holds a recurrence rule for a trigger, with fields for daily, weekly, monthly and yearly forms
 * selected by TriggerScheduleType, and its NHibernate map. Every period setter accepts null but
 * rejects values below 1, the day setters allow 1 to 31, and the month setter allows 1 to 12. None
 * of the checks looks at any other field, so a combination such as day 31 with month 2 is stored
 * as given, and fields for the unselected forms may be left set. The map persists every property
 * and generates Guid ids.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class TriggerSchedule
    {
        public virtual Guid Id { get; set; }

        public virtual TriggerScheduleType TriggerScheduleType { get; set; }

        private int? _dailyPeriod;
        /// <summary>
        /// Null clears the value; any set value below 1 throws before the field changes, so a
        /// failed assignment leaves the old value in place.
        /// </summary>
        public virtual int? DailyPeriod
        {
            get { return _dailyPeriod; }
            set
            {
                if(value.HasValue && value.Value < 1)
                {
                    throw new ArgumentOutOfRangeException("Period must be greater or equals than 1");
                }
                _dailyPeriod = value;
            }
        }

        private int? _weeklyPeriod;
        /// <summary>
        /// Same rule as DailyPeriod, applied to WeeklyPeriod.
        /// </summary>
        public virtual int? WeeklyPeriod
        {
            get { return _weeklyPeriod; }
            set
            {
                if (value.HasValue && value.Value < 1)
                {
                    throw new ArgumentOutOfRangeException("Period must be greater or equals than 1");
                }
                _weeklyPeriod = value;
            }
        }

        /// <summary>
        /// The seven weekday flags are plain booleans with no check that at least one is set.
        /// </summary>
        public virtual bool Monday { get; set; }

        public virtual bool Tuesday { get; set; }

        public virtual bool Wednesday { get; set; }

        public virtual bool Thursday { get; set; }

        public virtual bool Friday { get; set; }

        public virtual bool Saturday { get; set; }

        public virtual bool Sunday { get; set; }

        private int? _monthlyPeriod;
        /// <summary>
        /// Same rule as DailyPeriod, applied to MonthlyPeriod.
        /// </summary>
        public virtual int? MonthlyPeriod
        {
            get { return _monthlyPeriod; }
            set
            {
                if (value.HasValue && value.Value < 1)
                {
                    throw new ArgumentOutOfRangeException("Period must be greater or equals than 1");
                }
                _monthlyPeriod = value;
            }
        }

        private int? _monthlyDay;
        /// <summary>
        /// Checked only against 1 to 31, not against the length of any month.
        /// </summary>
        public virtual int? MonthlyDay
        {
            get { return _monthlyDay; }
            set
            {
                if (value.HasValue)
                {
                    if(value.Value < 1 || value.Value > 31)
                    {
                        throw new ArgumentOutOfRangeException("Day must be in [1, 31] inclusive range");
                    }
                }
                _monthlyDay = value;
            }
        }

        /// <summary>
        /// MonthlyOrdinalDayOfMonth and MonthlyDayOfWeek are enums with no validation, stored
        /// alongside MonthlyDay.
        /// </summary>
        public virtual OrdinalDayOfMonthType MonthlyOrdinalDayOfMonth { get; set; }

        public virtual DayOfWeekType MonthlyDayOfWeek { get; set; }


        private int? _yearlyPeriod;

        /// <summary>
        /// Same at-least-1 rule as the other period setters.
        /// </summary>
        public virtual int? YearlyPeriod
        {
            get { return _yearlyPeriod; }
            set {
                if (value.HasValue && value.Value < 1)
                {
                    throw new ArgumentOutOfRangeException("Period must be greater or equals than 1");
                }
                _yearlyPeriod = value; 
            }
        }

        private int? _yearlyDay;
        /// <summary>
        /// Same 1 to 31 check as MonthlyDay, with no link to YearlyMonth.
        /// </summary>
        public virtual int? YearlyDay
        {
            get { return _yearlyDay; }
            set
            {
                if (value.HasValue)
                {
                    if (value.Value < 1 || value.Value > 31)
                    {
                        throw new ArgumentOutOfRangeException("Day must be in [1, 31] inclusive range");
                    }
                }
                _yearlyDay = value;
            }
        }

        public virtual OrdinalDayOfMonthType YearlyOrdinalDayOfMonth { get; set; }

        public virtual DayOfWeekType YearlyDayOfWeek { get; set; }

        private int? _yearlyMonth;
        /// <summary>
        /// Null is allowed; a set value outside 1 to 12 throws and leaves the old month in place.
        /// </summary>
        public virtual int? YearlyMonth
        {
            get { return _yearlyMonth; }
            set
            {
                if (value.HasValue)
                {
                    if (value.Value < 1 || value.Value > 12)
                    {
                        throw new ArgumentOutOfRangeException("Month must be in [1, 12] inclusive range");
                    }
                }
                _yearlyMonth = value;
            }
        }
    }

    class TriggerScheduleMap : FluentNHibernate.Mapping.ClassMap<TriggerSchedule>
    {
        public TriggerScheduleMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Map(x => x.TriggerScheduleType);
            Map(x => x.DailyPeriod);
            Map(x => x.WeeklyPeriod);
            Map(x => x.Monday);
            Map(x => x.Tuesday);
            Map(x => x.Wednesday);
            Map(x => x.Thursday);
            Map(x => x.Friday);
            Map(x => x.Saturday);
            Map(x => x.Sunday);
            Map(x => x.MonthlyPeriod);
            Map(x => x.MonthlyDay);
            Map(x => x.MonthlyOrdinalDayOfMonth);
            Map(x => x.MonthlyDayOfWeek);
            Map(x => x.YearlyPeriod);
            Map(x => x.YearlyDay);
            Map(x => x.YearlyOrdinalDayOfMonth);
            Map(x => x.YearlyDayOfWeek);
            Map(x => x.YearlyMonth);
        }
    }
}
