/*
 * Saves and updates import-report tasks through the generic CRUD base. In both paths the task's
 * App is replaced by a session-loaded App found by the incoming App's id, so only that id from the
 * incoming App is used.
 */
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
	public class ImportReportTaskService  
	: BaseCrudService<ImportReportTask>, IImportReportTaskService 
	{
		public ImportReportTaskService(ISessionManager sessionManager, QueryUtils queryUtils)
			:base(sessionManager, queryUtils)
		{
		}		

		public override ImportReportTask Create(ImportReportTask t)
		{
			var session = GetSession();
			
			var app = session.Load<App>(t.App.Id);
			t.App = app;
			session.Save(t);
			return t;
		}

		protected override bool OnUpdate(ImportReportTask t)
		{
			var session = GetSession();

			// First throws when no task has this id, so an update of a missing task fails instead
			// of creating one.
			var task = session.Query<ImportReportTask>().First(a => a.Id == t.Id);
			var app = session.Load<App>(t.App.Id);

			task.App = app;
			task.Name = t.Name;
			task.Description = t.Description;
			task.Enabled = t.Enabled;
			task.ImportCreated = t.ImportCreated;
			task.ImportUpdated = t.ImportUpdated;
			task.ImportActiveOnly = t.ImportActiveOnly;
			task.RemoveNonexistent = t.RemoveNonexistent;

			session.Update(task);
			return true;
		}

	}
}
