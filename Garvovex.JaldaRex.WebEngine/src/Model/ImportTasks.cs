/*
 * Holds settings for two import tasks, one for reports and one for users. Each is tied to an app,
 * records its last run time and status, and has flags for created, updated, active-only and
 * nonexistent entries.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class ImportReportTask : AppTask
    {
        public virtual Guid AppId { get; set; }

        public NodaTime.LocalDateTime LastExecution { get; set; }
        public string LastExecutionStatus { get; set; }

        public bool ImportCreated { get; set; }

        public bool ImportUpdated { get; set; }

        public bool ImportActiveOnly { get; set; }

        public bool RemoveNonexistent { get; set; }
    }

    public class ImportUserTask : AppTask
    {
        public virtual Guid AppId { get; set; }

        public NodaTime.LocalDateTime LastExecution { get; set; }
        public string LastExecutionStatus { get; set; }

        public bool ImportCreated { get; set; }

        public bool ImportUpdated { get; set; }

        public bool RemoveNonexistent { get; set; }

        /// <summary>
        /// Only the user import has the group flags: importing groups and clearing user-group
        /// relationships.
        /// </summary>
        public bool ImportActiveOnly { get; set; }
        public bool ImportGroups { get; set; }
        public bool ClearUserGroupsRelationships { get; set; }
    }
}
