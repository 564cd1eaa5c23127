/*
 * Sends generated report output, or the failure to generate it, to each destination in a request:
 * news stand entries, on-demand requests, disk folders, e-mail and hub. A mail is assembled across
 * several calls in a cached MailFragmentsBucket keyed by mail id. Each call adds the template or
 * one report fragment. When the bucket reports ready, the message is built and sent asynchronously
 * and the bucket is deleted from the cache; otherwise the updated bucket is put back. Work runs
 * inside a ReadCommitted session callback under the task identity. Errors from folder, hub and
 * mail sending are collected as actions that record them on the task execution once the callback
 * has returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FluentNHibernate.Utils;
using MimeKit;
using NHibernate.Criterion;
using NHibernate.Linq;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Security;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class ReportPublishingService : IReportPublishingService
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IDbCache<MailFragmentsBucket> _mailFragmentsCache;
        private readonly IOnDemandService _onDemandService;
        private readonly IPublishedReportService _publishedReportService;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(ReportPublishingService));
        private readonly IHubService _hubService;
        private readonly ITaskExecutionProgressService _progressService;
        private readonly ISessionManager _sessionManager;
        private readonly IUserService _userService;
        private readonly IMailService _mailService;
        private readonly IMailBuilderService _mailBuilderService;
        /// <summary>
        /// Matches leftover tokens such as %%UserName%% in a path. CopyToFolder uses it to refuse
        /// writing to a path whose variables were never substituted.
        /// </summary>
        private readonly Regex _pathVariableRegex = new Regex("%%(\\w+)%%", RegexOptions.IgnoreCase);

        /// <summary>
        /// Only five of the dependencies are null-checked. The session manager, cache, hub,
        /// progress and authentication services are stored unchecked, so a null one fails only when
        /// it is first used.
        /// </summary>
        public ReportPublishingService(ISessionManager sessionManager, IPublishedReportService publishedReportService, 
                                        IDbCache<MailFragmentsBucket> mailFragmentsCache, IOnDemandService onDemandService, 
                                        IUserService userService, IHubService hubService, ITaskExecutionProgressService progressService,
                                        IAuthenticationService authenticationService, IMailService mailService,IMailBuilderService mailBuilderService)
        {
            if (publishedReportService == null) throw new ArgumentNullException(nameof(publishedReportService));
            if (onDemandService == null) throw new ArgumentNullException(nameof(onDemandService));
            if (userService == null) throw new ArgumentNullException(nameof(userService));
            if (mailService == null) throw new ArgumentNullException(nameof(mailService));
            if (mailBuilderService == null) throw new ArgumentNullException(nameof(mailBuilderService));

            _sessionManager = sessionManager;
            _publishedReportService = publishedReportService;
            _onDemandService = onDemandService;
            _mailFragmentsCache = mailFragmentsCache;
            _userService = userService;
            _hubService = hubService;
            _progressService = progressService;
            _authenticationService = authenticationService;
            _mailService = mailService;
            _mailBuilderService = mailBuilderService;
        }

        

        /// <summary>
        /// Returns the first SmtpConfiguration row, or null when none is stored. The value is
        /// handed unchanged to the mail builder and the mail service.
        /// </summary>
        private SmtpConfiguration GetSmtpConfiguration(NHibernate.ISession session)
        {
            var smtpConfiguration = session.Query<SmtpConfiguration>().FirstOrDefault();
            return smtpConfiguration;
        }

        /// <summary>
        /// Stores the template part of a mail. The template and the report fragments can arrive in
        /// any order, and whichever call completes the bucket is the one that sends it. The session
        /// is used only to read the SMTP configuration.
        /// </summary>
        public void OnMailTemplate(Model.MailTemplateFragment mailTemplate, Guid mailId, Guid executionId, NHibernate.ISession session)
        {
            // A cache miss means no fragment for this mail id has arrived yet, so a new empty
            // bucket with that id is started.
            var mailFragmentsBucket = _mailFragmentsCache.Get(mailId);
            if (mailFragmentsBucket == null)
            {
                mailFragmentsBucket = new MailFragmentsBucket(mailId);
            }

            mailFragmentsBucket.TemplateFragment = mailTemplate;

            // A ready bucket is sent and then deleted, so a later call with the same id starts
            // fresh. A bucket that is not ready is put back so the template survives until the
            // report calls arrive.
            if (mailFragmentsBucket.IsReady)
            {
                var errMsg = $"Failed to send e-mail for bucket {mailFragmentsBucket.MailId} to {mailFragmentsBucket.TemplateFragment.To}";
                // The error text is captured now because the handler runs later, in the send
                // continuation, and only if the send fails.
                SendEmailMessage(mailFragmentsBucket, session, e => PostCommitHandleException(e, executionId, errMsg));
                _mailFragmentsCache.Delete(mailFragmentsBucket.CacheKey);
            }
            else
            {
                _mailFragmentsCache.Put(mailFragmentsBucket);
            }
        }

        /// <summary>
        /// Records a generation failure on every destination type that can show one. The exception
        /// message becomes the error text, or "Unspecified error" when no exception was supplied.
        /// </summary>
        public void PublishFailure(ReportFailureRequest msg)
        {
            string errorMsg;
            if (msg.GenerationException != null)
            {
                errorMsg = msg.GenerationException.Message;
            }
            else
            {
                errorMsg = "Unspecified error";
            }

            // Actions queued here run only after WithSession returns, so errors are written to the
            // execution progress outside the session work.
            var postCommitActions = new List<System.Action>();

            _sessionManager.WithSession(session =>
            {
                // The services called below run under the task identity. The identity is reset to
                // null at the end of the callback.
                _authenticationService.SetCurrentUser(JaldaRexTaskIdentity.User);
                // The report is loaded once and shared by the news stand entries and the mail
                // error fragments.
                var report = session.Get<Report>(msg.ReportId);
                foreach (var destination in msg.ReportDestinations.OfType<NewsStandDestination>())
                {
                    var user = _userService.Get(msg.UserId);
                    // Each news stand destination gets its own PublishedReport with status
                    // Enqueued. CreateReportPreviewFailure receives it together with the error
                    // text.
                    var pubRep = new PublishedReport
                                    {
                                        Created = DateTime.UtcNow,
                                        Title = msg.ReportTitle,
                                        Description = msg.ReportDescription ?? "",
                                        OutputFormat = msg.OutputFormat,
                                        AdvancedSettings = msg.ReportAdvancedSettings,
                                        Status = "Enqueued",
                                        User = user,
                                        TaskId = msg.TaskId,
                                        Report = report,
                                        Read = false,
                                        Hidden = false,
                                        IsSubscription = msg.IsSubscription
                                    }; 
                    _publishedReportService.CreateReportPreviewFailure(pubRep, errorMsg);
                }
                foreach (var destination in msg.ReportDestinations.OfType<OnDemandDestination>())
                {
                    _onDemandService.PublishRequestFailure(destination.OnDemandRequestId, errorMsg);
                }
                foreach (var folderDestination in msg.ReportDestinations.OfType<FolderPublishingDestination>())
                {
                }
                // The failure is stored as an error fragment at the destination's OrderIndex only
                // if that slot is still empty, so a repeated message does not overwrite an earlier
                // result. AttachToEmail is the inverse of the destination's Ignore flag.
                foreach (var mailDestination in msg.ReportDestinations.OfType<MailPublishingDestination>())
                {
                    var bucket = _mailFragmentsCache.Get(mailDestination.MailId);
                    if (bucket == null)
                    {
                        bucket = new MailFragmentsBucket(mailDestination.MailId);
                    }

                    if (!bucket.IsFragmentHandled(mailDestination.OrderIndex))
                    {
                        bucket.SetError(mailDestination.OrderIndex, new Model.ReportFragment { ReportId = msg.ReportId, ReportName = report.Title, OutputFormat = msg.OutputFormat, AttachToEmail = !mailDestination.Ignore, ReportAdvancedSettings = msg.ReportAdvancedSettings });
                    }

                    // This failure may be the last missing fragment; if so the mail goes out now,
                    // and otherwise the bucket is put back in the cache.
                    if (bucket.IsReady)
                    {
                        var errMsg = $"Failed to send e-mail for bucket {bucket.MailId} to {bucket.TemplateFragment.To}";
                        SendEmailMessage(bucket, session, e => PostCommitHandleException(e, msg.ExecutionId, errMsg));
                        _mailFragmentsCache.Delete(bucket.CacheKey);
                    }
                    else
                    {
                        _mailFragmentsCache.Put(bucket);
                    }
                }
                foreach (var hubDestination in msg.ReportDestinations.OfType<HubPublishingDestination>())
                {
                    // A failing hub is caught so it neither stops the remaining destinations nor
                    // escapes the session callback. It is logged as a warning and queued for the
                    // execution log.
                    try
                    {
                        _hubService.PublishRequestFailure(hubDestination.HubId, msg, errorMsg);
                    }
                    catch (Exception exc)
                    {
                        // should not break
                        var errMsg = "Cannot publish failure to Sense Hub";
                        _log.Warn(exc.GetErrorMessage(errMsg));
                        postCommitActions.Add(() => PostCommitHandleException(exc, msg.ExecutionId, errMsg));
                    }
                }
                // Authentication cleanup
                _authenticationService.SetCurrentUser(null);
            }, IsolationLevel.ReadCommitted);

            // Runs the queued error reports, in the order they were added.
            postCommitActions.ForEach(a => a());
        }

        /// <summary>
        /// Called in situation when failure message is sent because of JaldaRex rule semantic - conditional distribution resulting in distribution being ignored.
        /// mail messages may has to be built immediately because they dont have to wait for failed update of multientity report
        /// </summary>
        [SuppressMessage("Critical Code Smell", "S1541:Methods and properties should not be too complex", Justification = "Legacy code - dont touch")]
        public void PublishIgnoreDestination(ReportFailureRequest msg)
        {
            // Only mail destinations are processed here, and any other destination types in the
            // request are left untouched. Marking a slot as condition-false can complete a bucket,
            // so the mail may be sent in this call.
            string errorMsg;
            if (msg.GenerationException != null)
            {
                errorMsg = msg.GenerationException.Message;
            }
            else
            {
                errorMsg = "Unspecified error";
            }

            _sessionManager.WithSession(session =>
            {
                // Authentication override
                _authenticationService.SetCurrentUser(JaldaRexTaskIdentity.User);

                foreach (var destination in msg.ReportDestinations.OfType<MailPublishingDestination>())
                {
                    var bucket = _mailFragmentsCache.Get(destination.MailId);

                    if (bucket == null)
                    {
                        bucket = new MailFragmentsBucket(destination.MailId);
                    }

                    if (!bucket.IsFragmentHandled(destination.OrderIndex))
                    {
                        // SetConditionFalse fills the slot with the error text instead of report
                        // data. As with errors, a slot that is already handled keeps its earlier
                        // content.
                        bucket.SetConditionFalse(destination.OrderIndex, errorMsg);
                    }

                    if (bucket.IsReady)
                    {
                        var errMsg = $"Failed to send e-mail for bucket {bucket.MailId} to {bucket.TemplateFragment.To}";
                        SendEmailMessage(bucket, session, e => PostCommitHandleException(e, msg.ExecutionId, errMsg));
                        _mailFragmentsCache.Delete(bucket.CacheKey);
                    }
                    else
                    {
                        _mailFragmentsCache.Put(bucket);
                    }
                }
                // Authentication cleanup
                _authenticationService.SetCurrentUser(null);
            }, IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Builds the stream one destination should consume. For ZIP output, ZipUtils returns a new
        /// stream whose entry names have user variables replaced and are trimmed. For any other
        /// extension the shared original is rewound and returned as is. Callers compare the result
        /// with the original by reference and dispose only a new copy, which keeps the shared
        /// stream open for later destinations.
        /// </summary>
        private static MemoryStream RenameEntriesInZipStream(MemoryStream originalZipStream, ReportFileExtensionId fileExtension, User user)
        {
            if (fileExtension == ReportFileExtensionId.ZIP)
            {
                return ZipUtils.RenameZipEntries(originalZipStream, s => s.ReplaceUserRelatedVariableNamesWithValues(user).Trim());
            }
            // Rewinding lets each consumer read from the start, even after an earlier destination
            // read the stream to the end.
            originalZipStream.Seek(0, SeekOrigin.Begin);
            return originalZipStream;
        }

        /// <summary>
        /// Delivers successful output to every destination in the request. File naming and size
        /// checks are done once up front, then each destination type is handled in a fixed order:
        /// news stand, on-demand, folder, mail and hub.
        /// </summary>
        public void PublishSuccess(DestinationPublishingRequest msg)
        {
            try
            {
                var postCommitActions = new List<System.Action>();
                _sessionManager.WithSession(session =>
                    {
                        _authenticationService.SetCurrentUser(JaldaRexTaskIdentity.User);
                        // A null payload becomes an empty array, because the MemoryStream
                        // constructor throws ArgumentNullException on null.
                        if (msg.FileContent == null)
                        {
                            msg.FileContent = new byte[0];
                        }

                        // A single stream holds the content for all destinations and is disposed
                        // at the end of the callback.
                        var binaryContent = new MemoryStream(msg.FileContent);
                        var user = _userService.Get(msg.UserId);
                        var report = session.Get<Report>(msg.ReportId);
                        // User variables are substituted first, then every character that is
                        // invalid in a file name is replaced by an underscore. For example,
                        // "Sales: Q1/2" becomes "Sales_ Q1_2".
                        msg.ResolvedFileName = msg.ResolvedFileName.ReplaceUserRelatedVariableNamesWithValues(user).Trim();
                        foreach (var invalidChar in Path.GetInvalidFileNameChars())
                        {
                            // in theory no invalid characters remains, but if they does, replace it with an underscore to not return error NP2-307
                            msg.ResolvedFileName = msg.ResolvedFileName.Replace(invalidChar, '_');
                        }

                        // This is thrown before any destination is handled, so nothing is
                        // published in this call. The outer handler logs it as a warning and
                        // rethrows it, and the queued actions are not run.
                        if (msg.ResolvedFileName.Length > 255)
                        {
                            // we have "path too long" exception if file name is longer than 255 characters NP2-307
                            throw new PathTooLongException();
                        }

                        foreach (var newsStandDestination in msg.Destinations.OfType<NewsStandDestination>())
                        {
                            // For cycle output the lower-cased output format is appended as an
                            // extra suffix; otherwise the resolved name is used unchanged.
                            var nameWithExtension = msg.IsCycle
                                ? msg.ResolvedFileName + "." + msg.OutputFormat.ToLowerInvariantString()
                                : msg.ResolvedFileName;
                            var publishedReport = new PublishedReport
                                    {
                                        Created = DateTime.UtcNow,
                                        Title = msg.ReportTitle,
                                        Description = msg.ReportDescription ?? "",
                                        OutputFormat = msg.OutputFormat,
                                        Status = "Enqueued",
                                        User = user,
                                        TaskId = msg.TaskId,
                                        Report = report,
                                        Read = false,
                                        Hidden = false,
                                        IsSubscription = msg.IsSubscription,
                                        AdvancedSettings = msg.ReportAdvancedSettings
                                    };

                            var contentToBeSaved = RenameEntriesInZipStream(binaryContent, msg.FileExtension, user);
                            _publishedReportService.CreateReportPreviewSuccess(publishedReport, contentToBeSaved, nameWithExtension, msg.FileExtension);
                            // Only a renamed ZIP copy is disposed; the shared stream stays open
                            // for the destinations that follow.
                            if (contentToBeSaved != binaryContent)
                            {
                                contentToBeSaved.Dispose();
                            }
                        }
                        foreach (var onDemandDestination in msg.Destinations.OfType<OnDemandDestination>())
                        {
                            // The stream is rewound explicitly because the previous destination
                            // type may have left it at its end.
                            binaryContent.Seek(0, SeekOrigin.Begin);
                            var contentToBeSaved = RenameEntriesInZipStream(binaryContent, msg.FileExtension, user);

                            _onDemandService.PublishReport(onDemandDestination.OnDemandRequestId, contentToBeSaved, msg.ResolvedFileName, msg.FileExtension);
                            if (contentToBeSaved != binaryContent)
                            {
                                contentToBeSaved.Dispose();
                            }
                        }
                        foreach (var folderDestination in msg.Destinations.OfType<FolderPublishingDestination>())
                        {
                            // ResolvedFolderPath can contains %%ReportName%% that has to be replaced with report name, but is not substituted as a standard variable
                            var folderPaths = folderDestination.ResolvedFolderPath.ReplaceUserRelatedVariableNamesWithValues(user)
                                .Replace(SystemTags.ReportNameVar, msg.ReportTitle);

                            // Garvovex view variables are substituted after the user variables and
                            // the report name.
                            folderPaths = folderPaths.ReplaceIxroRaVariablesInPath(msg.ResolvedVariableValues);

                            var contentToBeSaved = RenameEntriesInZipStream(binaryContent, msg.FileExtension, user);
                            try
                            {
                                // Cycle output is a ZIP that is unpacked into the folder. Any
                                // other output is written as a single file named
                                // resolved-name.extension.
                                if (msg.IsCycle)
                                {
                                    contentToBeSaved.ExtractZipToDirectory(folderPaths);
                                }
                                else
                                {
                                    var filePath = Path.Combine(folderPaths, $"{msg.ResolvedFileName}.{msg.FileExtension.ToLowerInvariantString()}");
                                    // The limit is checked against the full file path before
                                    // anything is written, and the PathTooLongException is caught
                                    // just below.
                                    const int maxPathLength = 248;
                                    if (filePath.Length > maxPathLength)
                                    {
                                        throw new PathTooLongException();
                                    }
                                    CopyToFolder(filePath, contentToBeSaved.ToArray());
                                }
                            }
                            catch (PathTooLongException ptle)
                            {
                                // Windows limitation NP2-307
                                var errMsg = $"Path with value {msg.ResolvedFileName} is exceeding windows limitations, the fully qualified file name must be less than 260 characters";
                                _log.Error(ptle.GetErrorMessage(errMsg));
                                postCommitActions.Add(() => PostCommitHandleException(ptle, msg.ExecutionId, $"WARN: {errMsg}"));
                            }
                            catch (ArgumentException ae)
                            {
                                // If the path contains one of these invalid characters : < > : " / \ | ? * NP2-307
                                var errMsg = $"Path with value {folderPaths} contains one of this invalid characters : < > : \" / \\ | ? *";
                                _log.Error(ae.GetErrorMessage(errMsg));
                                postCommitActions.Add(() => PostCommitHandleException(ae, msg.ExecutionId, $"WARN: {errMsg}"));
                            }
                            catch (Exception ex)
                            {
                                var errMsg = $"Impossible to save report in folder \"{folderPaths}\"";
                                _log.Error(ex.GetErrorMessage(errMsg));
                                postCommitActions.Add(() => PostCommitHandleException(ex, msg.ExecutionId, $"WARN: {errMsg}"));
                            }

                            if (contentToBeSaved != binaryContent)
                            {
                                contentToBeSaved.Dispose();
                            }
                        }
                        foreach (var mailDestination in msg.Destinations.OfType<MailPublishingDestination>())
                        {
                            // Mail fragments follow the same bucket pattern as the failure
                            // methods, with real report data in place of an error.
                            var bucket = _mailFragmentsCache.Get(mailDestination.MailId);
                            if (bucket == null)
                            {
                                bucket = new MailFragmentsBucket(mailDestination.MailId);
                            }

                            if (!bucket.IsFragmentHandled(mailDestination.OrderIndex))
                            {
                                var contentToBeSaved = RenameEntriesInZipStream(binaryContent, msg.FileExtension, user);
                                // With resolved name N, output format F and extension E, a cycle
                                // attachment is named N.f.e and any other attachment is named N.e,
                                // using the lower-cased values.
                                var attachmentName = msg.IsCycle
                                    ? msg.ResolvedFileName + "." + msg.OutputFormat.ToLowerInvariantString() + "." + msg.FileExtension.ToLowerInvariantString()
                                    : msg.ResolvedFileName + "." + msg.FileExtension.ToLowerInvariantString();
                                bucket.SetFragment(mailDestination.OrderIndex, new Model.ReportFragment
                                {
                                    Data = contentToBeSaved.ToArray(),
                                    AttachmentName = attachmentName,
                                    ReportId = msg.ReportId,
                                    ReportName = report.Title,
                                    Extension = msg.FileExtension,
                                    OutputFormat = msg.OutputFormat,
                                    IsCycle = msg.IsCycle,
                                    AttachToEmail = !mailDestination.Ignore,
                                    ReportAdvancedSettings = msg.ReportAdvancedSettings
                                });
                                if (contentToBeSaved != binaryContent)
                                {
                                    contentToBeSaved.Dispose();
                                }
                            }

                            // A bucket completed by this fragment is sent and deleted; otherwise
                            // it is put back in the cache for the parts still missing.
                            if (bucket.IsReady)
                            {
                                var errMsg = $"Failed to send e-mail for bucket {bucket.MailId} to {bucket.TemplateFragment.To}";
                                SendEmailMessage(bucket, session, e => PostCommitHandleException(e, msg.ExecutionId, errMsg));
                                _mailFragmentsCache.Delete(bucket.CacheKey);
                            }
                            else
                            {
                                _mailFragmentsCache.Put(bucket);
                            }
                        }
                        foreach (var hubDestination in msg.Destinations.OfType<HubPublishingDestination>())
                        {
                            try
                            {
                                // ResolvedFileName and FileContent on the message are changed
                                // temporarily for the hub call. The name is saved here so it can
                                // be restored afterwards.
                                var nonFilteredName = msg.ResolvedFileName;
                                msg.ResolvedFileName = msg.IsCycle ? msg.ResolvedFileName + "." + msg.OutputFormat.ToLowerInvariantString() : msg.ResolvedFileName;

                                // the content published to the hub is taken from a renamed copy of the original stream
                                var contentToBePublished = RenameEntriesInZipStream(binaryContent, msg.FileExtension, user);
                                // FileContent is replaced with the renamed bytes and is left that
                                // way after the call.
                                msg.FileContent = contentToBePublished.ToArray();
                                _hubService.PublishRequestSuccess(hubDestination.HubId, msg.TaskId, msg.ReportId, msg.UserId,
                                    msg.PublishReportTaskReportId, msg.ResolvedFileName, msg.OutputFormat, msg.FileExtension, msg.FileContent);

                                if (contentToBePublished != binaryContent)
                                {
                                    contentToBePublished.Dispose();
                                }
                                // Restoring the name makes the next hub destination append the
                                // suffix to the original name rather than to an already suffixed
                                // one.
                                msg.ResolvedFileName = nonFilteredName;
                            }
                            catch (Exception exc)
                            {
                                // should not break
                                var errMsg = "Cannot publish to Sense Hub";
                                // Hub errors are logged at error level and queued. They are not
                                // rethrown, so the session work completes.
                                _log.Error(exc.GetErrorMessage(errMsg));
                                postCommitActions.Add(() => PostCommitHandleException(exc, msg.ExecutionId, errMsg));
                            }
                        }

                        // Authentication cleanup
                        _authenticationService.SetCurrentUser(null);
                        // The shared stream is disposed only when the callback reaches its end
                        // without an exception.
                        binaryContent.Dispose();
                    }, IsolationLevel.ReadCommitted);

                // Queued destination errors are recorded only after the session callback has
                // returned.
                postCommitActions.ForEach(a => a());
            }
            catch (PathTooLongException ptle)
            {
                // Windows limitation NP2-307
                _log.Warn(ptle.GetErrorMessage($"Path with value {msg.ResolvedFileName} is exceeding windows limitations, the fully qualified file name must be less than 260 characters"));
                // The outer handlers only log and then rethrow, so the caller still sees the
                // failure.
                throw;
            }
            catch (Exception ex)
            {
                _log.Error(ex.GetErrorMessage("Unexpected error in ReportPublishingService"));
                throw;
            }
        }

        /// <summary>
        /// Writes an error entry to the execution log and calls AddFailurePercentage with 0 and
        /// 0.0002 and a new exception carrying the message. Any failure while doing so is only
        /// logged as a warning, so nothing escapes from a queued action or a send continuation.
        /// </summary>
        private void PostCommitHandleException(Exception ex, Guid executionId, string errMsg)
        {
            try
            {
                _progressService.OnExecutionLog(executionId, TaskExecutionLogLevel.Error,
                    ex.GetErrorMessage(errMsg, false));
                _progressService.AddFailurePercentage(executionId, 0f, new Exception(errMsg), 0.0002f);
            }
            catch (Exception e)
            {
                _log.Warn(e.GetErrorMessage());
            }
        }

        /// <summary>
        /// Builds the message from the bucket and the SMTP configuration, then starts an
        /// asynchronous send and returns without waiting for it. Callers therefore delete the
        /// bucket whatever the outcome of the send.
        /// </summary>
        private void SendEmailMessage(MailFragmentsBucket bucket, NHibernate.ISession session, Action<Exception> exceptionHandler)
        {
            try
            {
                var smtpConfiguration = GetSmtpConfiguration(session);
                var email = _mailBuilderService.BuildEmailMessage(bucket, smtpConfiguration);
                if (email == null)
                {
                    // A null message is turned into an exception. The catch below only logs it,
                    // and the exception handler is not called in this case.
                    throw new Exception("Cannot build email message");
                }
                _log.DebugFormat("Sending mail for bucket {0} to {1}", bucket.MailId, bucket.TemplateFragment.To);
                _mailService.SendEmailAsync(email, smtpConfiguration)
                    .ContinueWith(t =>
                    {
                        // A faulted task passes its AggregateException to the handler, and a
                        // non-null result is treated as the send error.
                        if (t.IsFaulted)
                        {
                            exceptionHandler(t.Exception);
                            return;
                        }
                        if (t.Result != null)
                        {
                            exceptionHandler(t.Result);
                            return;
                        }

                        _log.InfoFormat("The e-mail for bucket {0} has been sent to {1}", bucket.MailId, bucket.TemplateFragment.To);
                    });
            }
            catch (Exception ex)
            {
                // Build or start-up failures are only logged here; they do not reach the caller or
                // the execution log.
                _log.Error(ex.GetErrorMessage($"Failed to send e-mail for bucket {bucket.MailId} to {bucket.TemplateFragment.To}"));
            }
        }

        /// <summary>
        /// Refuses paths that still contain %%name%% tokens, creates the target directory if it is
        /// missing, then writes the bytes, replacing any existing file. Every exception is rethrown
        /// to the folder loop, which records it.
        /// </summary>
        private void CopyToFolder(string filePath, byte[] binaryContent)
        {
            // Avoiding to write reports to unresolved paths
            if (_pathVariableRegex.IsMatch(filePath))
            {
                _log.ErrorFormat("Report should be published to path '{0}' that contains unresolved variables", filePath);
                throw new Exception("Folder path contains unresolved variables");
            }

            // dir is initialised before the try so the catch messages can include it even when
            // GetDirectoryName itself throws.
            var dir = "";
            try
            {
                dir = Path.GetDirectoryName(filePath);
                // If the directory already exists, this method does not create a new directory.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                    _log.InfoFormat("Create {0} folder", dir);

                }
            }
            catch (PathTooLongException ptle)
            {
                // Windows limitation NP2-307
                _log.Warn(ptle.GetErrorMessage($"File name with value {dir} is exceeding windows limitations, the fully qualified file name must be less than 260 characters, and the directory name must be less than 248."));
                throw;
            }
            catch (Exception ex)
            {
                _log.Error(ex.GetErrorMessage($"Error while creating {dir} folder."));
                throw;
            }

            System.IO.File.WriteAllBytes(filePath, binaryContent);
        }
    }
}
