/*
 * Evaluates each condition of a plan node to true or false and returns the results keyed by
 * condition Id. A condition holds only if every chart rule passes and, when expression rules
 * exist, their formulas joined with AND evaluate to true in the app. CheckChartRule reads the
 * document from the _doc field, so Resolve stores it before any rule is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using SelneTro.Client;
using SelneTro.Client.Visualizations;
using Engine.Navigator.SelneTro.SDK.Extensions;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    internal partial class ConditionNodeRequestResolver : BaseContentRequestResolver<ConditionPlanNodeRequest>
    {
        private SenseApp _doc;
        public override IContentResponse Resolve(SenseApp doc, ConditionPlanNodeRequest request)
        {
            var dict = new Dictionary<Guid, bool>();
            _doc = doc;

            foreach (var conditionRequest in request.ConditionRequests)
            {
                // Any stops at the first failing chart rule, so later chart rules are not checked;
                // with no chart rules the result starts as true.
                var result = !conditionRequest.Rules.OfType<ConditionChartRuleRequest>().Any(r => !CheckChartRule(r));

                //IF ONE OR MORE RULES OF TYPE CONDITIONCHARTRULEREQUEST IS NOT SATISFIED, BYPASS ANY OTHER CONDITION AND CONTINUE TO THE NEXT ONE WITHOUT CHECKING THE EXPRESSIONS
                if (result)    
                {
                    var expressionRules = conditionRequest.Rules.OfType<ConditionExpressionRuleRequest>();

                    // This check also keeps Aggregate below from running on an empty sequence,
                    // which would throw.
                    if (expressionRules.Any())
                    {
                        var formulas = expressionRules.Select(CreateExpressionRule).ToArray();

                        // Joins the rule formulas into one with AND; for example, two rules f1 and
                        // f2 give f1 && f2.
                        var formula = _doc.WriteFormula(ctx => formulas.Select(ctx.ExternalFormula).Aggregate((f1, f2) => f1 && f2));

                        try
                        {
                            var responseValue = _doc.App.EvaluateEx(formula).Number;
                            // 0 makes the condition false, -1 leaves it true, and any other number
                            // is rejected as an invalid formula.
                            if (responseValue.Equals(0))
                                result = false;
                            else if (!responseValue.Equals(-1))
                                throw new InvalidIxroRaFormulaException(formula);
                        }
                        catch
                        {
                            //All exceptions are treated as InvalidIxroRaFormulaException
                            throw new InvalidIxroRaFormulaException(formula);
                        }
                    }
                }

                // Add throws on a duplicate condition Id, and that exception, like the formula
                // errors, becomes a failure response in the base resolver.
                dict.Add(conditionRequest.Id, result);
            }

            return new ConditionPlanNodeResponse(request) { ValueMap = dict };
        }

        private bool CheckChartRule(ConditionChartRuleRequest rule)
        {
            var visualization = _doc.App.ExtGetGenericObject(rule.ChartId) as IVisualizationBase;
            // A missing object and one that is not a visualization are both reported as a missing
            // sheet object.
            if (visualization == null) throw new MissingSheetObjectException(rule.ChartId);

            switch (rule.HasValues)
            {
                case ChartRuleItemHasValuesOptions.HasValues:
                    return !visualization.IsEmpty();
                case ChartRuleItemHasValuesOptions.HasNoValues:
                    return visualization.IsEmpty();
                // Any HasValues option other than the two handled above is rejected.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

    }
}
