/*
 * Starts and stops the scheduler's self-hosted HTTP endpoint. Start merges app settings into the
 * command-line arguments, parses them into Options, builds the Autofac container from the engine,
 * reporting, scheduler, repository and task modules, then opens an HttpSelfHostServer whose Web
 * API dependencies resolve through that container. Stop closes the server, shuts down the resolved
 * IStoppable and disposes the container. It relies on Start having set _container and does nothing
 * otherwise.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using AutoMapper;
using Autofac;
using Autofac.Integration.WebApi;
using CommandLine;
using Engine.Navigator.SelneTro;
using Engine.Navigator.IxroRa;
using Engine.Reporting;
using NHibernate;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.Scheduler.Task;
using Aspose.Cells;
using System.Net;
using System.Web.Http;
using System.Web.Http.SelfHost;

namespace Garvovex.JaldaRex.Scheduler
{
  internal class SchedulerHttpService
  {
    private IContainer _container;
    private readonly NameValueCollection _configValues = ConfigurationManager.AppSettings;
    private Options _options;
    private HttpSelfHostServer _server;
    private readonly NPLog _log = NPLogManager.GetLogger(typeof (SchedulerHttpService));

    public void Start(string[] args)
    {            
      _log.Info("Starting up scheduler service");
      var argsList = args.ToList();
      // Each app setting becomes a "--key value" pair unless some explicit argument already
      // contains the key text, so command-line values win over configuration. For key "port" and
      // args ["--port","9000"], nothing is appended.
      foreach (var configKey in _configValues)
      {
        string key = (string)configKey;
        if (!args.Any(s => s.Contains(key)))
        {
          argsList.Add("--" + key);
          argsList.Add(string.Format("{0}", _configValues.Get(key)));
        }
      }

      // Unknown arguments are ignored rather than failing the parse, because every app setting is
      // forwarded whether or not Options declares it.
      var parsed = new Parser(s => { s.IgnoreUnknownArguments = true; s.HelpWriter = Console.Error; }).ParseArguments<Options>(argsList.ToArray());
      // On a failed parse a default Options is used and startup continues; the error is only
      // logged below.
      _options = (parsed as Parsed<Options>)?.Value ?? new Options();
      if (parsed.Tag != ParserResultType.Parsed)
      {
        _log.Error("Some arguments could not be parsed.");
        _log.Info("Use --help for help with the command line arguments.");
      }

      _log.DebugFormat("root path: {0}", _options.RootFolderPath);
      // ORs TLS 1.1 and 1.2 into the protocols already enabled, leaving the existing ones on for
      // outgoing connections.
      ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
      try
      {
        Aspose.Cells.License l = new Aspose.Cells.License();
        l.SetLicense("Aspose.Total.lic");

        _log.Debug("Start container building");
        var containerBuilder = new ContainerBuilder();
        containerBuilder.RegisterInstance<Garvovex.JaldaRex.Common.Configuration.Options>(_options);
        containerBuilder.Register(ctx => new MapperConfiguration(cfg => { }))
            .AsImplementedInterfaces()
            .SingleInstance();

        containerBuilder
          .RegisterType<Mapper>()
          .As<IMapper>();

        var pgHost = _options.PgHost;
        containerBuilder.RegisterModule(new Engine.Navigator.SelneTro.CommonModule());
        containerBuilder.RegisterModule(new Engine.Navigator.IxroRa.CommonModule());
        containerBuilder.RegisterModule(new Garvovex.JaldaRex.Common.CommonModule());
        containerBuilder.RegisterModule<Engine.Reporting.Module>();
        containerBuilder.RegisterModule(new SchedulerModule(_options));
        // SessionManager is given a delegate that builds the session factory from the Postgres
        // options, not an already built factory.
        containerBuilder.RegisterModule(new RepoServiceModule(fromScheduler: true)
        {
          SessionManager = new SessionManager(() => NHibernateUtils.CreateNHibernateSessionFactory(
                pgHost,
                _options.PgPort,
                _options.PgUsername,
                _options.PgPassword,
                _options.PgDatabase))
        });
        containerBuilder.RegisterModule(new TasksModule(TaskLocation.Default));

        try
        {
          _container = containerBuilder.Build();
        }
        catch (Exception e)
        {
          // A TimeoutException wrapped by the container build is logged as an unreachable message
          // broker. Any failure is rethrown to the outer handler, which logs it again.
          if (e.InnerException is System.TimeoutException)
            _log.Fatal("\n*********************************************\nError: RabbitMQ message broker is unreachable\nShutting down scheduler service\n*********************************************");
          throw;
        }

        _log.Debug("Container built");

        var resolver = new AutofacWebApiDependencyResolver(_container);
        string absoluteUri;
        _server = CreateServer(resolver, _options, out absoluteUri);
        // Blocks until the listener is open, so the success log below is reached only once
        // requests can be served.
        _server.OpenAsync().Wait();
        _log.InfoFormat("Listening on {0}", absoluteUri);
      }
      catch (Exception e)
      {
        // Logs only the exception type and message, then rethrows so the hosting caller sees the
        // failure.
        _log.FatalFormat("Unable to start SchedulerService: {0}", string.Format("exception of type {0}\n {1}", e.GetType(), e.Message));
        throw;
      }
      _log.Info("Scheduler service started successfully");
    }

    public void Stop()
    {
      // A null container means Start never finished building it, so there is no server or
      // IStoppable to release.
      if (_container == null)
        return;

      // The server closes first so that no new requests reach services while they shut down and
      // the container is disposed.
      if (_server != null)
        _server.CloseAsync().Wait();
      var stoppable = _container.Resolve<IStoppable>();
      stoppable.Shutdown();
      _container.Dispose();
    }

    private HttpSelfHostServer CreateServer(AutofacWebApiDependencyResolver resolver, Options opts, out string absoluteUri)
    {
      var uriBuilder = new System.UriBuilder(
          System.Uri.UriSchemeHttp,
          opts.Host,
          opts.Port);

      absoluteUri = uriBuilder.Uri.AbsoluteUri;

      var config = new HttpSelfHostConfiguration(absoluteUri);
      config.MapHttpAttributeRoutes();
      // Get json formatter
      int i = config.Formatters.IndexOf(config.Formatters.JsonFormatter);

      // Replaces the default JSON formatter in place, keeping its position in content negotiation,
      // with one that writes property names in camelCase.
      config.Formatters[i] = new System.Net.Http.Formatting.JsonMediaTypeFormatter
      {
        SerializerSettings = new Newtonsoft.Json.JsonSerializerSettings()
        {
          ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        }
      };

      config.DependencyResolver = resolver;

      // Caps the size of a received request, in bytes.
      config.MaxReceivedMessageSize = 209715200;

      return new HttpSelfHostServer(config);
    }

  }
}
