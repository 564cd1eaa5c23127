/*
 * Computes a true/false value for each condition in a plan-node request and returns the values
 * keyed by condition Id. Chart rules are checked first against the document's sheet objects. Only
 * if all of them pass are the expression rules joined with a logical AND into one formula and
 * evaluated in the document. Resolve stores the document in a field before any rule check, because
 * CheckChartRule reads it from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine.Navigator.IxroRa.QV11.Expressions;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    internal partial class ConditionNodeRequestResolver : BaseContentRequestResolver<ConditionPlanNodeRequest>
    {
        /// <summary>
        /// Set at the start of each Resolve call and read by CheckChartRule, so it holds the
        /// document of the latest call.
        /// </summary>
        private IxroRaDocument _doc;

        protected override IContentResponse Resolve(IxroRaDocument doc, ConditionPlanNodeRequest request)
        {
            var resultPlanConditionValuesMap = new Dictionary<Guid, bool>();
            _doc = doc;

            foreach (var condPlanRequest in request.ConditionRequests)
            {
                var onlyChartRules = condPlanRequest.Rules.OfType<ConditionChartRuleRequest>();
                // True when there are no chart rules or all of them pass; Any stops at the first
                // failing rule, so later charts are not looked up.
                var result = !onlyChartRules.Any(r => !CheckChartRule(r));
                if (result)
                {
                    var onlyExpressionRules = condPlanRequest.Rules.OfType<ConditionExpressionRuleRequest>();
                    // With no expression rules the chart result stands; this check also keeps
                    // Aggregate below from running on an empty sequence, where it would throw.
                    if (onlyExpressionRules.Any())
                    {
                        var formulas = onlyExpressionRules.Select(CreateExpressionRule).ToArray();
                        var formula = _doc.WriteFormula(ctx =>
                                formulas.Select(item => ctx.ExternalFormula(item))
                                        .Aggregate((f1, f2) => f1 && f2));

                        try
                        {
                            var val = Convert.ToDouble(_doc.Evaluate(formula).Value);

                            // The evaluated value must be exactly 0 (false) or -1 (true), so 1 or
                            // 0.5 is rejected; the catch turns any failure, including a failed
                            // conversion, into the same exception.
                            if (val.Equals(0))
                            {
                                result = false;
                            }
                            else if (val.Equals(-1))
                            {
                                result = true;
                            }
                            else
                            {
                                throw new InvalidIxroRaFormulaException(formula);
                            }
                        }
                        catch
                        {
                            throw new InvalidIxroRaFormulaException(formula);
                        }
                    }
                }
                // Add throws if two condition requests share an Id.
                resultPlanConditionValuesMap.Add(condPlanRequest.Id, result);
            }

            return new ConditionPlanNodeResponse(request)
            {
                ValueMap = resultPlanConditionValuesMap,
            };
        }

        private bool CheckChartRule(ConditionChartRuleRequest rule)
        {
            var chart = _doc.GetSheetObject(rule.ChartId);

            if (chart == null)
                throw new MissingSheetObjectException(rule.ChartId);

            // WithValue passes when the chart has data and NoValues when it is empty; any other
            // option throws.
            switch (rule.HasValues)
            {
                case ChartRuleItemHasValuesOptions.WithValue:
                    return !chart.IsEmpty;
                case ChartRuleItemHasValuesOptions.NoValues:
                    return chart.IsEmpty;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
