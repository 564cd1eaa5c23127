/*
 * Runs a series of diagnostic checks for a connection string and reports each step's outcome as
 * soon as it finishes. The explicit interface method creates a Diagnoser for the call. That
 * Diagnoser checks the license and administrator rights, then branches by connection type into
 * local file checks, single-server checks, or cluster checks that run a server diagnosis on every
 * engine in parallel. Every step goes through TryStep, which turns an exception into a failed
 * outcome, adds it to the shared log under a lock and sends the whole log through the callback. A
 * failed step stops the later steps that depend on it. Network calls are bounded by
 * ExecuteWithTimeout, which turns a cancelled wait into a domain-specific exception.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Engine.Navigator.IxroRa.QV11.ClusterAPI;
using Engine.Navigator.IxroRa.QV11.Exceptions;
using Engine.Navigator.IxroRa.QV11.QMSAPI;
using Engine.Navigator.IxroRa.Settings;
using Garvovex.IxroRa11.ServerAPI;
using Garvovex.Reporting.Engine.Messages.Diagnostics;

namespace Engine.Navigator.IxroRa.QV11
{
    internal class IxroRaConnectionStringDiagnoser : IIxroRaConnectionStringDiagnoser
    {
        /// <summary>
        /// Used only by cluster diagnosis, to build a separate server-type connection string for
        /// each engine address.
        /// </summary>
        private readonly Func<IxroRaConnectionString.LocalAndServerBuilder> _localAndServerBuilderFactory;

        public IxroRaConnectionStringDiagnoser(Func<IxroRaConnectionString.LocalAndServerBuilder> localAndServerBuilderFactory)
        {
            _localAndServerBuilderFactory = localAndServerBuilderFactory;
        }

        #region Timeouting

        /// <summary>
        /// Shared limit for every network probe and server call below, also passed on to the QMS
        /// client and cluster queries.
        /// </summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMilliseconds(5000);

        /// <summary>
        /// The token cancels only the wait, not the task, so on timeout the work keeps running in
        /// the background while the caller gets the exception built by throwTimeoutException.
        /// Exceptions that are not cancellations are passed to e.Rethrow instead of being
        /// translated.
        /// </summary>
        private static void ExecuteWithTimeout(Task task, TimeSpan timeout, Func<Exception, Exception> throwTimeoutException)
        {
            using (var cts = new CancellationTokenSource(timeout))
            {
                try
                {
                    new Action(() => task.Wait(cts.Token)).SimplifyExceptions();
                }
                catch (Exception e)
                {
                    if (e is OperationCanceledException)
                        throw throwTimeoutException(e);
                    e.Rethrow();
                }
            }
        }

        private static void ExecuteWithTimeout(Action code, TimeSpan timeout, Func<Exception, Exception> throwTimeoutException)
        {
            // LongRunning hints that the blocking code should get its own thread rather than
            // occupy a thread-pool worker for up to the timeout.
            ExecuteWithTimeout(Task.Factory.StartNew(code, TaskCreationOptions.LongRunning), timeout, throwTimeoutException);
        }
        
        /// <summary>
        /// On timeout or failure, a continuation is attached so that a value the task produces
        /// later (for example a server object created after the wait gave up) still has TryDispose
        /// called on it once the task finishes.
        /// </summary>
        private static T ExecuteWithTimeout<T>(Task<T> task, TimeSpan timeout, Func<Exception, Exception> throwTimeoutException)
        {
            try
            {
                ExecuteWithTimeout((Task) task, timeout, throwTimeoutException);
            }
            catch
            {
                // Dispose locals created by that function after it has completed.
                task.ContinueWith(t => t.Result.TryDispose());
                throw;
            }

            // Reached only after the wait succeeded, so reading Result does not block.
            return task.Result;
        }

        private static T ExecuteWithTimeout<T>(Func<T> code, TimeSpan timeout, Func<Exception, Exception> throwTimeoutException)
        {
            return ExecuteWithTimeout<T>(Task.Factory.StartNew(code, TaskCreationOptions.LongRunning), timeout, throwTimeoutException);
        }
        
        #endregion
        
        #region Checks

        /// <summary>
        /// Passes immediately for the LocalSystem account. Otherwise the process token must be in
        /// the built-in Administrators group, checked by well-known SID so it works whatever the
        /// group is called locally.
        /// </summary>
        private static void CheckCurrentUserIsAdministratorOrSystem()
        {
            var currentIdentity = WindowsIdentity.GetCurrent();
            if (currentIdentity.IsSystem) return;

            var adminSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            var principal = new WindowsPrincipal(currentIdentity);

            if (principal.IsInRole(adminSid)) return;

            throw ExceptionManager.UserIsNotAdministrator(currentIdentity);
        }

        private static void CheckTcpPortIsOpen(Uri url)
        {
            CheckTcpPortIsOpen(url, DefaultTimeout);
        }

        /// <summary>
        /// The cancellation token bounds how long the connect is waited for. Only cancellation is
        /// translated into the unreachable-machine error here; other exceptions are not caught by
        /// this method.
        /// </summary>
        private static void CheckTcpPortIsOpen(Uri url, TimeSpan timeout)
        {
            using (var client = new TcpClient())
            using (var cts = new CancellationTokenSource(timeout))
            {
                client.SendTimeout = (int) timeout.TotalMilliseconds;
                client.ReceiveTimeout = (int) timeout.TotalMilliseconds;

                try
                {
                    new Action(() => client.ConnectAsync(url.Host, url.Port).Wait(cts.Token)).SimplifyExceptions();
                }
                catch (OperationCanceledException e)
                {
                    throw ExceptionManager.MachineIsNotReachableBeforeTimeoutExpiration(url, timeout, e);
                }
            }
        }

        /// <summary>
        /// The path must parse as an absolute file URI, so C:\docs\a.qvw or \\host\share\a.qvw pass
        /// while a relative path like docs\a.qvw fails with InvalidDocumentPath. When File.Exists
        /// is false, a local path is reported as not found at once, but a UNC path is probed again
        /// so that a logon failure is not reported as a missing file.
        /// </summary>
        public static void CheckLocalFileExists(IxroRaConnectionString connectionString)
        {
            var documentPath = connectionString.GetDocumentPath();
            if (!Uri.TryCreate(documentPath, UriKind.RelativeOrAbsolute, out var documentUri)
             || !documentUri.IsAbsoluteUri
             || !documentUri.IsFile)
                throw ExceptionManager.InvalidDocumentPath(connectionString);

            if (!File.Exists(documentUri.LocalPath))
            {
                if (!documentUri.IsUnc) // Was physical path.
                    throw ExceptionManager.DocumentPathNotFound(connectionString);

                // May be a UNC path refering to a server that can't be reached.
                try
                {
                    File.GetAttributes(documentUri.LocalPath);
                }
                catch (IOException e)
                {
                    if (e.HResult != -2147023570) // Logon failure: the file may exist but not be accessible with these credentials.
                        throw ExceptionManager.DocumentPathNotFound(connectionString, e);
                }
                catch (Exception e)
                {
                    throw ExceptionManager.DocumentPathNotFound(connectionString, e);
                }
            }
        }

        /// <summary>
        /// Existence is checked separately; any failure to open, whatever its cause, is reported as
        /// InvalidOperationOrAccessDenied with the original exception attached.
        /// </summary>
        public static void CheckLocalFileIsReadable(IxroRaConnectionString connectionString)
        {
            try
            {
                // Open for reading only, sharing everything, so that no extra privileges are required.
                using (new FileStream(connectionString.GetDocumentPath(), FileMode.Open, FileAccess.Read, FileShare.Delete | FileShare.Read | FileShare.Write))
                {
                    // Do nothing.
                }
            }
            catch (Exception e)
            {
                throw ExceptionManager.InvalidOperationOrAccessDenied(connectionString, e);
            }
        }

        /// <summary>
        /// A failure to obtain the server URL is reported as an invalid document path. The server
        /// object is built under the timeout. On success the caller owns it and must dispose it; on
        /// timeout the late object is handed to TryDispose by ExecuteWithTimeout.
        /// </summary>
        public static IxroRaServer CheckIxroRaServerIsReachable(IxroRaConnectionString connectionString)
        {
            Uri serverUrl;
            try
            {
                serverUrl = connectionString.GetServerUrl();
            }
            catch (Exception e)
            {
                throw ExceptionManager.InvalidDocumentPath(connectionString, e);
            }

            return ExecuteWithTimeout(() => new IxroRaServer(serverUrl), DefaultTimeout,
                                      e => ExceptionManager.MachineIsNotReachableBeforeTimeoutExpiration(serverUrl, DefaultTimeout, e));
        }

        /// <summary>
        /// An empty or whitespace identity falls back to the Windows account running the process,
        /// so the server checks then test that account.
        /// </summary>
        private static string GetConnectionStringIdentity(IxroRaConnectionString connectionString)
        {
            return (string.IsNullOrWhiteSpace(connectionString.Identity) ? WindowsIdentity.GetCurrent().Name : connectionString.Identity);
        }

        /// <summary>
        /// Ping and GetTicket share one timeout window, so both together must finish within
        /// DefaultTimeout. The ticket request uses the resolved identity and the optional groups
        /// from the connection string.
        /// </summary>
        public static void CheckCurrentUserHasAccessToIxroRaServerApi(IxroRaConnectionString connectionString, IxroRaServer qvsServer)
        {
            var identity = GetConnectionStringIdentity(connectionString);
            ExecuteWithTimeout(() =>
            {
                qvsServer.Ping();
                qvsServer.GetTicket(identity, connectionString.OptionalIdentityGroups);
            }, DefaultTimeout, e => ExceptionManager.ServerDidNotAnswerBeforeTimeoutExpiration(qvsServer.ServerUrl, DefaultTimeout, e));
        }
        
        /// <summary>
        /// An empty list cannot be told apart from a license problem, so both cases give the same
        /// error.
        /// </summary>
        public static void CheckIxroRaHasLicenseAndDocuments(IxroRaServer qvsServer, out Uri[] docs)
        {
            docs = ExecuteWithTimeout(() => qvsServer.GetDocuments(), DefaultTimeout, e => ExceptionManager.ServerDidNotAnswerBeforeTimeoutExpiration(qvsServer.ServerUrl, DefaultTimeout, e));
            if (docs.Length <= 0)
                throw ExceptionManager.IxroRaServerHasInvalidLicenseOrNoDocuments(qvsServer.ServerUrl);
        }
        
        public static void CheckCurrentUserHasAccessToTheDocument(IxroRaConnectionString connectionString, Uri[] docs)
        {
            // GetDocuments returns paths relative to the server, so they are resolved against the server URL first
            // to compare with the document path.

            var documentUri = new Uri(connectionString.GetDocumentPath());
            var serverUri = connectionString.GetServerUrl();

            // Both sides go through ToIxroRaUriString and are compared ignoring case, so the
            // same file written in different forms still matches.
            var doc = docs.FirstOrDefault(d => string.Compare(new Uri(serverUri, d).ToIxroRaUriString(), documentUri.ToIxroRaUriString(), StringComparison.InvariantCultureIgnoreCase) == 0);
            // Any single match is enough; no match is reported as the document not being found.
            if (doc != null)
                return;

            throw ExceptionManager.DocumentPathNotFound(connectionString);
        }

        /// <summary>
        /// Unlike the previous check, this asks the server only for the documents visible to the
        /// resolved identity and its optional groups. A match here therefore means that identity,
        /// not just the service account, may open the document.
        /// </summary>
        public static void CheckIdentityHasAccessToTheDocument(IxroRaConnectionString connectionString, IxroRaServer qvsServer)
        {
            var documentUri = new Uri(connectionString.GetDocumentPath());
            var serverUri = connectionString.GetServerUrl();
           
            var identity = GetConnectionStringIdentity(connectionString);
            var docs = ExecuteWithTimeout(() => qvsServer.GetDocumentsForUser(identity, connectionString.OptionalIdentityGroups), DefaultTimeout,
                                          e => ExceptionManager.ServerDidNotAnswerBeforeTimeoutExpiration(qvsServer.ServerUrl, DefaultTimeout, e));

            // GetDocumentsForUser returns paths relative to the server, so they are resolved against the server URL first
            // to compare with the document path.
            var doc = docs.FirstOrDefault(d => string.Compare(new Uri(serverUri, d).ToIxroRaUriString(), documentUri.ToIxroRaUriString(), StringComparison.InvariantCultureIgnoreCase) == 0);
            if (doc != null)
                return;

            throw ExceptionManager.DocumentPathNotFound(connectionString);
        }

        /// <summary>
        /// A null lookup result means the named cluster is unknown to the management service. The
        /// returned ID is what the engine lookup needs.
        /// </summary>
        private static Guid EnsureClusterExistsAndGetClusterId(IxroRaConnectionString connectionString, QmsServer qmsServer, string clusterId)
        {
            var cluster = qmsServer.GetQVWSCluster(clusterId);
            if (cluster == null)
                throw ExceptionManager.ClusterDoesNotExists(connectionString);

            return cluster.ID;
        }

        /// <summary>
        /// Works in two levels: the clusters able to serve the document, then the engines of all
        /// those clusters. An empty result at either level raises its own error, so the report
        /// shows which level is missing.
        /// </summary>
        private static QVSClusterMember[] EnsureClusterHasEngines(IxroRaConnectionString connectionString, QmsServer qmsServer, Guid clusterId, out ServiceInfo[] qvsClusters)
        {
            qvsClusters = qmsServer.GetQVSClusters(clusterId, connectionString.GetDocumentPath(), DefaultTimeout);
            if (qvsClusters == null || qvsClusters.Length <= 0)
                throw ExceptionManager.IxroRaWebServerHasNoQVSCluster(connectionString);

            var qvsEngines = qvsClusters.SelectMany(qvsCluster => qmsServer.GetQVSEngines(qvsCluster.ID, connectionString.GetDocumentPath())).ToArray();
            if (qvsEngines == null || qvsEngines.Length <= 0)
                throw ExceptionManager.IxroRaWebServerHasNoEnginesConfiguredThatCanAccessDocument(connectionString);

            return qvsEngines;
        }
        #endregion

        /// <summary>
        /// A new Diagnoser per call keeps the per-run aggregation fields from being shared between
        /// concurrent diagnoses.
        /// </summary>
        void IIxroRaConnectionStringDiagnoser.PerformDiagnosis(IxroRaConnectionString connectionString, DiagnoseResponseMessage.EngineLog log, Action<DiagnoseResponseMessage.EngineLog> sendResponse)
        {
            var diagnoser = new Diagnoser(connectionString, log, sendResponse, _localAndServerBuilderFactory);
            diagnoser.PerformDiagnosis();
        }

        private class Diagnoser
        {
            private readonly IxroRaConnectionString _connectionString;
            private readonly DiagnoseResponseMessage.EngineLog _log;
            private readonly Action<DiagnoseResponseMessage.EngineLog> _sendResponse;

            private readonly Func<IxroRaConnectionString.LocalAndServerBuilder> _localAndServerBuilderFactory;
            /// <summary>
            /// Not readonly because the cluster fan-out gives each engine's child Diagnoser the
            /// parent's lock object. The child's TryStep holds this lock while calling the
            /// aggregator, which takes the same lock again. Monitor locks are reentrant on one
            /// thread, and sharing one object stops engines from reading logs while another engine
            /// writes.
            /// </summary>
            private object _syncLog = new object();

            public Diagnoser(
                IxroRaConnectionString connectionString,
                DiagnoseResponseMessage.EngineLog log,
                Action<DiagnoseResponseMessage.EngineLog> sendResponse,
                Func<IxroRaConnectionString.LocalAndServerBuilder> localAndServerBuilderFactory)
            {
                _connectionString = connectionString;
                _log = log;
                _sendResponse = sendResponse;
                _localAndServerBuilderFactory = localAndServerBuilderFactory;
            }

            [DebuggerHidden]
            private bool TryStep(DiagnoseStep step, Action stepCode)
            {
                object result;
                // Adapts an Action into the generic overload by returning null as a discarded
                // result.
                return TryStep(step, () => { stepCode(); return null; }, out result);
            }

            /// <summary>
            /// On failure the result is default and the outcome carries the exception message. The
            /// entire log, not just the new entry, is sent after every step so the receiver always
            /// has the full picture. The returned success flag lets callers stop the dependent
            /// steps.
            /// </summary>
            private bool TryStep<T>(DiagnoseStep step, Func<T> stepCode, out T result)
            {
                DiagnoseResponseMessage.Outcome outcome;
                try
                {
                    result = stepCode();
                    outcome = new DiagnoseResponseMessage.Outcome(success: true, errormessage: "");
                }
                catch (Exception e)
                {
                    result = default;
                    outcome = new DiagnoseResponseMessage.Outcome(success: false, errormessage: e.Message);
                }

                lock (_syncLog)
                {
                    _log.Add(step, outcome);
                    _sendResponse(_log);
                }
                return outcome.Success;
            }

            public void PerformDiagnosis()
            {
                // These two steps always run and neither stops the type-specific checks, so a
                // license or rights failure is reported alongside the rest.
                TryStep(DiagnoseStep.IxroRaLicenseIsValid, () => IxroRaSettings.CheckLicense());
                TryStep(DiagnoseStep.IxroRaServiceUserIsAdministrator, CheckCurrentUserIsAdministratorOrSystem);
                
                switch (_connectionString.GetConnectionType())
                {
                    case IxroRaConnectionType.Local:
                        PerformLocalDiagnosis();
                        break;

                    case IxroRaConnectionType.Server:
                        PerformServerDiagnosis();
                        break;

                    case IxroRaConnectionType.Cluster:
                        PerformClusterDiagnosis();
                        break;

                    default:
                        // An unrecognized connection type escapes PerformDiagnosis as an exception
                        // rather than being logged as a failed step.
                        throw new ArgumentOutOfRangeException();
                }
            }
            
            private void PerformLocalDiagnosis()
            {
                // Readability is tested only once existence passed, so a missing file yields one
                // failure rather than two.
                if (!TryStep(DiagnoseStep.IxroRaDocumentExists, () => CheckLocalFileExists(_connectionString))) return;
                TryStep(DiagnoseStep.IxroRaDocumentIsAccessible, () => CheckLocalFileIsReadable(_connectionString));
            }

            private void PerformServerDiagnosis()
            {
                // On failure qvsServer is null, so returning before the using block avoids
                // disposing or using it.
                if (!TryStep(DiagnoseStep.IxroRaQVSMachineIsReachable, () => CheckIxroRaServerIsReachable(_connectionString), out var qvsServer))
                    return;
                using (qvsServer)
                {
                    if (!TryStep(DiagnoseStep.IxroRaServiceUserHasAccessToQVSApi, () => CheckCurrentUserHasAccessToIxroRaServerApi(_connectionString, qvsServer))) return;
                    Uri[] docs = null;
                    // docs is filled through the lambda's out parameter and is used by the next
                    // step only if this step succeeded.
                    if (!TryStep(DiagnoseStep.IxroRaServerHasValidLicenseAndDocuments, () => CheckIxroRaHasLicenseAndDocuments(qvsServer, out docs))) return;
                    if (!TryStep(DiagnoseStep.IxroRaDocumentExists, () => CheckCurrentUserHasAccessToTheDocument(_connectionString, docs))) return;
                    TryStep(DiagnoseStep.IxroRaDocumentIsAccessible, () => CheckIdentityHasAccessToTheDocument(_connectionString, qvsServer));
                }
            }

            /// <summary>
            /// After the management-service steps succeed, the engine addresses they return are
            /// each checked as a single server in parallel. Their per-engine logs are merged into
            /// this Diagnoser's log by the aggregator.
            /// </summary>
            private void PerformClusterDiagnosis()
            {
                var qmsUrl = _connectionString.GetQmsUrl();
                var clusterId = _connectionString.GetClusterId();
                var documentPath = _connectionString.GetDocumentPath();

                string[] qvsAddresses;
                if (!TryStep(DiagnoseStep.IxroRaQMSMachineIsReachable, () =>
                {
                    // The raw TCP probe fails within DefaultTimeout on an unreachable host, before
                    // any QMS client is created.
                    CheckTcpPortIsOpen(qmsUrl);
                    return new QmsServer(qmsUrl, DefaultTimeout, QmsServer.Mode.Ntlm);
                }, out var qmsServer)) return;
                using (qmsServer)
                {
                    if (!TryStep(DiagnoseStep.IxroRaServiceUserHasAccessToQMSApi, qmsServer.Ping)) return;
                    if (!TryStep(DiagnoseStep.IxroRaClusterIsValid, () => EnsureClusterExistsAndGetClusterId(_connectionString, qmsServer, clusterId), out var clusterGuid)) return;
                    // Only the engine addresses are kept; they become the targets of the parallel
                    // server diagnoses.
                    if (!TryStep(DiagnoseStep.IxroRaClusterHasEngines, () => EnsureClusterHasEngines(_connectionString, qmsServer, clusterGuid, out var qvsClusters).Select(qvsEngine => qvsEngine.Address).ToArray(), out qvsAddresses)) return;
                }

                // Run the following code for all QVS Servers in parallel and state the result in a single report element because all this is part of a single "step".
                logs = qvsAddresses.Select(qe => new DiagnoseResponseMessage.EngineLog()).ToArray();
                // Counts engines whose diagnosis has not finished yet; the aggregator uses it as
                // the threshold for publishing a step.
                activeTasks = logs.Length;
                serverSendResponse = log =>
                {
                    // Obtain the key for each step and if that step failed on at least one server, state it as failed.
                    lock (_syncLog)
                    {
                        // A step is published only when at least activeTasks engine logs contain
                        // it. Example with three engines where A stops after failing reachability:
                        // the API-access step, reported by B and C, stays hidden while activeTasks
                        // is 3. After A's task ends and activeTasks drops to 2, the next callback
                        // publishes it. Failure messages are joined with newlines, such as "x\ny".
                        // If there are none, DefaultIfEmpty yields null and the step is published
                        // as successful.
                        foreach (var step in from kv in logs.SelectMany(engineLog => engineLog)
                                             group kv.Value by kv.Key
                                   into stepGroup
                                             select new { step = stepGroup.Key, results = stepGroup.ToArray() }
                            into stepData
                                             where stepData.results.Length >= activeTasks
                                   let errorMessage = stepData.results.Where(result => !result.Success).Select(result => result.ErrorMessage).DefaultIfEmpty((string)null).Aggregate((a, b) => $"{a}\n{b}")
                                   select new { stepData.step, outcome = errorMessage == null ? new DiagnoseResponseMessage.Outcome(true, null) : new DiagnoseResponseMessage.Outcome(false, errorMessage) })
                        {
                            _log.Add(step.step, step.outcome);
                        }
                        _sendResponse(_log);
                    }
                };
                var tasks = qvsAddresses.Select((qvsAddress, i) =>
                {
                    var localAndServerBuilder = _localAndServerBuilderFactory();
                    // The engine address supplies scheme, host and port, and its path is replaced
                    // by the cluster's document path, so each engine is asked about the same
                    // document.
                    localAndServerBuilder.DocumentPath = new UriBuilder(qvsAddress) { Path = documentPath }.Uri.ToIxroRaUriString();
                    // Copying the identity makes each engine check tickets and document access for
                    // the same identity as the original connection string.
                    localAndServerBuilder.Identity = _connectionString.Identity;
                    // Each child writes to its own logs[i], reports through the aggregator, and
                    // shares the parent's lock.
                    var serverDiagnoser = new Diagnoser(localAndServerBuilder.GetConnectionString(), logs[i], serverSendResponse, _localAndServerBuilderFactory) { _syncLog = this._syncLog };
                    return Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            serverDiagnoser.PerformServerDiagnosis();
                        }
                        finally
                        {
                            // Decrementing in finally lowers the aggregator's threshold even if an
                            // engine's diagnosis throws, so the remaining engines' steps can still
                            // be published.
                            Interlocked.Decrement(ref activeTasks);
                        }
                    }, TaskCreationOptions.LongRunning);
                }).ToArray();
                // Blocks until every engine's diagnosis has ended, so PerformDiagnosis returns
                // only after the merged log has been sent.
                Task.WaitAll(tasks);
            }

            #region Multiple servers log aggregator

            /// <summary>
            /// Set only by PerformClusterDiagnosis on the parent and read by the aggregator closure
            /// that the engine tasks call.
            /// </summary>
            private DiagnoseResponseMessage.EngineLog[] logs;
            private int activeTasks;
            private Action<DiagnoseResponseMessage.EngineLog> serverSendResponse;

            #endregion
        }
    }
}
