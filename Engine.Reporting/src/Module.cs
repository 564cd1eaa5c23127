namespace Engine.Reporting
{
	using Autofac;
	using global::Garvovex.Reporting.Engine.Messages;
	using JaldaRex.Reporting.Engine;
	using JaldaRex.Reporting.Interfaces;
	using Garvovex.Printing;
	using Garvovex.Printing.Producer;
	using System.Reflection;
	using Garvovex.Reporting.Reports.Tree.Template;

	/// <summary>
	/// Registers Engine.Reporting component
	/// </summary>
	public class Module : Autofac.Module
	{
        protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			// Modules from the IReportingEngine assembly are registered first so the keyed entries
			// below join that set.
			builder.RegisterAssemblyModules(typeof(IReportingEngine).Assembly);


			// The host App the composer and the reporting apps share; its Func<Reporting> gives the
			// process registry. The reporting apps register themselves on it through their
			// ModuleInitializer.Run(App) (the Engine's PluginsManager).
			builder.RegisterType<Support.ComposingContext>();
			builder.RegisterType<ReportingClass>().As<JaldaRex.Reporting.Interfaces.Reporting>();
			builder.RegisterType<Support.App>().AsImplementedInterfaces().SingleInstance();

			// Composers are shared singletons keyed by report node type, so resolving by node type
			// picks the matching composer.
			builder.RegisterType<OfficeReportComposer>()
				.SingleInstance()
				.Keyed(typeof(OfficeReportNode), typeof(IComposer));

			builder.RegisterType<SomethingReportComposer>()
				.SingleInstance()
				.Keyed(typeof(SomethingReportNode), typeof(IComposer));

			// Output settings have no lifetime set, so each resolve gives a new instance.
			builder.RegisterType<OfficeReportOutputSettings>()
				.Keyed(typeof(OfficeReportNode), typeof(ReportOutputSettings));

			builder.RegisterType<SomethingReportOutputSettings>()
				.Keyed(typeof(SomethingReportNode), typeof(ReportOutputSettings));
		}
	}
}
