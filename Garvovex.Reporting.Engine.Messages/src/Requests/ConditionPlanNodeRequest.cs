/*
 * Holds a list of conditions for one content node request, together with the condition and rule
 * objects inside it. Each ConditionRequest has its own Id, the id of the condition it came from,
 * and a list of rules. Rules are subclasses of the empty ConditionRuleRequest. The two rule
 * subclasses give value equality over all their fields, so rules with the same data compare equal
 * and hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Requests
{
    public class ConditionPlanNodeRequest : BaseContentNodeRequest
    {
        /// <summary>
        /// Stays null after the JSON constructor until ConditionRequests is assigned, which is why
        /// AddConditionRequest checks it before adding.
        /// </summary>
        private List<ConditionRequest> _conditionRequests { get; set; }

        public List<ConditionRequest> ConditionRequests
        {
            get => _conditionRequests;
            set => _conditionRequests = value;
        }

        /// <summary>
        /// Json.NET path: any list in the JSON arrives later through the ConditionRequests setter,
        /// and a null statsCorrelationId leaves the base's value in place.
        /// </summary>
        [JsonConstructor]
        public ConditionPlanNodeRequest(Guid connectionId, string statsCorrelationId
          , string connectionString, Guid executionId)
            : base(connectionId, connectionString, executionId)
        {
            ConnectionId = connectionId;
            if (statsCorrelationId != null)
                StatsCorrelationId = statsCorrelationId;
        }

        public ConditionPlanNodeRequest(
            Guid connectionId, 
            List<ConditionRequest> conditionRequests,
            string connectionString, Guid executionId
          ) : base(connectionId, connectionString, executionId)
        {
            ConnectionId = connectionId;
            _conditionRequests = conditionRequests;
            // The correlation id is the full type name, a dot and the list's hash code; a null
            // list throws NullReferenceException here.
            StatsCorrelationId = GetType().FullName + "." + conditionRequests.GetHashCode();
        }

        public ConditionPlanNodeRequest(
            Guid connectionId,
            ConditionRequest conditionRequest,
            string connectionString, Guid executionId
          ) : base(connectionId, connectionString, executionId)
        {
            ConnectionId = connectionId;
            // Wraps the single condition in a new one-item list, so later Add and Remove calls
            // change a list this instance owns.
            _conditionRequests = new List<ConditionRequest> { conditionRequest };
            // Same correlation scheme as the list constructor, but hashed over the single
            // condition; a null condition throws NullReferenceException.
            StatsCorrelationId = GetType().FullName + "." + conditionRequest.GetHashCode();
        }

        public void AddConditionRequest(ConditionRequest conditionRequest)
        {
            if (_conditionRequests == null)
            {
                _conditionRequests = new List<ConditionRequest>();
            }
            _conditionRequests.Add(conditionRequest);
        }

        /// <summary>
        /// Removes only the first condition with a matching Id; with no match, FirstOrDefault
        /// yields null and nothing is removed.
        /// </summary>
        public void RemoveConditionRequest(Guid conditionRequestId)
        {
            if (_conditionRequests != null)
            {
                _conditionRequests.Remove(_conditionRequests.FirstOrDefault(x => x.Id.Equals(conditionRequestId)));
            }
        }
    }


    public class ConditionRequest
    {
        /// <summary>
        /// Each call gets a new random Id and an empty, mutable rule list.
        /// </summary>
        public ConditionRequest(Guid sourceConditionId)
        {
            Id = Guid.NewGuid();
            SourceConditionId = sourceConditionId;
            Rules = new List<ConditionRuleRequest>();
        }

        [JsonConstructor]
        public ConditionRequest(Guid id, Guid sourceConditionId, IList<ConditionRuleRequest> rules)
        {
            Id = id;
            SourceConditionId = sourceConditionId;
            Rules = rules;
        }

        public Guid Id { get; private set; }
        public Guid SourceConditionId { get; private set; }

        public IList<ConditionRuleRequest> Rules { get; set; }
    }

    public class ConditionRuleRequest
    {
    }

    public class ConditionChartRuleRequest : ConditionRuleRequest
    {
        public string ChartId { get; set; }

        public ChartRuleItemHasValuesOptions HasValues { get; set; }

        protected bool Equals(ConditionChartRuleRequest other)
        {
            return string.Equals(ChartId, other.ChartId) && HasValues == other.HasValues;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Runtime types must match exactly, so a subclass instance never equals this type even
            // with the same fields.
            if (obj.GetType() != GetType()) return false;
            return Equals((ConditionChartRuleRequest) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same fields Equals compares; e.g. ChartId null and HasValues with
                // integer value 2 give 0 * 397 ^ 2 = 2. Changing either property after using the
                // rule as a hash key makes it unfindable.
                return ((ChartId != null ? ChartId.GetHashCode() : 0) * 397) ^ (int) HasValues;
            }
        }
    }

    public class ConditionExpressionRuleRequest : ConditionRuleRequest
    {
        public string LeftVariableId { get; set; }

        public ConditionRulesOperatorRequest Operator { get; set; }

        public string RightVariableId { get; set; }

        public string RightExpression { get; set; }

        public string RightConstant { get; set; }

        protected bool Equals(ConditionExpressionRuleRequest other)
        {
            // All five fields must match; string.Equals is ordinal and treats two nulls as equal.
            return string.Equals(LeftVariableId, other.LeftVariableId) && 
                (string.Equals(RightVariableId, other.RightVariableId)
                 &&
                 string.Equals(RightExpression, other.RightExpression)
                 && string.Equals(RightConstant, other.RightConstant)
                 && Operator == other.Operator
                );
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ConditionExpressionRuleRequest) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Folds the fields in the order Left, Operator, RightVariableId, RightExpression,
                // RightConstant, multiplying by 397 each step and wrapping on overflow; e.g. null
                // strings and an Operator with integer value 3 step through 3, 1191, 472827 and
                // 187712319.
                var hashCode = (LeftVariableId != null ? LeftVariableId.GetHashCode() : 0);

                hashCode = (hashCode * 397) ^ (int) Operator;
                hashCode = (hashCode * 397) ^ (RightVariableId != null ? RightVariableId.GetHashCode() : 0);

                hashCode = (hashCode * 397) ^ (RightExpression != null ? RightExpression.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (RightConstant != null ? RightConstant.GetHashCode() : 0);

                return hashCode;
            }
        }
    }
}
