/*
 * Handles on-demand report requests. A preview request is built from a template tree and stream,
 * and an API request from a report id alone. Outcomes are recorded through PublishReport or
 * PublishRequestFailure, and clients poll the status and fetch the output stream. Requests can
 * also be listed, aborted and deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Trees;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IOnDemandService
    {
        /// <summary>
        /// Returns only the request Guid, while CreateOnDemandApiRequest returns the whole
        /// OnDemandRequest. sourceType defaults to WebApp here and to API in the API variant.
        /// </summary>
        Guid CreatePreviewRequest(
            Guid userId,
            Guid reportId,
            TemplateTree templateTree,
            Stream templateStream,
            ReportOutputFormatId outputFormatId,
            int priority,
            List<Guid> filterIds,
            FilterSequence selections,
            string initialBookmarkId,
            RequestSourceType sourceType = RequestSourceType.WebApp
        );

        OnDemandRequest CreateOnDemandApiRequest(
            Guid userId,
            Guid reportId,
            ReportOutputFormatId outputFormatId,
            List<Guid> filterIds,
            FilterSequence selections,
            string initialBookmarkId,
            RequestSourceType sourceType = RequestSourceType.API
        );

        /// <summary>
        /// This call and GetRequestStatus both take the userId as well as the requestId. The file
        /// name comes back through an out parameter next to the stream.
        /// </summary>
        Stream GetReportStream(Guid userId, Guid requestId, bool compressed, out string fileName);
        OnDemandRequest GetRequestStatus(Guid userId, Guid requestId);

        void PublishReport(Guid requestId, Stream reportStream, string fileName,
            ReportFileExtensionId fileExtension);

        void PublishRequestFailure(Guid requestId, string error);
        /// <summary>
        /// Pages by offset and limit, defaulting to 0 and 50, and can optionally be narrowed to an
        /// app id or report id before the filters apply.
        /// </summary>
        DataPage<OnDemandRequest> GetDataList(int offset = 0, int limit = 50, IList<KeyValuePair<string, bool>> sort = null, Guid? appId = null, Guid? reportId = null, params QueryFilter[] filters);
        OnDemandRequest AbortRequest(Guid requestId);
        OnDemandRequest GetRequestIfExists(Guid requestId, bool isReadCrudOp = false);
        OnDemandRequest DeleteRequest(Guid requestId);
    }
}
