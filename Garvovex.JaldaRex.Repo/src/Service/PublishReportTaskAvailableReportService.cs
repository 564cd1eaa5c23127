/*
 * Pages the reports that can still be added to one publish report task. These are reports of the
 * task's app, minus those already attached to the task in every supported output format at every
 * quality level. GetDataPage first counts the task's report rows per report and compares each
 * count with the full number of combinations for that report's type. It then excludes the complete
 * reports from a query limited to the task's app and passes that query to QueryUtils for paging,
 * sorting and filtering.
 */
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using ReportTypeService = Garvovex.JaldaRex.Repo.Service.ReportTypeService;
using NHibernate.Criterion;

namespace Garvovex.JaldaRex.Repo.Service
{
	public class PublishReportTaskAvailableReportService : BaseCrudService<Report>, IPublishReportTaskAvailableReportService
	{
		/// <summary>
		/// Task whose attached reports and app scope every query in this service.
		/// </summary>
		private readonly Guid _taskId;

		public PublishReportTaskAvailableReportService(ISessionManager sessionManager, QueryUtils queryUtils, Guid taskId)
			: base(sessionManager, queryUtils)
		{
			_taskId = taskId;
		}

		public override DataPage<Report> GetDataPage(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
		{
			var session = GetSession();
			var selectedCount = session.CreateQuery(
				@"select report.Id, report.ReportTypeId, count(*)" +
				"from Report report, PublishReportTaskReport pr " +
				"where report.Id = pr.Report.Id AND pr.PublishReportTask.Id = :taskId " +
				"group by report.Id, pr.PublishReportTask.Id")
				.SetGuid("taskId", _taskId).Enumerable();

			var reportIds = new List<Guid>();
			foreach (object[] result in selectedCount)
			{
				var reportId = (Guid)result[0];
				var type = (ReportTypeId)(int)result[1];
				var count = (long)result[2];
				string reportObjectType = null;
				// For IxroRa reports the supported formats depend on the object type of the linked
				// entity, so the report is loaded; other types pass a null object type.
				if (type == ReportTypeId.IxroRa)
				{
					var report = session.Load<Report>(reportId);
					reportObjectType = report.IxroRaEntity == null ? null : report.IxroRaEntity.ObjectType;
				}
				long maxForThisType = ReportTypeService.GetSupportedOutputFormats(type, reportObjectType).Count();
				// A report counts as complete only on an exact match: with three formats and two
				// quality levels it is excluded at six rows, while five rows leave it available.
				if (count == maxForThisType * RepoAdvancedSettingsUtils.QualityLevels.Length)
				{
					reportIds.Add(reportId);
				}
				Console.WriteLine("report {0} type {1} has outputs {2} max is {3} ", reportId, type, count, maxForThisType);
			}

			var query = session.QueryOver<Report>()
				.AndRestrictionOn(r => r.Id).Not.IsIn(reportIds)
				.WithSubquery.WhereProperty(r => r.App).Eq(
					QueryOver.Of<PublishReportTask>().Where(p => p.Id == _taskId).Select(t => t.App));

			return QueryUtils.GetDataPage<Report, Report>(query, page, pageSize, sorting, filters);
		}
	}
}
