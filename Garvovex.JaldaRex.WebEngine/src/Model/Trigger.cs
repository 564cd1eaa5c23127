/*
 * Describes scheduled triggers as data objects: Trigger holds the shared identity, task, enabled
 * and time-zone fields, and TimeBasedTrigger adds start, next-run, schedule, frequency and end
 * details.
 */
using System;
using NodaTime;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class Trigger
    {
        public virtual Guid Id { get; set; }
        public virtual int Version { get; set; }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public virtual LocalDateTime Created { get; set; }
        public virtual LocalDateTime LastUpdate { get; set; }
        public virtual bool Enabled { get; set; }
        public virtual Task Task { get; set; }
        public virtual string TimeZone { get; set; }
        public int FiresCount { get; set; }
    }

    public class TimeBasedTrigger : Trigger
    {
        public DateTime Start { get; set; }
        /// <summary>
        /// Nullable, so a trigger may have no next run recorded; unlike Start, it is a NodaTime
        /// LocalDateTime with no offset.
        /// </summary>
        public LocalDateTime? NextRun { get; set; }
        public TriggerSchedule TriggerSchedule { get; set; }
        public TriggerDailyFrequency TriggerDailyFrequency { get; set; }
        public TriggerEnd End { get; set; }
    }
}
