/*
 * Declares retrieval of the users who receive a publish report task, within a given NHibernate
 * session.
 */
using System.Collections.Generic;
using NHibernate;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Scheduler.Task
{
	public interface IUsersRetrievalHelper
	{
		List<User> RetrieveReportUserRecepients(PublishReportTask Task, ISession session);
	}
}
