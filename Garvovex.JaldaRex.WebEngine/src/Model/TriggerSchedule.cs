/*
 * Holds a trigger's recurrence settings for daily, weekly, monthly and yearly schedules side by
 * side, with TriggerScheduleType marking which applies; the class itself never reads that type.
 * Periods, days and the month default to 1, and the constructor sets both ordinal-weekday pairs to
 * First and Monday, so every section holds a usable value even when unused. Validating setters
 * throw ArgumentOutOfRangeException before storing, so a rejected value leaves the previous one in
 * place.
 */
using Garvovex.JaldaRex.Repo.Model;
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class TriggerSchedule
    {
        #region private fields

        private Guid _id;
        private TriggerScheduleType _triggerScheduleType;

        /// <summary>
        /// This default is set by the field initialiser, so it holds without the setter's check
        /// running.
        /// </summary>
        private int? _dailyPeriod = 1;

        private int? _weeklyPeriod = 1;
        /// <summary>
        /// One flag per weekday; nothing here requires at least one of them to be true.
        /// </summary>
        private bool _monday;
        private bool _tuesday;
        private bool _wednesday;
        private bool _thursday;
        private bool _friday;
        private bool _saturday;
        private bool _sunday;

        private int? _monthlyPeriod = 1;
        private int? _monthlyDay = 1;
        private OrdinalDayOfMonthType _monthlyOrdinalDayOfMonth;
        private DayOfWeekType _monthlyDayOfWeek;

        /// <summary>
        /// The yearly fields repeat the monthly set and add the month, all numbers defaulting to 1.
        /// </summary>
        private int? _yearlyPeriod = 1;
        private int? _yearlyDay = 1;
        private OrdinalDayOfMonthType _yearlyOrdinalDayOfMonth;
        private DayOfWeekType _yearlyDayOfWeek;
        private int? _yearlyMonth = 1;

        #endregion

        #region properties

        public TriggerSchedule()
        {
            // Set through the properties so the pairs start at First and Monday rather than
            // whatever enum value zero is.
            MonthlyOrdinalDayOfMonth = OrdinalDayOfMonthType.First;
            MonthlyDayOfWeek = DayOfWeekType.Monday;

            YearlyOrdinalDayOfMonth = OrdinalDayOfMonthType.First;
            YearlyDayOfWeek = DayOfWeekType.Monday;
        }

        public Guid Id { get { return _id; } set { _id = value; } }
        public TriggerScheduleType TriggerScheduleType { get { return _triggerScheduleType; } set { _triggerScheduleType = value; } }

        /// <summary>
        /// The check reads the incoming value. A null value passes because lifted comparisons
        /// with null are false.
        /// </summary>
        public int? DailyPeriod { get { return _dailyPeriod; } set { if (value < 1) throw new ArgumentOutOfRangeException("Period must be greater or equals than 1"); _dailyPeriod = value; } }

        /// <summary>
        /// Same rule as DailyPeriod: 0 throws, while 1 or null is stored.
        /// </summary>
        public int? WeeklyPeriod { get { return _weeklyPeriod; } set { if (value < 1) throw new ArgumentOutOfRangeException("Period must be greater or equals than 1"); _weeklyPeriod = value; } }
        public bool Monday { get { return _monday; } set { _monday = value; } }
        public bool Tuesday { get { return _tuesday; } set { _tuesday = value; } }
        public bool Wednesday { get { return _wednesday; } set { _wednesday = value; } }
        public bool Thursday { get { return _thursday; } set { _thursday = value; } }
        public bool Friday { get { return _friday; } set { _friday = value; } }
        public bool Saturday { get { return _saturday; } set { _saturday = value; } }
        public bool Sunday { get { return _sunday; } set { _sunday = value; } }

        public int? MonthlyPeriod { get { return _monthlyPeriod; } set { if (value < 1) throw new ArgumentOutOfRangeException("Period must be greater or equals than 1"); _monthlyPeriod = value; } }
        /// <summary>
        /// The range is the same 1 to 31 for every month: 31 passes, 0 and 32 throw, and null
        /// passes.
        /// </summary>
        public int? MonthlyDay { get { return _monthlyDay; } set { if (value < 1 || value > 31) throw new ArgumentOutOfRangeException("Day must be in [1, 31] inclusive range"); _monthlyDay = value; } }
        public OrdinalDayOfMonthType MonthlyOrdinalDayOfMonth { get { return _monthlyOrdinalDayOfMonth; } set { _monthlyOrdinalDayOfMonth = value; } }
        public DayOfWeekType MonthlyDayOfWeek { get { return _monthlyDayOfWeek; } set { _monthlyDayOfWeek = value; } }

        public int? YearlyPeriod { get { return _yearlyPeriod; } set { if (value < 1) throw new ArgumentOutOfRangeException("Period must be greater or equals than 1"); _yearlyPeriod = value; } }
        public int? YearlyDay { get { return _yearlyDay; } set { if (value < 1 || value > 31) throw new ArgumentOutOfRangeException("Day must be in [1, 31] inclusive range"); _yearlyDay = value; } }
        public OrdinalDayOfMonthType YearlyOrdinalDayOfMonth { get { return _yearlyOrdinalDayOfMonth; } set { _yearlyOrdinalDayOfMonth = value; } }
        public DayOfWeekType YearlyDayOfWeek { get { return _yearlyDayOfWeek; } set { _yearlyDayOfWeek = value; } }
        /// <summary>
        /// Only 1 to 12 is stored: 12 passes, while 13 throws and leaves the previous month.
        /// </summary>
        public int? YearlyMonth { get { return _yearlyMonth; } set { if (value < 1 || value > 12) throw new ArgumentOutOfRangeException("Month must be in [1, 12] inclusive range"); _yearlyMonth = value; } }
        #endregion
    }
}
