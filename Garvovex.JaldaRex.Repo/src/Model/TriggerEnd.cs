/*
 * Stores the conditions that end a trigger, namely an end date, an event count and a day count,
 * each with its own flag saying whether it applies, plus an NHibernate map that generates Guid
 * ids. The flags are independent booleans, so more than one condition can be active at once.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class TriggerEnd
	{
        public virtual Guid Id { get; set; }
        public virtual DateTime? Date { get; set; }
        public virtual int? EventCount { get; set; }
        public virtual int? DayCount { get; set; }
        public virtual bool DateActive { get; set; }
        public virtual bool EventCountActive { get; set; }
        public virtual bool DayCountActive { get; set; }

        public TriggerEnd()
        {
        }
    }

    class TriggerEndMap : FluentNHibernate.Mapping.ClassMap<TriggerEnd>
    {
        public TriggerEndMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Map(x => x.Date);
            Map(x => x.EventCount);
            Map(x => x.DayCount);
            Map(x => x.DateActive);
            Map(x => x.EventCountActive);
            Map(x => x.DayCountActive);
        }
    }
}
