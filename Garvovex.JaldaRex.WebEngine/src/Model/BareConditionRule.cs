/*
 * Models condition rules and their items. A rule belongs to a condition through ConditionId, and a
 * full rule holds its items. Each item compares a left operand with one right operand through an
 * operator string.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class BareConditionRule
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DataConnection DataConnection { get; set; }
        public Guid ConditionId { get; set; }
    }

    public class ConditionRule : BareConditionRule
    {
        public ConditionRule()
        {
            RuleItems = new System.Collections.Generic.List<ConditionRuleItem>();
        }

        public System.Collections.Generic.List<ConditionRuleItem> RuleItems { get; set; }
    }

    public class ConditionRuleItem
    {
        public Guid Id { get; set; }
        public Guid RuleId { get; set; }
        public string RuleItemType { get; set; }
        public IxroRaEntity Chart { get; set; }
        public string HasValues { get; set; }
        public Variable LeftOperand { get; set; }
        public string Operator { get; set; }
        public Variable RightVariable { get; set; }
        public string RightExpression { get; set; }
        public string RightConstant { get; set; }

        /// <summary>
        /// Chooses the operand kind by precedence. A non-null RightVariable wins, then a non-null
        /// RightExpression, and otherwise the result is Constant, even when RightConstant is null.
        /// For example, with both RightVariable and RightExpression set, the result is Variable.
        /// </summary>
        public RightOperandType RightOperandType => RightVariable != null
            ? RightOperandType.Variable
            : (RightExpression != null ? RightOperandType.Expression : RightOperandType.Constant);
    }
}
