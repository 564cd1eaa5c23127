/*
 * Defines the task types that belong to an App. AppTask adds the App reference to Task.
 * ImportReportTask and ImportUserTask each pass a fixed engine task-type string to Task's
 * constructor, which stores it as TaskType. Each import task's SubclassMap maps its option flags
 * and NpProjectPath as NOT NULL columns, so a null NpProjectPath cannot be stored.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public class AppTask : Task
    {
        /// <summary>
        /// Both constructors are protected, so an AppTask exists only as a subclass instance; this
        /// one leaves TaskType null.
        /// </summary>
        protected AppTask()
            : base()
        {

        }

        protected AppTask(string engineTaskType)
            : base(engineTaskType)
        {

        }

        public virtual App App { get; set; }
    }

    public class ImportReportTask : AppTask
    {
        /// <summary>
        /// This value reaches Task through the constructor below and becomes the TaskType of every
        /// ImportReportTask. Being a public const, it can be compared with a stored TaskType
        /// without creating an instance.
        /// </summary>
        public const string TaskTypeDbName = "Garvovex.JaldaRex.Task.ImportReportsEngineTask";

        public ImportReportTask()
            : base(TaskTypeDbName)
        {

        }

        public virtual bool ImportCreated { get; set; }

        public virtual bool ImportUpdated { get; set; }

        public virtual bool ImportActiveOnly { get; set; }

        public virtual bool RemoveNonexistent { get; set; }

        public virtual string NpProjectPath { get; set; }
    }

    internal class ImportReportTaskMap : FluentNHibernate.Mapping.SubclassMap<ImportReportTask>
    {
        public ImportReportTaskMap()
        {
            Map(x => x.NpProjectPath).Not.Nullable();
            Map(x => x.ImportCreated).Not.Nullable();
            Map(x => x.ImportUpdated).Not.Nullable();
            Map(x => x.ImportActiveOnly).Not.Nullable();
            Map(x => x.RemoveNonexistent).Not.Nullable();
        }
    }



    /// <summary>
    /// Task that is being serialized to XML from microservice
    /// So should not contain any non-standard information
    /// </summary>
    public class ImportUserTask : AppTask
    {
        public ImportUserTask()
            : base("Garvovex.JaldaRex.Task.ImportUsersEngineTask")
        {
        }

        public virtual string NpProjectPath { get; set; }

        public virtual bool ImportCreated { get; set; }

        public virtual bool ImportUpdated { get; set; }

        public virtual bool RemoveNonexistent { get; set; }

        public virtual bool ImportActiveOnly { get; set; }

        public virtual bool ImportGroups { get; set; }

        public virtual bool ClearUserGroupsRelationships { get; set; }
    }

    /// <summary>
    /// Maps the same four options and NpProjectPath as ImportReportTaskMap, plus ImportGroups and
    /// ClearUserGroupsRelationships; neither subclass map maps App.
    /// </summary>
    internal class ImportUserTaskMap : FluentNHibernate.Mapping.SubclassMap<ImportUserTask>
    {
        public ImportUserTaskMap()
        {
            Map(x => x.NpProjectPath).Not.Nullable();
            Map(x => x.ImportCreated).Not.Nullable();
            Map(x => x.ImportUpdated).Not.Nullable();
            Map(x => x.RemoveNonexistent).Not.Nullable();
            Map(x => x.ImportActiveOnly).Not.Nullable();
            Map(x => x.ImportGroups).Not.Nullable();
            Map(x => x.ClearUserGroupsRelationships).Not.Nullable();
        }
    }
}
