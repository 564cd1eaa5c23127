/*
 * Builds merged filter sequences for one publish task, keyed by id: one for the task, one for each
 * scheduled report and one for each user, plus each user's current-selection text. Only enabled
 * filters are used, and user filters are further limited to the given app.
 * LoadReportAndUserFilters fills the public dictionaries, which callers read afterwards. Entries
 * are set by key, so a repeated load overwrites matching ids and keeps the rest.
 */
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Printing.Filters;
using Filter = Garvovex.JaldaRex.Repo.Model.Filter;
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;

namespace Garvovex.JaldaRex.Scheduler.Task
{
    public class FiltersRetrievalHelper : IFiltersRetrievalHelper
    {
        public FiltersRetrievalHelper()
        {
            FilterByReport = new Dictionary<Guid, FilterSequence>();
            FilterByUser = new Dictionary<Guid, FilterSequence>();
            FilterByTask = new Dictionary<Guid, FilterSequence>();
            CurrentSelectionsByUsers = new Dictionary<Guid, string>();
        }
        public Dictionary<Guid, FilterSequence> FilterByReport { get; private set; }
        public Dictionary<Guid, FilterSequence> FilterByUser { get; private set; }
        public Dictionary<Guid, FilterSequence> FilterByTask { get; private set; }
        /// <summary>
        /// Keyed by user id, this holds the text that CurrentSelectionBuilder makes from that
        /// user's enabled filters for the app.
        /// </summary>
        public Dictionary<Guid, string> CurrentSelectionsByUsers { get; private set; }

        public void LoadReportAndUserFilters(PublishReportTask task, List<User> users, List<PublishReportTaskReport> scheduledReports, Guid appId, ISession session)
        {
            Guid taskId = task.Id;
            // Task and report filters are not limited to the app, unlike user filters.
            IList<Filter> taskSelections = task.Filters.Select(f => f.Filter).Where(f => f.Enabled).ToList();
            FilterByTask[taskId] = PrintingFilterUtils.MergeFilters(taskSelections, null);

            foreach (PublishReportTaskReport scheduledReport in scheduledReports)
            {
                Guid reportId = scheduledReport.Report.Id;
                IList<Filter> reportSelections = scheduledReport.Report.Filters.Select(f => f.Filter).Where(f => f.Enabled).ToList();
                // A report listed more than once overwrites its own entry.
                FilterByReport[reportId] = PrintingFilterUtils.MergeFilters(reportSelections, null);
            }

            foreach (User user in users)
            {
                Guid userId = user.Id;
                // A user with no matching filters still gets both entries, built from an empty
                // list.
                IList<Filter> userFilters = user.Filters.Select(f => f.Filter).Where(f => f.Enabled && f.App.Id == appId).ToList();
                CurrentSelectionsByUsers[userId] = CurrentSelectionString(userFilters);
                FilterByUser[userId] = PrintingFilterUtils.MergeFilters(userFilters, null);
            }
        }

        private string CurrentSelectionString(IEnumerable<Filter> filters)
        {
            var currentSelectionBuilder = new CurrentSelectionBuilder();
            return currentSelectionBuilder.Add(filters).CurrentSelectionString();
        }
    }
}
