/*
 * Matches data connections in a report import against stored ones. For a whole import it returns
 * candidate connections grouped under Guid keys, and for one pair it returns a
 * DataConnectionMatching.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Model.ImportExport;

namespace Garvovex.JaldaRex.Repo.Service.ImportExport
{
    public interface IDataConnectionsMatchingService
    {
        Dictionary<Guid, List<DataConnection>> GetMatchingConnections(ReportImport reportImportModel);

        DataConnectionMatching ConnectionMatch(ReportImport report, ReportImportDataConnection importConnection,
            DataConnection dbConnection);
    }
}
