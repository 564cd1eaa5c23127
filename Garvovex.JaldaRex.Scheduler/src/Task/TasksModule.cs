/*
 * Registers the scheduler's engine tasks and their helpers with Autofac. Each engine task is
 * registered as IEngineTask, keyed by a task type string and carrying the same string as TaskType
 * metadata. A task can therefore be resolved by key, or picked out by metadata from all
 * IEngineTask registrations. The helper types are registered against their interfaces only, with
 * no key.
 */
using Autofac;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Common.Utils;
using System.Reflection;

namespace Garvovex.JaldaRex.Scheduler.Task
{
    public class TasksModule : Autofac.Module
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(TasksModule));

        TaskLocation _taskLocation;

        public TasksModule(TaskLocation taskLocation)
        {
            _taskLocation = taskLocation;
        }

        protected override void Load(ContainerBuilder builder)
        {
            var assembly = Assembly.GetExecutingAssembly();

            // The first four keys are fixed strings under Garvovex.JaldaRex.Task, while the search
            // task's key is its runtime full name,
            // Garvovex.JaldaRex.Scheduler.Task.SearchFieldValueEngineTask. Any key used for lookup
            // has to match these strings exactly.
            builder.RegisterType<GenerateConnectionCacheEngineTask>()
               .Keyed<IEngineTask>("Garvovex.JaldaRex.Task.GenerateConnectionCacheEngineTask")
               .As<IEngineTask>()
               .WithMetadata("TaskType", "Garvovex.JaldaRex.Task.GenerateConnectionCacheEngineTask");

            builder.RegisterType<ImportFiltersAndRecipientsEngineTask>()
               .Keyed<IEngineTask>("Garvovex.JaldaRex.Task.ImportFiltersAndRecipientsEngineTask")
               .As<IEngineTask>()
               .WithMetadata("TaskType", "Garvovex.JaldaRex.Task.ImportFiltersAndRecipientsEngineTask");

            builder.RegisterType<ImportReportsEngineTask>()
               .Keyed<IEngineTask>("Garvovex.JaldaRex.Task.ImportReportsEngineTask")
               .As<IEngineTask>()
               .WithMetadata("TaskType", "Garvovex.JaldaRex.Task.ImportReportsEngineTask");

            builder.RegisterType<PublishReportsEngineTask>()
               .Keyed<IEngineTask>("Garvovex.JaldaRex.Task.PublishReportsEngineTask")
               .As<IEngineTask>()
               .WithMetadata("TaskType", "Garvovex.JaldaRex.Task.PublishReportsEngineTask");

            builder.RegisterType<SearchFieldValueEngineTask>()
                .Keyed<IEngineTask>(typeof(SearchFieldValueEngineTask).FullName)
                .As<IEngineTask>()
                .WithMetadata("TaskType", typeof(SearchFieldValueEngineTask).FullName);

            // No lifetime is set here, so Autofac's default applies and each resolution gets a new
            // instance of these helpers.
            builder.RegisterType<FilterAndRecipientConverter>().As<IFilterAndRecipientConverter>();
            builder.RegisterType<FiltersRetrievalHelper>().As<IFiltersRetrievalHelper>();
            builder.RegisterType<UsersRetrievalHelper>().As<IUsersRetrievalHelper>();
            builder.RegisterType<PublishTaskDestinationsHelper>().As<IPublishTaskDestinationsHelper>();
            builder.RegisterType<ReportsEngineTaskDao>().As<IReportsEngineTaskDao>();
        }
    }
}
