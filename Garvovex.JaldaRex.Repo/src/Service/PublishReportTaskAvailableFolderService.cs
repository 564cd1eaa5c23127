/*
 * Lists the folders a publish-report task can target. The task named by the injected id is
 * read-checked through the permission filter first. Only then are the folders of the task's app
 * queried and handed to QueryUtils for paging, sorting and filtering.
 */
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    internal class PublishReportTaskAvailableFolderService : BaseCrudService<AppFolder>, IPublishReportTaskAvailableFolderService
    {
        private readonly ICrudPermissionFilter<PublishReportTask> _crudPermissionFilter;
        /// <summary>
        /// Supplied per instance, and every page request reloads the task from it instead of
        /// keeping the entity.
        /// </summary>
        private readonly System.Guid? _taskId;

        public PublishReportTaskAvailableFolderService(ISessionManager sessionManager,
                                                       QueryUtils queryUtils,
                                                       ICrudPermissionFilter<PublishReportTask> crudPermissionFilter,
                                                       System.Guid? taskId)
            : base(sessionManager, queryUtils)
        {
            _crudPermissionFilter = crudPermissionFilter;
            _taskId = taskId;
        }

        public override DataPage<AppFolder> GetDataPage(int page = 0, int pageSize = 50, System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var session = GetSession();
            var task = session.Load<PublishReportTask>(_taskId);
            // Runs before the folder query is built, so the permission check on the task comes
            // ahead of any access to folders.
            _crudPermissionFilter.CheckRead(task);
            var folderQuery = session.QueryOver<AppFolder>()
                                     .Where(f => f.App.Id == task.App.Id);

            return QueryUtils.GetDataPage(folderQuery, page, pageSize, sorting, filters);
        }
    }
}
