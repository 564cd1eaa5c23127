/*
 * Turns on-demand and preview report requests that arrive over the message topology into an
 * execution plan graph and starts running it, and it also handles abort messages. Start subscribes
 * two consumers. A request goes to the session-less BuildExecutionPlan. That overload checks the
 * license, opens a read-committed session and calls the session overload to build the node chain,
 * then passes the returned node to the executor registered for that node's runtime type. Any
 * exception in that path is published as a request failure. An abort is sent to every executor.
 * Dispose releases the subscriptions made by Start.
 */
#region using...

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using Autofac;
using Autofac.Features.Indexed;

using EasyNetQ;
using NHibernate;

using Google.OrTools.ConstraintSolver;

using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Scheduler.Task;

using Garvovex.Reporting.Common;
using Garvovex.Reporting.Engine.Messages;

using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Filter = Garvovex.JaldaRex.Repo.Model.Filter;
using Garvovex.Printing.Producer;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Template;

using Garvovex.Linq;

#endregion

namespace Garvovex.JaldaRex.Scheduler.Service
{
    /// <summary>
    /// Autofac calls Start on IStartable components when the container is built, so the consumers
    /// are live as soon as the scheduler container exists.
    /// </summary>
    public class OnDemandRequestListener : IStartable, IDisposable
    {
        /// <summary>
        /// Set once from the options as whole minutes (for example 15 gives 00:15:00) and applied
        /// as the Duration of every report generation node.
        /// </summary>
        private readonly TimeSpan _onDemandTimeout;
        private readonly Options _options;
        private readonly ISchedulerRabbitTopology _topology;
        private readonly IAuthorizationService _authorizationService;
        private readonly ISessionManager _sessionManager;
        /// <summary>
        /// Keyed by the runtime type of a plan node; used to pick the executor that starts a
        /// freshly built plan.
        /// </summary>
        private readonly IIndex<Type, IPlanNodeExecutor> _nodeExecutors;
        /// <summary>
        /// The same executors as a sequence, so an abort can be broadcast without knowing which
        /// executor owns the plan.
        /// </summary>
        private readonly IEnumerable<IPlanNodeExecutor> _nodeExecutorsList;
        private readonly ITemplateTreeUtils _templateTreeUtils;
        /// <summary>
        /// Parses a stored connection string into an object whose builder lets the user identity be
        /// replaced.
        /// </summary>
        private readonly Func<string, ConnectionString> _connectionStringFactory;
        private readonly IOnDemandService _onDemandService;
        private readonly IReportsEngineTaskDao _engineTaskDao;
        private readonly IExecutionConnectionStringsMapperService _mapperService;
        /// <summary>
        /// Keyed by the runtime type of the template tree root; each factory call yields a new
        /// settings object that the plan then mutates.
        /// </summary>
        private readonly IIndex<Type, Func<ReportOutputSettings>> _reportOutputSettingsFactories;
        /// <summary>
        /// Holds the subscriptions created in Start so that Dispose can release them.
        /// </summary>
        private readonly List<IDisposable> _registrations = new List<IDisposable>();
        
        private readonly ILicenseService _licenseService;

        private readonly IExecutionPlanBuilder _planBuilder;
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(OnDemandService));
        
        public OnDemandRequestListener(Options options, ISchedulerRabbitTopology topology, ISessionManager sessionManager, IAuthorizationService authorizationService,  IIndex<Type, IPlanNodeExecutor> nodeExecutors,
            ITemplateTreeUtils templateTreeUtils, Func<string, ConnectionString> connectionStringFactory, IOnDemandService onDemandService,
            IEnumerable<IPlanNodeExecutor> nodeExecutorsList, IReportsEngineTaskDao engineTaskDao, IExecutionConnectionStringsMapperService mapperService, IIndex<Type, Func<ReportOutputSettings>> reportOutputSettingsFactories,
            IExecutionPlanBuilder planBuilder,ILicenseService licenseService)
        {
            // Only these four dependencies are null-checked; the others are stored as passed, so a
            // null one surfaces at its first use.
            if (nodeExecutors == null)
                throw new ArgumentNullException("nodeExecutors");
            if (nodeExecutorsList == null)
                throw new ArgumentNullException("nodeExecutorsList");
            if (mapperService == null)
                throw new ArgumentNullException("mapperService");
            if (options == null)
                throw new ArgumentNullException("options");

            _options = options;
            _onDemandTimeout = TimeSpan.FromMinutes(_options.OnDemandTimeoutInMinutes);

            _topology = topology;
            _nodeExecutors = nodeExecutors;
            _templateTreeUtils = templateTreeUtils;
            _connectionStringFactory = connectionStringFactory;
            _onDemandService = onDemandService;
            _nodeExecutorsList = nodeExecutorsList;
            _engineTaskDao = engineTaskDao; 
            _mapperService = mapperService;
            _reportOutputSettingsFactories = reportOutputSettingsFactories;
            _planBuilder = planBuilder;
            _licenseService = licenseService;
            _sessionManager = sessionManager;
            _authorizationService = authorizationService;
        }

