/*
 * Join entity placing a Filter in a Recipient's ordered list, with Index as its position; the map
 * stores it in filter_to_recipient.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class FilterToRecipient
    {
        public virtual Guid Id { get; set; }
        public virtual Recipient Recipient { get; set; }
        public virtual Filter Filter { get; set; }
        public virtual int Index { get; set; }
    }

    internal class FilterToRecipientMap : ClassMap<FilterToRecipient>
    {
        public FilterToRecipientMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            // Both references share the unique key idx_filter_to_recipient, so a filter can appear
            // at most once per recipient.
            References(x => x.Recipient).UniqueKey("idx_filter_to_recipient").LazyLoad();
            References(x => x.Filter).UniqueKey("idx_filter_to_recipient").LazyLoad();
            Map(x => x.Index).Not.Nullable();
            Table("filter_to_recipient");
        }
    }
}
