/*
 * Converts a Condition into request objects grouped by data connection. It first groups the Ids of
 * the condition's rules by each rule's DataConnection Id. For each connection and rule pair it
 * builds one ConditionRequest from that rule's items whose own rule belongs to the connection,
 * turning chart and expression items into their request types. Requests for the same connection
 * are added to a single ConditionPlanNodeRequest, which is created the first time that connection
 * appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Garvovex.JaldaRex.Repo.Utils
{
  public static class PrintingConditionUtils
  {
    public static List<ConditionPlanNodeRequest> ToRequestCondition(this Condition source)
    {
      List<ConditionPlanNodeRequest> result = new List<ConditionPlanNodeRequest>();

      // Both checks run before any work, so a null condition or rule list throws instead of
      // returning an empty result.
      if (source == null)
      {
        throw new System.ArgumentNullException("source");
      }

      if (source.ConditionRules == null)
      {
        throw new System.ArgumentNullException("source.ConditionRules");
      }

      // Keys are connection Ids and values are rule Ids in the order the rules appear, so the
      // requests follow the same order.
      Dictionary<Guid, List<Guid>> connectionToConditionsMap = new Dictionary<Guid, List<Guid>>();

      foreach (ConditionRule conditionRule in source.ConditionRules)
      {
        if (connectionToConditionsMap.ContainsKey(conditionRule.DataConnection.Id))
        {
          if (connectionToConditionsMap[conditionRule.DataConnection.Id] == null)
          {
            connectionToConditionsMap[conditionRule.DataConnection.Id] = new List<Guid>() { conditionRule.Id };
          }
          else
          {
            connectionToConditionsMap[conditionRule.DataConnection.Id].Add(conditionRule.Id);
          }
        }
        else
        {
          connectionToConditionsMap.Add(conditionRule.DataConnection.Id, new List<Guid>() { conditionRule.Id });
        }
      }

      // Example: rules R1 on A, R2 on B and R3 on A give A→[R1,R3] and B→[R2], so the result has
      // node A holding two requests and node B holding one.
      foreach (Guid connectionId in connectionToConditionsMap.Keys)
      {
        foreach (Guid conditionRuleId in connectionToConditionsMap[connectionId])
        {
          ConditionRequest request = new ConditionRequest(source.Id);
          List<ConditionRuleItem> tempList = new List<ConditionRuleItem>();

          // Looks the rule up again by Id, then keeps only the items whose rule uses the current
          // connection.
          foreach (ConditionRule c in source.ConditionRules.Where(x => x.Id.Equals(conditionRuleId)))
          {
            tempList.AddRange(c.RuleItems.Where(x => x.Rule.DataConnection.Id.Equals(connectionId)));
          }

          foreach (var item in tempList)
          {
            // These are exact type checks, so a subclass of either item type matches neither
            // branch and is left out of the request.
            if (item.GetType() == typeof(ChartRuleItem))
            {
              var chartItem = new ConditionChartRuleRequest();
              chartItem.ChartId = ((ChartRuleItem)item).Chart.QvId;
              // Casts between the two enums by numeric value, so their underlying values have to
              // stay in step.
              chartItem.HasValues = (Garvovex.Reporting.Engine.Messages.Requests.ChartRuleItemHasValuesOptions)((ChartRuleItem)item).HasValues;

              request.Rules.Add(chartItem);
            }

            if (item.GetType() == typeof(ExpressionRuleItem))
            {
              var expressionItem = new ConditionExpressionRuleRequest();
              expressionItem.LeftVariableId = ((ExpressionRuleItem)item).LeftOperand.SourceId;
              expressionItem.Operator = (Garvovex.Reporting.Engine.Messages.Requests.ConditionRulesOperatorRequest)((ExpressionRuleItem)item).Operator;
              // A missing right variable gives a null RightVariableId; the constant and expression
              // are copied unchanged and may be null as well.
              expressionItem.RightVariableId = ((ExpressionRuleItem)item).RightVariable != null ? ((ExpressionRuleItem)item).RightVariable.SourceId : null;
              expressionItem.RightConstant = ((ExpressionRuleItem)item).RightConstant;
              expressionItem.RightExpression = ((ExpressionRuleItem)item).RightExpression;

              request.Rules.Add(expressionItem);
            }
          }

          // Single cannot find more than one match here, because a node for a connection is added
          // only when none exists yet.
          if (result.Any(x => x.ConnectionId.Equals(connectionId)))
          {
            result.Single(x => x.ConnectionId.Equals(connectionId)).ConditionRequests.Add(request);
          }
          else
          {
            // Each new node gets a freshly generated Guid and an empty string for its remaining
            // arguments.
            result.Add(new ConditionPlanNodeRequest(connectionId, request, System.String.Empty, System.Guid.NewGuid()));
          }
        }
      }

      return result;
    }
  }
}
