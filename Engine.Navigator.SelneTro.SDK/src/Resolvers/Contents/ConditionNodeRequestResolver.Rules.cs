/*
 * Turns a condition expression rule into formula text that compares a variable with a variable, an
 * expression or a constant, each side in parentheses.
 */
namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    using System;
    using System.Globalization;
    using global::Garvovex.Reporting.Engine.Messages.Requests;

    internal partial class ConditionNodeRequestResolver
    {
        /// <summary>
        /// "(left) op (right)": the left side is a variable (by name); the right side is a
        /// variable, an expression or a constant (quoted unless it is a number).
        /// </summary>
        private string CreateExpressionRule(ConditionExpressionRuleRequest rule)
        {
            var left = VariableReference(rule.LeftVariableId);
            string right;
            // A right-hand variable takes precedence over an expression, which takes precedence
            // over a constant. The expression loses leading spaces and '=' signs (" =Sum(x)"
            // becomes "Sum(x)"). An invariant-culture number stays bare ("1.5", "1e3"); any other
            // constant is quoted with inner quotes doubled (O'Neil becomes 'O''Neil', null becomes
            // ''), so "1,5" is quoted.
            if (!string.IsNullOrEmpty(rule.RightVariableId))
                right = VariableReference(rule.RightVariableId);
            else if (!string.IsNullOrEmpty(rule.RightExpression))
                right = rule.RightExpression.TrimStart().TrimStart('=');
            else
                right = double.TryParse(rule.RightConstant, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                    ? rule.RightConstant
                    : "'" + (rule.RightConstant ?? "").Replace("'", "''") + "'";

            // Example: variable vSales, operator GreaterOrEqual and constant 100 give "(vSales) >=
            // (100)".
            return $"({left}) {Operator(rule.Operator)} ({right})";
        }

        private static string VariableReference(string variableId)
        {
            return variableId.RemovePrefix(Constants.VariableIdPrefix);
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
                // An operator outside the six handled values throws instead of producing text.
                default: throw new ArgumentOutOfRangeException(nameof(op), op, null);
            }
        }
    }
}
