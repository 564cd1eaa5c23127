/*
 * Models schedule triggers for tasks and computes when a time-based trigger fires next.
 * ComputeFirstRunAfter rejects disabled or exhausted triggers and converts the reference instant
 * to the trigger's time zone. It then asks FindNextCandidateLocalInstantAfterOf for a local
 * date-time, maps that back to UTC and checks it against the end date. The candidate is built in
 * two layers: FirstDayNotBeforeOf picks a date from TriggerSchedule, and FirstInstant picks a time
 * of day from TriggerDailyFrequency. The map classes persist the base trigger and the time-based
 * subclass, loading schedule, frequency and end eagerly.
 */
using System;
using FluentNHibernate.Automapping;
using FluentNHibernate.Mapping;
using System.Linq.Expressions;
using NodaTime;
using System.Linq;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class Trigger : IHasLastUpdate
    {
        public virtual Guid Id { get; set; }

        public virtual int Version { get; set; }
        public virtual DateTime Created { get; set; }
        public virtual DateTime LastUpdate { get; set; }

        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public virtual DateTime? LastRun { get; set; }
        public virtual bool Enabled { get; set; }

        public virtual Task Task { get; set; }
        public virtual string TimeZone { get; set; }
        public virtual DateTime Start { get; set; }
        public virtual TriggerEnd End { get; set; }
        /// <summary>
        /// FiresCount is compared against End.EventCount to stop a trigger after a set number of
        /// runs.
        /// </summary>
        public virtual int FiresCount { get; set; }
    }


    public class TimeBasedTrigger : Trigger
    {
        private static readonly NPLog Log = NPLogManager.GetLogger(typeof(TimeBasedTrigger));

        public virtual DateTime? NextRun { get; set; }
        public virtual TriggerSchedule TriggerSchedule { get; set; }
        public virtual TriggerDailyFrequency TriggerDailyFrequency { get; set; }

        /// <summary>
        /// Returns the first UTC fire time strictly after utc, or after the current time when utc
        /// is null; null means the trigger will not fire. An unknown TimeZone throws before any
        /// enabled check runs.
        /// </summary>
        public virtual DateTime? ComputeFirstRunAfter(IDateTimeZoneProvider tzProvider, DateTime? utc)
        {
            DateTimeZone timeZone = tzProvider.GetZoneOrNull(TimeZone);
            if (timeZone == null)
                throw new Exception(string.Format("Timezone {0} is unknown", TimeZone));

            if (!Enabled)
                return null;
            if (Task != null && !Task.Enabled)
                return null;

            var task = Task?.As<AppTask>();

            if (task != null && !task.App.Enabled)
                return null;

            // Example: EventCount 3 with FiresCount 3 ends the trigger; the count applies only
            // while EventCountActive is set.
            if (End.EventCountActive && End.EventCount != null && End.EventCount.Value <= FiresCount)
                return null;

            // ToUniversalTime converts a local-kind value first; the instant is then viewed in the
            // trigger zone so that scheduling works on wall-clock times.
            var now = NodaTime.Instant.FromDateTimeUtc(utc.HasValue ? utc.Value.ToUniversalTime() : DateTime.UtcNow).InZone(timeZone);
            var candidate = FindNextCandidateLocalInstantAfterOf(now.LocalDateTime);
            if (candidate == null)
                return null;

            // AtLeniently resolves a local time that falls in a daylight-saving gap or overlap
            // instead of throwing.
            var result = timeZone.AtLeniently(candidate.Value).ToDateTimeUtc();

            // End.Date is read as a wall-clock time in the trigger zone; a candidate later than it
            // means no further runs.
            if (End.DateActive && (End.Date != null && timeZone.AtLeniently(LocalDateTime.FromDateTime(End.Date.Value)).ToDateTimeUtc() < result))
                return null;
            return result;
        }

        /// <summary>
        /// Returns the first scheduled local date-time strictly after afterOf, or null.
        /// </summary>
        private LocalDateTime? FindNextCandidateLocalInstantAfterOf(LocalDateTime afterOf)
        {
            // 1. find first day not before afterOf
            // 2. find first local time not before afterOf. it represented by LocalTime.
            // 3. if no such time, goto step 1 with the next day
            // 5. return day + time

            var day = FirstDayNotBeforeOf(afterOf.Date);
            if (day == null)
                return null;
            // On afterOf's own date, only times strictly later than afterOf count; on any later
            // date, the day's first slot from midnight counts.
            var time = day.Value.Equals(afterOf.Date)
                ? FirstInstantAfterOf(afterOf.TimeOfDay)
                : FirstInstantNotBeforeOf(LocalTime.Midnight);
            if (time != null)
                return day.Value + time.Value;
            // With no slot left on the chosen day, the day search restarts from the following date
            // and takes its first slot from midnight; if that also fails, the result is null.
            day = FirstDayNotBeforeOf(afterOf.Date + Period.FromDays(1));
            if (day == null)
                return null;
            time = FirstInstantNotBeforeOf(LocalTime.Midnight);
            if (time == null)
                return null;
            return day.Value + time.Value;
        }


        /// <summary>
        /// Returns the first scheduled date not before notBeforeOf, clamped to the date of Start,
        /// or null when none exists or the date arithmetic overflows; several schedule types throw
        /// NotImplementedException.
        /// </summary>
        private LocalDate? FirstDayNotBeforeOf(LocalDate notBeforeOf)
        {
            var start = LocalDateTime.FromDateTime(Start).Date;
            if (notBeforeOf < start)
                notBeforeOf = start;
            switch (TriggerSchedule.TriggerScheduleType)
            {
                case TriggerScheduleType.OneShot:
                    // After the clamp, only the Start date itself can qualify, so any later
                    // request yields null.
                    var day = start;
                    if (day >= notBeforeOf)
                        return day;
                    return null;
                case TriggerScheduleType.DailyWeekDay:
                    throw new NotImplementedException();
                case TriggerScheduleType.DailyCardinalDay:
                    if (TriggerSchedule.DailyPeriod == null)
                        throw new Exception("DailyPeriod must be not null");
                    var period = TriggerSchedule.DailyPeriod.Value;
                    // Example: start January 1, period 3 and notBeforeOf January 5 give days 4 and
                    // remainder 1, so the result moves 2 days to January 7, day 6 of the cycle.
                    var days = Period.Between(start, notBeforeOf, PeriodUnits.Days).Days;
                    if (days % period == 0)
                        return notBeforeOf;
                    try
                    {
                        return notBeforeOf + Period.FromDays(TriggerSchedule.DailyPeriod.Value - days % TriggerSchedule.DailyPeriod.Value);
                    }
                    catch (OverflowException ex)
                    {
                        Log.Debug(ex.GetErrorMessage($"Overflow exception while calculating next run for trigger {this.Id}"));
                        return null;
                    }
                case TriggerScheduleType.Weekly:
                    if (TriggerSchedule.WeeklyPeriod == null)
                        throw new Exception("WeeklyPeriod must be not null");
                    var weeks = TriggerSchedule.WeeklyPeriod.Value;
                    // Index 0 is Monday and index 6 is Sunday, one less than the IsoDayOfWeek
                    // number.
                    var dayOfWeeks = new[] { TriggerSchedule.Monday, TriggerSchedule.Tuesday, TriggerSchedule.Wednesday, TriggerSchedule.Thursday, TriggerSchedule.Friday, TriggerSchedule.Saturday, TriggerSchedule.Sunday };
                    if (dayOfWeeks.All(d => d == false))
                        return null;

                    // week0Sunday is the Monday of Start's week, since IsoDayOfWeek numbers Monday
                    // as 1; whole weeks are counted from there.
                    var week0Sunday = start + Period.FromDays(1 - (int)start.DayOfWeek);
                    var weekelapsed = Period.Between(week0Sunday, notBeforeOf, PeriodUnits.Days).Days / 7;
                    var notBeforeOfDayOfWeek = (int)notBeforeOf.DayOfWeek;
                    // Gives the one-based weekday of the first enabled day from notBeforeOf's
                    // weekday through Sunday; when none is enabled, FindIndex returns -1, this
                    // becomes 0, and the check below fails.
                    var notBeforeOfNextDayOfWeek = 1 + Array.FindIndex(dayOfWeeks, notBeforeOfDayOfWeek - 1, item => item);
                    if (weekelapsed % weeks == 0 && notBeforeOfNextDayOfWeek >= notBeforeOfDayOfWeek)
                        return notBeforeOf + Period.FromDays(notBeforeOfNextDayOfWeek - notBeforeOfDayOfWeek);
                    // Otherwise the result jumps to the first enabled day of the next week whose
                    // number is a multiple of weeks. Example: weeks 2 with weekelapsed 3 gives
                    // week 4, and weekelapsed 2 also gives week 4.
                    var firstDayOfWeek = Array.FindIndex(dayOfWeeks, 0, item => item);
                    var cleanlySchedWeek = (weekelapsed / weeks + 1) * weeks;
                    try
                    {
                        return week0Sunday + Period.FromDays(7*cleanlySchedWeek + firstDayOfWeek);
                    }
                    catch (OverflowException ex)
                    {
                        Log.Debug(ex.GetErrorMessage($"Overflow exception while calculating next run for trigger {this.Id}"));
                        return null;
                    }
                case TriggerScheduleType.MonthlyCardinalDay:
                    throw new NotImplementedException();
                case TriggerScheduleType.MonthlyWeekDay:
                    throw new NotImplementedException();
                case TriggerScheduleType.YearlyCardinalDay:
                    throw new NotImplementedException();
                case TriggerScheduleType.YearlyWeekDay:
                    throw new NotImplementedException();
                default:
                    throw new Exception($"{TriggerSchedule.TriggerScheduleType.GetType()} is not supported");
            }
        }

        private LocalTime? FirstInstantNotBeforeOf(LocalTime afterOf)
        {
            return FirstInstant(afterOf, false);
        }

        private LocalTime? FirstInstantAfterOf(LocalTime afterOf)
        {
            return FirstInstant(afterOf, true);
        }

        /// <summary>
        /// Returns the first daily time after afterOf, or at it when strictlyAfter is false, or
        /// null when the day has none left.
        /// </summary>
        private LocalTime? FirstInstant(LocalTime afterOf, bool strictlyAfter)
        {
            switch (TriggerDailyFrequency.TriggerDailyFrequencyType)
            {
                case TriggerDailyFrequencyType.Once:
                    if (TriggerDailyFrequency.Time == null)
                        throw new Exception("Time must be not null");
                    // The ticks of Time are read as ticks since midnight.
                    var instant = LocalTime.FromTicksSinceMidnight(TriggerDailyFrequency.Time.Value.Ticks);
                    if (instant > afterOf)
                        return instant;
                    if (instant == afterOf && !strictlyAfter)
                        return instant;
                    return null;
                case TriggerDailyFrequencyType.Periodic:
                    if (TriggerDailyFrequency.StartTime == null)
                        throw new Exception("StartTime must be not null");
                    if (TriggerDailyFrequency.EndTime == null)
                        throw new Exception("EndTime must be not null");
                    if (TriggerDailyFrequency.PeriodMillis == null)
                        throw new Exception("PeriodMillis must be not null");
                    var startTime = LocalTime.FromTicksSinceMidnight(TriggerDailyFrequency.StartTime.Value.Ticks);
                    var endTime = LocalTime.FromTicksSinceMidnight(TriggerDailyFrequency.EndTime.Value.Ticks);
                    var periodMillis = TriggerDailyFrequency.PeriodMillis.Value;
                    var durationMillis = (long)Duration.FromTicks(endTime.TickOfDay - startTime.TickOfDay).ToTimeSpan().TotalMilliseconds;
                    // Trims the window to the last whole period: start 08:00, end 09:10 and a
                    // 30-minute period give a duration of 70 minutes, 2 whole periods, so endTime
                    // becomes 09:00.
                    endTime = startTime + Period.FromMilliseconds(periodMillis * (durationMillis / periodMillis));
                    if (afterOf >= endTime)
                        return null;
                    if (afterOf < startTime)
                        return startTime;
                    if (afterOf == startTime && !strictlyAfter)
                        return startTime;
                    // Counts the whole periods elapsed since startTime and adds one, giving the
                    // next slot boundary: afterOf 08:40 with 30-minute periods gives 2, so the
                    // result is 09:00.
                    var afterOfDurationPeriodsElapsed = (long)Duration.FromTicks(afterOf.TickOfDay - startTime.TickOfDay).ToTimeSpan().TotalMilliseconds / periodMillis + 1;
                    return startTime + Period.FromMilliseconds(afterOfDurationPeriodsElapsed*periodMillis);
                default:
                    throw new Exception(string.Format("{0} is not supported", TriggerDailyFrequency.TriggerDailyFrequencyType.GetType()));
            }
        }
    }

    /// <summary>
    /// Persists TimeBasedTrigger as a subclass of Trigger; its schedule and daily frequency are
    /// saved and deleted with it, and they are loaded eagerly rather than as proxies.
    /// </summary>
    class TimeBasedTriggerMap : SubclassMap<TimeBasedTrigger>
    {
        public TimeBasedTriggerMap()
        {
            Map(x => x.NextRun).Nullable();
            References(x => x.TriggerSchedule).Not.Nullable().Cascade.All().Not.LazyLoad();
            References(x => x.TriggerDailyFrequency).Not.Nullable().Cascade.All().Not.LazyLoad();
        }
    }

    /// <summary>
    /// Base trigger mapping: Created comes from the database default on insert, while LastUpdate is
    /// written by the application; End is loaded eagerly and cascades with the trigger.
    /// </summary>
    class TriggerMap : ClassMap<Trigger>
    {
        public TriggerMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Version(x => x.Version).Not.Nullable();
            Map(x => x.Created).Not.Nullable().Default("current_timestamp").Generated.Insert().ReadOnly();
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");
            Map(x => x.Name).CustomSqlType("text").Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();
            Map(x => x.LastRun).Nullable();
            Map(x => x.Enabled).Not.Nullable();
            References(x => x.Task).Nullable();
            Map(x => x.TimeZone).CustomSqlType("text").Nullable();
            Map(x => x.Start).Not.Nullable();
            References(x => x.End).Not.Nullable().Cascade.All().Not.LazyLoad();
            Map(x => x.FiresCount).Not.Nullable();

        }
    }
}
