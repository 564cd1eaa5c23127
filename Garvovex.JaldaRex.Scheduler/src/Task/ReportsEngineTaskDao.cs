/*
 * Works out, for a report-publishing task, which users should receive its reports through each
 * kind of destination: newsstand (web), email (SMTP), a given hub destination or a given folder
 * destination. When a destination publishes to all, the caller's user list is used; otherwise the
 * task's recipients enabled for that destination are expanded through the NHibernate session into
 * enabled, non-deleted users, reaching some through group membership. Every resulting list then
 * passes through one shared authorization filter that logs and drops users lacking read-report
 * permission on the task's app. The class also loads entities by id and turns ordered variables
 * into VariableBag entries appended to a caller-owned list.
 */
using Autofac;
using Newtonsoft.Json;
using NHibernate;
using NHibernate.Linq;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Printing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garvovex.JaldaRex.Scheduler.Task
{
	public class ReportsEngineTaskDao : IReportsEngineTaskDao
    {
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(ReportsEngineTaskDao));
        private readonly IAuthorizationService _authorizationService;

        /// <summary>
        /// A null authorization service is rejected here, so the filtering step can use the field
        /// without checking it.
        /// </summary>
        public ReportsEngineTaskDao(IAuthorizationService authorizationService)
        {
            if (authorizationService == null)
            {
                throw new ArgumentNullException(nameof(authorizationService));
            }
            _authorizationService = authorizationService;
        }                        

        public List<User> RetrieveNewsstandUsersList(PublishReportTask task, List<User> Users, ISession session)
        {
            // A task without a web destination yields an empty list at once, with no authorization
            // lookup and no log entries.
            var destination = task.GetWebDestination();
            if (destination == null)
            {
                return new List<User>();
            }
            List<User> users;
            if(destination.PublishToAll)
            {
                // The caller's list is taken as it is, but it is still filtered for authorization
                // below, so the returned list is a new one.
                users = Users;
            }
            else
            {
                // Recipient ids are matched both as group ids and as user ids below, so one list
                // covers both kinds of recipient. Disabled associations and those with the
                // newsstand switched off add nobody.
                var recipientsIdsWithNewsStandActived = task.Recipients.Where(assoc => assoc.Enabled && assoc.WebDestinationActive).Select(assoc => assoc.Recipient.Id).ToList();

                // This query is not materialized, so it is composed into the user query below as a
                // subquery. Only enabled, non-deleted groups contribute their members.
                var userIdsFromGroupsWithNewsStandActived=
                    session.Query<UserGroup>()
                    .Where(group => recipientsIdsWithNewsStandActived.Contains(group.Id) && group.Enabled && !group.Deleted)
                    .SelectMany(group => group.Users).Select(user => user.Id);
                // A user qualifies directly or through a group, but must be enabled and not
                // deleted either way. Distinct collapses a user reached several ways, for example
                // directly and through two listed groups, into one entry.
                var usersWithNewstandActived=
                    session.Query<User>()
                    .Where(user => recipientsIdsWithNewsStandActived.Contains(user.Id) || userIdsFromGroupsWithNewsStandActived.Contains(user.Id))
                    .Where(user => user.Enabled && !user.Deleted)
                    .Distinct().ToList();
                users = usersWithNewstandActived;
            }

            // The message is appended to the log line of each user dropped for lacking permission.
            return RemoveNotAuthorizedUsers(users, task, "Reports won't be published in the newsstand destination.");
        }

        public List<User> RetrieveEmailUsersList(PublishReportTask task, List<User> Users, ISession session)
        {
            var destination = task.GetSmtpDestination();
            if (destination == null)
            {
                return new List<User>();
            }

            List<User> users;

            if (destination.PublishToAll)
            {
                users = Users;
            }
            else
            {                              
                // As for the newsstand, but an association counts only when its SMTP destination
                // is active.
                var recipientsIdsWithEmailActived = task.Recipients.Where(assoc => assoc.Enabled && assoc.SmtpDestinationActive).Select(assoc => assoc.Recipient.Id).ToList();

                var userIdsFromGroupsWithEmailActived =
                    session.Query<UserGroup>()
                    .Where(group => recipientsIdsWithEmailActived.Contains(group.Id) && group.Enabled && !group.Deleted)
                    .SelectMany(group => group.Users).Select(user => user.Id);
                var usersWithEmailActived =
                    session.Query<User>()
                    .Where(user => recipientsIdsWithEmailActived.Contains(user.Id) || userIdsFromGroupsWithEmailActived.Contains(user.Id))
                    .Where(user => user.Enabled && !user.Deleted)
                    .Distinct().ToList();

                users = usersWithEmailActived;
            }
            return RemoveNotAuthorizedUsers(users, task, "No email will be sent.");
        }

        public List<User> RetrieveHubUsersList(PublishReportTask task, List<User> Users, ISession session, HubDestination hubDestination)
        {
            // The hub destination is read without a null check, so callers must pass one.
            List<User> users;
            if (hubDestination.PublishToAll)
            {
                users = Users;
            }
            else
            {
                // Only enabled associations whose active hub destinations include this one supply
                // recipient ids.
                var recipientsIdsWithThisFolderActived = task.Recipients.Where(assoc =>
                        assoc.Enabled && assoc.ActiveHubDestinations.Contains(hubDestination)
                    ).Select(assoc => assoc.Recipient.Id).ToList();

                var userIdsFromGroupsWithFolderActived =
                    session.Query<UserGroup>()
                    .Where(group => recipientsIdsWithThisFolderActived.Contains(group.Id) && group.Enabled && !group.Deleted)
                    .SelectMany(group => group.Users).Select(user => user.Id);
                var usersWithFolderActived =
                    session.Query<User>()
                    .Where(user => recipientsIdsWithThisFolderActived.Contains(user.Id) || userIdsFromGroupsWithFolderActived.Contains(user.Id))
                    .Where(user => user.Enabled && !user.Deleted)
                    .Distinct().ToList();

                users = usersWithFolderActived;
            }
            return RemoveNotAuthorizedUsers(users, task, "Report will not be published to hub");
        }

        public List<User> RetrieveFolderUsersList(PublishReportTask task, List<User> Users, ISession session, FolderDestination folderDestination)
        {
            // Same selection as for hubs, keyed on the given folder destination; callers must pass
            // a non-null one.
            List<User> users;
            if (folderDestination.PublishToAll)
            {
                users = Users;
            }
            else
            {
                var recipientsIdsWithThisFolderActived = task.Recipients.Where(assoc =>
                        assoc.Enabled && assoc.ActiveFolderDestinations.Contains(folderDestination)
                    ).Select(assoc => assoc.Recipient.Id).ToList();

                var userIdsFromGroupsWithFolderActived =
                    session.Query<UserGroup>()
                    .Where(group => recipientsIdsWithThisFolderActived.Contains(group.Id) && group.Enabled && !group.Deleted)
                    .SelectMany(group => group.Users).Select(user => user.Id);
                var usersWithFolderActived =
                    session.Query<User>()
                    .Where(user => recipientsIdsWithThisFolderActived.Contains(user.Id) || userIdsFromGroupsWithFolderActived.Contains(user.Id))
                    .Where(user => user.Enabled && !user.Deleted)
                    .Distinct().ToList();

                users = usersWithFolderActived;
            }
            return RemoveNotAuthorizedUsers(users, task, "Report will not be published to folder");
        }

        /// <summary>
        /// Shared by all four destination methods. Except and Intersect compare users with User's
        /// own equality and are set operations, so duplicates in the input also collapse. Example:
        /// full list A, B, C and authorized A, C, D logs B and returns A, C in input order.
        /// </summary>
        private List<User> RemoveNotAuthorizedUsers(List<User> fullUsersList, PublishReportTask task, string ErrorMessage)
        {
            // The authorized list is fetched anew on every call, for the task's app and the
            // read-reports action.
            List<User> authorizedUsers = _authorizationService.GetUserList(task.App.Id, ActionSection.Apps, ActionName.ReadReports);
            List<User> notAuthorizedUsers = fullUsersList.Except(authorizedUsers).ToList();

            foreach (var notAuthorizedUser in notAuthorizedUsers)
            {
                _log.ErrorFormat(
                    "The user {0} for the task {1} has no permission to see the published reports. {2}",
                    notAuthorizedUser.Name, task.Name, ErrorMessage);
            }
            return fullUsersList.Intersect(authorizedUsers).ToList();
        }

        /// <summary>
        /// Load can return an uninitialized proxy without querying the database, so an unknown id
        /// only fails when the object is first used.
        /// </summary>
        public TaskExecution GetExecution(ISession session, Guid ExecutionId)
        {
            return session.Load<TaskExecution>(ExecutionId);
        }

        public Report GetReport(ISession session, Guid reportId)
        {
            return session.Load<Report>(reportId);
        }

        public Filter GetFilter(ISession session, Guid filterId)
        {
            return session.Load<Filter>(filterId);
        }

        public User GetUser(ISession session, Guid userId)
        {
            return session.Load<User>(userId);
        }

        /// <summary>
        /// Each variable is resolved for the recipient and report title, and one bag per variable
        /// is appended to variableValues in input order. The list passed in is changed in place.
        /// The method returns true if any variable uses placeholders and false for an empty
        /// variable list, which leaves variableValues untouched.
        /// </summary>
        public bool processVariableList(
                    List<OrderedVariable> variables,
                    ISession session,
                    User recipient,
                    string reportTitle,                        
                    bool isFileNameVariableList,
                    List<VariableBag> variableValues,
                    Guid appFolderId
                    ) 
        {
            bool atLeastOneVariableUsesPlaceHolders = false;
            foreach (var variable in variables)
            {

                string Value = "";
                string ResolvedValue = "";
                bool usesPlaceholders = false;
                Guid? ConnectionId = null;
                // The out parameters overwrite the initial values set just above.
                VariableUtils.SolveSimpleVariable(session, variable, recipient, reportTitle, out Value, out ResolvedValue, out usesPlaceholders, out ConnectionId);

                // Once any variable reports placeholders, the result stays true for the rest of
                // the loop.
                atLeastOneVariableUsesPlaceHolders = atLeastOneVariableUsesPlaceHolders || usesPlaceholders;

                // The file-name flag and the app folder id are the same on every bag from one
                // call, so one call handles one kind of variable list for one folder.
                var theVariable = new VariableBag                        
                {
                    ConnectionId = ConnectionId,                            
                    Id = variable.Id,
                    Position = variable.Position,
                    VariableType = variable.Variable.VariableType,
                    Name = variable.Variable.Name,
                    IsFileNameVariable = isFileNameVariableList,
                    Value = Value,
                    ResolvedValue = ResolvedValue,
                    AppFolderId = appFolderId
                };

                variableValues.Add(theVariable);

            }
            return atLeastOneVariableUsesPlaceHolders;
        }
    }
}
