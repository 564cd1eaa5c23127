/*
 * Autofac module that wires up the repository layer. It first pulls in three shared modules. It
 * then registers one executor per plan node type, keyed by that node's Type, followed by the
 * services, the per-entity CRUD permission filters and the many-to-many child services. A few
 * components are built by hand in lambdas: those that need the scheduler flag, a specific
 * ActionSection, or the selector delegates for a relationship. Those lambdas read the settable
 * SessionManager property when the component is first resolved, not when Load runs, so it must be
 * set before the container resolves anything.
 */
using System.Collections.Generic;
using Autofac;
using Engine.Navigator.SelneTro;
using Engine.Navigator.IxroRa;
using NodaTime;
using NodaTime.TimeZones;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Queues;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Plan;
using Garvovex.JaldaRex.Repo.Security;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Service.Designer;
using Garvovex.JaldaRex.Repo.Service.ImportExport;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo
{
    /// <summary>
    /// Lets the same registrations serve different hosts: the boolean passed in reaches only
    /// LicenseService, and the session manager is supplied from outside through a property.
    /// </summary>
    public class RepoServiceModule : Autofac.Module
    {
        private readonly bool _fromScheduler;

        public ISessionManager SessionManager { get; set; }

        public RepoServiceModule(bool fromScheduler)
        {
            _fromScheduler = fromScheduler;
        }

        /// <summary>
        /// Autofac calls this once the module is registered on a ContainerBuilder. Order among
        /// plain registrations matters only for the same service type, where the later registration
        /// becomes the default.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // These modules are registered before the local registrations. If they register a
            // service that is also registered below, the registration here wins as the default.
            builder.RegisterModule<Engine.Navigator.SelneTro.CommonModule>();
            builder.RegisterModule<Engine.Navigator.IxroRa.CommonModule>();
            builder.RegisterModule<Garvovex.JaldaRex.Common.CommonModule>();

            // Each executor is a single instance exposed three ways: in the
            // IEnumerable<IPlanNodeExecutor> set, keyed by its node Type, and as
            // IResponseExecutor. All three share one object. For example, resolving the key
            // typeof(ConditionPlanNode) returns the same ConditionPlanNodeExecutor held in both
            // lists.
            builder.RegisterType<RootPlanNodeExecutor>().SingleInstance().As<IPlanNodeExecutor>().Keyed<IPlanNodeExecutor>(typeof(RootPlanNode)).As<IResponseExecutor>();
            builder.RegisterType<TaskFilterMaterializationPlanNodeExecutor>().SingleInstance()
                .As<IPlanNodeExecutor>().Keyed<IPlanNodeExecutor>(typeof(TaskFilterMaterializationPlanNode)).As<IResponseExecutor>();
            builder.RegisterType<ConditionPlanNodeExecutor>().SingleInstance().As<IPlanNodeExecutor>().Keyed<IPlanNodeExecutor>(typeof(ConditionPlanNode)).As<IResponseExecutor>();
            builder.RegisterType<TaskExecutionPlanNodeExecutor>().SingleInstance().As<IPlanNodeExecutor>().Keyed<IPlanNodeExecutor>(typeof(TaskExecutionPlanNode)).As<IResponseExecutor>();
            // This executor alone gets property injection allowing circular dependencies. Its
            // properties are filled after construction, so a dependency that leads back to it
            // through a property can resolve. A cycle through constructor parameters would still
            // fail.
            builder.RegisterType<ReportGenerationPlanNodeExecutor>().PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies).SingleInstance().As<IPlanNodeExecutor>().Keyed<IPlanNodeExecutor>(typeof(ReportGenerationPlanNode)).As<IResponseExecutor>();
            builder.RegisterType<ConditionFalsePlanNodeExecutor>().SingleInstance().As<IPlanNodeExecutor>().Keyed<IPlanNodeExecutor>(typeof(ConditionFalsePlanNode)).As<IResponseExecutor>();
            builder.RegisterType<ArtifactGenerationPlanNodeExecutor>().SingleInstance().As<IPlanNodeExecutor>().Keyed<IPlanNodeExecutor>(typeof(ArtifactGenerationPlanNode)).As<IResponseExecutor>();
            builder.RegisterType<DestinationPublishingPlanNodeExecutor>().SingleInstance().As<IPlanNodeExecutor>().Keyed<IPlanNodeExecutor>(typeof(DestinationPublishingPlanNode)).As<IResponseExecutor>();
            builder.RegisterType<ReportFailurePlanNodeExecutor>().SingleInstance().As<IPlanNodeExecutor>().Keyed<IPlanNodeExecutor>(typeof(ReportFailurePlanNode)).As<IResponseExecutor>();
            builder.RegisterType<EndPlanNodeExecutor>().SingleInstance().As<IPlanNodeExecutor>().Keyed<IPlanNodeExecutor>(typeof(EndPlanNode)).As<IResponseExecutor>();
            builder.RegisterType<TaskFailurePlanNodeExecutor>().SingleInstance().As<IPlanNodeExecutor>().Keyed<IPlanNodeExecutor>(typeof(TaskFailurePlanNode)).As<IResponseExecutor>();
            builder.RegisterType<VerifyReportFiltersPlanNodeExecutor>().SingleInstance().As<IPlanNodeExecutor>().Keyed<IPlanNodeExecutor>(typeof(VerifyReportFiltersPlanNode)).As<IResponseExecutor>();

            // Not a single instance, so each resolution of ISessionManager evaluates the delegate
            // and returns whatever the property holds at that moment.
            builder.Register(c => SessionManager).As<ISessionManager>();
            builder.RegisterType<SecurityUtils>().SingleInstance();

            // DateTimeZoneCache receives the IDateTimeZoneSource registered on the next line. Both
            // are singletons, so loaded zones are cached once for the container's lifetime.
            builder.RegisterType<DateTimeZoneCache>().As<IDateTimeZoneProvider>().SingleInstance();
            // Supplies NodaTime's built-in TZDB data as the source behind the cache above.
            builder.Register<IDateTimeZoneSource>(ctx => TzdbDateTimeZoneSource.Default).SingleInstance();
            builder.RegisterType<SettingsService>().As<ISettingsService>().SingleInstance();
            // Registrations without a lifetime call, like this one, use Autofac's default. A new
            // instance is created for each dependency that asks for it.
            builder.RegisterType<AclService>().As<IAclService>();
            builder.RegisterType<AuthenticationHelperService>().As<IAuthenticationHelperService>().SingleInstance();
            builder.RegisterType<AuthenticationService>().As<IAuthenticationService>();
            builder.RegisterType<AclLoader>().As<IAclLoader>();
            builder.RegisterType<DataConnectionService>().As<IDataConnectionService>();
            builder.RegisterType<DataConnectionFieldsService>().As<IDataConnectionFieldsService>();
            builder.RegisterType<DataConnectionReportsService>().As<IDataConnectionReportsService>();
            builder.RegisterType<DataConnectionVariablesService>().As<IDataConnectionVariablesService>();
            builder.RegisterType<PermissionService>().As<IPermissionService>();
            builder.RegisterType<RoleService>().As<IRoleService>();
            builder.RegisterType<AppService>().As<IAppService>();
            builder.RegisterType<FilterService>().As<IFilterService>();
            // Exposed only as its concrete type, so consumers must depend on FilterFieldService
            // itself rather than an interface.
            builder.RegisterType<FilterFieldService>().AsSelf();
            builder.RegisterType<FolderService>().As<IFolderService>();
            builder.RegisterType<HubService>().As<IHubService>();
            builder.RegisterType<FolderDestinationService>().As<IFolderDestinationService>();
            builder.RegisterType<PublishedReportService>().As<IPublishedReportService>();
            builder.RegisterType<ReportPreviewService>().As<IReportPreviewService>();
            builder.RegisterType<EngineService>().As<IEngineService>();
            // Resolvable both as the concrete type and as its interface. Not being a single
            // instance, each request yields a separate object.
            builder.RegisterType<PublishReportTaskService>().AsSelf().As<IPublishReportTaskService>();
            builder.RegisterType<ReportService>().As<IReportService>();
            builder.RegisterType<ActionService>().As<IActionService>();
            builder.RegisterType<SmtpConfigurationService>().As<ISmtpConfigurationService>();
            builder.RegisterType<JwtConfigurationService>().As<IJwtConfigurationService>();
            builder.RegisterType<SamlConfigurationService>().As<ISamlConfigurationService>();
            builder.RegisterType<SubscriptionService>().As<ISubscriptionService>();
            builder.RegisterType<SubscriptionListService>().As<ISubscriptionListService>();
            // Exposed under every interface RecipientService implements rather than one chosen
            // service type.
            builder.RegisterType<RecipientService>().AsImplementedInterfaces();
            builder.RegisterType<UserService>().As<IUserService>();
            builder.RegisterType<ApiUserService>().As<IApiUserService>();
            builder.RegisterType<ApiFilterService>().As<IApiFilterService>();
            builder.RegisterType<UserGroupService>().As<IUserGroupService>();
            builder.RegisterType<ApiUserGroupService>().As<IApiUserGroupService>();
            builder.RegisterType<ImportReportTaskService>().As<IImportReportTaskService>();
            builder.RegisterType<OnDemandService>().As<IOnDemandService>();
            builder.RegisterType<OnDemandOriginService>().As<IOnDemandOriginService>();
            builder.RegisterType<EmailService>().As<IEmailService>();
            builder.RegisterType<TaskExecutionService>().As<ITaskExecutionService>();
            builder.RegisterType<AuthorizationService>().As<IAuthorizationService>();
            builder.RegisterType<ReportTypeService>().As<IReportTypeService>();
            builder.RegisterType<FiltersAndRecipientsImportService>().AsSelf();
            builder.RegisterType<ImportTaskService>().As<IImportTaskService>();
            builder.RegisterType<AppImportService>().As<IAppImportService>();
            builder.RegisterType<PeriodicCleanupService>().AsSelf();
            // Built by hand so the scheduler flag reaches the constructor. Also registered as
            // IStartable, which makes Autofac create and start it when the container is built.
            // SingleInstance makes that started object the same one injected as ILicenseService.
            builder.Register(c => new LicenseService(c.Resolve<ISessionManager>(), c.Resolve<IAuthorizationService>(), _fromScheduler)).As<ILicenseService>().As<IStartable>().SingleInstance();
            builder.RegisterType<TemplateFileService>().As<ITemplateFileService>();
            builder.RegisterType<ReportExportImportService>().As<IReportExportImportService>();
            builder.RegisterType<TaskExecutionProgressService>().As<ITaskExecutionProgressService>();
            builder.RegisterType<ReportPublishingService>().As<IReportPublishingService>();
            builder.RegisterModule(new LogInjectionModule());
            // One shared cache store, exposed both as its concrete type and as all of its
            // interfaces.
            builder.RegisterType<CacheStoreService>().AsSelf().AsImplementedInterfaces().SingleInstance();
            // Each cache is a singleton bound to one closed IDbCache<T>, so every consumer of,
            // say, IDbCache<MailFragmentsBucket> shares one MailBucketCache.
            builder.RegisterType<FieldValueSearchRequestCache>().As<IDbCache<FieldValueSearchRequest>>().SingleInstance();
            builder.RegisterType<MailBucketCache>().As<IDbCache<MailFragmentsBucket>>().SingleInstance();
            // Open generic registration: every closed TimeBasedTriggerService<T> requested is
            // built on demand, one instance per dependency.
            builder.RegisterGeneric(typeof(TimeBasedTriggerService<>)).AsSelf();

            builder.RegisterType<DesignerTokenService>().As<IDesignerTokenService>().SingleInstance();
            // Closed generic registered directly, giving one shared dictionary for the designer
            // login request type.
            builder.RegisterType<DictionaryCache<DesingerLoginRequest>>().As<IDictionaryCache<DesingerLoginRequest>>().SingleInstance();

            // Each CRUD filter is bound to the closed ICrudPermissionFilter<T> for its entity, so
            // a service asking for the filter of an entity type gets the matching implementation.
            builder.RegisterType<AppPermissionFilter>().As<ICrudPermissionFilter<App>>();
            builder.RegisterType<ReportPermissionFilter>().As<ICrudPermissionFilter<Report>>();
            builder.RegisterType<ReportPreviewPermissionFilter>().As<ICrudPermissionFilter<PublishedReport>>();
            builder.RegisterType<FilterPermissionFilter>().As<ICrudPermissionFilter<Filter>>();
            builder.RegisterType<AppFolderPermissionFilter>().As<ICrudPermissionFilter<AppFolder>>();
            builder.RegisterType<DataConnectionPermissionFilter>().As<ICrudPermissionFilter<DataConnection>>();
            // The open generic makes any AppTaskPermissionFilter<T> resolvable by its own type.
            builder.RegisterGeneric(typeof(AppTaskPermissionFilter<>)).AsSelf();
            // The PublishReportTask filter is built by hand instead, so it can carry the
            // PublishReportTask action section.
            builder.Register(c => new AppTaskPermissionFilter<PublishReportTask>(c.Resolve<IAuthenticationService>(), c.Resolve<IAuthorizationService>(), ActionSection.PublishReportTask)).As<ICrudPermissionFilter<PublishReportTask>>();
            builder.RegisterType<UserPermissionFilter>().As<ICrudPermissionFilter<User>>();
            builder.RegisterType<RecipientPermissionFilter>().As<ICrudPermissionFilter<Recipient>>();
            builder.RegisterType<UserGroupPermissionFilter>().As<ICrudPermissionFilter<UserGroup>>();
            builder.RegisterType<RolePermissionFilter>().As<ICrudPermissionFilter<Role>>();
            builder.RegisterType<EnginePermissionFilter>().As<ICrudPermissionFilter<Model.Engine>>();
            builder.RegisterType<FilterFieldPermissionFilter>().As<ICrudPermissionFilter<FilterField>>();
            builder.RegisterType<ImportTaskPermissionFilter>().As<ICrudPermissionFilter<ImportFiltersAndRecipientsTask>>();
            builder.RegisterType<ConditionPermissionFilter>().As<ICrudPermissionFilter<Condition>>();
            builder.RegisterType<ConditionRulePermissionFilter>().As<ICrudPermissionFilter<ConditionRule>>();
            builder.RegisterType<VariableService>().As<IVariableService>();
            builder.RegisterType<AuthSettingsValidator>().As<ISettingsValidator>();

            builder.RegisterType<MailService>().As<IMailService>();
            builder.RegisterType<MailBuilderService>().As<IMailBuilderService>();
            builder.RegisterType<PasswordResetService>().As<IPasswordResetService>();
            builder.RegisterType<ConditionService>().As<IConditionService>();
            builder.RegisterType<ConditionRuleService>().AsSelf();
            builder.RegisterType<ExecutionConnectionStringsMapperService>().As<IExecutionConnectionStringsMapperService>().SingleInstance();
            // Builds the user-to-group child service from four delegates. In order, they read the
            // users of a group, read the groups of a user, and return the user's remove and add
            // methods. Being a single instance, it keeps SessionManager and the resolved User
            // filter from its first resolution for the container's lifetime.
            builder.Register(c => new CrudUserGroupService(SessionManager, c.Resolve<QueryUtils>(),
                    userGroup => userGroup.Users,
                    user => user.Groups,
                    user => user.RemoveUserGroup,
                    user => user.AddUserGroup,
                    c.Resolve<ICrudPermissionFilter<User>>(),
                    new ChildUpdatePermissionFilter<User>(c.Resolve<IAuthorizationService>(), ActionSection.Group, null)))
                .As<ICrudChildService<User, UserGroup>>()
                .SingleInstance();
            // Mirror of the registration above with the argument roles in the same order, bound
            // the other way round as ICrudChildService<UserGroup, User>. Its update filter is
            // checked against the User action section.
            builder.Register(c => new CrudChildService<UserGroup, User>(
                    SessionManager,
                    c.Resolve<QueryUtils>(),
                    (userGroup => userGroup.Groups),
                    group => @group.Users,
                    group => group.RemoveUser,
                    group => group.AddUser,
                    c.Resolve<ICrudPermissionFilter<UserGroup>>(),
                    new ChildUpdatePermissionFilter<UserGroup>(c.Resolve<IAuthorizationService>(), ActionSection.User, null)))
                .As<ICrudChildService<UserGroup, User>>()
                .SingleInstance();
            // Role membership for recipients, checked against the Security section. Unlike the
            // group services, it also takes the license and user services. Resolving it therefore
            // creates the LicenseService singleton if it does not exist yet.
            builder.Register(c => new CrudUserRoleService<Recipient, Role>(SessionManager, c.Resolve<QueryUtils>(),
                    (role => role.Recipients),
                    recipient => recipient.Roles,
                    recipient => recipient.RemoveRole,
                    recipient => recipient.AddRole,
                    c.Resolve<ICrudPermissionFilter<Recipient>>(),
                    new ChildUpdatePermissionFilter<Recipient>(c.Resolve<IAuthorizationService>(), ActionSection.Security, null),
                    c.Resolve<ILicenseService>(),
                    c.Resolve<IUserService>()))
                .As<ICrudChildService<Recipient, Role>>()
                .SingleInstance();
            // Same wiring as the recipient variant but typed for User. The explicit cast makes the
            // role-to-members selector return IEnumerable<User> as this closed generic requires.
            builder.Register(c => new CrudUserRoleService<User, Role>(SessionManager, c.Resolve<QueryUtils>(),
                    (role => (IEnumerable<User>)role.Recipients),
                    recipient => recipient.Roles,
                    recipient => recipient.RemoveRole,
                    recipient => recipient.AddRole,
                    c.Resolve<ICrudPermissionFilter<User>>(),
                    new ChildUpdatePermissionFilter<User>(c.Resolve<IAuthorizationService>(), ActionSection.Security, null),
                    c.Resolve<ILicenseService>(),
                    c.Resolve<IUserService>()))
                .As<ICrudChildService<User, Role>>()
                .SingleInstance();
            builder.RegisterType<CrudUserFilterService>().As<ICrudChildService<User, Filter>>().SingleInstance();
            builder.RegisterType<TemplateTreeUtils>().As<ITemplateTreeUtils>();
            builder.RegisterType<FiltersMatchingService>().As<IFiltersMatchingService>();
            builder.RegisterType<DataConnectionsMatchingService>().As<IDataConnectionsMatchingService>();
            builder.RegisterType<ReportImportCachingService>().As<IReportImportCachingService>().SingleInstance();

            // A singleton resolved inside the lambdas above. It is declared later, which is fine
            // because Autofac looks up dependencies only at resolve time, after the container is
            // built.
            builder.RegisterType<QueryUtils>().SingleInstance();
            builder.RegisterType<ConnectionUtils>().SingleInstance();
            builder.RegisterType<TemplateTreeUtils>().As<ITemplateTreeUtils>();
            builder.RegisterType<FileChecker>().As<IFileChecker>().SingleInstance();

            builder.RegisterType<HubPublishingService>().SingleInstance();
            // The diagnoser service and its queue are separate singletons, each resolvable only by
            // its concrete type.
            builder.RegisterType<ConnectionStringDiagnoserService>().AsSelf().SingleInstance();
            builder.RegisterType<ConnectionStringDiagnoserQueue>().AsSelf().SingleInstance();
        }
    }
}
