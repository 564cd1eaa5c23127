/*
 * Handles ImportUserTask CRUD. Create and update both attach the task's App by loading it from the
 * session by id. Update copies the editable fields onto the stored task and saves it.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Transform;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Reporting.Engine.Messages;
using NOrderBy = NHibernate.Criterion.Order;

namespace Garvovex.JaldaRex.Repo.Service
{
    internal class ImportUserTaskService : BaseCrudService<ImportUserTask>, IImportUserTaskService
    {
        public ImportUserTaskService( ISessionManager sessionManager, QueryUtils queryUtils ) : base( sessionManager, queryUtils )
        {
        }

        /// <summary>
        /// Saves straight through the session and returns the same instance, without calling
        /// base.Create.
        /// </summary>
        public override ImportUserTask Create( ImportUserTask t )
        {
            var session = GetSession();

            // Only the id of the incoming App is used; the session's App replaces the object the
            // caller sent.
            var app = session.Load<App>( t.App.Id );
            t.App = app;
            session.Save( t );
            return t;
        }

        protected override Boolean OnUpdate( ImportUserTask t )
        {
            var session = GetSession();

            // First throws when no task has this id. Otherwise the stored row is edited field by
            // field and saved, and the method always returns true.
            var iut = session.Query<ImportUserTask>().First( a => a.Id == t.Id );
            var app = session.Load<App>( t.App.Id );
            iut.App = app;
            iut.Name = t.Name;
            iut.Description = t.Description;
            iut.Enabled = t.Enabled;
            iut.ImportCreated = t.ImportCreated;
            iut.ImportUpdated = t.ImportUpdated;
            iut.ImportActiveOnly = t.ImportActiveOnly;
            iut.RemoveNonexistent = t.RemoveNonexistent;
            iut.ImportGroups = t.ImportGroups;
            iut.ClearUserGroupsRelationships = t.ClearUserGroupsRelationships;
            session.Update( iut );

            return true;
        }
    }
}
