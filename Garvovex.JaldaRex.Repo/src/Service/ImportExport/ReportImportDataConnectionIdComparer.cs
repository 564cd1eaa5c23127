using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model.ImportExport;

namespace Garvovex.JaldaRex.Repo.Service.ImportExport
{
    /// <summary>
    /// Compares connection out of import/exported report according to their ID.<br />
    /// It's possible to compare connections without an ID
    /// </summary>
    class ReportImportDataConnectionIdComparer : IEqualityComparer<ReportImportDataConnection>
    {
        public bool Equals(ReportImportDataConnection x, ReportImportDataConnection y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.Id == y.Id;
        }

        /// <summary>
        /// Throws on a null argument, although Equals accepts nulls.
        /// </summary>
        public int GetHashCode(ReportImportDataConnection obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
