using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Model
{
    /// <inheritdoc />
    /// <summary>
    /// Filter is used to filter report execution based on field value(s)
    /// </summary>
    public class Filter : IHasLastUpdate
    {
        /// <summary>
        /// Base constructor
        /// </summary>
        public Filter()
        {
            // Collections start empty so the add and remove helpers never see null before
            // NHibernate loads them.
            Fields            = new List<FilterField>();
            EntitiesReports   = new List<Report>();
            Recipients        = new List<FilterToRecipient>();
            Imports           = new List<FilterImportAssoc>();
        }

        /// <summary>
        /// Identifies the Filter
        /// </summary>
        public virtual Guid Id { get; set; }

        /// <summary>
        /// Version for concurrency
        /// </summary>
        public virtual int Version { get; protected internal set; }

        /// <summary>
        /// creation timestamp
        /// </summary>
        public virtual DateTime Created { get; protected internal set; }

        /// <summary>
        /// Timestamp of last update
        /// </summary>
        public virtual DateTime LastUpdate { get; set; }

        /// <summary>
        /// App the filter belongs to
        /// </summary>
        public virtual App App { get; set; }

        /// <summary>
        /// Represents the name of Filter
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Represents the Filter description
        /// </summary>
        public virtual string Description { get; set; }

        /// <summary>
        /// <c>true</c> if filter will be used on report task execution
        /// </summary>
        public virtual bool Enabled { get; set; }

        /// <summary>
        /// The QvIdentifier refer to filter field name in the IxroRa document
        /// </summary>
        public virtual string QvIdentifier { get; set; }

        /// <summary>
        /// Collection of filter fields
        /// </summary>
        public virtual IList<FilterField> Fields { get; set; }

        /// <summary>
        /// Collection of reports is used to filter during Entities Report task execution
        /// </summary>
        public virtual IList<Report> EntitiesReports { get; set; }

        /// <summary>
        /// Collection of document imports
        /// </summary>
        public virtual IList<FilterImportAssoc> Imports { get; set; }

        /// <summary>
        /// Add a field to collection of fields
        /// </summary>
        /// <param name="field"></param>
        public virtual void AddFilterField(FilterField field)
        {
            // Sets the back reference first because the Fields mapping is inverse, so only the
            // field side writes the foreign key.
            field.Filter = this;
            Fields.Add(field);
        }

        /// <summary>
        /// Remove field from collection of fields
        /// </summary>
        /// <param name="field"></param>
        public virtual void RemoveField(FilterField field)
        {
            // Removing a field that is not in the collection is a no-op and leaves its Filter
            // reference untouched.
            if (!Fields.Contains(field))
            {
                return;
            }

            // Clearing the back reference is what detaches the field in the database, since the
            // collection side is inverse.
            field.Filter = null;
            Fields.Remove(field);
        }

        /// <summary>
        /// Add a report to filter during <see cref="PublishReportTask"/>
        /// </summary>
        public virtual void AddEntitiesReport(Report report)
        {
            // Keeps both sides of the many-to-many in step; adding the same report twice adds it
            // twice, as there is no duplicate check here.
            EntitiesReports.Add(report);
            report.EntitiesFilters.Add(this);
        }

        /// <summary>
        /// Removes a report from collection of filter
        /// </summary>
        public virtual void RemoveEntitiesReport(Report report)
        {
            // Only unlinks when present, so the report's own list is never touched for an
            // unrelated report.
            if (!EntitiesReports.Contains(report))
            {
                return;
            }
            EntitiesReports.Remove(report);
            report.EntitiesFilters.Remove(this);
        }

        /// <summary>
        /// Duplicate imports are ignored; the back reference is set because the Imports mapping is
        /// inverse.
        /// </summary>
        public virtual void AddImport(FilterImportAssoc import)
        {
            if (!Imports.Contains(import))
            {
                Imports.Add(import);
                import.Filter = this;
            }
        }

        /// <summary>
        /// Leaves the import's Filter reference in place, so with an inverse mapping the database
        /// link is not cleared by this call alone.
        /// </summary>
        public virtual void RemoveImport(FilterImportAssoc import)
        {
            if (Imports.Contains(import))
            {
                Imports.Remove(import);
            }
        }


        /// <summary>
        /// collection of reports
        /// </summary>
        protected internal virtual IList<FilterToReport> Reports { get; set; }

        /// <summary>
        /// collection of report tasks
        /// </summary>
        protected internal virtual IList<FilterToPublishReportTask> PublishReportTasks { get; set; }

        /// <summary>
        /// Collection of recipients
        /// </summary>
        protected internal virtual IList<FilterToRecipient> Recipients { get; set; }

        /// <summary>
        /// Add an Filter-to-<see cref="Recipient"/> to collection
        /// </summary>
        /// <param name="recipient"></param>
        public virtual void AddFilterRecipient(FilterToRecipient recipient)
        {
            // Duplicates are ignored; the back reference is set only when the association is
            // actually added.
            if (!Recipients.Contains(recipient))
            {
                Recipients.Add(recipient);
                recipient.Filter = this;
            }
        }

        /// <summary>
        /// Removes an Filter-to-<see cref="Recipient"/> from collection
        /// </summary>
        /// <param name="recipient"></param>
        public virtual void RemoveFilterRecipient(FilterToRecipient recipient)
        {
            // Recipients cascades all-delete-orphan, so a removed association is deleted on flush;
            // its Filter reference is not cleared.
            Recipients.Remove(recipient);
        }
    }
}
