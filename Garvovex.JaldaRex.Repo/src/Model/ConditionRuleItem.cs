/*
 * Item subclasses share one table and are told apart by discriminator: "Chart" items point to a
 * chart entity with a HasValues option, "Expression" items compare a left variable with an
 * operator. The right side of an expression is held as a variable, an expression text or a
 * constant.
 */
using FluentNHibernate.Mapping;
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class ConditionRuleItem
    {
        public virtual Guid Id { get; set; }
        public virtual ConditionRule Rule { get; set; }

        public virtual string RuleItemType { get; set; }
    }

    public class ChartRuleItem : ConditionRuleItem
    {
        public virtual IxroRaEntity Chart { get; set; }
        public virtual ChartRuleItemHasValuesOptions HasValues { get; set; }
    }

    internal class ChartRuleItemMap : SubclassMap<ChartRuleItem>
    {
        public ChartRuleItemMap()
        {
            DiscriminatorValue("Chart");
            // Subclass columns must be nullable, since rows of other item types in the same table
            // leave them empty.
            References(x => x.Chart).Nullable();
            Map(x => x.HasValues).Nullable();
        }
    }

    public class ExpressionRuleItem : ConditionRuleItem
    {
        public virtual IxroRaVariable LeftOperand { get; set; }
        public virtual ConditionRulesOperator Operator { get; set; }
        public virtual IxroRaVariable RightVariable { get; set; }
        public virtual string RightExpression { get; set; }
        public virtual string RightConstant { get; set; }
    }

    internal class ExpressionRuleItemMap : SubclassMap<ExpressionRuleItem>
    {
        public ExpressionRuleItemMap()
        {
            DiscriminatorValue("Expression");

            References(x => x.LeftOperand).Nullable();
            References(x => x.RightVariable).Nullable();
            Map(x => x.RightExpression).CustomSqlType("text").Nullable();
            Map(x => x.RightConstant).CustomSqlType("text").Nullable();
            // The operator is stored as text through GenericEnumMapper rather than as a number.
            Map(x => x.Operator).CustomSqlType("text").CustomType(typeof(GenericEnumMapper<ConditionRulesOperator>)).Nullable();
        }
    }
}
