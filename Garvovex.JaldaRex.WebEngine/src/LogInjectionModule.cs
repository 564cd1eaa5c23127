/*
 * An Autofac module that, before each component is activated, adds a parameter that resolves any
 * ILog constructor argument to a logger.
 */
namespace Garvovex.JaldaRex.WebEngine {
	using Garvovex.JaldaRex.Common.Utils;

	using Autofac;
	using Autofac.Core;
	using System.Linq;

	using log4net;

	public class LogInjectionModule : Module {
		protected override void AttachToComponentRegistration(IComponentRegistry registry, IComponentRegistration registration) {
			registration.Preparing += OnComponentPreparing;
		}

		private static void OnComponentPreparing(object sender, PreparingEventArgs e) {
			// LimitType is the concrete implementation, so each logger is named after the class
			// being built rather than the service it is exposed as.
			var t = e.Component.Activator.LimitType;
			e.Parameters = e.Parameters.Union(
				new[] {
					new ResolvedParameter(
						(p, i) => p.ParameterType == typeof(ILog),
						(p, i) => NPLogManager.GetLogger(t)
					)
				}
			);
		}
	}
}
