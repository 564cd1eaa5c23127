/*
 * Turns a publish task's SMTP and folder destination settings into publishing messages. It picks
 * which scheduled reports go into an email, fills the subject and body by swapping user tags into
 * the template text, builds a folder destination with a fresh id, and works out a report's file
 * name and extension. The methods do not call one another except for the private tag replacement,
 * and the class keeps no state between calls.
 */
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using MailTemplateFragment = Garvovex.JaldaRex.Repo.Model.MailTemplateFragment;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Scheduler.Task
{
    public class PublishTaskDestinationsHelper : IPublishTaskDestinationsHelper
    {
        /// <summary>
        /// With All, the caller's own list is returned rather than a copy, so a change to one shows
        /// in the other. Some keeps only reports flagged as email attachments, and None or any
        /// unlisted value gives a new empty list.
        /// </summary>
        public List<PublishReportTaskReport> BuildAttachments(SmtpDestination smtpDestination, List<PublishReportTaskReport> ScheduledReports)
        {
            List<PublishReportTaskReport> attachments;
            switch (smtpDestination.Attachments)
            {
                case Attachments.All:
                    attachments = ScheduledReports;
                    break;
                case Attachments.Some:
                    attachments = ScheduledReports.Where(r => r.IsEmailAttachment).ToList();
                    break;
                case Attachments.None:
                default:
                    attachments = new List<PublishReportTaskReport>();
                    break;
            }
            return attachments;
        }

        public FolderPublishingDestination BuildFolderDestinationMessage(FolderDestination folderDestination)
        {
            // A new id is made on every call, so two messages built for the same folder get
            // different FolderIds.
            Guid folderId = Guid.NewGuid();
            return new FolderPublishingDestination
            {
                FolderId = folderId,
                AppFolderId = folderDestination.Folder.Id,
                ResolvedFolderPath = folderDestination.Folder.AsReplaceablePath(),
            };
        }

        public MailTemplateFragment BuildEMailTemplateMessage(User user, Guid emailId, SmtpDestination smtpDestination, string currentSelectionsForUser, int attachmentCount)
        {
            // Tag values come from the user profile and from the selection text the caller
            // supplies. A missing email address gives a null value, which string.Replace treats as
            // empty, so that tag is simply removed from the text.
            Dictionary<string, string> tags = new Dictionary<string, string>
            {
                { "User_Email_Address",      user.EmailAddress!=null ?user.EmailAddress.Email: null},
                { "User_FullName",           user.Name },
                { "User_Nickname",           user.Nickname },
                { "User_Title",              user.Title },
                { "User_JobTitle",           user.JobTitle},
                { "User_Company",            user.Company },
                { "User_Department",         user.Department },
                { "User_Office",             user.Office },
                { "User_Current_Selections", currentSelectionsForUser }
            };
            // A null subject or body is treated as empty text before tags are replaced, so
            // ReplaceTags always gets a string. To and From fall back to null when no address is
            // set.
            return new MailTemplateFragment
            {
                To = user.EmailAddress != null ? user.EmailAddress.Email : null,
                From = smtpDestination.From != null ? smtpDestination.From.Email : null,
                SubjectTemplate = ReplaceTags(smtpDestination.Subject ?? "", tags),
                BodyTemplate = ReplaceTags(smtpDestination.Body ?? "", tags),
                Cc = smtpDestination.ToCc.Select(m => m.Email).ToArray(),
                Bcc = smtpDestination.ToBcc.Select(m => m.Email).ToArray(),
                IsBodyHtml = smtpDestination.IsBodyHtml,
                AttachmentCount = attachmentCount,
            };
        }

        public string GetReportFileName(PublishReportTaskReport scheduledReport)
        {
            return ReportUtils.GetReportFileName(scheduledReport.Title);
        }

        public ReportFileExtensionId GetReportFileExtension(PublishReportTaskReport scheduledReport)
        {
            // A report with a cycle is delivered as a ZIP whatever its output format; otherwise
            // the extension follows the output format.
            return scheduledReport.Report.HasCycle ? ReportFileExtensionId.ZIP : ReportOutputFormatIdExtension.ToFileExtension(scheduledReport.OutputFormat);
        }

        private string ReplaceTags(string template, Dictionary<string, string> tags)
        {
            // Each tag is applied in turn to the text from the previous step, replacing every
            // %%Key%% occurrence. For example, "Dept %%User_Department%%" with User_Department set
            // to "Sales" becomes "Dept Sales", and markers with no matching key are left as they
            // are.
            return tags.Aggregate(template, (current, kv) => current.Replace("%%" + kv.Key + "%%", kv.Value));
        }
    }
}
