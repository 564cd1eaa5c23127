using System;
using System.IO;
using System.Reflection;
using System.Configuration;
using System.Linq;
using Autofac;
using Engine.Navigator.SelneTro.SDK.Logging;
using Engine.Navigator.SelneTro.SDK.Rendering;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Printing.Rendering;
using Garvovex.Printing.Rendering.CefSharp;
using Garvovex.Printing.Rendering.CefSharp.Communication;
using Garvovex.Utils;
using SuperSocket.SocketEngine;
using Garvovex.JaldaRex.Common;

namespace Engine.Navigator.SelneTro.SDK
{
	public class Module : Autofac.Module
	{
		/// <summary>
		/// These public fields are not read in Load; the renderer's values come from the
		/// configuration keys below with the same defaults, 3 and 5.
		/// </summary>
		public int SnapshotEqualityThreshold = 3;
		public int SnapshotMaxCount = 5;

		// force Autofac to load and register are dependencies (ref), as by default only Module .dll is loaded and analyzed by the type catalog!
		private static readonly Type[] ReferencesToForceImport =
		{
			typeof(AssemblyImport) //SuperSocket.SocketEngine
		};

		protected override void Load(ContainerBuilder builder)
		{
			// ExePath = rendering process path
			// ExeArgs = (optional) command line arguments for the driver
			// WsHost = websocket serve ip/hostname

			var webRendererSettings = new WebRendererSettings { Type = WebRendererType.CefSharp };

			// On a missing or non-numeric setting, TryParse leaves 0 in the field, so every
			// fallback must assign the default explicitly.
			if (!int.TryParse(ConfigurationManager.AppSettings["webrenderer-request-overall-timeout-msec"], out webRendererSettings.RenderRequestOverallTimeoutMSec))
			{
				// renderer process : overall number of milliseconds to wait for rendering (both time in process queue + CEF rendering)
				webRendererSettings.RenderRequestOverallTimeoutMSec = (int)TimeSpan.FromMinutes(5).TotalMilliseconds; // default = 5 minutes
			}

			if (!int.TryParse(ConfigurationManager.AppSettings["webrenderer-render-js-timeout-msec"], out webRendererSettings.RenderRequestJsTimeout))
			{
				// renderer process : number of milliseconds to wait for rendering (Cef rendering process)
				webRendererSettings.RenderRequestJsTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds; // default = 1 minute	
			}

			if (!int.TryParse(ConfigurationManager.AppSettings["webrenderer-snapshot-equality-threshold"], out webRendererSettings.SnapshotEqualityThreshold))
			{
				webRendererSettings.SnapshotEqualityThreshold = 3;
			}

			if (!int.TryParse(ConfigurationManager.AppSettings["webrenderer-snapshot-max-count"], out webRendererSettings.SnapshotMaxCount))
			{
				webRendererSettings.SnapshotMaxCount = 5;
			}

			// Path, args, options, wshost and skip-process-start are only read when
			// webrenderer-type parses as a renderer type; otherwise the type reverts to CefSharp
			// and those stay unset.
			if (Enum.TryParse(ConfigurationManager.AppSettings["webrenderer-type"], true, out webRendererSettings.Type))
			{
				webRendererSettings.ExePath = ConfigurationManager.AppSettings["webrenderer-path"];
				webRendererSettings.ExeArgs = ConfigurationManager.AppSettings["webrenderer-args"];
				webRendererSettings.Options = ConfigurationManager.AppSettings["webrenderer-options"];
				webRendererSettings.WsHost = ConfigurationManager.AppSettings["webrenderer-wshost"];
				// An invalid value leaves SkipProcessStart false, so the process is started.
				bool.TryParse(ConfigurationManager.AppSettings["webrenderer-skip-process-start"], out webRendererSettings.SkipProcessStart);
			}
			else
			{
				webRendererSettings.Type = WebRendererType.CefSharp;
			}

			// ping Sense at regular intervals to keep the SSE connection alive
			// with great numbers (hundreds) of connections, this interval needs to be tweaked up
			// for 300 connections, an interval of 5 minutes is right for us.
			if (!int.TryParse(ConfigurationManager.AppSettings["webrenderer-sense-ping-interval-msec"], out webRendererSettings.SenseKeepAlivePingIntervalMsec))
			{
				webRendererSettings.SenseKeepAlivePingIntervalMsec = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
				// default = 5 minutes
			}

			var currentAssembly = Assembly.GetExecutingAssembly();
			var names = currentAssembly.GetManifestResourceNames(); // Embedded assemblies
			var assemblyDir = currentAssembly.GetLocalFolder();
			// Only embedded resource names that also exist as files next to this assembly are
			// handed to the resolver.
			var referencedAssemblies = names
				.Select(rn => Path.Combine(assemblyDir, rn))
				.Where(File.Exists)
				.ToArray();

			// Initialize must run before AddReferences so the extended resolver exists when the
			// references are added.
			AssemblyResolverExtender.Initialize();
			// Extend the resolver to include non-dll based resources like in this case a .exe that we do not want to exist on the file system to get registered.	
			AssemblyResolverExtender.AddReferences(referencedAssemblies);

			builder.Register(ctx =>
			{
				return new RemotingServer(typeof(CefSharpLoggerModule), new CefSharpLoggerModule.QSLogWrapper(NPLogManager.GetLogger(typeof(RemotingServer))));
			}).AsSelf().As<IRpcServer>().SingleInstance();

			builder.RegisterType<DriverManager>().As<DriverManager>().SingleInstance();
			// Networking starts when the manager is first resolved and stops when its lifetime
			// scope releases it; being a singleton, that is container disposal.
			builder.Register(ctx => new RenderingManager(ctx.Resolve<RemotingServer>(), ctx.Resolve<DriverManager>(), webRendererSettings))
				.AsSelf()
				.SingleInstance()
				.OnActivated(rm => rm.Instance.StartNetworking())
				.OnRelease(rm => rm.StopNetworking());
			builder.RegisterType<SenseNavigatorFactory>().As<ISenseNavigatorFactory>();

			var name = new SelneTroConnectionString.Builder().Navigator;
			// Registered under the navigator name so the diagnoser is picked by the connection
			// string's navigator type.
			builder.RegisterType<SelneTroDiagnose>().Named<IConnectionStringDiagnoser>(name);
		}


	}
}
