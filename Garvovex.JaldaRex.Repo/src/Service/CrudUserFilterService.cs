/*
 * Manages the ordered list of filters attached to a user as a recipient. Each link is a
 * FilterToRecipient row carrying an Index. GetDataList reads filter ids in that order.
 * UpdateChildren rewrites the order from an id array and creates any missing links, then hands the
 * link ids to a generic CrudChildService over user.Filters to finish the update. Reads are
 * restricted by the user permission filter, and the delegated update by a check built from the
 * User section and the Edit action.
 */
using System;
using NHibernate.Criterion;
using NHibernate.Linq;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class CrudUserFilterService : BaseService, ICrudChildService<User, Filter>
    {
        private readonly ICrudChildService<User, FilterToRecipient> _crudChildServiceImplementation;
        private readonly QueryUtils _queryUtils;
        private readonly ICrudPermissionFilter<User> _crudPermissionFilter;

        public CrudUserFilterService(
            ISessionManager sessionManager,
            QueryUtils queryUtils,
            IAuthorizationService authorizationService,
            ICrudPermissionFilter<User> crudPermissionFilter)
            : base(sessionManager)
        {
            _queryUtils = queryUtils;
            _crudPermissionFilter = crudPermissionFilter;
            // Built from the User section and the Edit action and given to the inner child service
            // as its update check.
            var updatePermissionFilter = new ChildUpdatePermissionFilter<User>(authorizationService,
                ActionSection.User, ActionName.Edit);
            // The inner service works on FilterToRecipient links, not on Filter, using the user's
            // Filters collection and its remove and add methods.
            _crudChildServiceImplementation = new CrudChildService<User, FilterToRecipient>(sessionManager, queryUtils,
                null,
                user => user.Filters,
                user => user.RemoveRecipientFilter,
                user => user.AddRecipientFilter, crudPermissionFilter, updatePermissionFilter);
        }

        public DataPage<Filter> GetDataPage(Guid parentId, int page = 0, int pageSize = 50,
            System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, bool>> sorting = null,
            QueryFilter[] filters = null)
        {
            throw new NotImplementedException();
        }

        public DataPage<Guid> GetDataList(Guid parentId, int offset = 0, int limit = 50,
            System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, bool>> sorting = null,
            QueryFilter[] filters = null)
        {
            //We can't use GetDataList with Filter as we have to sort by index that is defined in the dependent class FilterToRecipient.
            var session = GetSession();
            FilterToRecipient filterToRecipientAlias = null;
            User recipientAlias = null;
            // Joins filters to their recipient links and users, restricts the id to parentId,
            // sorts by the link's Index ascending, and keeps only rows that pass the user
            // permission subquery.
            var directions = session.QueryOver<Filter>()
                .JoinQueryOver(f => f.Recipients, () => filterToRecipientAlias)
                .JoinQueryOver(r => (User)r.Recipient, () => recipientAlias)
                .Where(Restrictions.Eq(Projections.Id(), parentId))
                .OrderBy(() => filterToRecipientAlias.Index).Asc
                .WithSubquery.WhereProperty(_crudPermissionFilter.Expression).In(_crudPermissionFilter.SubQuery);
            // The projection turns the result into ids, so QueryUtils pages a list of Guids.
            directions.UnderlyingCriteria.SetProjection(Projections.Id());
            return _queryUtils.GetDataList<Guid, Filter, User>(directions, offset, limit, sorting, filters);
        }

        public User UpdateChildren(Guid parentId, Guid[] childIds)
        {
            var session = GetSession();

            var updatedUserFilters = new System.Collections.Generic.List<Guid>(childIds.Length);
            // The position in childIds becomes the Index, so childIds [A, B] gives A Index 0 and B
            // Index 1.
            for (var i = 0; i < childIds.Length; i++)
            {
                var filter = session.Get<Filter>(childIds[i]);
                if (filter == null)
                {
                    throw new ServiceException(string.Format("Filter with id {0} not found", childIds[i]), ServiceExceptionCode.MalformedParameters);
                }
                // Looks for an existing link between this filter and this user, so it can be
                // reused instead of creating a second one.
                var userFilter = session.Query<FilterToRecipient>().FirstOrDefault(ftr => ftr.Filter == filter && ftr.Recipient.Id == parentId);
                if (userFilter != null)
                {
                    userFilter.Index = i;
                    updatedUserFilters.Add(userFilter.Id);
                }
                else
                {
                    //The filter is not already attached to the user.
                    var newFilterToRecipient = new FilterToRecipient
                    {
                        Filter = filter,
                        Recipient = session.Load<User>(parentId),
                        Index = i
                    };
                    // Load gives a User reference without reading the user. Save assigns the new
                    // link's Id, which is collected on the next line.
                    session.Save(newFilterToRecipient);
                    updatedUserFilters.Add(newFilterToRecipient.Id);
                }
            }
            // The inner service receives link ids in the requested order, not filter ids.
            return _crudChildServiceImplementation.UpdateChildren(parentId, updatedUserFilters.ToArray());
        }

        public User CreateChildAssociation(Guid parentId, Guid childId)
        {
            throw new NotImplementedException();
        }

        public User RemoveChildAssociation(Guid parentId, Guid childId)
        {
            throw new NotImplementedException();
        }
    }
}
