/*
 * Gives create, read, update and delete access to ConditionRuleItem records by passing everything
 * to BaseCrudService. The two constructors differ only in whether an ICrudPermissionFilter is
 * handed to the base, and the class adds no logic of its own.
 */
using System.Linq.Expressions;
using NHibernate.Util;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class ConditionRuleItemService : BaseCrudService<ConditionRuleItem>, IConditionRuleItemService
    {
        public ConditionRuleItemService(ISessionManager sessionManager, QueryUtils queryUtils)
            :base(sessionManager, queryUtils)
        {

        }

        public ConditionRuleItemService(ISessionManager sessionManager, QueryUtils queryUtils, ICrudPermissionFilter<ConditionRuleItem> crudPermissionFilter)
            :base(sessionManager, queryUtils, crudPermissionFilter)
        {

        }
    }
}
