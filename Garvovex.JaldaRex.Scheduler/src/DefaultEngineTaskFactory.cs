/*
 * Turns a task type string into an engine task through Autofac's keyed index, and exposes the
 * supported type names read from each registration's "TaskType" metadata.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac.Features.Indexed;
using Garvovex.JaldaRex.Common.Engine;

namespace Garvovex.JaldaRex.Scheduler
{
    internal class DefaultEngineTaskFactory : IEngineTaskFactory
    {
        private readonly IIndex<string, Garvovex.JaldaRex.Common.Engine.IEngineTask> _tasksMap;

        /// <summary>
        /// The metadata is read once, here. The Lazy values are not forced, so no task is built,
        /// and a registration without "TaskType" metadata makes construction fail.
        /// </summary>
        public DefaultEngineTaskFactory(IIndex<string, IEngineTask> tasksMap,  IEnumerable<Autofac.Features.Metadata.Meta<System.Lazy<IEngineTask>>> engineTasksMeta)
        {
            if (tasksMap == null) throw new System.ArgumentNullException("tasksMap");
            _tasksMap = tasksMap;
            SupportedTasks = engineTasksMeta.Select(m => (string) m.Metadata["TaskType"]).ToList();
        }

        public virtual IEngineTask CreateTask(string taskType)
        {
            if (taskType == null)
                throw new System.ArgumentNullException("taskType");

            // An unknown key makes the index lookup throw, and that error is rewrapped with the
            // type name.
            try
            {
                return _tasksMap[taskType];
            }
            catch (System.Exception ex)
            {
                throw new System.Exception($"Task type {taskType} is not supported", ex);
            }
        }

        public IList<string> SupportedTasks { get; private set; }
    }
}
