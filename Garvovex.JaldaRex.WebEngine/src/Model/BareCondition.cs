/*
 * Models a condition: BareCondition carries its header fields, and Condition adds its list of
 * rules.
 */
using System;
using NodaTime;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class BareCondition
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public AppWithConnections App { get; set; }
        public Boolean Enabled { get; set; }
        public LocalDateTime LastUpdate { get; set; }
    }

    public class Condition : BareCondition
    {
        /// <summary>
        /// The constructor starts ConditionRules as an empty list, so callers can add rules without
        /// first checking for null.
        /// </summary>
        public Condition()
        {
            ConditionRules = new System.Collections.Generic.List<BareConditionRule>();
        }

        public System.Collections.Generic.List<BareConditionRule> ConditionRules { get; set; }
    }
}
