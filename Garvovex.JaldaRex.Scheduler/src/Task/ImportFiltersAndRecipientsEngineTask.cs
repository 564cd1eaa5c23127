/*
 * Runs an engine-side import of filters and recipients from a spreadsheet named by a stored
 * ImportFiltersAndRecipientsTask. RunInternal loads the task by Config.TaskId, checks the file's
 * extension and content, and converts the whole stream into an ImportFiltersAndRecipientsData
 * object. Only then does it hand that data to an import service built by the factory from the
 * injected services. Results go to the server log and to the execution log through SendLog. A
 * parse failure or an unsuccessful import ends in an exception, so the execution fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Autofac.Features.OwnedInstances;
using FluentNHibernate.Utils;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Security;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Scheduler.Task
{
    [AllowedExecutionLocations(TaskLocation.Engine)]
    // ReSharper disable once UnusedMember.Global
    public class ImportFiltersAndRecipientsEngineTask : BaseEngineTask<TaskIdConfig>
    {
        static readonly NPLog Log = NPLogManager.GetLogger(typeof(ImportFiltersAndRecipientsEngineTask));
        private readonly FiltersAndRecipientsImportService.Factory _importServiceFactory;
        private readonly ISessionManager _sessionManager;
        private readonly IFilterAndRecipientConverter _filterAndRecipientConverter;
        private readonly IFilterService _filterService;
        private readonly IUserService _userService;
        private readonly ILicenseService _licenseService;
        private readonly ISettingsService _settingsService;
        private readonly IFileChecker _fileChecker;

        public ImportFiltersAndRecipientsEngineTask(
            ISessionManager sessionManager, 
            IFilterService filterService,
            IUserService userService,
            ILicenseService licenseService,
            ISettingsService settingsService,
            IFileChecker fileChecker,
            FiltersAndRecipientsImportService.Factory importServiceFactory,
            IFilterAndRecipientConverter filterAndRecipientConverter,
            IAuthenticationService authenticationService)
        {
            _filterService = filterService;
            _userService = userService;
            _licenseService = licenseService;
            _settingsService = settingsService;
            _fileChecker = fileChecker;
            _importServiceFactory = importServiceFactory;
            _sessionManager = sessionManager;
            _filterAndRecipientConverter = filterAndRecipientConverter;

            // Sets the task identity as the current user during construction, before RunInternal
            // makes any service call.
            authenticationService.SetCurrentUser(JaldaRexTaskIdentity.User);
        }

        /// <summary>
        /// Joins all lines into one newline-separated message, so the execution log gets a single
        /// entry for the given level; an empty list sends nothing at all.
        /// </summary>
        private void SendLogLines(TaskExecutionLogLevel logLevel, List<string> logs)
        {
            StringBuilder sb = new StringBuilder();
            if (logs.Count > 0)
            {
                logs.ForEach(l => sb.AppendLine(l));
                SendLog(logLevel, sb.ToString());
            }
        }

        public override ExecutionComputationStatus RunInternal()
        {
            // A stateless session is enough because the task is only read here; the loaded entity
            // is used afterwards, outside the session, by the import service.
            ImportFiltersAndRecipientsTask task = _sessionManager.WithStatelessSession(session => session.Get<ImportFiltersAndRecipientsTask>(Config.TaskId));

            var startMessage = $"Importing filters and recipients for file with path {task.ImportFilePath}";

            var loggingContext = new NPLoggingContext
            {
                TaskId = Config.TaskId,
                ExecutionId = ExecutionId
            };

            Log.Info(startMessage, loggingContext);

            SendLog(TaskExecutionLogLevel.Info, startMessage);

            // Started before parsing, so the elapsed time logged in the finally block covers both
            // conversion and import; if parsing throws, that finally is never reached and no time
            // is logged.
            var timer = Stopwatch.StartNew();
            ImportFiltersAndRecipientsData data;


            try
            {
                // Strips every U+202A character, an invisible Unicode left-to-right embedding
                // mark, from the stored path before the extension check and the file open use it.
                var fileName = task.ImportFilePath.Replace("\u202A", string.Empty);

                // Only .xls and .xlsx are accepted; any other extension fails before the file is
                // opened.
                if (!Path.GetExtension(fileName).In(".xls", ".xlsx"))
                    throw new Exception($"The extension of file {fileName} is invalid.");

                // FileShare.ReadWrite lets the file be read even while another process has it open
                // for writing; the stream is disposed once conversion ends, so the import below
                // works only on the in-memory data.
                using (var fStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Checks that the file's bytes match the claimed extension before any
                    // conversion is attempted.
                    if (!_fileChecker.CheckContentMatching(fStream, Path.GetExtension(fileName)))
                        throw new Exception($"Content of file {fileName} does not match its extension.");

                    data = _filterAndRecipientConverter.Convert(fStream);
                }

            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Error parsing import data.", ex, loggingContext);
                // Both logs get the message before the exception is rethrown unchanged, so the
                // execution fails with the original cause.
                SendLog(TaskExecutionLogLevel.Error, $"Error parsing import data: {ex.Message}");
                SendLog(TaskExecutionLogLevel.Info, "Please check file path and file structure: all 3 required worksheets must be present in file.");
                throw;
            }

            var service = _importServiceFactory(_filterService, _userService, _licenseService, _settingsService, task, 200, null);

            try
            {
                // Reports 10% progress once parsing has succeeded and before the import itself
                // starts.
                AddCompletionPercentage(10);

                var result = service.ImportData(data, ExecutionId);

                // Errors always reach the server log; info lines are logged and sent only when
                // there are no errors, so an import with errors shows just those errors.
                result.Errors.ForEach(error => Log.Error(error));
                if(result.Errors.Count == 0)
                    result.Infos.ForEach(info => Log.Info(info, loggingContext));

                SendLogLines(TaskExecutionLogLevel.Error, result.Errors);
                if (result.Errors.Count ==  0)
                    SendLogLines(TaskExecutionLogLevel.Info, result.Infos);

                // Success is checked separately from the error list; a failed import throws only
                // after its messages have been logged, which fails the execution.
                if (!result.Success)
                    throw new ApplicationException($"Error importing data for task with id {task.Id}. Check the server logs for details.");
            
            }
            finally
            {
                timer.Stop();
                var timeElapsed = timer.ElapsedMilliseconds;
                Log.DebugFormat("Import of filters and recipients for file with path {0} processed in {1} ms", task.ImportFilePath, timeElapsed, loggingContext);
            }

            return ExecutionComputationStatus.Completed;
        }
    }
}
