/*
 * For a report import, returns filters with their match results, grouped under Guid keys.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model.ImportExport;

namespace Garvovex.JaldaRex.Repo.Service.ImportExport
{
    public interface IFiltersMatchingService
    {
        Dictionary<Guid, List<FilterWithMatching>> GetMatchingFilters(ReportImport reportImport);
    }
}