        public void Start()
        {
            // The handler does not rethrow. An error while building or starting the plan becomes a
            // failure message for the request. A null AdditionalFilters is replaced with an empty
            // list.
            var requestConsumerDisposable = _topology.RegisterSchedulerForOnDemandRequests((msg, info) =>
            {
                var previewRequest = msg.Body;
                try
                {
                    BuildExecutionPlan(previewRequest.OnDemandRequestId, previewRequest.UserId,
                        previewRequest.ReportId, previewRequest.TemplateTree, previewRequest.TemplateFile,
                        previewRequest.OutputFormatId, previewRequest.Priority, previewRequest.AdditionalFilters ?? new List<Guid>(),
                        previewRequest.Selections, previewRequest.InitialBookmarkId, previewRequest.ReportTitle);
                }
                catch (Exception e)
                {
                    // The failure is published in a new read-committed session, because the
                    // session used for building has already ended by this point.
                    _sessionManager.WithSession(s =>
                    {
                        _onDemandService.PublishRequestFailure(previewRequest.OnDemandRequestId, e.Message);
                    }, IsolationLevel.ReadCommitted);
                }
            });

            // Aborts carry only the request id, which is also the id of every node in that
            // request's plan.
            var requestAbortDisposable = _topology.RegisterSchedulerForOnDemandAbort((msg, info) =>
            {
                var abortMsg = msg.Body;
                AbortExecution(abortMsg.OnDemandRequestId);
            });

            // Calling Start twice would add a second pair of subscriptions, and Dispose would
            // release both pairs.
            _registrations.Add(requestConsumerDisposable);
            _registrations.Add(requestAbortDisposable);
        }

        public void Dispose()
        {
            _registrations.ForEach(r => r.Dispose());
        }

