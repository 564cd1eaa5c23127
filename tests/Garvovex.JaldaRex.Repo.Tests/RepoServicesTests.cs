/*
 * Integration tests of Repo's services against a live database that each test class instance gets
 * for itself. The constructor builds Options from that database and a SessionManager that lazily
 * creates NHibernate session factories. It then builds an Autofac container with
 * RepoServiceModule, a disk file service, the file name resolver and a do-nothing scheduler
 * client. Service calls run inside _sessions.WithSession, and most tests sign in as the seeded
 * admin first. Dispose tears down the container, then the sessions, then the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Autofac;
using EasyNetQ;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Printing.Trees;
using Garvovex.Reporting.Reports.Tree.Template;
using Newtonsoft.Json;
using Xunit;

namespace Garvovex.JaldaRex.Repo.Tests
{
    /// <summary>
    /// The database EmptyDb seeds, read back through Repo's services as the web engine wires them.
    /// </summary>
    public sealed class RepoServicesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own Database.
        /// </summary>
        private readonly Database _db = new Database();
        private readonly ISessionManager _sessions;
        private readonly IContainer _container;

        public RepoServicesTests()
        {
            var options = new Options
            {
                PgHost = Database.Host, PgPort = Database.Port, PgUsername = Database.User,
                PgPassword = Database.Password, PgDatabase = _db.Name, RootFolderPath = _db.RootFolder
            };
            // The factory is made only when the session manager first calls this lambda.
            _sessions = new SessionManager(() => NHibernateUtils.CreateNHibernateSessionFactory(
                options.PgHost, options.PgPort, options.PgUsername, options.PgPassword, options.PgDatabase));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(options).AsSelf();
            // The module gets the same session manager the tests use, so services and tests work
            // in shared sessions.
            builder.RegisterModule(new RepoServiceModule(false) { SessionManager = _sessions });
            // Registered by hand because the file service needs the root folder path from the
            // options.
            builder.Register(f => new DiskFileService(f.Resolve<ISessionManager>(), f.Resolve<QueryUtils>(), options.RootFolderPath)).As<IFileService>().SingleInstance();
            builder.RegisterType<FileNameResolver>().AsSelf().SingleInstance();
            // Services that need an ISchedulerClient resolve without a running scheduler.
            builder.RegisterType<NoScheduler>().As<ISchedulerClient>();
            _container = builder.Build();
        }

        /// <summary>
        /// FormLogin returns the user's id, or null on failure. Later service calls run as that
        /// user: a test that skips sign-in gets SecurityException.
        /// </summary>
        private Guid? SignIn(string email, string password) =>
            _sessions.WithSession(() => _container.Resolve<IAuthenticationService>().FormLogin(email, password, out _));

        private (App, DataConnection) CreateSalesAppAndConnection(IAppService apps, IDataConnectionService connections)
        {
            // Each create runs in its own session, so the app exists before the connection refers
            // to its Id.
            var app = _sessions.WithSession(() => apps.Create(new App { Name = "Sales", Description = "Sales app", Enabled = true }));
            // The connection points to its app through a new App carrying only the Id.
            var connection = _sessions.WithSession(() => connections.Create(new DataConnection
            {
                Name = "Sales data",
                App = new App { Id = app.Id },
                Navigator = "selnetro",
                SelneTroConnection = new SelneTroConnection { Navigator = "selnetro", ProxyUrl = "https://127.0.0.1/sales", AppId = "sales-app", Identity = @"REPORTS\reporter" }
            }));
            return (app, connection);
        }

        [Fact]
        public void Admin_creates_lists_and_deletes_an_app_and_a_connection()
        {
            Assert.NotNull(SignIn(Database.AdminEmail, Database.AdminPassword));
            var apps = _container.Resolve<IAppService>();
            var connections = _container.Resolve<IDataConnectionService>();

            var (app, connection) = CreateSalesAppAndConnection(apps, connections);

            _sessions.WithSession(() =>
            {
                Assert.Equal(new[] { "Sales" }, apps.GetDataPage().Result.Select(a => a.Name));
                var listed = connections.GetDataPage().Result.Single();
                Assert.Equal("Sales data", listed.Name);
                // The listed connection string is built from the SelneTro settings and includes
                // its AppId.
                Assert.Contains("sales-app", listed.ConnectionString);
            });

            // The connection is deleted before its app, each in a separate session, and both lists
            // must end empty.
            _sessions.WithSession(() => connections.Delete(connection.Id));
            _sessions.WithSession(() => apps.Delete(app.Id));
            _sessions.WithSession(() =>
            {
                Assert.Empty(apps.GetDataPage().Result);
                Assert.Empty(connections.GetDataPage().Result);
            });
        }

        [Fact]
        public void Pages_sort_by_two_fields_of_one_association_and_keep_rows_on_an_inclusive_bound()
        {
            Assert.NotNull(SignIn(Database.AdminEmail, Database.AdminPassword));
            var apps = _container.Resolve<IAppService>();
            var connections = _container.Resolve<IDataConnectionService>();
            CreateSalesAppAndConnection(apps, connections);

            _sessions.WithSession(() =>
            {
                // Two sort keys on the same app association; the page must still return the one
                // connection.
                var byApp = new[] { new KeyValuePair<string, bool>("app.name", true), new KeyValuePair<string, bool>("app.description", true) };
                Assert.Equal("Sales data", connections.GetDataPage(0, 50, byApp).Result.Single().Name);
                QueryFilter Bound(QueryFilterOperation op) => new QueryFilter { Field = "Name", Op = op, Value = "Sales", Type = QueryFilterFieldType.String };
                // Both bounds equal "Sales", so the row survives only if <= and >= each include
                // equality.
                var bounded = apps.GetDataPage(0, 50, null, new[] { Bound(QueryFilterOperation.LessThanEquals), Bound(QueryFilterOperation.GreaterThanEquals) });
                Assert.Equal(new[] { "Sales" }, bounded.Result.Select(a => a.Name));
            });
        }

        [Fact]
        public void Reports_of_a_connection_are_paged_by_page_number_and_counted_in_full()
        {
            Assert.NotNull(SignIn(Database.AdminEmail, Database.AdminPassword));
            var connections = _container.Resolve<IDataConnectionService>();
            var (app, connection) = CreateSalesAppAndConnection(_container.Resolve<IAppService>(), connections);
            // TypeNameHandling.Auto records the node's type in the JSON; ConnectionId ties the
            // report to the connection.
            var tree = JsonConvert.SerializeObject(new TemplateTree(new SomethingReportNode { ConnectionId = connection.Id }), new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
            _sessions.WithSession(s =>
            {
                // Saved straight through the NHibernate session, bypassing the services.
                foreach (var title in new[] { "Costs", "Margins", "Revenue" })
                    s.Save(new Report { Title = title, App = s.Load<App>(app.Id), ReportTypeId = ReportTypeId.Excel, EntitiesXml = "", TemplateTree = tree });
            });

            _sessions.WithSession(() =>
            {
                var reports = connections.GetReportsService(connection.Id);
                // Page 1 of size 2 over Costs, Margins, Revenue holds only the third title.
                var second = reports.GetDataPage(1, 2);
                Assert.Equal(new[] { "Revenue" }, second.Result.Select(r => r.Title));
                // Total counts all three reports, not just the rows of the page.
                Assert.Equal(3, second.Total);
                Assert.Equal(3, reports.GetDataList(0, 2).Total);
            });
        }

        [Fact]
        public void Sign_in_needs_the_right_password_and_an_enabled_user()
        {
            // A wrong password and an unknown email both give null rather than throwing.
            Assert.Null(SignIn(Database.AdminEmail, "wrong"));
            Assert.Null(SignIn("nobody@example.org", Database.AdminPassword));
            // Without a sign-in the service refuses the call with SecurityException.
            Assert.Throws<SecurityException>(() => _sessions.WithSession(() => _container.Resolve<IAppService>().Create(new App { Name = "X", Enabled = true })));
        }

        [Fact]
        public void Without_a_licence_no_user_can_be_added()
        {
            Assert.NotNull(SignIn(Database.AdminEmail, Database.AdminPassword));
            var users = _container.Resolve<IUserService>();
            // With no licence, creating a user fails with MaxUsersExceeded; IsLicensed confirms
            // the state.
            var refused = Assert.Throws<LicenseServiceException>(() => _sessions.WithSession(() => users.Create(new User
            {
                Name = "New", Email = "new@example.org", EmailAddress = new EmailAddress { Email = "new@example.org" },
                Password = "New-pass-1", Enabled = true, Timezone = "Europe/Berlin", Locale = "en"
            })));
            Assert.Equal(ServiceExceptionCode.MaxUsersExceeded, refused.ExceptionCode);
            Assert.False(_container.Resolve<ILicenseService>().IsLicensed);
        }

        [Fact]
        public void Reset_mails_to_an_unreachable_smtp_server_are_reported_as_not_sent()
        {
            // An SMTP configuration pointing at port 1 on the loopback address.
            _sessions.WithSession(s => s.Save(new SmtpConfiguration { Name = "Office", Host = "127.0.0.1", Port = 1, DefaultSender = new EmailAddress { Email = "reports@example.org" } }));
            // Built by hand with a MailService given null.
            var resets = new PasswordResetService(_sessions, _container.Resolve<IUserService>(), _container.Resolve<SecurityUtils>(), _container.Resolve<Options>(), new MailService(null));
            var request = new PasswordResetRequest { Token = "token", User = new User { Name = "Admin", Email = Database.AdminEmail } };
            _sessions.WithSession(() =>
            {
                // The failed send comes back as false, not as an exception.
                Assert.False(resets.SendResetLinkEmail(request, "https://reports.example.org").Result);
                Assert.False(resets.SendConfirmationEmail(request).Result);
            });
        }

        [Fact]
        public void A_preview_request_reaches_the_scheduler_only_once_its_row_is_committed()
        {
            var adminId = SignIn(Database.AdminEmail, Database.AdminPassword).Value;
            var (app, _) = CreateSalesAppAndConnection(_container.Resolve<IAppService>(), _container.Resolve<IDataConnectionService>());
            // The report is saved directly, and Save's result is cast to the new Guid id.
            var reportId = _sessions.WithSession(s => (Guid)s.Save(new Report { Title = "Costs", App = s.Load<App>(app.Id), ReportTypeId = ReportTypeId.Report2, EntitiesXml = "" }));
            var scheduler = new RecordingScheduler(_sessions);
            // TypedParameter puts the recording topology in place of the registered one for this
            // resolve only.
            var onDemand = _container.Resolve<IOnDemandService>(new TypedParameter(typeof(ISchedulerRabbitTopology), scheduler));
            Guid Create() => onDemand.CreatePreviewRequest(adminId, reportId, null, null, ReportOutputFormatId.PDF, 10, null, null, null);

            // The session throws after Create, so its work rolls back; the scheduler must then
            // have received nothing.
            Assert.Throws<InvalidOperationException>(() => _sessions.WithSession(() => { Create(); throw new InvalidOperationException("rolled back"); }));
            Assert.Empty(scheduler.Sent);
            var requestId = _sessions.WithSession(Create);
            // Sent once, after commit, and another session already saw the row.
            Assert.Equal(new[] { (requestId, true) }, scheduler.Sent);
        }

        /// <summary>Records each preview request sent and whether another session already sees its row.</summary>
        private class RecordingScheduler : ISchedulerRabbitTopology
        {
            /// <summary>
            /// Used only to open a second, separate session while a preview is being sent.
            /// </summary>
            private readonly ISessionManager _sessions;
            public readonly List<(Guid, bool)> Sent = new List<(Guid, bool)>();
            public RecordingScheduler(ISessionManager sessions) { _sessions = sessions; }

            public void SendRequestToScheduler(OnDemandPreviewRequest message)
            {
                // A separate session, so Get finds the row only if the creating transaction is
                // visible outside it.
                using (var other = _sessions.GetSessionFactory().OpenSession())
                    Sent.Add((message.OnDemandRequestId, other.Get<OnDemandRequest>(message.OnDemandRequestId) != null));
            }

            /// <summary>
            /// The other members throw NotSupportedException, so any unexpected message fails the
            /// test.
            /// </summary>
            public void SendRequestToScheduler(OnDemandRequestAbort message) => throw new NotSupportedException();
            public void SendRequestToScheduler(PlanMonitorRequest message) => throw new NotSupportedException();
            public IDisposable RegisterSchedulerForOnDemandRequests(Action<IMessage<OnDemandPreviewRequest>, MessageReceivedInfo> requestsProcessor) => throw new NotSupportedException();
            public IDisposable RegisterSchedulerForOnDemandAbort(Action<IMessage<OnDemandRequestAbort>, MessageReceivedInfo> requestsProcessor) => throw new NotSupportedException();
            public PlanMonitorMessage GetPlanMonitorMessage() => throw new NotSupportedException();
        }

        /// <summary>No scheduler runs beside these tests; nothing here enqueues a task.</summary>
        private class NoScheduler : ISchedulerClient
        {
            /// <summary>
            /// These calls do nothing, since no test here needs a scheduler to act.
            /// </summary>
            public void PingTask(Guid taskId) { }
            public void AbortExecution(Guid executionId) { }
            public void RequestReschedule() { }
        }

        public void Dispose()
        {
            // The container goes first, then the session manager, and the database last.
            _container.Dispose();
            _sessions.Dispose();
            _db.Dispose();
        }
    }
}
