/*
 * Pages the publish report tasks the current user receives, either as a recipient in person or
 * through a group recipient that includes the user. BuildPagedQuery gathers the ids of those tasks
 * in a subquery and then limits the outer query by owner. Corporate tasks have no owner, personal
 * tasks are owned by the current user, and the plain GetDataPage accepts either kind. Each public
 * method hands the built query to QueryUtils for paging, sorting and filtering.
 */
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
	public class SubscriptionListService : BaseCrudService<PublishReportTask>, ISubscriptionListService
	{
		private readonly IAuthenticationService _auth;

		public SubscriptionListService(ISessionManager sessionManager, QueryUtils queryUtils, IAuthenticationService authenticationService) : base(sessionManager, queryUtils)
		{
			_auth = authenticationService;
		}

		public override DataPage<PublishReportTask> GetDataPage(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
		{
			var query = BuildPagedQuery(true, true);
			return QueryUtils.GetDataPage<PublishReportTask, PublishReportTask>(query, page, pageSize, sorting, filters);
		}

		public DataPage<PublishReportTask> GetDataPagePersonal(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
		{
			var query = BuildPagedQuery(false, true);
			return QueryUtils.GetDataPage<PublishReportTask, PublishReportTask>(query, page, pageSize, sorting, filters);
		}

		public DataPage<PublishReportTask> GetDataPageCorporate(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
		{
			var query = BuildPagedQuery(true, false);
			return QueryUtils.GetDataPage<PublishReportTask, PublishReportTask>(query, page, pageSize, sorting, filters);
		}

		/// <summary>
		/// Each flag adds one owner alternative to an OR; the three callers here always set at
		/// least one flag.
		/// </summary>
		private IQueryOver<PublishReportTask, PublishReportTask> BuildPagedQuery(bool corporate, bool personal)
		{
			var session = GetSession();
			var userId = _auth.GetCurrentUserId();

			PublishReportTask taskAlias = null;
			Recipient recipientAlias = null;

			// Correlated with recipientAlias: it matches when that recipient id is a group whose
			// users include the current user.
			var userGroupsSubquery = QueryOver.Of<UserGroup>()
				.Where(g => g.Id == recipientAlias.Id)
				.JoinQueryOver<User>(u => u.Users)
				.Where(u => u.Id == userId)
				.Select(g => g.Id);

			// Recipient ids that stand for the current user, either the user's own id or a group
			// containing the user.
			var usersPerTaskSubquery = QueryOver.Of(() => recipientAlias)
				.Where(Restrictions.Disjunction()
					.Add(Restrictions.Where(() => recipientAlias.Id == userId))
					.Add(Subqueries.WhereExists(userGroupsSubquery)))
				.Select(pu => pu.Id);

			PublishReportTaskRecipient prtAlias = null;
			Recipient recAlias = null;
			             
			// Joining through Recipients can yield one row per matching recipient, so the join is
			// kept in a subquery of task ids and each task appears once.
			PublishReportTask matchedTaskAlias = null;
			var matchedTaskIds = QueryOver.Of(() => matchedTaskAlias)
								 .JoinAlias(t => t.Recipients, () => prtAlias)
								 .JoinAlias(() => prtAlias.Recipient, () => recAlias)
								 .WithSubquery.WhereProperty(() => recAlias.Id).In(usersPerTaskSubquery)
								 .Select(t => t.Id);

			var senderSubquery = session.QueryOver<PublishReportTask>(() => taskAlias)
								 .WithSubquery.WhereProperty(() => taskAlias.Id).In(matchedTaskIds);

			// With both flags set, a task passes when it has no owner or when the current user
			// owns it.
			var disjunction = Restrictions.Disjunction();

			if (corporate)
			{
				disjunction.Add(Restrictions.On(() => taskAlias.Owner).IsNull);
			}
			if (personal)
			{
				disjunction.Add(Restrictions.Where(() => taskAlias.Owner.Id == userId));
			}

			// The owner filter applies on top of the recipient match, so a task the user owns but
			// does not receive is not listed.
			senderSubquery.And(disjunction);

			return senderSubquery;
		}
	}
}
