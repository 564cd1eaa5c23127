/*
 * Links a recipient to a publish report task and records which of the task's destinations are
 * active for that recipient. The single web and SMTP destinations are flags; folder and hub
 * destinations are many-to-many lists. The add and remove methods keep both sides of each
 * many-to-many in step by also updating the destination's Recipients list. Equality uses task and
 * recipient, matching the mapped unique key.
 */
using System;
using System.Collections.Generic;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class PublishReportTaskRecipient
    {
        public PublishReportTaskRecipient()
        {
            ActiveFolderDestinations = new List<FolderDestination>();
            ActiveHubDestinations = new List<HubDestination>();
        }

        public virtual Guid Id { get; set; }
        public virtual PublishReportTask PublishReportTask { get; set; }
        public virtual Recipient Recipient { get; set; }
        public virtual bool Enabled { get; set; }
        public virtual bool WebDestinationActive { get; set; }
        public virtual bool SmtpDestinationActive { get; set; }
        public virtual IList<FolderDestination> ActiveFolderDestinations { get; set; }
        public virtual IList<HubDestination> ActiveHubDestinations { get; set; }

        /// <summary>
        /// Does nothing if f is already active, so this path never adds the link to f.Recipients
        /// twice. f and its Recipients list must not be null.
        /// </summary>
        public virtual void AddFolderDestination(FolderDestination f)
        {
            if(ActiveFolderDestinations.Contains(f)) { return;  }
            ActiveFolderDestinations.Add(f);
            f.Recipients.Add(this);
        }

        public virtual void RemoveFolderDestination(FolderDestination f)
        {
            if (!ActiveFolderDestinations.Contains(f)){ return; }
            ActiveFolderDestinations.Remove(f);
            f.Recipients.Remove(this);
        }

        public virtual void AddHubDestination(HubDestination f)
        {
            if (ActiveHubDestinations.Contains(f)) { return; }
            ActiveHubDestinations.Add(f);
            f.Recipients.Add(this);
        }

        public virtual void RemoveHubDestination(HubDestination f)
        {
            if (!ActiveHubDestinations.Contains(f)) { return; }
            ActiveHubDestinations.Remove(f);
            f.Recipients.Remove(this);
        }

        /// <summary>
        /// Compares task and recipient by their own Equals; Id, Enabled and the destination
        /// settings are ignored.
        /// </summary>
        protected bool Equals(PublishReportTaskRecipient other)
        {
            return Equals(PublishReportTask, other.PublishReportTask) && Equals(Recipient, other.Recipient);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((PublishReportTaskRecipient) obj);
        }

        /// <summary>
        /// Hashes the same two fields Equals uses, so equal links hash alike. unchecked lets the
        /// multiply by 397 wrap on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return ((PublishReportTask != null ? PublishReportTask.GetHashCode() : 0)*397) ^ (Recipient != null ? Recipient.GetHashCode() : 0);
            }
        }
    }

    internal class PublishReportTaskRecipientMap : ClassMap<PublishReportTaskRecipient>
    {
        public PublishReportTaskRecipientMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            // Task and recipient share one unique key name, so a recipient appears at most once
            // per task.
            References(x => x.PublishReportTask).UniqueKey("idx_publish_report_task_recipient").LazyLoad();
            References(x => x.Recipient).UniqueKey("idx_publish_report_task_recipient").LazyLoad();
            Map(x => x.Enabled).Not.Nullable();
            Map(x => x.WebDestinationActive).Not.Nullable();
            Map(x => x.SmtpDestinationActive).Not.Nullable();
            // Each destination list is stored as a bag in its own join table. No cascade is set,
            // so the destinations themselves are saved through the task's Destinations collection.
            HasManyToMany(x => x.ActiveFolderDestinations).AsBag().Table("publish_report_task_recipient_to_folder_destination");
            HasManyToMany(x => x.ActiveHubDestinations).AsBag().Table("publish_report_task_recipient_to_hub_destination");
        }
    }
}
