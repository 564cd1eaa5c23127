/*
 * Turns a stored publish-reports task into a graph of plan nodes, then starts the executor
 * registered for the graph's root node type. RunInternal opens a read-committed session and calls
 * BuildExecutionPlan. That method resolves recipients, enabled reports, filters and destinations.
 * It then calls BuildTaskExecutionChain for the task-level front of the graph (optional filter
 * materialization and condition check) and BuildExecutionBranch for each report and recipient
 * group. BuildExecutionBranch relies on BuildDestinationByUser, ValidateConfiguration and
 * BuildReportConditionNode, and all of them share the Users list, the filter dictionaries and
 * accumulators passed in as mutable collections or by reference. After all branches exist, mail
 * template messages are issued per user, progress weights are set and the collected connection
 * strings are stored under the execution id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac.Features.Indexed;
using FluentNHibernate.Conventions;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Producer;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Reports.Tree;
using ITreeTransformationService = Garvovex.Printing.ITreeTransformationService;
using NHibernate;
using Garvovex.Reporting.Engine.Messages.Requests;
using System.Data;
using AutoMapper;

namespace Garvovex.JaldaRex.Scheduler.Task
{
  /// <summary>
  /// Restricted by this attribute to the engine location. Users and the filter dictionaries are
  /// per-execution state that BuildExecutionPlan overwrites on each call, so the helper methods
  /// below depend on it having populated them first.
  /// </summary>
  [AllowedExecutionLocations(TaskLocation.Engine)]
  public class PublishReportsEngineTask : BaseEngineTask<TaskIdConfig>
  {
    private readonly NPLog _log = NPLogManager.GetLogger(typeof (PublishReportsEngineTask));
    private readonly IReportsEngineTaskDao _engineTaskDao;
    private readonly Options _options;
    /// <summary>
    /// Factories keyed by the runtime type of a template tree's root node; BuildExecutionBranch
    /// invokes the matching one to get an output settings object for each branch.
    /// </summary>
    private readonly IIndex<Type, Func<Garvovex.Reporting.Engine.Messages.ReportOutputSettings>> _reportOutputSettingsFactories;
    /// <summary>
    /// Per-report generation time limit, computed once in the constructor from the options' minute
    /// count; for example, 15 gives a 15-minute Duration on every ReportGenerationPlanNode.
    /// </summary>
    private readonly TimeSpan _reportTimeout;
    private readonly ISessionManager _sessMgr;
    private readonly ITemplateTreeUtils _templateTreeUtils;
    /// <summary>
    /// Parses a raw connection string into an object whose builder lets BuildExecutionBranch set a
    /// recipient's identity on it.
    /// </summary>
    private readonly Func<string, ConnectionString> _connectionStringFactory;
    private readonly IFiltersRetrievalHelper _filtersRetrievalHelper;
    /// <summary>
    /// Receives every distinct connection string used by an execution, keyed by the execution id,
    /// at the end of BuildExecutionPlan.
    /// </summary>
    private readonly IExecutionConnectionStringsMapperService _mapperService;
    private readonly IPublishTaskDestinationsHelper _publishTaskDestinationsHelper;
    private readonly IUsersRetrievalHelper _usersRetrievalHelper;
    private readonly IExecutionPlanBuilder _planBuilder;

    public PublishReportsEngineTask(
      Options options,
      ISessionManager sessionManager,
      IReportPublishingService publishingService,
      ITreeTransformationService treeTransformationService,
      IFileService fileService,
      IReportsEngineTaskDao engineTaskDao,
      IIndex<Type, IPlanNodeExecutor> executors,
      IPublishTaskDestinationsHelper publishTaskDestinationsHelper,
      IUsersRetrievalHelper usersRetrievalHelper,
      IFiltersRetrievalHelper filtersRetrievalHelper,
      ITemplateTreeUtils templateTreeUtils,
      Func<string, ConnectionString> connectionStringFactory,
      IExecutionConnectionStringsMapperService mapperService,
      IIndex<Type, Func<Garvovex.Reporting.Engine.Messages.ReportOutputSettings>> reportOutputSettingsFactories
      )
    {
      // Only options is checked for null here; the timeout below is read from it right away.
      if (options == null)
        throw new ArgumentNullException(nameof (options));
      _options = options;
      _reportTimeout = TimeSpan.FromMinutes(_options.ReportTimeoutInMinutes);
      _sessMgr = sessionManager;
      _engineTaskDao = engineTaskDao;
      // The filter dictionaries start empty so they are non-null before BuildExecutionPlan
      // replaces them with the instances held by the filters helper.
      FilterByReport = new Dictionary<Guid, FilterSequence>();
      FilterByTask = new Dictionary<Guid, FilterSequence>();
      FilterByUser = new Dictionary<Guid, FilterSequence>();
      CurrentSelectionsByUsers = new Dictionary<Guid, string>();

      TreeTransformationService = treeTransformationService;
      ReportPublishingService = publishingService;
      FileService = fileService;

      NodeExecutors = executors;
      _publishTaskDestinationsHelper = publishTaskDestinationsHelper;
      _usersRetrievalHelper = usersRetrievalHelper;
      _filtersRetrievalHelper = filtersRetrievalHelper;
      _templateTreeUtils = templateTreeUtils;
      _connectionStringFactory = connectionStringFactory;
      _mapperService = mapperService;
      _reportOutputSettingsFactories = reportOutputSettingsFactories;
    }

    public IFileService FileService { get; private set; }

    public ITreeTransformationService TreeTransformationService { get; private set; }

    public IReportPublishingService ReportPublishingService { get; set; }

    /// <summary>
    /// Null until BuildExecutionPlan assigns the recipient list, which it then prunes of users who
    /// have no destination; every later step iterates this pruned list.
    /// </summary>
    public List<User> Users { get; private set; }

    public List<PublishReportTaskReport> AttachedReports { get; private set; }

    public Dictionary<Guid, FilterSequence> FilterByReport { get; private set; }
    public Dictionary<Guid, FilterSequence> FilterByUser { get; private set; }
    public Dictionary<Guid, FilterSequence> FilterByTask { get; private set; }
    public Dictionary<Guid, string> CurrentSelectionsByUsers { get; private set; }

    /// <summary>
    /// Executors keyed by plan node type; RunInternal looks up the one for the root node's type.
    /// </summary>
    public IIndex<Type, IPlanNodeExecutor> NodeExecutors { get; protected set; }

    /// <summary>
    /// Returns true when task filters need a separate materialization step: at least one filter
    /// field with evaluate values points at a connection that applies user session access. A null
    /// sequence gives false. Each such field's connection id must exist in connections, because
    /// First throws InvalidOperationException when nothing matches.
    /// </summary>
    private bool MustMaterializeFilters(FilterSequence taskFilters, IList<DataConnection> connections)
    {
      if (taskFilters == null) return false;
      var filterFields = taskFilters.Filters.SelectMany(f => f.Fields); 
      return filterFields.Where(ff => ff.HasEvaluateValues).Select(ff => ff.QvDataConnectionId).Any(
        connectionId => connections.First(c => c.Id == connectionId).ApplyUserSessionAccess);
    }

    /// <summary>
    /// Buckets users whose FilterByUser entries are equal as dictionary keys, so one report branch
    /// can serve a whole bucket; equality is whatever FilterSequence defines for hashing. Every
    /// user needs an entry in FilterByUser, or the lookup throws KeyNotFoundException. Example:
    /// users A and B sharing a sequence and C with another give two groups, [A, B] and [C].
    /// </summary>
    private List<List<User>> GroupUsersByFilterSequence(List<User> users)
    {
      var dictResult = new Dictionary<FilterSequence, List<User>>();
      foreach (var user in users)
      {
        FilterSequence userFilter = FilterByUser[user.Id];
        if (dictResult.ContainsKey(userFilter))
          dictResult[userFilter].Add(user);
        else
          dictResult[userFilter] = new List<User>() { user };
      }
      return dictResult.Values.ToList();
    }

        /// <summary>
        /// Builds the whole plan graph for one task inside the caller's session and returns its
        /// root. The order is fixed: recipients, reports and filters are loaded first, because the
        /// destination lookups, the task chain and each branch read them from the shared
        /// properties.
        /// </summary>
        public PlanNode BuildExecutionPlan(PublishReportTask publishReportTask, ISession session)
        {
            // Only this execution's Priority is used, to derive the branch priority further down.
            var executionPlan = _engineTaskDao.GetExecution(session, ExecutionId);

            Users = _usersRetrievalHelper.RetrieveReportUserRecepients(publishReportTask, session);

            // A task report is scheduled only if it and its report are enabled, the report is not
            // deleted, and the report has either a template format or an IxroRaEntity value.
            var scheduledReports =
                publishReportTask.Reports.Where(
                    r =>
                    r.Enabled && r.Report.Enabled && !r.Report.Deleted &&
                    (r.Report.TemplateFormat.HasValue || r.Report.IxroRaEntity != null)).ToList();

            // An empty list is not an error here; BuildTaskExecutionChain turns it into a root
            // linked straight to an end node.
            if (scheduledReports.IsEmpty())
            {
                _log.WarnFormat(
                    "No report has been added to task {0}. Execution will succeed but no report will be generated",
                    publishReportTask.Id);
            }

            // Populates the helper's dictionaries for this task, its users and the scheduled
            // reports. The four assignments below must follow this call, since the rest of the
            // class reads filters only from these properties.
            _filtersRetrievalHelper.LoadReportAndUserFilters(publishReportTask, Users, scheduledReports,
                                                             publishReportTask.App.Id, session);

            FilterByReport = _filtersRetrievalHelper.FilterByReport;
            FilterByUser = _filtersRetrievalHelper.FilterByUser;
            FilterByTask = _filtersRetrievalHelper.FilterByTask;
            CurrentSelectionsByUsers = _filtersRetrievalHelper.CurrentSelectionsByUsers;

            var webDestination = publishReportTask.GetWebDestination();
            var smtpDestination = publishReportTask.GetSmtpDestination();
            var folderDestinations = publishReportTask.GetFolderDestinations();
            var hubDestinations = publishReportTask.GetHubDestinations();

            // One recipient list per channel, each computed from the same Users list. Folder and
            // hub lists are kept per destination so BuildDestinationByUser can add one entry per
            // matching destination.
            var newsStandRecipients = _engineTaskDao.RetrieveNewsstandUsersList(publishReportTask, Users, session);
            var emailRecipients = _engineTaskDao.RetrieveEmailUsersList(publishReportTask, Users, session);
            var folderDestinationsRecipients = new Dictionary<FolderDestination, List<User>>();
            if (folderDestinations != null)
            {
                foreach (var folderDestination in folderDestinations)
                {
                    // Null entries in the destination collections are skipped rather than looked
                    // up.
                    if (folderDestination != null)
                    {
                        var retrievedUsers = _engineTaskDao.RetrieveFolderUsersList(publishReportTask, Users, session,
                                                                                    folderDestination);
                        folderDestinationsRecipients[folderDestination] = retrievedUsers;
                    }
                }
            }

            var hubDestinationRecipients = new Dictionary<HubDestination, List<User>>();
            if (hubDestinations != null)
            {
                foreach (var hubDestination in hubDestinations)
                {
                    if (hubDestination != null)
                    {
                        var retrievedUsers = _engineTaskDao.RetrieveHubUsersList(publishReportTask, Users, session,
                                                                                    hubDestination);
                        hubDestinationRecipients[hubDestination] = retrievedUsers;
                    }
                }
            }
            // Users who appear in none of the channel recipient lists would get a branch with no
            // destinations, so they are logged and removed from Users. The removal loop runs over
            // this separate list, which keeps the enumeration valid while Users shrinks.
            var notProcessedUsersdc = Users.Where(user => !newsStandRecipients.Contains(user) && !emailRecipients.Contains(user) &&
                                     !folderDestinationsRecipients.Values.Any(list => list.Contains(user)) &&
                                     !hubDestinationRecipients.Values.Any(list => list.Contains(user))).ToList();

            foreach (var taskUser in notProcessedUsersdc)
            {
                _log.WarnFormat(
                    "User {0} is inserted as recipient in task {1} but no destination is configured. Report will not be generated",
                    taskUser.Email, publishReportTask.Name);
                Users.Remove(taskUser);
            }

            // Decides which scheduled reports go out as mail attachments; BuildDestinationByUser
            // flags the mail destinations of any other report with Ignore.
            var attachedReports = _publishTaskDestinationsHelper.BuildAttachments(smtpDestination,
                                                                                    scheduledReports);

            // FilterByTask must contain the task id, or the indexer throws KeyNotFoundException.
            var taskFilter = FilterByTask[publishReportTask.Id];
            // When true, task filters are applied by a materialization node ahead of the task node
            // and are left out of each report's filter sequence below.
            var materializeFilters = MustMaterializeFilters(taskFilter, publishReportTask.App.DataConnections);

            var root = new RootPlanNode(ExecutionId, ExecutionId);
            // Returns either an EndPlanNode, when there are no users or no scheduled reports, or
            // the TaskExecutionPlanNode under which every report branch is attached.
            var taskNode = BuildTaskExecutionChain(root, ExecutionId, publishReportTask, scheduledReports, materializeFilters);

            // Root is already linked to the end node, so nothing more is built; this also covers
            // the case where pruning left Users empty.
            if (taskNode as EndPlanNode != null)
                return root;

            var taskExecutionPlanNode = taskNode as TaskExecutionPlanNode;

            if (taskExecutionPlanNode == null)
                throw new Exception(String.Format("Task execution plan build failed. Final node is of type {0}", taskNode.GetType()));

            var countDestinations = 0;

            // Maps the execution's priority onto a 0 to 10 scale by dividing by 100, rounding and
            // clamping. Examples: 450 gives 4.5, which Math.Round's default to-even rounding turns
            // into 4; 1500 gives 15, clamped to 10; a negative value ends at 0.
            var priority = (int)Math.Max(0, Math.Min(10, Math.Round(executionPlan.Priority / 100.0)));

            // Accumulators shared by every branch: one mail id per user, that user's mail
            // destinations in attachment order, and the set of connection strings used by any
            // branch.
            var emailIdsByUser = new Dictionary<Guid, Guid>();
            var attachmentsByUser = new Dictionary<Guid, List<MailPublishingDestination>>();
            var executionConnectionStrings = new HashSet<string>();

            foreach (var reportSchedule in scheduledReports)
            {
                Report reportModel = reportSchedule.Report;

                // The report is reloaded by id from the session. Its parsed template tree is
                // checked once here, so a report without one fails the whole plan before any
                // branch for it exists.
                Report report = _engineTaskDao.GetReport(session, reportModel.Id);

                var templateTree = _templateTreeUtils.ToTemplateTree(report.TemplateTree);

                if (templateTree == null)
                    throw new InvalidOperationException("One of the reports for the task has no template tree");

                _templateTreeUtils.LoadNodeFiltersFromSession(templateTree, session);

                // This template is shared by every branch of the report; BuildExecutionBranch
                // gives its plan nodes freshly parsed trees through CopyAndReplaceTree.
                var template = new Template(templateTree);

                if (report.TemplateFile != null)
                {
                    // The stored template file is copied into memory and kept on the template as a
                    // byte array.
                    using (var templateStream = new MemoryStream())
                    {
                        FileService.Read(report.TemplateFile.Id).CopyTo(templateStream);

                        template.TemplateSourceBinary = templateStream.ToArray();
                    }
                }

                var usedConnectionIds = _templateTreeUtils.GetUsedConnectionIds(templateTree);

                // Per-user handling is needed only when a connection that applies user session
                // access is actually used by this report's template tree.
                bool hasUserBasedConnections = report.App.DataConnections.Any(
                    c => c.ApplyUserSessionAccess && usedConnectionIds.Contains(c.Id));

                List<List<User>> usersByUserFilterSequnce;

                if (hasUserBasedConnections)
                {
                    //If user session access is needed then we can not group recipients by user filter sequnce since we must reload for each recipient over its ticket
                    usersByUserFilterSequnce = Users.Select(u => new List<User>() { u }).ToList();
                }
                else
                    usersByUserFilterSequnce = GroupUsersByFilterSequence(Users);
                
                // Each group gets its own branch. Its filters come from the first member, which
                // holds because all members of a group share an equal user filter sequence, or the
                // group has a single user.
                foreach (var uVars in usersByUserFilterSequnce)
                {
                    // Building filter sequence:
                    // user filters goes first, report filters can be overridden by user interface
                    // Then we compose them in order: task > [user > report]
                    var filter = FilterByUser[uVars.First().Id].Concat(FilterByReport[reportModel.Id]);
                    // The task filter is prepended only when it is not materialized separately,
                    // giving the order task, user, report; otherwise the materialization node has
                    // already applied it.
                    if (!materializeFilters)
                       filter = taskFilter.Concat(filter);

                    BuildExecutionBranch(uVars, hasUserBasedConnections, reportSchedule, filter, report, publishReportTask,
                                         ExecutionId, ExecutionId, taskExecutionPlanNode, ref countDestinations, session, template,
                                         newsStandRecipients, emailRecipients, hubDestinationRecipients, folderDestinationsRecipients, executionConnectionStrings,
                                         priority, emailIdsByUser, attachmentsByUser, attachedReports);
                }
            }

            // After every branch has added its mail destinations, one mail template message is
            // issued per user who has at least one. It carries the shared mail id and the count of
            // attachment entries, including those flagged Ignore. Such users always have an id in
            // emailIdsByUser, because BuildDestinationByUser sets both together.
            foreach (var user in Users)
            {
                if (attachmentsByUser.ContainsKey(user.Id) && attachmentsByUser[user.Id].IsNotEmpty())
                {
                    var emailId = emailIdsByUser[user.Id];
                    var mailMessage = _publishTaskDestinationsHelper.BuildEMailTemplateMessage(user, emailId,
                                                                           publishReportTask.GetSmtpDestination(), CurrentSelectionsByUsers[user.Id], attachmentsByUser[user.Id].Count);
                    ReportPublishingService.OnMailTemplate(mailMessage, emailId, ExecutionId, session);
                }
            }

            // Progress weights need the final destination count, so this runs only after all
            // branches are built.
            SetTaskProgressPct(taskExecutionPlanNode, countDestinations);

            // Connection strings gathered from all branches, including any variants with a
            // per-user identity, are registered under this execution.
            _mapperService.Put(ExecutionId, executionConnectionStrings.ToList());

            return root;
        }

        /// <summary>
        /// Builds the front of the graph: root, then an optional TaskFilterMaterializationPlanNode,
        /// then an optional task ConditionPlanNode, then the TaskExecutionPlanNode that report
        /// branches attach to. Failure paths from the materialization and condition nodes lead to
        /// one shared TaskFailurePlanNode. When there are no users or no reports, the end node is
        /// returned instead.
        /// </summary>
        private PlanNode BuildTaskExecutionChain(RootPlanNode rootNode, Guid planId, PublishReportTask publishReportTask, List<PublishReportTaskReport> scheduledReports, bool useFilterMaterialization)
        {
            var taskFilter = FilterByTask[publishReportTask.Id];

            // Uses each connection's stored string without any per-user identity, since task-level
            // nodes do not act for a single recipient. ToDictionary throws on a duplicate
            // connection id.
            var connectionStrings = publishReportTask.App.DataConnections.ToDictionary(
                c => c.Id, c => c.ConnectionString);

            // Both terminal nodes report full progress; endExecution is linked only when no work
            // is planned.
            var endExecution = new EndPlanNode(planId, ExecutionId) { NodeProgress = 1 };
            var taskFailure = new TaskFailurePlanNode(planId, ExecutionId) { TaskId = publishReportTask.Id, NodeProgress = 1 };

            if (Users.IsEmpty())
            {
                _log.WarnFormat("Task {0} is configured so that all recipients are disabled. No report will be generated", publishReportTask.Name);
                rootNode.AddSuccessor(endExecution);
                return endExecution;
            }

            if (scheduledReports.IsEmpty())
            {
                _log.WarnFormat("Task {0} is configured so that all reports are disabled. No report will be generated", publishReportTask.Name);
                rootNode.AddSuccessor(endExecution);
                return endExecution;
            }

            var taskNode = new TaskExecutionPlanNode(planId, ExecutionId);

            // Only enabled conditions are evaluated; if none is enabled, the task proceeds as if
            // it had no conditions.
            if (publishReportTask.Conditions != null && publishReportTask.Conditions.Any(c=> c.Condition.Enabled))
            {
                var evaluableConditions =
                    publishReportTask.Conditions.Where(c=> c.Condition.Enabled);
                var evals = new List<ConditionPlanNodeRequest>();
                var conditions = new Dictionary<Guid, bool>();

                foreach (var evaluableCondition in evaluableConditions)
                {
                    var conditionId = evaluableCondition.Condition.Id;
                    // A condition may expand into several requests, all sent in one
                    // ConditionPlanNode. The expected result is recorded per condition id, so a
                    // repeated id keeps the last value.
                    var requestConditions = evaluableCondition.Condition.ToRequestCondition();
                    evals.AddRange(requestConditions);

                    conditions[conditionId] = evaluableCondition.ExpectedResult;
                }

                // The condition node normally evaluates under the task filters; the
                // materialization branch below replaces them with an empty sequence because that
                // node applies them first.
                var conditionNode = new ConditionPlanNode(planId, ExecutionId, evals, connectionStrings)
                {
                    Filters = FilterByTask[publishReportTask.Id]
                };

                foreach (var condition in conditions)
                {
                    conditionNode.AddExpectedResultForCondition(condition.Key, condition.Value);
                }

                conditionNode.AddSuccessor(taskNode);

                // Task-level outcome for conditions that do not match; it is tied to no user,
                // hence the empty user id.
                var conditionFalse = new ConditionFalsePlanNode(planId, ExecutionId)
                {
                    NodeProgress = 1,
                    TaskId = publishReportTask.Id,
                    UserId = Guid.Empty
                };

                // The condition node is linked to three continuations: the task node, the false
                // outcome and the shared task failure.
                conditionNode.AddSuccessor(conditionFalse);

                conditionNode.AddSuccessor(taskFailure);
                
                // Materialization runs first, then either continues to the condition node or leads
                // to the task failure.
                if (useFilterMaterialization)
                {
                    var localCache = new TaskFilterMaterializationPlanNode(planId, ExecutionId, connectionStrings) { Filters = taskFilter };
                    
                    conditionNode.Filters = new FilterSequence(null);

                    rootNode.AddSuccessor(localCache);

                    localCache.AddSuccessor(conditionNode);
                    localCache.AddSuccessor(taskFailure);
                }
                else
                    rootNode.Successors.Add(conditionNode);
            }
            else
            {
                // Without enabled conditions, the same materialization step, when required, sits
                // directly in front of the task node.
                if (useFilterMaterialization)
                {
                    var localCache = new TaskFilterMaterializationPlanNode(planId, ExecutionId, connectionStrings) { Filters = taskFilter };

                    rootNode.AddSuccessor(localCache);

                    localCache.AddSuccessor(taskNode);
                    localCache.AddSuccessor(taskFailure);
                }
                else
                    rootNode.AddSuccessor(taskNode);
            }
            return taskNode;
        }

        /// <summary>
        /// Assigns each progress node under the task node its share of overall progress. With no
        /// destinations at all, every such node gets full progress and a very small tolerance.
        /// </summary>
        private void SetTaskProgressPct(TaskExecutionPlanNode rootNode, Int32 countDestinations)
    {
        if (countDestinations == 0)
        {
            var allSuccessors = rootNode.RetrieveAllSuccessorNodesOfType<IProgressPlanNode>().Select(n => n as IProgressPlanNode);

            foreach (var successor in allSuccessors)
            {
                successor.NodeProgress = 1;
                successor.ProgressTolerance = 0.0001f;
            }
            return;
        }

        var allSuccessorsList = rootNode.RetrieveAllSuccessorNodesOfType<IProgressPlanNode>();

            var conditionFalseNodes = allSuccessorsList.OfType<ConditionFalsePlanNode>();
            var destinationFailureNodes = allSuccessorsList.OfType<ReportFailurePlanNode>();
            var destinationPublishingNodes = allSuccessorsList.OfType<DestinationPublishingPlanNode>();

            // Tolerance shrinks with the size of the graph: with 9 progress nodes it is 1/10 =
            // 0.1.
            var progressTolerance = 1f/(1 + rootNode.RetrieveAllSuccessorNodesOfType<IProgressPlanNode>().Count);

            // Each outcome node's share is its destination count over the total. With 8
            // destinations, a publishing node for 2 of them gets 0.25. Nodes of other types keep
            // the progress set when they were created.
            foreach (var falseNode in conditionFalseNodes)
            {
                falseNode.NodeProgress = 1f*falseNode.ReportDestinations.Count/countDestinations;
                falseNode.ProgressTolerance = progressTolerance;
            }
            foreach (var failureNode in destinationFailureNodes)
            {
                failureNode.NodeProgress = 1f*failureNode.ReportDestinations.Count/countDestinations;    
                failureNode.ProgressTolerance = progressTolerance;
            }
            foreach (var publishNode in destinationPublishingNodes)
            {
                publishNode.NodeProgress = 1f*publishNode.Destinations.Length/countDestinations;
                publishNode.ProgressTolerance = progressTolerance;
            }
        }

        /// <summary>
        /// In section access mode, adds a ReportFailurePlanNode under the task node for each
        /// recipient without a domain account, carrying that user's destinations and adding 1 to
        /// countDestinations. Returns false only when section access is required and no recipient
        /// has an account, which stops the branch; with a mixed group the others still proceed.
        /// destinationsByUser must hold every recipient checked here.
        /// </summary>
        public bool ValidateConfiguration(List<User> recipients, bool useSectionAccess, ReportOutputFormatId outputFormat,
            string publishReportTaskReportTitle, string advancedSettings, FilterSequence userAndReportFilter, Report report,
            PublishReportTask publishReportTask, Guid ExecutionId, Guid planId, TaskExecutionPlanNode taskNode,
            ref int countDestinations, Dictionary<User, List<ReportDestination>> destinationsByUser)
        {
            if (useSectionAccess)
            {
                foreach (var user in recipients.Where(r => r.DomainAccount == null))
                {
                    _log.WarnFormat("User {0} has no user id but section access is required while generating report {1}",
                                    user.Email, publishReportTaskReportTitle);

                    var reportDestinations = destinationsByUser[user];

                    var missingAccountFailureNode = new ReportFailurePlanNode(planId, ExecutionId)
                    {
                        GenerationException = new ArgumentException(
                            String.Format("No domain account provided for user {0}. Section access cannot be applied",
                                          user.Name ?? user.Id.ToString("D"))),
                        IsSubscription = false,
                        ReportDestinations = reportDestinations,
                        ReportId = report.Id,
                        TaskId = publishReportTask.Id,
                        UserId = user.Id,
                        OutputFormat = outputFormat,
                        ReportTitle = publishReportTaskReportTitle,
                        ReportDescription = report.Description,
                        ReportAdvancedSettings = advancedSettings
                    };

                    countDestinations += 1;
                    taskNode.AddSuccessor(missingAccountFailureNode);
                }
            }

            if (useSectionAccess && recipients.All(u => u.DomainAccount == null))
                return false;

            return true;
        }

        /// <summary>
        /// Build the segment of the execution plan that processes one recipient for one report.
        /// </summary>
        public void BuildExecutionBranch(List<User> recipients, bool useSectionAccess,
            PublishReportTaskReport publishReportTaskReport, FilterSequence userAndReportFilter, Report report,
            PublishReportTask publishReportTask, Guid ExecutionId, Guid planId,
            TaskExecutionPlanNode taskNode, ref int countDestinations, ISession session, Template template,
            List<User> newsStandRecipients, List<User> emailRecipients,
            Dictionary<HubDestination, List<User>> hubDestinationRecipients, Dictionary<FolderDestination, List<User>> folderDestinationsRecipients, 
            HashSet<string> executionConnectionStrings, int priority, Dictionary<Guid, Guid> emailIdsByUser,
            Dictionary<Guid, List<MailPublishingDestination>> attachmentsByUser,
            List<PublishReportTaskReport> attachedReports
            )
        {
            // Filled by processVariableList here and in BuildDestinationByUser, then shared by the
            // generation and artifact nodes.
            var variableValues = new List<VariableBag>();

            // Report variables are resolved only for dynamically named reports, using the first
            // recipient as the user context.
            if (report.HasDynamicName && report.VariableSequence != null &&
                report.VariableSequence.Variables != null &&
                report.VariableSequence.Variables.Count > 0)
            {
                _engineTaskDao.processVariableList(report.VariableSequence.Variables.ToList(), session,
                                                   recipients.FirstOrDefault(), publishReportTaskReport.Title, true,
                                                   variableValues, Guid.Empty);
            }

            // Built before validation, since the failure nodes for users without accounts carry
            // these destinations.
            var destinationByUser = BuildDestinationByUser(recipients, newsStandRecipients,
                                                                  emailRecipients, emailIdsByUser,
                                                                  attachmentsByUser, attachedReports,
                                                                  publishReportTaskReport,
                                                                  folderDestinationsRecipients, session, variableValues, hubDestinationRecipients);

            if (
                !ValidateConfiguration(recipients, useSectionAccess, publishReportTaskReport.OutputFormat,
                                                       publishReportTaskReport.Title,
                                                       publishReportTaskReport.AdvancedSettings,
                                                       userAndReportFilter, report, publishReportTask, ExecutionId,
                                                       planId, taskNode, ref countDestinations, destinationByUser))
            {
                return;
            }



            // In section access mode, connections that apply user session access get the
            // recipient's domain account as identity. This uses the first recipient, which matches
            // the one-user groups BuildExecutionPlan forms for that mode. Other connections keep
            // their stored string.
            var connectionStrings = report.App.DataConnections.ToDictionary(
                    c => c.Id,
                    c =>
                    {
                        if (useSectionAccess && c.ApplyUserSessionAccess)
                        {
                            var builder = _connectionStringFactory(c.ConnectionString).GetBuilder();
                            builder.Identity = recipients.First().DomainAccount;
                            return builder.GetConnectionString().ToString();
                        }
                        return c.ConnectionString;
                    });

            // Reload timestamps per connection go to the generation node, keyed like the
            // connection strings.
            var timestamps = report.App.DataConnections.ToDictionary(
                c => c.Id,
                c => c.LastDocumentReloadTimestamp);

            // The set drops duplicates, so a connection string shared by several branches is
            // registered once per execution.
            foreach (var cs in connectionStrings.Values)
                executionConnectionStrings.Add(cs);

            // Cycle fields become root cycle settings identified by connection id and field id.
            var rotCycleProperties = new List<RootCycleProperties>();
            foreach (var cf in report.CycleFields)
            {
                rotCycleProperties.Add(new RootCycleProperties() { ConnectionId = cf.DataConnection.Id, FieldId = cf.QvId });
            }
            // Output settings come from the factory registered for the template root's runtime
            // type; quality falls back to Normal when the task report has no advanced settings.
            var reportOutputSettings = _reportOutputSettingsFactories[template.Tree.Root.GetType()]();

            {
                reportOutputSettings.OutputFormat = publishReportTaskReport.OutputFormat.ToString();
                var quality = publishReportTaskReport.AdvancedSettings == null ? "Normal" : RepoAdvancedSettingsUtils.GetQualityString(publishReportTaskReport.AdvancedSettings);
                reportOutputSettings.Properties = new Dictionary<string, object>
                                                         {
                                                             {"quality", quality}
                                                         };
            }


            // The generation node receives the filters, connections, timestamps, timeout and
            // priority. Its template tree is parsed again from the report, so it does not share
            // the tree object held by the shared template.
            var reportGenerationNode = new ReportGenerationPlanNode(planId, ExecutionId,
                                                                    report.EmptyStrategy, _options.DefaultEmptyContentText) //React to the empty content strategy
                                               {
                                                   ConnectionStrings = connectionStrings,
                                                   DataReloadTimestamps = timestamps,
                                                   ContentTree = null,
                                                   OutputSettings = reportOutputSettings,
                                                   Priority = priority,
                                                   Template =
                                                       template.CopyAndReplaceTree(
                                                           _templateTreeUtils.LoadNodeFiltersFromSession(
                                                               _templateTreeUtils.ToTemplateTree(report.TemplateTree),
                                                               session)),
                                                   Filters = userAndReportFilter,
                                                   ReportId = report.Id,
                                                   Duration = _reportTimeout,
                                                   RootCycleproperties = rotCycleProperties,
                                                   VariableValues = variableValues,
                                                   HasCycle = report.HasCycle
                                               };


            //Wil generate artifact once per report but not detach
            var filterNode = new VerifyReportFiltersPlanNode(planId, null, connectionStrings)
                                 {
                                     UserId = Guid.Empty,
                                     ReportId = report.Id,
                                     Filters = userAndReportFilter
                                 };

            // Per-branch graph: task node, filter check, optional report conditions, generation,
            // artifact, then one publishing node per user. The filter check has no user id, so one
            // instance serves every recipient in the branch.
            taskNode.AddSuccessor(filterNode);

            ConditionPlanNode reportConditionsNode = null;


            // Report conditions insert a ConditionPlanNode between the filter check and
            // generation, evaluated with this branch's filters and connection strings, which may
            // carry a user identity.
            if (publishReportTaskReport.Conditions != null && publishReportTaskReport.Conditions.Any(c=> c.Condition.Enabled))
            {
                var evaluableConditions =
                    publishReportTaskReport.Conditions.Where(c=> c.Condition.Enabled);
                reportConditionsNode = BuildReportConditionNode(evaluableConditions, planId,
                                                                userAndReportFilter, connectionStrings);

                filterNode.AddSuccessor(reportConditionsNode);

                reportConditionsNode.AddSuccessor(reportGenerationNode);
            }
            else
                filterNode.AddSuccessor(reportGenerationNode);

            // The artifact node gets its own parsed tree as well, and shares the output settings
            // and variable values with the generation node.
            var artifactNode =
                new ArtifactGenerationPlanNode(planId, ExecutionId)
                    {
                        Template =
                            template.CopyAndReplaceTree(
                                _templateTreeUtils.LoadNodeFiltersFromSession(
                                    _templateTreeUtils.ToTemplateTree(report.TemplateTree), session)),
                        OutputSettings = reportOutputSettings,
                        VariableValues = variableValues,
                        HasDynamicName = report.HasDynamicName,
                        HasCycle = report.HasCycle,
                    };


            reportGenerationNode.AddSuccessor(artifactNode);

            // In section access mode, recipients without a domain account are skipped here;
            // ValidateConfiguration has already linked their failure nodes.
            var users = useSectionAccess ? recipients.Where(r => r.DomainAccount != null) : recipients;

            foreach (var user in users)
            {
                // Each user keeps one mail id across all reports of the task; the id may already
                // come from BuildDestinationByUser or from an earlier branch.
                if (!emailIdsByUser.ContainsKey(user.Id))
                {
                    emailIdsByUser[user.Id] = Guid.NewGuid();
                }

                // Failure outcome for the generation, artifact and publishing steps, linked from
                // all three below.
                var publishingFailurePlanNode = new ReportFailurePlanNode(planId, ExecutionId)
                                                    {
                                                        NodeProgress = 1,
                                                        IsSubscription = !(publishReportTask.Owner == null),
                                                        TaskId = publishReportTask.Id,
                                                        UserId = user.Id,
                                                        ReportId = report.Id,
                                                        OutputFormat = publishReportTaskReport.OutputFormat,
                                                        ReportTitle = publishReportTaskReport.Title,
                                                        ReportDescription = report.Description,
                                                        ReportAdvancedSettings = publishReportTaskReport.AdvancedSettings
                                                    };
                reportGenerationNode.AddSuccessor(publishingFailurePlanNode);

                // Failure outcome for the filter check and, when present, the report condition
                // node.
                var deStreamingFailurePlanNode = new ReportFailurePlanNode(planId, ExecutionId)
                {
                    NodeProgress = 1,
                    IsSubscription = !(publishReportTask.Owner == null),
                    TaskId = publishReportTask.Id,
                    UserId = user.Id,
                    ReportId = report.Id,
                    OutputFormat = publishReportTaskReport.OutputFormat,
                    ReportTitle = publishReportTaskReport.Title,
                    ReportDescription = report.Description,
                    ReportAdvancedSettings = publishReportTaskReport.AdvancedSettings
                };

                var endReportExecution = new EndPlanNode(planId, ExecutionId) { NodeProgress = 0 };

                // Linked only to the report condition node, so it joins the graph only when report
                // conditions exist.
                var conditionFalseNode = new ConditionFalsePlanNode(planId, ExecutionId)
                {
                    IsSubscription = false,
                    GenerationException = new Exception("Report should not be published to email since condition evaluated to false"),
                    ReportId = report.Id,
                    UserId = user.Id,
                    TaskId = publishReportTask.Id,
                    OutputFormat = publishReportTaskReport.OutputFormat,
                    ReportTitle = publishReportTaskReport.Title,
                    ReportDescription = report.Description,
                    ReportAdvancedSettings = publishReportTaskReport.AdvancedSettings
                };

                filterNode.AddSuccessor(deStreamingFailurePlanNode);

                if (reportConditionsNode != null)
                {
                    reportConditionsNode.AddSuccessor(conditionFalseNode);

                    reportConditionsNode.Successors.Add(deStreamingFailurePlanNode);
                }
                
                var publishReportNode = new DestinationPublishingPlanNode(planId, ExecutionId);

                publishReportNode.IsCycle = report.HasCycle;

                publishReportNode.TaskId = publishReportTask.Id;
                publishReportNode.UserId = user.Id;
                publishReportNode.ReportId = report.Id;
                publishReportNode.PublishReportTaskReportId = publishReportTaskReport.Id;
                publishReportNode.FileName =
                    _publishTaskDestinationsHelper.GetReportFileName(publishReportTaskReport);
                publishReportNode.FileExtension =
                    _publishTaskDestinationsHelper.GetReportFileExtension(publishReportTaskReport);
                publishReportNode.OutputFormat = publishReportTaskReport.OutputFormat;
                publishReportNode.ReportTitle = publishReportTaskReport.Title;
                publishReportNode.ReportDescription = report.Description;
                publishReportNode.ReportAdvancedSettings = publishReportTaskReport.AdvancedSettings;
                publishReportNode.IsSubscription = !(publishReportTask.Owner == null);

                // All outcome nodes for this user share one destination list, which
                // SetTaskProgressPct later counts to weight progress.
                var reportDestinations = destinationByUser[user];
                publishReportNode.Destinations = reportDestinations.ToArray();
                conditionFalseNode.ReportDestinations = reportDestinations;
                publishingFailurePlanNode.ReportDestinations = reportDestinations;
                deStreamingFailurePlanNode.ReportDestinations = reportDestinations;

                artifactNode.AddSuccessor(publishingFailurePlanNode);

                // Adds this user's destination count to the running total used as the progress
                // denominator.
                countDestinations += reportDestinations.Count;
                
                // After artifact generation, publishing proceeds per user and ends in a
                // zero-progress end node or the shared failure node.
                artifactNode.AddSuccessor(publishReportNode);

                publishReportNode.AddSuccessor(endReportExecution);

                publishReportNode.AddSuccessor(publishingFailurePlanNode);
            }
        }

        /// <summary>
        /// Collects the requests from each given condition and records its expected result by
        /// condition id; a repeated id keeps the last result. The node runs with the branch's
        /// filters and the connection strings passed in, which may carry a user identity.
        /// </summary>
        public ConditionPlanNode BuildReportConditionNode(IEnumerable<TaskReportToConditionEvaluation> reportConditions,
            Guid planId, FilterSequence userAndReportFilter, Dictionary<Guid, string> connectionStringsUserIdentity)
        {
            var evals = new List<ConditionPlanNodeRequest>();
            var conditions = new Dictionary<Guid, bool>();

            foreach (var reportCondition in reportConditions)
            {
                var conditionId = reportCondition.Condition.Id;
                var requestConditions = reportCondition.Condition.ToRequestCondition();
                evals.AddRange(requestConditions);

                conditions[conditionId] = reportCondition.ExpectedResult;
            }

            var conditionNode = new ConditionPlanNode(planId, ExecutionId, evals, connectionStringsUserIdentity) { Filters = userAndReportFilter };

            foreach (var condition in conditions)
            {
                conditionNode.AddExpectedResultForCondition(condition.Key, condition.Value);
            }

            return conditionNode;
        }

        /// <summary>
        /// Builds each recipient's destination list from channel memberships: newsstand, mail, each
        /// folder and each hub that lists the user. A mail destination also updates the shared
        /// per-user attachment list and mail id. Keys are the User objects from recipients, which
        /// BuildExecutionBranch later looks up with the same objects.
        /// </summary>
        private Dictionary<User, List<ReportDestination>> BuildDestinationByUser(List<User> recipients, List<User> newsStandRecipients, List<User> emailRecipients, Dictionary<Guid, Guid> emailIdsByUser, Dictionary<Guid, List<MailPublishingDestination>> attachmentsByUser, List<PublishReportTaskReport> attachedReports, PublishReportTaskReport publishReportTaskReport, Dictionary<FolderDestination, List<User>> folderDestinationsRecipients, ISession session, List<VariableBag> variableValues, Dictionary<HubDestination, List<User>> hubDestinationRecipients)
        {
            var destinationByUser = new Dictionary<User, List<ReportDestination>>();

            foreach (var user in recipients)
            {
                destinationByUser[user] = new List<ReportDestination>();

                if (newsStandRecipients != null && newsStandRecipients.Contains(user))
                {
                    var ns = new NewsStandDestination();

                    destinationByUser[user].Add(ns);
                }

                if (emailRecipients != null && emailRecipients.Contains(user))
                {
                    if (!attachmentsByUser.ContainsKey(user.Id))
                    {
                        attachmentsByUser[user.Id] = new List<MailPublishingDestination>();
                    }
                    if (!emailIdsByUser.ContainsKey(user.Id))
                    {
                        emailIdsByUser[user.Id] = Guid.NewGuid();
                    }

                    // OrderIndex is the position among this user's mail entries so far, for
                    // example 0 for the user's first mailed report and 1 for the second. Ignore is
                    // set when this report is not among the attachments chosen for the mail.
                    var mailDestination = new MailPublishingDestination
                    {
                        MailId = emailIdsByUser[user.Id],
                        OrderIndex = attachmentsByUser[user.Id].Count,
                        Ignore = !attachedReports.Contains(publishReportTaskReport)
                    };

                    attachmentsByUser[user.Id].Add(mailDestination);
                    destinationByUser[user].Add(mailDestination);
                }

                foreach (var folderDestination in folderDestinationsRecipients.Keys)
                {
                    if (folderDestinationsRecipients[folderDestination].Contains(user))
                    {
                        var targetFolder = _publishTaskDestinationsHelper.BuildFolderDestinationMessage(folderDestination);
                        destinationByUser[user].Add(targetFolder);
                    }
                    // Folder variables are resolved for every folder destination that has a
                    // variable sequence, for each recipient. The results go into variableValues
                    // along with the folder id.
                    if (folderDestination.Folder.VariableSequence != null && folderDestination.Folder.VariableSequence.Variables != null)
                    {
                        _engineTaskDao.processVariableList(folderDestination.Folder.VariableSequence.Variables.ToList(),
                            session,
                            user, publishReportTaskReport.Title, false, variableValues,
                            folderDestination.Folder.Id);
                    }
                }

                foreach (var hubDestination in hubDestinationRecipients.Keys)
                {
                    if (hubDestinationRecipients[hubDestination].Contains(user))
                    {
                        var targetHub = new HubPublishingDestination { HubId = hubDestination.Hub.Id };
                        destinationByUser[user].Add(targetHub);
                    }
                }
            }
            return destinationByUser;
        }

        /// <summary>
        /// Plans inside a read-committed session, then starts execution at the root outside it. A
        /// null root returns Aborted; otherwise the executor for the root's type is started and
        /// Running is returned.
        /// </summary>
        public override ExecutionComputationStatus RunInternal()
    {
        var node = _sessMgr.WithSession(session =>
                                     {
                                         var task = session.Load<PublishReportTask>(Config.TaskId);

                                         var plan = BuildExecutionPlan(task, session);

                                         return plan;
                                     }, IsolationLevel.ReadCommitted, true);
        if (node != null)
        {
           // The root's runtime type selects the executor; a null result is rejected before
           // processing starts.
           var nodeExecutor = this.NodeExecutors[node.GetType()];
           if (nodeExecutor == null)
               throw new ArgumentException(String.Format("No executor found for root node of type {0}", node.GetType()));
           nodeExecutor.StartProcessing(node);
        }
        return node != null ? ExecutionComputationStatus.Running : ExecutionComputationStatus.Aborted;
    }
  }
}
