/*
 * Paged CRUD and id-subset queries over reports. It adds creation from a template stream, updates
 * to entities XML, a separate on-demand listing, and a title availability check that takes a
 * report id, a title and an app id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IReportService : ICrudPagedService<Report>,
        ISubsetService<Report>
    {
        Report Create(Report report, Stream templateStream);
        bool UpdateEntitiesXml(Report report, string entitiesXml);
        DataPage<Report> GetOnDemandDataList(int offset = 0, int limit = 50, IList<KeyValuePair<string, bool>> sorting = null, params QueryFilter[] filters);
        bool IsTitleAvailable(Guid reportId, string title, Guid appId);
    }
}
