/*
 * Manages conditions through BaseCrudService and adds one rule: condition names must be unique
 * within an app. On both create and update it looks for another condition with the same name and
 * app but a different id. If one exists, it throws a ServiceException with the DuplicateCondition
 * code.
 */
using System;
using System.Linq;
using NHibernate.Util;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class ConditionService : BaseCrudService<Condition>, IConditionService
    {
        public ConditionService(ISessionManager sessionManager, QueryUtils queryUtils, ICrudPermissionFilter<Condition> crudPermissionFilter)
            : base(sessionManager, queryUtils, crudPermissionFilter)
        {

        }

        /// <summary>
        /// Leaving out the condition's own id lets an update keep its current name. A condition
        /// with the same name in a different app does not count as a duplicate.
        /// </summary>
        private Condition FindDuplicate(Guid id, string name, Guid appId)
        {
            var s = GetSession();
            var q = s.QueryOver<Condition>()
                .Where(c => c.Name == name)
                .Where(c => c.Id != id)
                .Where(c => c.App.Id == appId)
                .SingleOrDefault();
            return q;
        }

        public override Condition OnCreate(Condition c)
        {
            if (FindDuplicate(c.Id, c.Name, c.App.Id) != null)
            {
                throw new ServiceException("Duplicate Condition Name", ServiceExceptionCode.DuplicateCondition);
            }

            return base.OnCreate(c);
        }

        protected override bool OnUpdate(Condition c)
        {
            if (FindDuplicate(c.Id, c.Name, c.App.Id) != null)
            {
                throw new ServiceException("Duplicate Condition Name", ServiceExceptionCode.DuplicateCondition);
            }

            // The value returned by base.OnUpdate is discarded. If that call completes without
            // throwing, true is returned.
            base.OnUpdate(c);

            return true;
        }
        
    }
}
