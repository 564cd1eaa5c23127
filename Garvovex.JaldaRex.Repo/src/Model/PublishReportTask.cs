/*
 * Models a report publishing task, a kind of AppTask, that owns its reports, recipients, filters,
 * conditions and destinations, and maps it as an NHibernate subclass. The Add methods set the
 * child's back reference before adding it, so both sides of a relation agree; the inverse-mapped
 * collections persist through that child-side reference. Destinations of every kind share one
 * list, and the typed getters pick web, SMTP, folder or hub entries from it. AddDestination allows
 * at most one web and one SMTP destination. Removing a child from a cascaded collection makes it
 * an orphan that NHibernate deletes on flush.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Common.Model;
using FluentNHibernate.Conventions;
using FluentNHibernate.MappingModel;
using FluentNHibernate.Mapping;
using FluentNHibernate.Utils;
using NHibernate;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class PublishReportTask : AppTask
    {
        /// <summary>
        /// Passed to the AppTask constructor to mark this kind of task.
        /// </summary>
        public const string TaskTypeDbName = "Garvovex.JaldaRex.Task.PublishReportsEngineTask";

        private IList<PublishReportTaskRecipient> _recipients;
        private IList<PublishReportTaskReport> _reports;
        private IList<FilterToPublishReportTask> _filters;
        private IList<TaskToConditionEvaluation> _conditions;

        /// <summary>
        /// Every collection starts empty, so the Add methods and destination getters work on a new,
        /// unsaved task.
        /// </summary>
        public PublishReportTask() : base(TaskTypeDbName)
        {
            _reports = new List<PublishReportTaskReport>();
            _recipients = new List<PublishReportTaskRecipient>();
            _filters = new List<FilterToPublishReportTask>();
            _conditions = new List<TaskToConditionEvaluation>();
            Destinations = new List<Destination>();
        }

        public virtual User Owner { get; set; }

        public virtual IList<Destination> Destinations { get; set; }

        public virtual IList<TaskToConditionEvaluation> Conditions
        {
            get { return _conditions; }
            set { _conditions = value; }
        }

        public virtual IList<FilterToPublishReportTask> Filters
        {
            get { return _filters; }
            protected set { _filters = value; }
        }

        public virtual IList<PublishReportTaskReport> Reports
        {
            get { return _reports; }
            set { _reports = value; }
        }

        public virtual IList<PublishReportTaskRecipient> Recipients
        {
            get { return _recipients; }
            set { _recipients = value; }
        }

        /// <summary>
        /// Returns null when there are no destinations or none of them is a web destination.
        /// SingleOrDefault throws InvalidOperationException if the list holds two web destinations,
        /// which AddDestination prevents.
        /// </summary>
        public virtual WebDestination GetWebDestination()
        {
            if (Destinations == null || !Destinations.Any()) { return null; }
            return Destinations.SingleOrDefault(d => d is WebDestination) as WebDestination;
        }

        public virtual SmtpDestination GetSmtpDestination()
        {
            if (Destinations == null || !Destinations.Any()) { return null; }
            return Destinations.SingleOrDefault(d => d is SmtpDestination) as SmtpDestination;
        }

        /// <summary>
        /// Returns null, not an empty list, when the task has no destinations at all. When
        /// destinations exist but none is a folder destination, it returns an empty list, so
        /// callers must handle both results.
        /// </summary>
        public virtual IList<FolderDestination> GetFolderDestinations()
        {
            if (Destinations == null || !Destinations.Any()) { return null; }
            return Destinations.Where(d => d is FolderDestination).Cast<FolderDestination>().ToList();
        }

        public virtual IList<HubDestination> GetHubDestinations()
        {
            if (Destinations == null || !Destinations.Any()) { return null; }
            return Destinations.Where(d => d is HubDestination).Cast<HubDestination>().ToList();
        }

        /// <summary>
        /// The back reference is set first because the Reports mapping is inverse: NHibernate saves
        /// the link from PublishReportTaskReport.PublishReportTask, not from this list.
        /// </summary>
        public virtual void AddReport(PublishReportTaskReport report)
        {
            report.PublishReportTask = this;
            _reports.Add(report);
        }

        public virtual void AddRecipient(PublishReportTaskRecipient recipient)
        {
            recipient.PublishReportTask = this;
            _recipients.Add(recipient);
        }

        public virtual void AddCondition(TaskToConditionEvaluation condition)
        {
            condition.PublishReportTask = this;
            _conditions.Add(condition);
        }

        /// <summary>
        /// Index is not assigned here, so the order the filters have after reloading comes from
        /// whatever Index the caller set. No duplicate check is made.
        /// </summary>
        public virtual void AddFilter(FilterToPublishReportTask filter)
        {
            filter.PublishReportTask = this;
            _filters.Add(filter);
        }

        /// <summary>
        /// Dropping the link from the cascaded list makes it an orphan that is deleted on flush;
        /// its back reference is left as it is.
        /// </summary>
        public virtual void RemoveFilter(FilterToPublishReportTask filter)
        {
            if(!_filters.Contains(filter)) {return;}
            _filters.Remove(filter);
        }

        /// <summary>
        /// Replaces the existing web destination, so saving an edited copy does not leave a
        /// duplicate; a null argument is ignored.
        /// </summary>
        public virtual void SetWebDestination(WebDestination d)
        {
            if (d == null) { return; }
            d.PublishReportTask = this;
            // Matched by type, since a new, unsaved destination usually has an empty Id and may
            // match another unsaved one.
            var toRemove = Destinations.FirstOrDefault(o => o is WebDestination);

            if (toRemove != null)
            {
                Destinations.Remove(toRemove);
            }

            Destinations.Add(d);
        }

        /// <summary>
        /// An existing entry is replaced only when it has the same Id as d. A destination with a
        /// different Id stays in the list beside the new one.
        /// </summary>
        public virtual void SetSmtpDestination(SmtpDestination d)
        {
            if (d == null) { return; }
            d.PublishReportTask = this;
            var toRemove = Destinations.FirstOrDefault(o => o.Id == d.Id);

            if (toRemove != null)
            {
                Destinations.Remove(toRemove);
            }

            Destinations.Add(d);
        }

        /// <summary>
        /// Ignores null and an instance already in the list (compared by Equals), and rejects any
        /// type other than the four known destination kinds. It also throws on a second web or SMTP
        /// destination; SetWebDestination and SetSmtpDestination replace one instead.
        /// </summary>
        public virtual void AddDestination(Destination d)
        {
            if (d == null || Destinations.Contains(d)) { return; }
            
            if (!(d is FolderDestination) && !(d is WebDestination) && !(d is SmtpDestination) && !(d is HubDestination))
            {
                throw new Exception("Unknown PublishReportTask destination type.");
            }

            if (d is WebDestination && GetWebDestination() != null)
            {
                throw new Exception("Can not add more than one web destination.");
            }

            if (d is SmtpDestination && GetSmtpDestination() != null)
            {
                throw new Exception("Can not add more than one SMTP destination.");
            }
            Destinations.Add(d);
            d.PublishReportTask = this;
        }
     
        /// <summary>
        /// Clearing the back reference detaches the destination, and AllDeleteOrphan on
        /// Destinations then deletes it on flush.
        /// </summary>
        public virtual void RemoveDestination(Destination d)
        {
            if (d == null || !Destinations.Contains(d)) { return; }
            Destinations.Remove(d);
            d.PublishReportTask = null;
        }
    }

    /// <summary>
    /// Every collection cascades all operations, including deleting orphans, so children are saved
    /// and removed together with the task.
    /// </summary>
    internal class PublishReportTaskMap : SubclassMap<PublishReportTask>
    {
        public PublishReportTaskMap()
        {
            References(x => x.Owner);
            HasMany(x => x.Conditions).Inverse().Cascade.AllDeleteOrphan();
            HasMany(x => x.Reports).Inverse().Cascade.AllDeleteOrphan();
            HasMany(x => x.Recipients).Inverse().Cascade.AllDeleteOrphan();
            // Filters is the only collection not marked Inverse, so this side writes the foreign
            // key. The links load sorted by the index column in ascending order.
            HasMany(x => x.Filters).OrderBy("index ASC").Cascade.AllDeleteOrphan();
            HasMany(x => x.Destinations).AsBag().Inverse().Cascade.AllDeleteOrphan();
        }
    }
}