        /// <summary>
        /// Builds Root -&gt; TaskExecution -&gt; VerifyReportFilters -&gt; ReportGeneration -&gt;
        /// ArtifactGeneration -&gt; DestinationPublishing. One ReportFailure node is an extra
        /// successor of the last four stages. If section access is needed and the user has no
        /// domain account, it publishes a failure and returns only an EndPlanNode.
        /// </summary>
        public PlanNode BuildExecutionPlan(Guid onDemandRequestId, Guid userId, Guid reportId, TemplateTree templateTree, byte[] templateFileBytes, ReportOutputFormatId outputFormatId, int priority,
            IEnumerable<Guid> additionalFilterIds, FilterSequence selections, string initialBookmarkId, string reportTitle, ISession session)
        {
            // The license is checked here too, so direct callers of this overload are also blocked
            // when the scheduler may not run.
            CheckLicense();

            var user = _engineTaskDao.GetUser(session, userId);
            var report = _engineTaskDao.GetReport(session, reportId);
            
            // A missing report raises FileNotFoundException. The Start handler turns that
            // exception's message into the request failure text. The user lookup is not
            // null-checked.
            if (report == null)
            {
                throw new FileNotFoundException("Report does not exists");
            }

            // Permission to view the report's app is checked before any filters or plan nodes are
            // built.
            _authorizationService.CheckAppPermission(userId, report.App.Id, ActionSection.App, ActionName.View, "User must have a permission to view this app");

            var destination = new OnDemandDestination { OnDemandRequestId = onDemandRequestId };

            var filtersList = new List<Filter>();

            // Filters are gathered in this order: each additional filter looked up by id, then the
            // report's enabled filters, then the user's enabled filters that belong to the same
            // app. MergeFilters receives this combined list together with the bookmark id.
            if (additionalFilterIds != null)
                filtersList.AddRange(additionalFilterIds.Select(id => _engineTaskDao.GetFilter(session, id)).ToList());

            var reportFilters = report.Filters.Select(filterToReport => filterToReport.Filter).Where(f => f.Enabled);
            filtersList.AddRange(reportFilters);

            var userFilters = user.Filters.Select(filterToRecipient => filterToRecipient.Filter).Where(f => f.Enabled && f.App.Id == report.App.Id).ToList();
            filtersList.AddRange(userFilters);

            var filters = PrintingFilterUtils.MergeFilters(filtersList, initialBookmarkId);
            // Explicit selections are placed ahead of the merged filters in the sequence.
            if(selections != null)
                filters = selections.Concat(filters);

            // A tree sent with the request takes precedence. The report's stored tree is used only
            // when the request carries none.
            if (templateTree == null && report.TemplateTree != null)
            {
                templateTree = _templateTreeUtils.ToTemplateTree(report.TemplateTree);
            }

            // Node filters are loaded through the current session, so this must run before the
            // session closes.
            _templateTreeUtils.LoadNodeFiltersFromSession(templateTree, session);
            
            var template = new Template(templateTree) { TemplateSourceBinary = templateFileBytes };

            var destinations = new[] { destination };


            // Fails early when any app connection that the template uses applies user session
            // access and the user has no domain account. Returning an EndPlanNode instead of
            // throwing lets the caller still hand it to an executor. The connection-string mapping
            // is skipped on this path.
            var usedConnectionIds = _templateTreeUtils.GetUsedConnectionIds(templateTree);
            if (report.App.DataConnections.Any(c => usedConnectionIds.Contains(c.Id) && c.ApplyUserSessionAccess) && user.DomainAccount == null)
            {
                //Report cannot be run
                _onDemandService.PublishRequestFailure(onDemandRequestId, "Section Access is required for report generation but user identity is not specified");
                return new EndPlanNode(onDemandRequestId, null);
            }

            // Covers every connection of the app, not only the used ones. For session-access
            // connections the identity is replaced with the user's domain account. Duplicate
            // connection ids would make ToDictionary throw.
            var connectionStrings = report.App.DataConnections.ToDictionary(c => c.Id, c =>
            {
                if (c.ApplyUserSessionAccess)
                {
                    var connectionString = _connectionStringFactory(c.ConnectionString);
                    var builder = connectionString.GetBuilder();
                    builder.Identity = user.DomainAccount;
                    return builder.GetConnectionString().ToString();
                }

                return c.ConnectionString;
            });

            var dataReloadTimestamps = report.App.DataConnections.ToDictionary(c => c.Id, c => c.LastDocumentReloadTimestamp);
            // The request id doubles as the plan id for every node. That shared id is what
            // AbortExecution and the mapper service rely on.
            var onDemandPlanId = onDemandRequestId;

            var rootNode = new RootPlanNode(onDemandPlanId, null);
            var requestPlanNode = new TaskExecutionPlanNode(onDemandPlanId, null);
            rootNode.AddSuccessor(requestPlanNode);

            List<RootCycleProperties> rootCycleproperties = new List<RootCycleProperties>();
            report.CycleFields.ForEach(cf =>
            {
                rootCycleproperties.Add(new RootCycleProperties { ConnectionId = cf.DataConnection.Id, FieldId = cf.QvId });
            });
            List<VariableBag> variableValues = new List<VariableBag>();
            // Variable values are resolved only for reports with a dynamic name and a non-empty
            // variable list. Otherwise the nodes receive an empty list.
            if (report.HasDynamicName && report.VariableSequence != null && report.VariableSequence.Variables != null && report.VariableSequence.Variables.Count > 0)
            {
                _engineTaskDao.processVariableList(report.VariableSequence.Variables.ToList(), session, user, report.Title, true, variableValues, System.Guid.Empty);
            }

            // The factory is chosen by the tree root's runtime type, so a root type without a
            // registered factory fails here. Quality is fixed at "Normal", replacing any existing
            // properties.
            var outputSettings = _reportOutputSettingsFactories[template.Tree.Root.GetType()]();
            outputSettings.OutputFormat = outputFormatId.ToString();
            var quality = "Normal";
            outputSettings.Properties = new Dictionary<string, object> { { "quality", quality } };
            

            var filterVerificationNode = new VerifyReportFiltersPlanNode(onDemandPlanId, null, connectionStrings)
            {
                UserId = userId,
                ReportId = reportId,
                Filters = filters
            };

            requestPlanNode.AddSuccessor(filterVerificationNode);

            // Shares the same template, output settings, filters and variable list instances with
            // the neighbouring nodes, so a change made to one is seen by all.
            var reportGenerationNode = new ReportGenerationPlanNode(onDemandPlanId, null, report.EmptyStrategy, _options.DefaultEmptyContentText)
            {
                Priority = priority,
                Template = template,
                OutputSettings = outputSettings,
                ConnectionStrings = connectionStrings,
                Filters = filters,
                Duration = _onDemandTimeout,
                ReportId = report.Id,
                DataReloadTimestamps = dataReloadTimestamps,
                RootCycleproperties = rootCycleproperties,
                VariableValues = variableValues,
                HasCycle = report.HasCycle
            };

            filterVerificationNode.AddSuccessor(reportGenerationNode);

            var artifactGenerationNode = new ArtifactGenerationPlanNode(onDemandPlanId, null)
            {
                Template = template,
                OutputSettings = outputSettings,
                VariableValues = variableValues,
                HasDynamicName = report.HasDynamicName,
                HasCycle = report.HasCycle
            };
            reportGenerationNode.AddSuccessor(artifactGenerationNode);

            var fileName = ReportUtils.GetReportFileName(reportTitle);
            // Cycle reports are published as a ZIP whatever output format was requested.
            var outputFormatExtension = report.HasCycle ? ReportFileExtensionId.ZIP : outputFormatId.ToFileExtension();

            // An on-demand request has no scheduled task, so TaskId is Guid.Empty and
            // IsSubscription is false.
            var publishingNode = new DestinationPublishingPlanNode(onDemandPlanId, null)
            {
                IsSubscription = false,
                TaskId = Guid.Empty,
                UserId = user.Id,
                ReportId = report.Id,
                Destinations = destinations,
                FileName = fileName,
                FileExtension = outputFormatExtension,
                IsCycle = report.HasCycle
            };
            artifactGenerationNode.AddSuccessor(publishingNode);

            var failureNode = new ReportFailurePlanNode(onDemandPlanId, null)
            {
                IsSubscription = false,
                TaskId = Guid.Empty,
                UserId = user.Id,
                ReportId = report.Id,
                ReportDestinations = destinations.ToList<ReportDestination>()
            };

            // A single failure node instance is attached after each stage from verification to
            // publishing.
            filterVerificationNode.AddSuccessor(failureNode);
            reportGenerationNode.AddSuccessor(failureNode);
            artifactGenerationNode.AddSuccessor(failureNode);
            publishingNode.AddSuccessor(failureNode);

            // Stores the plan's connection strings under the plan id. Only the full plan path
            // reaches this call.
            _mapperService.Put(onDemandPlanId, connectionStrings.Values.ToList());

            return rootNode;
        }

