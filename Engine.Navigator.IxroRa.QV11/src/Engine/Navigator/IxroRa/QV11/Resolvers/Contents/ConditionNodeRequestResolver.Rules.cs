using System;
using System.Globalization;
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    internal partial class ConditionNodeRequestResolver
    {
        /// <summary>
        /// "(left) op (right)": the left side is a document variable; the right side is a variable,
        /// an expression (without its leading '=') or a constant (quoted unless it is a number).
        /// </summary>
        private string CreateExpressionRule(ConditionExpressionRuleRequest rule)
        {
            var left = VariableReference(rule.LeftVariableId);
            string right;
            if (!string.IsNullOrEmpty(rule.RightVariableId))
                right = VariableReference(rule.RightVariableId);
            else if (!string.IsNullOrEmpty(rule.RightExpression))
                right = rule.RightExpression.TrimStart().TrimStart('=');
            else
                right = double.TryParse(rule.RightConstant, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                    ? rule.RightConstant
                    : "'" + (rule.RightConstant ?? "").Replace("'", "''") + "'";

            return $"({left}) {Operator(rule.Operator)} ({right})";
        }

        /// <summary>
        /// A variable id ("V\name") names the variable in brackets.
        /// </summary>
        private static string VariableReference(string variableId)
        {
            var prefix = IxroRa.Constants.VariableIdPrefix;
            var name = variableId.StartsWith(prefix, StringComparison.Ordinal) ? variableId.Substring(prefix.Length) : variableId;
            return IxroRaHelper.QuoteFieldAndVariableName(name);
        }

        private static string Operator(ConditionRulesOperatorRequest op)
        {
            switch (op)
            {
                case ConditionRulesOperatorRequest.Equal: return "=";
                case ConditionRulesOperatorRequest.NotEqual: return "<>";
                case ConditionRulesOperatorRequest.LessThan: return "<";
                case ConditionRulesOperatorRequest.GreaterThan: return ">";
                case ConditionRulesOperatorRequest.LessOrEqual: return "<=";
                case ConditionRulesOperatorRequest.GreaterOrEqual: return ">=";
                default: throw new ArgumentOutOfRangeException(nameof(op), op, null);
            }
        }
    }
}
