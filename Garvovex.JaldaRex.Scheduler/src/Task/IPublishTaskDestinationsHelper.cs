/*
 * Declares helpers that turn publish-task destinations into outgoing data: SMTP attachment lists,
 * folder publishing messages, per-user email template fragments, and a report's file name and
 * extension.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;
using MailTemplateFragment = Garvovex.JaldaRex.Repo.Model.MailTemplateFragment;

namespace Garvovex.JaldaRex.Scheduler.Task
{
	public interface IPublishTaskDestinationsHelper
	{
		List<PublishReportTaskReport> BuildAttachments(SmtpDestination smtpDestination, List<PublishReportTaskReport> ScheduledReports);
		FolderPublishingDestination BuildFolderDestinationMessage(FolderDestination folderDestination);
		/// <summary>
		/// The recipient's current-selection text and the attachment count are inputs to the
		/// template fragment.
		/// </summary>
		MailTemplateFragment BuildEMailTemplateMessage(User user, Guid emailId, SmtpDestination smtpDestination, string currentSelectionsForUser, int attachmentCount);
		string GetReportFileName(PublishReportTaskReport scheduledReport);
		ReportFileExtensionId GetReportFileExtension(PublishReportTaskReport scheduledReport);
	}
}
