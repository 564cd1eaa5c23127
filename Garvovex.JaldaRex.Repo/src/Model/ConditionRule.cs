/*
 * Maps condition rules and their items. A rule belongs to one condition and one data connection
 * and owns its items through the rule_id column. Rule subclasses share a table told apart by the
 * "type" column, and item subclasses by "rule_item_type".
 */
using FluentNHibernate.Mapping;
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class ConditionRule
    {
        public virtual Guid Id { get; set; }
        public virtual string Name { get; set; }
        public virtual DataConnection DataConnection { get; set; }
        public virtual Condition Condition { get; set; }

        public virtual IList<ConditionRuleItem> RuleItems
        {
            get
            {
                return _ruleItems;
            }
            protected set
            {
                _ruleItems = value;
            }
        }

        /// <summary>
        /// Does nothing for an item not in the list. Otherwise it clears the item's Rule back
        /// reference too, so the inverse, delete-orphan bag deletes the item at flush.
        /// </summary>
        public virtual void RemoveItem(ConditionRuleItem item)
        {
            if (!_ruleItems.Contains(item))
            {
                return;
            }

            _ruleItems.Remove(item);
            item.Rule = null;

        }

        private IList<ConditionRuleItem> _ruleItems = new List<ConditionRuleItem>();
    }

    internal class ConditionRuleMap : ClassMap<ConditionRule>
    {
        public ConditionRuleMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();

            Map(x => x.Name).CustomSqlType("text");

            References(x => x.DataConnection).Not.Nullable();
            References(x => x.Condition).Not.Nullable();
            DiscriminateSubClassesOnColumn("type");
            // Inverse: each item's Rule reference writes rule_id, so an item must point to this
            // rule to be linked.
            HasMany(x => x.RuleItems).AsBag().KeyColumn("rule_id").Inverse().Cascade.AllDeleteOrphan();
        }
    }

    internal class ConditionRuleItemMap : ClassMap<ConditionRuleItem>
    {
        public ConditionRuleItemMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            References(x => x.Rule).Not.Nullable();

            // RuleItemType is mapped read-only onto the discriminator column, so it shows the
            // subclass's discriminator value without NHibernate writing the column as a property.
            Map(x => x.RuleItemType).CustomSqlType("text").Column("rule_item_type").Not.Nullable().ReadOnly();
            DiscriminateSubClassesOnColumn("rule_item_type").Not.Nullable();
        }
    }
}
