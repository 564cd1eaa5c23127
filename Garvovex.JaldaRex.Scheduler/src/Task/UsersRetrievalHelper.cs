/*
 * Resolves the enabled users who receive a publish report task. Recipient ids come from the task's
 * enabled associations; ids naming enabled, undeleted groups expand to their members, and distinct
 * enabled, undeleted users matching either set are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Scheduler.Task
{

	public class UsersRetrievalHelper: IUsersRetrievalHelper
	{
		public List<User> RetrieveReportUserRecepients(PublishReportTask Task, ISession session)
		{
			SmtpDestination emailDestination = Task.GetSmtpDestination();
			WebDestination userDestination = Task.GetWebDestination();
			var hubDestinations = Task.GetHubDestinations();
			var folderDestinations = Task.GetFolderDestinations();

			List<Guid> enabledTaskRecipientsIds;
		
			// If any destination publishes to everyone, every enabled association counts;
			// otherwise an association also needs at least one active SMTP, web, hub or folder
			// destination.
			if ((emailDestination != null && emailDestination.PublishToAll) || (userDestination != null && userDestination.PublishToAll) ||
				(hubDestinations != null && hubDestinations.FirstOrDefault(d=> d.PublishToAll) != null) ||
				(folderDestinations != null && folderDestinations.FirstOrDefault(d=> d.PublishToAll) != null))
			{
				enabledTaskRecipientsIds = Task.Recipients.Where(assoc => assoc.Enabled).Select(assoc => assoc.Recipient.Id).ToList();
			}
			else
			{
				enabledTaskRecipientsIds = Task.Recipients.Where(assoc => assoc.Enabled && (assoc.SmtpDestinationActive || assoc.WebDestinationActive ||
					(assoc.ActiveHubDestinations.Count > 0) || assoc.ActiveFolderDestinations.Count > 0)).Select(assoc => assoc.Recipient.Id).ToList();
			}
			
			// Recipient ids may name groups or users; this query is not executed here but composed
			// into the user query below.
			var userIdsFromGroups = session.Query<UserGroup>()
				.Where(group => enabledTaskRecipientsIds.Contains(group.Id) && group.Enabled && !group.Deleted)
				.SelectMany(@group => @group.Users).Select(user => user.Id);
			
			// query enabled report recepients
			var query = session.Query<User>()
				.Where(user => (enabledTaskRecipientsIds.Contains(user.Id) || userIdsFromGroups.Contains(user.Id)) && user.Enabled && !user.Deleted)
				.Distinct();
			
			// The query runs at ToList; Distinct drops a user reached both directly and through
			// one or more groups.
			return query.ToList();
		}
	}
}
