/*
 * Manages the links between a parent TP and its children TC, wired through delegates and an
 * expression given at construction. Reads fetch one parent's children by joining from each child
 * to its parents, keeping only parents that pass the permission subquery, then pass the query to
 * QueryUtils for paging, sorting and filtering. Writes load the parent through Get, run the
 * optional child-update check, and then change the parent's collection through the adder and
 * remover delegates. Nothing here calls Save or commits, so changes stay on the objects the
 * session already tracks.
 */
namespace Garvovex.JaldaRex.Repo.Service
{
    using Model;
    using NHibernate;
    using NHibernate.Criterion;
    using PermissionFilters;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Utils;

    public class CrudChildService<TP, TC> : BaseService, ICrudChildService<TP, TC> where TP : class
                                                                    where TC : class
    {
        /// <summary>
        /// Given a parent, returns the action that attaches one child to it, so the parent is bound
        /// once and the action can be reused in a loop.
        /// </summary>
        private readonly Func<TP, Action<TC>> _childAdder;
        private readonly Func<TP, Action<TC>> _childRemover;
        private readonly Func<TP, IEnumerable<TC>> _childResolver;
        /// <summary>
        /// Optional; when null, the write methods skip the update-permission check.
        /// </summary>
        private readonly ChildUpdatePermissionFilter<TP> _childUdpatePermissionFilter;
        /// <summary>
        /// Get treats null as "no filtering", but both query methods read its Expression and
        /// SubQuery without a null test, so they need it set.
        /// </summary>
        private readonly ICrudPermissionFilter<TP> _crudPermissionFilter;
        /// <summary>
        /// The path from a child to its parent collection; both query methods join along it.
        /// </summary>
        private readonly Expression<Func<TC, IEnumerable<TP>>> _parentExpression;
        private readonly QueryUtils _queryUtils;

        public CrudChildService(ISessionManager sessionManager, QueryUtils queryUtils,
            Expression<Func<TC, IEnumerable<TP>>> parentExpression,
            Func<TP, IEnumerable<TC>> childResolver, Func<TP, Action<TC>> childRemover,
            Func<TP, Action<TC>> childAdder, ICrudPermissionFilter<TP> crudPermissionFilter,
            ChildUpdatePermissionFilter<TP> childUdpatePermissionFilter) : base(sessionManager)
        {
            _queryUtils = queryUtils;
            _crudPermissionFilter = crudPermissionFilter;
            _childUdpatePermissionFilter = childUdpatePermissionFilter;
            _parentExpression = parentExpression;
            _childResolver = childResolver;
            _childRemover = childRemover;
            _childAdder = childAdder;
        }

        public DataPage<TC> GetDataPage(Guid parentId, int page = 0, int pageSize = 50,
            IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var session = GetSession();
            // After JoinQueryOver the Where clauses apply to the parent side, so the id test picks
            // parent parentId, and the subquery keeps the row only if that parent's filtered
            // property is in the permission subquery.
            IQueryOver<TC, TP> query = session.QueryOver<TC>()
                                              .JoinQueryOver(_parentExpression)
                                              .Where(Restrictions.Eq(Projections.Id(), parentId))
                                              .WithSubquery.WhereProperty(_crudPermissionFilter.Expression)
                                              .In(_crudPermissionFilter.SubQuery);


            return _queryUtils.GetDataPage(query, page, pageSize, sorting, filters);
        }

        public DataPage<Guid> GetDataList(Guid parentId, int offset = 0, int limit = 50,
            IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var session = GetSession();

            IQueryOver<TC, TP> query = session.QueryOver<TC>()
                                              .JoinQueryOver(_parentExpression)
                                              .Where(Restrictions.Eq(Projections.Id(), parentId))
                                              .WithSubquery.WhereProperty(_crudPermissionFilter.Expression)
                                              .In(_crudPermissionFilter.SubQuery);

            // Switches the select list to ids, so rows come back as Guids to fill DataPage<Guid>
            // rather than as whole entities.
            query.UnderlyingCriteria.SetProjection(Projections.Id());

            return _queryUtils.GetDataList<Guid, TC, TP>(query, offset, limit, sorting, filters);
        }

        /// <summary>
        /// Replaces the whole child set, returning null rather than throwing when the parent is not
        /// found. Example: current children {A,B} and childIds [B,C] give removal of A and B, then
        /// addition of B and C, leaving {B,C}. An empty array clears every child.
        /// </summary>
        public virtual TP UpdateChildren(Guid parentId, Guid[] childIds)
        {
            var session = GetSession();

            TP parent = Get(parentId);

            if (parent == null)
            {
                return default(TP);
            }

            _childUdpatePermissionFilter?.CheckUpdate(parent);

            // Copies the children to a list before removal, so the remover can change the parent's
            // collection without disturbing this walk.
            List<TC> childrenToDelete = _childResolver.Invoke(parent).ToList();
            childrenToDelete.ForEach(_childRemover.Invoke(parent));
            Action<TC> adder = _childAdder.Invoke(parent);
            foreach (Guid childId in childIds)
            {
                // Load returns a reference without checking that the row exists, so an unknown id
                // is not caught at this point.
                adder.Invoke(session.Load<TC>(childId));
            }

            return parent;
        }

        /// <summary>
        /// With no filter, Load returns a reference and does not return null. With a filter, the
        /// query returns null when the parent is missing or not permitted.
        /// </summary>
        protected TP Get(Guid parentId)
        {
            var session = GetSession();

            if (_crudPermissionFilter == null)
            {
                return session.Load<TP>(parentId);
            }

            IQueryOver<TP, TP> query = session
                .QueryOver<TP>()
                .Where(Restrictions.Eq(Projections.Id(), parentId))
                .WithSubquery
                .WhereProperty(_crudPermissionFilter.Expression)
                .In(_crudPermissionFilter.SubQuery);

            return query.SingleOrDefault();
        }

        /// <summary>
        /// Uses Get rather than Load, so a missing child throws ResourceNotFound at once. Children
        /// pass through no permission filter.
        /// </summary>
        protected TC GetChild(Guid childId)
        {
            var session = GetSession();
            TC child = session.Get<TC>(childId);
            if (child == null)
            {
                throw new ServiceException("Child Id not found", ServiceExceptionCode.ResourceNotFound);
            }

            return child;
        }

        #region ICrudChildService<TP,TC> Members

        /// <summary>
        /// The parent lookup and permission check come before the child lookup, so a denied parent
        /// fails even when the child id is also bad.
        /// </summary>
        public TP CreateChildAssociation(Guid parentId, Guid childId)
        {
            GetSession();

            TP parent = Get(parentId);
            if (parent == null)
            {
                throw new ServiceException("Parent id not found", ServiceExceptionCode.ResourceNotFound);
            }
            _childUdpatePermissionFilter?.CheckUpdate(parent);


            Action<TC> adder = _childAdder.Invoke(parent);
            TC child = GetChild(childId);
            adder.Invoke(child);
            return parent;
        }

        /// <summary>
        /// Mirrors CreateChildAssociation: a missing parent or child throws ResourceNotFound, and
        /// the child is detached through the remover delegate.
        /// </summary>
        public TP RemoveChildAssociation(Guid parentId, Guid childId)
        {
            GetSession();

            TP parent = Get(parentId);
            if (parent == null)
            {
                throw new ServiceException("Parent id not found", ServiceExceptionCode.ResourceNotFound);
            }
            _childUdpatePermissionFilter?.CheckUpdate(parent);

            Action<TC> remover = _childRemover.Invoke(parent);
            TC child = GetChild(childId);

            remover.Invoke(child);
            return parent;
        }

        #endregion
    }
}
