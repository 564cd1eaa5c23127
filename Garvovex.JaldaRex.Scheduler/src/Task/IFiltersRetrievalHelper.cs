/*
 * Declares a helper that exposes filter sequences keyed by report, user or task, plus a selection
 * string per user.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.Printing.Filters;

namespace Garvovex.JaldaRex.Scheduler.Task
{
	public interface IFiltersRetrievalHelper
	{
		Dictionary<Guid, FilterSequence> FilterByReport { get; }
		Dictionary<Guid, FilterSequence> FilterByUser { get; }
		Dictionary<Guid, FilterSequence> FilterByTask { get; }

		Dictionary<Guid, string> CurrentSelectionsByUsers { get; }

		/// <summary>
		/// Takes the publish task, its users and scheduled reports, an app id, and an NHibernate
		/// session supplied by the caller.
		/// </summary>
		void LoadReportAndUserFilters(PublishReportTask task, List<User> users, List<PublishReportTaskReport> scheduledReports, Guid appId, ISession session);
	}
}
