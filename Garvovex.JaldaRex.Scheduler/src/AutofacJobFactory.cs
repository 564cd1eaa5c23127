/*
 * Lets Quartz build each job by resolving the job's type from the Autofac container whenever a
 * trigger fires, so jobs get their constructor dependencies injected. Resolution failures are
 * logged and rethrown to Quartz.
 */
using Autofac;
using NPLogging;
using Garvovex.JaldaRex.Common.Utils;
using Quartz;
using Quartz.Spi;
using Garvovex.JaldaRex.Repo.Service;

namespace Garvovex.JaldaRex.Scheduler
{
    internal class AutofacJobFactory : IJobFactory
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(AutofacJobFactory));
        private readonly IComponentContext _containerCtx;

        public AutofacJobFactory(IComponentContext containerCtx)
        {
            if (containerCtx == null) throw new System.ArgumentNullException("containerCtx");
            _containerCtx = containerCtx;
        }

        /// <summary>
        /// A failed resolution and a failed IJob cast are both caught, logged and then rethrown
        /// unchanged.
        /// </summary>
        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            try
            {
                var resolve = _containerCtx.Resolve(bundle.JobDetail.JobType);
                return (IJob)resolve;
            }
            catch (System.Exception e)
            {
                _log.Error("Error while creating a quartz job", e);
                throw;
            }
        }

        /// <summary>
        /// Empty, so returned jobs are neither disposed nor released here.
        /// </summary>
        public void ReturnJob(IJob job)
        {
        }
    }
}
