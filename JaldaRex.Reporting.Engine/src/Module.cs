/*
 * Registers ReportingEngine with Autofac under every interface it implements, including
 * IReportingEngine.
 */
using Autofac;

namespace JaldaRex.Reporting.Engine
    {
    public class Module : Autofac.Module
        {
        protected override void Load(ContainerBuilder builder)
            {
            base.Load(builder);

            builder.RegisterType<ReportingEngine>().AsImplementedInterfaces();
            }
        }
    }
