/*
 * Extends paged CRUD over Hub entities with calls that record the outcome of publishing to a hub
 * and keep shared-content metadata in line with an updated PublishReportTask.
 */
using System;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IHubService : ICrudPagedService<Hub>
    {
        Hub GetFirst();
        /// <summary>
        /// The success call carries the whole rendered file as a byte array, not a stream, together
        /// with its resolved file name, output format and extension.
        /// </summary>
        void
            PublishRequestSuccess(Guid hubId, Guid taskId, Guid reportId, Guid userId, Guid publishReportTaskReportId,
                string resolvedFileName, ReportOutputFormatId outputFormat, ReportFileExtensionId fileExtension, byte[] fileContent);

        void PublishRequestFailure(Guid hubId, ReportFailureRequest msg, string errorMsg);
        void UpdateSharedContentMetadata(PublishReportTask updatedTask);
    }
}
