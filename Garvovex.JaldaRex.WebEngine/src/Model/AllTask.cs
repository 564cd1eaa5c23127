/*
 * Describes scheduled tasks as plain data. The base Task class holds identity, version, status and
 * schedule times, and ImportFiltersAndRecipientsTask adds a file path and flags for importing
 * users and filters. Inside this namespace the name Task means this class, not
 * System.Threading.Tasks.Task.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class Task
    {
        public System.Guid Id { get; set; }
        public int Version { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public NodaTime.LocalDateTime Created { get; set; }
        public NodaTime.LocalDateTime LastUpdate { get; set; }
        public string LastExecutionStatus { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Both are null when the task has not run yet or has no next run scheduled.
        /// </summary>
        public System.Nullable<NodaTime.LocalDateTime> LastExecution { get; set; }
        public System.Nullable<NodaTime.LocalDateTime> NextExecution { get; set; }
    }

    public class ImportFiltersAndRecipientsTask : Task
    {
        public string ImportFilePath { get; set; }
        public bool UserImportCreated { get; set; }
        public bool UserImportUpdated { get; set; }
        public bool UserRemoveNonExistent { get; set; }
        public bool UserRemoveNonExistentAssociations { get; set; }
        public bool FilterImportCreated { get; set; }
        public bool FilterImportUpdated { get; set; }
        public bool FilterRemoveNonExistent { get; set; }
        public bool FilterRemoveNonExistentFields { get; set; }
        /// <summary>
        /// Null until an execution is linked to the task.
        /// </summary>
        public System.Nullable<System.Guid> LastTaskExecutionId { get; set; }
    }
}
