/*
 * Task is the persisted base for engine tasks. It stores its type string and owns lists of
 * executions and triggers, and it derives the latest execution and the next scheduled run from
 * them. The add and remove methods set or clear each child's Task reference while editing the
 * list. ImportFiltersAndRecipientsTask derives from Task directly, not AppTask. It adds import
 * options and lists of filter and user links, which its map deletes together with the task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Repo.Service.ImportExport;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class Task : IHasLastUpdate
    {
        /// <summary>
        /// Readonly, and exposed only through a getter, so the list instance cannot be swapped
        /// through TaskExecutions.
        /// </summary>
        private readonly IList<TaskExecution> _taskExecutions;
        private string _engineTaskType;
        private readonly IList<Trigger> _triggers;

        /// <summary>
        /// Sets up empty lists but leaves TaskType null; the public constructor chains here and
        /// then sets the type.
        /// </summary>
        protected Task()
        {
            _taskExecutions = new List<TaskExecution>();
            _triggers = new List<Trigger>();
        }

        public Task(string engineTaskType)
            : this()
        {
            _engineTaskType = engineTaskType;
        }

        public virtual Guid Id { get; set; }
        public virtual int Version { get; set; }

        public virtual DateTime Created { get; set; }
        public virtual DateTime LastUpdate { get; set; }

        public virtual string TaskType
        {
            get { return _engineTaskType; }
            set { _engineTaskType = value; }
        }

        public virtual string Name { get; set; }
        public virtual string Description { get; set; }

        public virtual bool Enabled { get; set; }

        /// <summary>
        /// Takes the execution with the latest Created. Ties are broken by ascending Id, so two
        /// executions created at the same moment always resolve to the one with the smaller Guid.
        /// An empty list gives null.
        /// </summary>
        public virtual TaskExecution LastTaskExecution
        {
            get
            {
                return TaskExecutions == null
                        ? null
                        : TaskExecutions.OrderByDescending(e => e.Created)
                          .ThenBy(e => e.Id)
                          .FirstOrDefault();
            }

        }

        /// <summary>
        /// LastExecutionStatus and LastExecution are stored values; nothing in this class derives
        /// them from TaskExecutions.
        /// </summary>
        public virtual TaskExecution.TaskExecutionStatus? LastExecutionStatus { get; set; }

        public virtual DateTime? LastExecution { get; set; }

        /// <summary>
        /// Returns the earliest NextRun among enabled time-based triggers. DefaultIfEmpty supplies
        /// DateTime.MaxValue so Min does not throw when none qualify, and that sentinel is turned
        /// into null. For example, an enabled trigger at 10:00 and a disabled one at 09:00 give
        /// 10:00. A trigger whose NextRun really is DateTime.MaxValue is also reported as null.
        /// </summary>
        public virtual DateTime? NextExecution
        {
            get
            {
                if (Triggers == null || Triggers.Count == 0) return null;

                var next = Triggers.OfType<TimeBasedTrigger>()
                    .Where(t => t.Enabled && t.NextRun.HasValue)
                    .Select(t => t.NextRun.Value)
                    .DefaultIfEmpty(DateTime.MaxValue)
                    .Min();

                return next == DateTime.MaxValue ? null : (DateTime?) next;
            }
        }

        public virtual IList<TaskExecution> TaskExecutions
        {
            get { return _taskExecutions; }
        }

        /// <summary>
        /// Does no duplicate check, so adding the same execution twice leaves two entries.
        /// </summary>
        public virtual void AddTaskExecution(TaskExecution t)
        {
            t.Task = this;
            TaskExecutions.Add(t);
        }

        /// <summary>
        /// When t is not in the list, its Task reference is left unchanged.
        /// </summary>
        public virtual void RemoveTaskExecution(TaskExecution t)
        {
            if (!TaskExecutions.Contains(t)) return;

            t.Task = null;
            TaskExecutions.Remove(t);
        }


        public virtual IList<Trigger> Triggers
        {
            get { return _triggers; }
        }

        /// <summary>
        /// Builds a new list on each call, so adding to or removing from it does not affect
        /// Triggers.
        /// </summary>
        public virtual IList<TimeBasedTrigger> TimeBasedTriggers
        {
            get { return Triggers.OfType<TimeBasedTrigger>().ToList(); }
        }

        /// <summary>
        /// Like AddTaskExecution, this method does no duplicate check.
        /// </summary>
        public virtual void AddTrigger(Trigger trigger)
        {
            trigger.Task = this;
            Triggers.Add(trigger);
        }

        public virtual void RemoveTrigger(Trigger trigger)
        {
            if (!Triggers.Contains(trigger)) return;

            trigger.Task = null;
            Triggers.Remove(trigger);
        }

        /// <summary>
        /// Returns null instead of throwing when this task is not a T.
        /// </summary>
        public virtual T As<T>() where T : Task
        {
            return this as T;
        }
    }

    /// <summary>
    /// Task that is being serialized to XML from microservice
    /// So should not contain any non-standard information
    /// </summary>
    public class ImportFiltersAndRecipientsTask : Task
    {
        public const string TaskTypeDbName = "Garvovex.JaldaRex.Task.ImportFiltersAndRecipientsEngineTask";
        /// <summary>
        /// Starts both link lists empty, though their public setters can replace them.
        /// </summary>
        public ImportFiltersAndRecipientsTask()
            : base(TaskTypeDbName)
        {
            FilterImports = new List<FilterImportAssoc>();
            UserImports = new List<UserImportAssoc>();
        }

        public virtual string ImportFilePath { get; set; }

        #region Users

        public virtual bool UserImportCreated { get; set; }

        public virtual bool UserImportUpdated { get; set; }

        public virtual bool UserRemoveNonExistent { get; set; }
       
        public virtual bool UserRemoveNonExistentAssociations { get; set; }

        #endregion

        #region Filters

        public virtual bool FilterImportCreated { get; set; }

        public virtual bool FilterImportUpdated { get; set; }
        
        public virtual bool FilterRemoveNonExistent { get; set; }
        
        public virtual bool FilterRemoveNonExistentFields { get; set; }

        #endregion

        /// <summary>
        /// Only removes the link from the list; the link's ImportTask reference is left as it is.
        /// </summary>
        public virtual void RemoveFilterImport(FilterImportAssoc import)
        {
            if (!FilterImports.Contains(import)) return;

            FilterImports.Remove(import);
        }

        public virtual void RemoveUserImport(UserImportAssoc import)
        {
            if (!UserImports.Contains(import)) return;

            UserImports.Remove(import);
        }

        public virtual IList<FilterImportAssoc> FilterImports { get; set; }
        public virtual IList<UserImportAssoc> UserImports { get; set; }

    }

    internal class ImportFiltersAndRecipientsTaskMap : FluentNHibernate.Mapping.SubclassMap<ImportFiltersAndRecipientsTask>
    {
        /// <summary>
        /// Both link lists use ImportTaskId as key column and are inverse, so the links themselves
        /// write the key. The cascade covers delete only: deleting the task deletes its links, but
        /// new links are not saved through the task.
        /// </summary>
        public ImportFiltersAndRecipientsTaskMap()
        {
            // The import file path is required text, so a task without one cannot be stored.
            Map(x => x.ImportFilePath).CustomSqlType("text").Not.Nullable();
            Map(x => x.UserImportCreated).Not.Nullable();
            Map(x => x.UserImportUpdated).Not.Nullable();
            Map(x => x.UserRemoveNonExistent).Not.Nullable();
            Map(x => x.UserRemoveNonExistentAssociations).Not.Nullable();

            Map(x => x.FilterImportCreated).Not.Nullable();
            Map(x => x.FilterImportUpdated).Not.Nullable();
            Map(x => x.FilterRemoveNonExistent).Not.Nullable();
            Map(x => x.FilterRemoveNonExistentFields).Not.Nullable();

            //***************** IMPORTANT *****************
            //*** Only reason this is set here, is because nhibernate-envers is being used
            //*** This results in every insert/update/delete being part of a:
            //***   - Delete(entity map1-map2 with where clause) & Insert(entity map1-map2)
            //*** If this part of the query gets executed before the Delete (map1-map2) query, 
            //*** it results in the removal of other entity's references. (e.g. all filterimports are removed)
            HasMany(x => x.FilterImports)
                .KeyColumn("ImportTaskId")
                .AsBag()
                .Inverse()
                .Cascade.Delete();

            //***************** IMPORTANT *****************
            //*** Only reason this is set here, is because nhibernate-envers is being used
            //*** This results in every insert/update/delete being part of a:
            //***   - Delete(entity map1-map2 with where clause) & Insert(entity map1-map2)
            //*** If this part of the query gets executed before the Delete (map1-map2) query, 
            //*** it results in the removal of other entity's references. (e.g. all filterimports are removed)
            HasMany(x => x.UserImports)
                .KeyColumn("ImportTaskId")
                .AsBag()
                .Inverse()
                .Cascade.Delete();

        }
    }
}
