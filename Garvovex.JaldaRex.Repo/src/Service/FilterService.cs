/*
 * Supplies the create, update and delete hooks for Filter entities on top of BaseCrudService.
 * OnCreate saves a new Filter with only the app, name, description and enabled flag. OnUpdate
 * copies those same scalars after an optimistic LastUpdate check. OnDelete unlinks the filter's
 * reports, recipients and imports around the base delete.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Transform;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;
using NodaTime;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class FilterService : BaseCrudService<Filter>, IFilterService
    {
        #region Constructor and properties

        public FilterService(ISessionManager sessionManager, QueryUtils queryUtils,
            ICrudPermissionFilter<Filter> permissionFilter)
            : base(sessionManager, queryUtils, permissionFilter)
        {
        }

        #endregion
        public override Filter OnCreate(Filter t)
        {
            var session = GetSession();
            // Load returns a reference to the app without reading it.
            var app = session.Load<App>(t.App.Id);
            var filter = new Filter
            {
                App = app,
                Name = t.Name,
                Description = t.Description,
                Enabled = t.Enabled
            };
            session.Save(filter);
            return filter;
        }

        protected override bool OnUpdate(Filter f)
        {
            var session = GetSession();
            var filter = session.Get<Filter>(f.Id);
            // A LastUpdate that differs from the stored one means the caller edited an older copy,
            // so the update is refused with StaleObjectStateException.
            if (filter.LastUpdate != f.LastUpdate)
            {
                throw new StaleObjectStateException(typeof (Filter).Name, f.Id);
            }
            filter.Name = f.Name;
            filter.Description = f.Description;
            filter.Enabled = f.Enabled;
            return true;
        }

        protected override Filter OnDelete(Guid id)
        {
            var session = GetSession();
           
            var filter = session.Get<Filter>(id);
            // Each collection is copied with ToList before its loop, because the Remove methods
            // change it while it is walked.
            var entitiesReportList = filter.EntitiesReports.ToList();
            foreach (var entitiesReport in entitiesReportList)
            {
                // Entities reports are unlinked before base.OnDelete runs, while recipients and
                // imports are unlinked after it.
                filter.RemoveEntitiesReport(entitiesReport);
            }

            var f = base.OnDelete(id);
            var recipientsList = filter.Recipients.ToList();
            foreach (var recipient in recipientsList)
            {
                filter.RemoveFilterRecipient(recipient);
                // Each recipient link is removed from both the filter and the recipient, so
                // neither collection keeps it.
                recipient.Recipient.RemoveRecipientFilter(recipient);
            }
            var importsList = filter.Imports.ToList();
            foreach (var import in importsList)
            {
                filter.RemoveImport(import);
            }
            return f;
        }
    }
}
