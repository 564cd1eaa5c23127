/*
 * Manages Hub records and publishes report output to a hub. Reads and edits of hubs run permission
 * checks first, and the hub address is cut down to a bare host before it is saved. A publish finds
 * or creates shared content through HubPublishingService using a key built from metadata. It then
 * uploads the file, sets the owner from the user's domain account, and reconciles the days-to-keep
 * and reports-to-keep metadata. When a task's settings change, the same reconciliation runs in the
 * background for every shared content tagged with that task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Linq;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using NHibernate;
using FluentNHibernate.Utils;
using FluentNHibernate.Conventions;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class HubService : BaseCrudService<Hub>, IHubService
    {
        private static readonly NPLog Log = NPLogManager.GetLogger(typeof(HubService));
        private readonly IAuthorizationService _authorizationService;
        private readonly HubPublishingService _hubPublishingService;

        public HubService(ISessionManager sessionManager, QueryUtils queryUtils, IAuthorizationService authorizationService, HubPublishingService hubPublishingService) :
            base(sessionManager, queryUtils)
        {
            _authorizationService = authorizationService;
            _hubPublishingService = hubPublishingService;
        }

        /// <summary>
        /// Unlike Get, this runs no permission check and returns any hub, or null when none exists.
        /// </summary>
        public Hub GetFirst()
        {
            var session = GetSession();
            var hub = session.Query<Hub>().FirstOrDefault();
            return hub;
        }

        public override Hub Get(Guid id)
        {
            // Runs the Settings/View permission check before the base lookup.
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.View);
            return base.Get(id);
        }

        public override Hub OnCreate(Hub t)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);

            // Sanitizing before base.OnCreate means an invalid address throws ServiceException
            // before the create is reached.
            SanitizeAddress(t);
            return base.OnCreate(t);
        }

        public override bool Update(Hub t)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);

            SanitizeAddress(t);

            // Loads the stored hub and copies only Name, Description and Address onto it, so no
            // other member of the incoming object is passed to base.Update.
            var hub = GetSession().Load<Hub>(t.Id);
            hub.Name = t.Name;
            hub.Description = t.Description;
            hub.Address = t.Address;

            return base.Update(hub);
        }

        protected override Hub OnDelete(Guid id)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);

            var session = GetSession();
            var hub = session.Load<Hub>(id);
            // ToList takes a copy, so removing destinations and recipients inside the loop does
            // not change the sequence being enumerated.
            var hubDestinations = hub.HubDestinations.ToList();
            foreach (var hubDestination in hubDestinations)
            {
                var recipients = hubDestination.Recipients.ToList();
                // Each destination is emptied of recipients before it is removed from the hub, and
                // only then does the base delete run.
                recipients.Each(r => hubDestination.RemoveRecipient(r));
                hub.RemoveHubDestination(hubDestination);
            }
            return base.OnDelete(id);
        }

        private void SanitizeAddress(Hub hub)
        {
            var schemas = new List<string> {"http://", "https://"};
            foreach (var schema in schemas)
            {
                // Only lowercase schemes are stripped; this runs before parsing so that a scheme
                // is not added twice below.
                if (hub.Address.StartsWith(schema))
                {
                    hub.Address = hub.Address.Replace(schema, "");
                }
            }

            try
            {
                // Prefixing https lets Uri parse a scheme-less value, and Host keeps only the host
                // name, dropping any port, path or query. Any parse failure is rethrown as
                // InvalidHubAddress.
                var uri = new Uri("https://" + hub.Address);
                var builder = new UriBuilder(uri);
                hub.Address = builder.Host;
            }
            catch (Exception ex)
            {
                throw new ServiceException("Invalid address for hub", ServiceExceptionCode.InvalidHubAddress, ex);
            }
        }

        public void PublishRequestFailure(Guid hubId, ReportFailureRequest msg, string errorMsg)
        {
        }

        public void PublishRequestSuccess(Guid hubId, Guid taskId, Guid reportId, Guid userId, Guid publishReportTaskReportId, string resolvedFileName, ReportOutputFormatId outputFormat,
            ReportFileExtensionId fileExtension, byte[] fileContent)
        {
            var session = GetSession();
            var hub = session.Load<Hub>(hubId);
            var publishReportTaskReport = session.Load<PublishReportTaskReport>(publishReportTaskReportId);
            var publishReportTask = session.Load<PublishReportTask>(taskId);
            var user = session.Load<User>(userId);

            // The domain account is checked before anything is sent to the hub.
            if (user.DomainAccount == null || user.DomainAccount.IsEmpty())
            {
                throw new ArgumentException($"Cannot publish to hub for user {user.Email} which has no domain account");
            }

            var webDestination = publishReportTask.GetWebDestination();

            // Prepare the shared content meta data
            var metadata = new Dictionary<string, string>();
            // The "N" format writes each Guid as 32 hex digits without hyphens. The ReportId entry
            // holds the task report id.
            metadata.Add(HubMetadataKey.TaskId, taskId.ToString("N"));
            metadata.Add(HubMetadataKey.UserId, userId.ToString("N"));
            metadata.Add(HubMetadataKey.ReportId, publishReportTaskReportId.ToString("N"));
            metadata.Add(HubMetadataKey.ReportOutputFormat, publishReportTaskReport.OutputFormat.ToLowerInvariantString());
            
            // A missing setting counts as 1, and the expiry is that many days from now in UTC.
            var daysToKeep = webDestination.KeepPreviousNDays ?? 1;
            var reportsToKeep = webDestination.KeepPreviousNReports ?? 1;
            var nextExpiry = DateTime.UtcNow.AddDays(daysToKeep);
            var expiryTimestamp = _hubPublishingService.ToIso8601Timestamp(nextExpiry);

            metadata.Add(HubMetadataKey.ReportsToKeep, reportsToKeep.ToString());
            // Stored as an ISO 8601 duration, e.g. 7 becomes "P7D".
            metadata.Add(HubMetadataKey.DaysToKeep, $"P{daysToKeep}D");

            // The key is built before NextExpiryTimestamp is added, so the expiry is not part of
            // what it is given.
            var uniqueKey = _hubPublishingService.BuildUniqueKeyFromMetaData(metadata);
            var publishedReports = _hubPublishingService.GetPublishedReportsByUniqueKey(hub, uniqueKey);
            // Duplicates are only logged, and the first match is reused below.
            if (publishedReports.Length > 1)
            {
                Log.WarnFormat("Hub publishing service is detecting duplicate shared contents for key {0}", uniqueKey);
            }
            
            HubApiContent sharedContent;
            if (publishedReports.Length == 0)
            {
                // The expiry is set only on newly created content. Existing content keeps its
                // stored expiry until UpdateSharedContentMetadata shifts it.
                metadata.Add(HubMetadataKey.NextExpiryTimestamp, expiryTimestamp);
                
                sharedContent = _hubPublishingService.CreatePublishedReport(hub, publishReportTaskReport.Title, publishReportTaskReport.Report.Description ?? "", metadata);
            }
            else
            {
                sharedContent = publishedReports[0];
            }
            
            var sharedContentId = sharedContent.Id.Value;

            _hubPublishingService.UploadContent(hub, sharedContentId, resolvedFileName, fileExtension, fileContent);
            
            // The content is fetched again after the upload, and only its Name is changed locally
            // before the owner change.
            sharedContent = _hubPublishingService.GetSharedContent(hub, sharedContentId.ToString());
            sharedContent.Name = resolvedFileName;

            // Splits at the first backslash into two non-empty parts, e.g. "DOMAIN\name" gives
            // "DOMAIN" and "name". "name", "DOMAIN\" and "\name" each give one part and throw.
            var accountParts = user.DomainAccount.Split(new []{'\\'}, 2, StringSplitOptions.RemoveEmptyEntries);
            if (accountParts.Length != 2)
            {
                throw new ArgumentException($"Domain account {user.DomainAccount} of user {user.Email} is invalid");
            }
            _hubPublishingService.ChangePublishedReportOwner(hub, sharedContent, accountParts[0], accountParts[1]);

            // This will update the share content other metadata
            UpdateSharedContentMetadata(hub, sharedContent, daysToKeep, reportsToKeep);
        }

        public void UpdateSharedContentMetadata(PublishReportTask updatedTask)
        {
            var session = GetSession();
            var hubs = session.QueryOver<Hub>().List();
            // With no hub, nothing is updated.
            if (hubs.IsEmpty()) return;

            // Since the application will just have one hub, we can assume that's the only one in the list
            var hub = new Hub()
            {
                Address = hubs.First().Address
            };

            // These values are computed on the calling thread before the background task starts.
            var taskId = updatedTask.Id.ToString("N");
            var webDestination = updatedTask.GetWebDestination();
            var daysToKeep = webDestination.KeepPreviousNDays ?? 1;
            var reportsToKeep = webDestination.KeepPreviousNReports ?? 1;

            // Not awaited, so this method returns before any update is done. Only failures for
            // individual contents are caught and logged. An exception from GetPublishedReports is
            // not caught inside the task.
            System.Threading.Tasks.Task.Run(() => {
                var sharedContents = _hubPublishingService.GetPublishedReports(hub, new Dictionary<string, string>()
                {
                    { HubMetadataKey.TaskId, taskId }
                });

                foreach (var sharedContent in sharedContents)
                {
                    try
                    {
                        UpdateSharedContentMetadata(hub, sharedContent, daysToKeep, reportsToKeep);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Cannot update metadata of shared content {sharedContent.Id.GetValueOrDefault()} for task {taskId}. " + 
                            "Cleanup of published reports may not respect current settings", ex);
                    }
                }
            });
        }

        public void UpdateSharedContentMetadata(Hub hub, HubApiContent sharedContent, int? daysToKeep, int? reportsToKeep)
        {
            var metaData = _hubPublishingService.ConvertMetadataArrayToDictionary(sharedContent.MetaData);

            int? existingDaysToKeep = null;
            try
            {
                // Parses "P7D" into a seven-day TimeSpan and takes 7. A missing key or a bad
                // format logs a warning and leaves the value null.
                var daysToKeepTimeSpan = _hubPublishingService.Iso8601ToTimeSpan(metaData[HubMetadataKey.DaysToKeep]);
                existingDaysToKeep = Convert.ToInt32(daysToKeepTimeSpan.Days);
            }
            catch
            {
                Log.WarnFormat("Getting invalid days to keep format value from hub for shared content {0}: {1}", sharedContent.Id, metaData.TryGetValue(HubMetadataKey.DaysToKeep, out var invalidDaysToKeep) ? invalidDaysToKeep : null);
            }

            int? existingReportsToKeep = null;
            try
            {
                // A missing or non-numeric value logs a warning and leaves this null.
                existingReportsToKeep = int.Parse(metaData[HubMetadataKey.ReportsToKeep]);
            }
            catch
            {
                Log.WarnFormat("Getting invalid reports to keep value from hub for shared content {0}: {1}", sharedContent.Id, metaData.TryGetValue(HubMetadataKey.ReportsToKeep, out var invalidReportsToKeep) ? invalidReportsToKeep : null);
            }

            // Unlike the two reads above, this indexer lookup is not inside a try, so a missing
            // NextExpiryTimestamp throws.
            var existingNextExpiry = _hubPublishingService.Iso8601ToUtcDateTime(metaData[HubMetadataKey.NextExpiryTimestamp]);

            // We got changes in the website publish task, we will update the shared content meta data 
            if (existingDaysToKeep != daysToKeep || existingReportsToKeep != reportsToKeep)
            {
                metaData[HubMetadataKey.DaysToKeep] = $"P{daysToKeep.Value}D";
                metaData[HubMetadataKey.ReportsToKeep] = reportsToKeep.Value.ToString();

                // Calculate the next expiry by removing old days from previously set expiry date and adding new value
                var newNextExpiry =
                    existingNextExpiry.Value.Subtract(new TimeSpan(existingDaysToKeep ?? 1, 0, 0, 0)).Add(new TimeSpan(daysToKeep ?? 1, 0, 0, 0));
                // Shifts the stored expiry by the change in days, e.g. old 3 and new 7 give stored
                // expiry plus 4 days. An unreadable old value counts as 1.
                metaData[HubMetadataKey.NextExpiryTimestamp] = newNextExpiry.ToString("yyyyMMddTHHmmssZ");

                // The metadata is converted back to the array form and sent to the hub only when a
                // value changed.
                sharedContent.MetaData = _hubPublishingService.ConvertMetadataToArray(metaData);
                _hubPublishingService.UpdatePublishedReport(hub, sharedContent);
            }
        }
    }
}
