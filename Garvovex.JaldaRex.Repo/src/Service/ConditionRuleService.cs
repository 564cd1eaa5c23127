/*
 * Manages the rules of one condition, whose id is fixed when the service is built, so every page,
 * duplicate check and save is limited to that condition. Create and Update both refuse a name
 * already used by another rule of the condition, and they refuse a rule with no items. Each item
 * is then attached to its rule, and its expression operands are replaced by IxroRaVariable records
 * loaded from the session before the rule goes to BaseCrudService. Update changes the stored rule,
 * not the incoming one: it copies the name, removes stored items that are missing from the request
 * and merges the rest.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using NHibernate.Util;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class ConditionRuleService : BaseCrudService<ConditionRule>, IConditionRuleService
    {
        private readonly ICrudPermissionFilter<ConditionRule> _crudPermissionFilter;
        /// <summary>
        /// The condition id that every query and save in this service is restricted to. It is set
        /// once, by the constructor.
        /// </summary>
        private readonly Guid _conditionId;

        /// <summary>
        /// Takes only a condition id and returns a service bound to that id.
        /// </summary>
        public delegate ConditionRuleService Factory(Guid conditionId);
        
        public ConditionRuleService(ISessionManager sessionManager, QueryUtils queryUtils, ICrudPermissionFilter<ConditionRule> crudPermissionFilter, Guid conditionId)
            :base(sessionManager, queryUtils,crudPermissionFilter)
        {
            _crudPermissionFilter = crudPermissionFilter;
            _conditionId = conditionId;
        }
        
        public override DataPage<ConditionRule> GetDataPage(int page = 0, int pageSize = 50,
            System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var s = GetSession();
            // Paging, sorting, filters and the permission filter are passed to QueryUtils together
            // with a query that is already limited to rules of the bound condition.
            var query = s.QueryOver<ConditionRule>()
                .Where(rule => rule.Condition.Id == _conditionId);

            return QueryUtils.GetDataPage(query, page, pageSize, sorting, filters, _crudPermissionFilter);
        }
        
        
        /// <summary>
        /// Looks for a rule with a different id but the same name under the given condition, and
        /// returns null when there is none. Leaving out the rule's own id lets an update keep an
        /// unchanged name. Example: rule 1 is named A; creating rule 2 as A finds rule 1, but
        /// updating rule 1 as A finds nothing.
        /// </summary>
        private ConditionRule FindDuplicate(Guid id, string name, Guid conditionId)
        {
            var s = GetSession();
            var q = s.QueryOver<ConditionRule>()
                .Where(r => r.Name == name)
                .Where(r => r.Id != id)
                .Where(r => r.Condition.Id == conditionId)
                .SingleOrDefault();
            return q;
        }
        
        public override ConditionRule Create(ConditionRule t)
        {
            if (FindDuplicate(t.Id, t.Name, _conditionId) != null)
            {
                throw new ServiceException("Duplicate Condition Rule Name", ServiceExceptionCode.DuplicateConditionRule);
            }
                
            CheckEmptyRuleItems(t);
            var s = GetSession();
            // The owner always comes from the bound condition id, whatever t.Condition held. Load
            // builds NHibernate references by id, so only the ids of the condition and the data
            // connection are used from the request.
            t.Condition = s.Load<Condition>(_conditionId);
            t.DataConnection = s.Load<DataConnection>(t.DataConnection.Id);
            t.RuleItems.ForEach(i =>
            {
                i.Rule = t;
                var expressionRuleItem = i as ExpressionRuleItem;
                if (expressionRuleItem != null)
                {
                    // Each operand is replaced by the IxroRaVariable that has the same id. A null
                    // operand stays null, and an id with no such record also gives null.
                    expressionRuleItem.LeftOperand = GetIxroRaVariable(expressionRuleItem.LeftOperand);
                    expressionRuleItem.RightVariable = GetIxroRaVariable(expressionRuleItem.RightVariable);
                    // Only the left operand is required. A missing or unknown left variable stops
                    // the save, while the right variable may end up null.
                    if (expressionRuleItem.LeftOperand == null)
                    {
                        throw new InvalidOperationException("LeftOperand must be not null");
                    }
                }
            });
            return base.Create(t);

        }

        public override bool Update(ConditionRule t)
        {
            if (FindDuplicate(t.Id, t.Name, _conditionId) != null)
            {
                throw new ServiceException("Duplicate Condition Rule Name", ServiceExceptionCode.DuplicateConditionRule);
            }
           
            CheckEmptyRuleItems(t);
            var s = GetSession();
            var dbRule = s.Load<ConditionRule>(t.Id);
            // A stored rule that belongs to another condition, or to none, is left unchanged and
            // false is returned.
            if (dbRule.Condition == null || dbRule.Condition.Id != _conditionId)
            {
                return false;
            }
            // Only the name is copied from t; the stored rule keeps its data connection and
            // condition.
            dbRule.Name = t.Name;
            var webItems = t.RuleItems.ToList();
            var currentItems = dbRule.RuleItems.ToList();
            // Stored items whose Id does not appear among the request items are removed from the
            // rule. Items are matched by Id alone.
            currentItems.ForEach(i =>
            {
                var webItem = webItems.FirstOrDefault(w => w.Id == i.Id);
                if (webItem == null)
                {
                    dbRule.RemoveItem(i);
                }
            });
            webItems.ForEach(i =>
            {
                i.Rule = dbRule;
                var expressionRuleItem = i as ExpressionRuleItem;
                if (expressionRuleItem != null)
                {
                    expressionRuleItem.LeftOperand = GetIxroRaVariable(expressionRuleItem.LeftOperand);
                    expressionRuleItem.RightVariable = GetIxroRaVariable(expressionRuleItem.RightVariable);
                    if (expressionRuleItem.LeftOperand == null)
                    {
                        throw new InvalidOperationException("LeftOperand must be not null");
                    }
                }
                // Every request item, new or existing, is merged into the session after it has
                // been pointed at the stored rule.
                s.Merge(i);
                
                
            });

            return base.Update(dbRule);
        }
        
        private void CheckEmptyRuleItems(ConditionRule t)
        {
            // Both Create and Update refuse an empty item list, throwing a plain Exception here
            // rather than a ServiceException.
            if (t.RuleItems.Count == 0)
            {
                throw new Exception("Condition rules with no items");
            }
        }
        
        private IxroRaVariable GetIxroRaVariable(Variable v)
        {
            if (v == null)
            {
                return null;
            }
            
            return GetSession().QueryOver<IxroRaVariable>()
                .Where(qwv => qwv.Id == v.Id)
                .SingleOrDefault();
        }
    }
}
