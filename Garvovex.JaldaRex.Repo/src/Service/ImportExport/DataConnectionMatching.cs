/*
 * Tracks, per category, the ids that an import refers to but that could not be found. A connection
 * counts as matching only when nothing is missing in any category. The lists start empty and have
 * protected setters, so outside code can change only their contents.
 */
using System.Collections.Generic;
using FluentNHibernate.Conventions;

namespace Garvovex.JaldaRex.Repo.Service.ImportExport
{
    public class DataConnectionMatching
    {
        public DataConnectionMatching()
        {
            // Each list is created here so that ConnectionMatches can call IsEmpty on all five
            // without null checks.
            MissingTemplateObjectIds = new List<string>();
            MissingFilterFieldIds = new List<string>();
            MissingVariableIds = new List<string>();
            MissingIxroRaEntityIds = new List<string>();
            MissingCycleFieldsIds = new List<string>();
        }

        public List<string> MissingTemplateObjectIds { get; protected set; }
        public List<string> MissingFilterFieldIds { get; protected set; }
        public List<string> MissingVariableIds { get; protected set; }
        public List<string> MissingIxroRaEntityIds { get; protected set; }
        public List<string> MissingCycleFieldsIds { get; protected set; }

        /// <summary>
        /// True only when all five lists checked below are empty.
        /// </summary>
        public bool ConnectionMatches()
        {
            return MissingTemplateObjectIds.IsEmpty()
                && MissingFilterFieldIds.IsEmpty()
                && MissingVariableIds.IsEmpty()
                && MissingIxroRaEntityIds.IsEmpty()
                && MissingCycleFieldsIds.IsEmpty();
        }
    }
}
