/*
 * Models report publishing tasks. BarePublishReportTask holds a name, app, owner, progress and
 * destinations, and PublishReportTask adds filters, conditions, recipients and SMTP, folder and
 * hub destinations. TaskEmailMessage groups reports under one SMTP destination. The per-report and
 * per-recipient records each carry their own enabled flag and settings.
 */
using Garvovex.JaldaRex.Repo.Model;
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class BarePublishReportTask : AppTask
    {
        /// <summary>
        /// Destinations starts as an empty list, so callers can add to it without a null check.
        /// </summary>
        public BarePublishReportTask()
        {
            Destinations = new List<Destination>();
        }

        public string Name { get; set; }
        public Guid AppId { get; set; }
        public User Owner { get; set; }
        public Single? Progress { get; set; }
        public WebDestination WebDestination { get; set; }
        public IList<Destination> Destinations { get; set; }
    }

    public class PublishReportTask : BarePublishReportTask
    {
        /// <summary>
        /// Only Filters is created here. Conditions, Recipients, FolderDestinations and
        /// HubDestinations stay null until they are assigned.
        /// </summary>
        public PublishReportTask()
        {
            Filters = new List<BareFilter>();
        }

        public IList<BareFilter> Filters { get; set; }
        public IList<TaskToConditionEvaluation> Conditions { get; set; }
        public IList<PublishReportTaskRecipient> Recipients { get; set; }
        public SmtpDestination SmtpDestination { get; set; }
        public IList<FolderDestination> FolderDestinations { get; set; }
        public IList<HubDestination> HubDestinations { get; set; }
    }

    public class TaskEmailMessage
    {
        public TaskEmailMessage()
        {
            Destinations = new List<Destination>();
        }
        /// <summary>
        /// Id is a public field, unlike the other members, and the constructor leaves Reports null.
        /// </summary>
        public Guid Id;
        public string Name { get; set; }
        public SmtpDestination SmtpDestination { get; set; }
        public IList<Destination> Destinations { get; set; }
        public IList<PublishReportTaskReport> Reports { get; set; }
    }

    public class PublishReportTaskReport
    {
        public virtual Guid Id { get; set; }
        public IList<TaskReportToConditionEvaluation> Conditions { get; set; }
        public virtual ReportWithAvailableOutputFormats Report { get; set; }
        public virtual bool Enabled { get; set; }
        public virtual string OutputFormatId { get; set; }
        public virtual string Title { get; set; }
        public virtual Guid ReportId { get; set; }
        /// <summary>
        /// IsEmailAttachment and IsEmbeddable are separate flags. AdvancedSettings keeps its
        /// entries sorted by key.
        /// </summary>
        public bool IsEmailAttachment { get; set; }
        public SortedDictionary<string, object> AdvancedSettings { get; set; }
        public bool IsEmbeddable { get; set; }
        public string AsReportTag { get; set; }
        public string AsReportNameTag { get; set; }
    }

    public class PublishReportTaskRecipient
    {
        public virtual Guid Id { get; set; }
        public virtual Recipient Recipient { get; set; }
        public virtual bool Enabled { get; set; }
        public virtual Guid RecipientId { get; set; }
        /// <summary>
        /// These flags and lists mark which of the task's web, SMTP, folder and hub destinations
        /// are active for this recipient.
        /// </summary>
        public bool WebDestinationActive { get; set; }

        public bool SmtpDestinationActive { get; set; }

        public IList<FolderDestination> ActiveFolderDestinations { get; set; }

        public IList<HubDestination> ActiveHubDestinations { get; set; }
    }
}
