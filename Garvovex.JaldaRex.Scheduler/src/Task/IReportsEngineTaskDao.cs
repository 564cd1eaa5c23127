/*
 * Declares the data access a report-publishing task uses within a session passed in by the caller:
 * narrowing a user list per destination kind (newsstand, email, folder, hub) and loading
 * executions, reports, filters and users by id.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;
using NHibernate;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Scheduler.Task
{
	public interface IReportsEngineTaskDao
	{
		List<User> RetrieveNewsstandUsersList(PublishReportTask task, List<User> Users, ISession session);
		List<User> RetrieveEmailUsersList(PublishReportTask task, List<User> Users, ISession session);
		List<User> RetrieveFolderUsersList(PublishReportTask task, List<User> Users, ISession session, FolderDestination folderDestination);
		TaskExecution GetExecution(ISession session, Guid ExecutionId);
		Report GetReport(ISession session, Guid reportId);
		Filter GetFilter(ISession session, Guid filterId);
		User GetUser(ISession session, Guid userId);
		/// <summary>
		/// Receives the recipient, report title, app folder id and a list of variable bags, and
		/// reports its outcome as a bool.
		/// </summary>
		bool processVariableList(List<OrderedVariable> variables, ISession session, User recipient, string reportTitle, bool isFileNameVariableList, List<VariableBag> variablesBag, Guid appFolderId);
		List<User> RetrieveHubUsersList(PublishReportTask task, List<User> Users, ISession session, HubDestination hubDestination);
	}
}
