using System.Linq;
using Autofac;
using Autofac.Core;
using NPLog = Garvovex.JaldaRex.Common.Utils.NPLog;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Repo
{
    /// <summary>
    /// Inject an instance of NPLog as each constructor dependency on all registered components, that exposes 
    /// a constructor dependency on a NPLog.
    /// </summary>
    public class LogInjectionModule : Module
    {
        /// <summary>
        /// Hooks every registration, so any component asking for an NPLog gets one without
        /// registering loggers itself.
        /// </summary>
        protected override void AttachToComponentRegistration(IComponentRegistry registry, IComponentRegistration registration)
        {
            registration.Preparing += OnComponentPreparing;
        }

        /// <summary>
        /// Runs on each resolve, adding a parameter that supplies an NPLog only to constructor
        /// parameters typed exactly NPLog.
        /// </summary>
        static void OnComponentPreparing(object sender, PreparingEventArgs e)
        {
            // The logger is named after the concrete implementation type, not the service it was
            // resolved as.
            var t = e.Component.Activator.LimitType;
            e.Parameters = e.Parameters.Union(
                new[]
                {
                    new ResolvedParameter((p, i) => p.ParameterType == typeof(NPLog), (p, i) => NPLogManager.GetLogger(t))
                });
        }
    }
}