        /// <summary>
        /// Builds the plan inside a read-committed session and then starts it outside that session.
        /// </summary>
        public void BuildExecutionPlan(Guid onDemandRequestId, Guid userId, Guid reportId, TemplateTree templateTree, byte[] templateFileBytes, ReportOutputFormatId outputFormatId, int priority, 
            IEnumerable<Guid> additionalFilterIds, FilterSequence selections, string initialBookmarkId, string reportTitle)
        {
            
            CheckLicense();

            PlanNode planNode = _sessionManager.WithSession(session =>
            {
                return BuildExecutionPlan(onDemandRequestId, userId, reportId, templateTree, templateFileBytes, outputFormatId, priority, additionalFilterIds, selections, initialBookmarkId, reportTitle, session);
            }, IsolationLevel.ReadCommitted);

            // A null plan is turned into an exception, which the Start handler reports as a
            // request failure.
            if (planNode != null)
            {
                // Normally resolves the executor for RootPlanNode, and for EndPlanNode in the
                // section-access case.
                var executor = _nodeExecutors[planNode.GetType()];
                executor.StartProcessing(planNode);
            }
            else
            {
                throw new Exception(string.Format("Error : Preview or on demand for request {0} is unable to build execution plan for report {1}", onDemandRequestId, reportId));
            }
        }

        /// <summary>
        /// Each executor is asked to abort the plan with this id, whichever executor is actually
        /// running it.
        /// </summary>
        public void AbortExecution(Guid onDemandRequestId)
        {
            foreach (var nodeExecutor in _nodeExecutorsList)
            {
                nodeExecutor.AbortPlan(onDemandRequestId);
            }
        }

        /// <summary>
        /// When the scheduler may not run, this logs a fatal entry and throws a generic message. In
        /// the Start handler that message becomes the failure text sent back for the request.
        /// </summary>
        private void CheckLicense()
        {
            if (!_licenseService.CanSchedulerRun())
            {
                _log.Fatal("Cannot process preview and on demand requests due to license violations");
                throw new Exception("An error occurred while processing your request. Please contact a IxroRa JaldaRex administrator.");
            }
        }
    }
}
