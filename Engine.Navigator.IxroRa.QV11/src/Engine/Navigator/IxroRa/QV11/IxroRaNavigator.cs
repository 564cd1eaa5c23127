/*
 * Runs filter and content requests against one opened document and guards them by watching the
 * process behind it. Each request entry point first runs CheckIxroRaHealth. That check closes the
 * document and throws if the process has exited, or if CPU usage stays above a per-core threshold
 * across a series of longer samples. Once flagged stuck, the navigator fails every later check.
 * Filter requests pick a resolver by their exact runtime type. Content requests are grouped by
 * request type and object type, and each group gets the most specific registered resolver. COM
 * failures become died or stuck exceptions, depending on whether the process exits within a
 * second.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Autofac.Features.Indexed;
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV11.Resolvers.Contents;
using Engine.Navigator.IxroRa.QV11.Resolvers.Filters;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Reporting.Engine.Messages.Requests;
using IContentRequestResolverFactories = Autofac.Features.Indexed.IIndex<System.Tuple<System.Type, System.Type>, System.Func<Engine.Navigator.IxroRa.QV11.Resolvers.Contents.IContentRequestResolver>>;

namespace Engine.Navigator.IxroRa.QV11
{
    /// <summary>
    /// Serves both the navigator interface, which exposes the document and connection string, and
    /// the content interface, which exposes Filter, Process and Close.
    /// </summary>
    internal class IxroRaNavigator : IIxroRaNavigator, IContentNavigator
    {
        /// <summary>
        /// Length of the third, longer CPU sample, taken after two short 400 ms samples have both
        /// come back above the threshold.
        /// </summary>
        private const int StuckWaitForIdleTimeoutMs = 2000;
        /// <summary>
        /// ThrowStuckOrDied waits this long for the process to exit before it calls the failure
        /// "stuck" rather than "died".
        /// </summary>
        private const int DiedWaitForProcessExitMs = 1000;
        /// <summary>
        /// Last chance in the health check: the document gets this long to reach idle before it is
        /// declared stuck.
        /// </summary>
        private const int FinalStuckWaitForIdleTimeoutMs = 15000;

        private readonly NPLog _log;
        /// <summary>
        /// Not readonly because Close swaps it to null atomically; after Close, Document returns
        /// null.
        /// </summary>
        private IxroRaDocument _doc;
        private readonly IIndex<Type, Func<IFilterRequestResolver>> _filterResolverFactory;
        private readonly IContentRequestResolverFactories _contentRequestResolverFactories;
        /// <summary>
        /// Captured once in the constructor, so it records the state at open time, while the Last*
        /// methods read the live values.
        /// </summary>
        private DateTime _openDocumentReloadTimestamp = DateTime.MinValue;
        private DateTime _openMetadataReloadTimestamp = DateTime.MinValue;
        /// <summary>
        /// Set only by CheckIxroRaHealth and never cleared, so once true every later health check
        /// throws before sampling.
        /// </summary>
        private bool _stuck;
        private readonly IxroRaConnectionString _connectionString;
        /// <summary>
        /// Held apart from _doc so ThrowStuckOrDied can still ask about the process directly.
        /// </summary>
        private readonly Process _process;

        /// <summary>
        /// Rejects null arguments, then snapshots the process, connection string and both
        /// timestamps so the Open* methods can report the state at construction.
        /// </summary>
        public IxroRaNavigator(IxroRaDocument doc, IIndex<Type, Func<IFilterRequestResolver>> filterResolverFactory, IContentRequestResolverFactories contentRequestResolverFactories)
        {
            if (doc == null) throw new ArgumentNullException(nameof(doc));
            if (filterResolverFactory == null) throw new ArgumentNullException(nameof(filterResolverFactory));
            if (contentRequestResolverFactories == null) throw new ArgumentNullException(nameof(contentRequestResolverFactories));

            _doc = doc;
            _filterResolverFactory = filterResolverFactory;
            _contentRequestResolverFactories = contentRequestResolverFactories;
            StartupTimestamp = DateTime.UtcNow;

            _process = doc.Process;
            _connectionString = _doc.ConnectionString;
            _openDocumentReloadTimestamp = _doc.GetUtcLastReloadDate();
            _openMetadataReloadTimestamp = _doc.GetUtcLastModifiedDate();

            // The logger name combines type name, process id and connection string, so log lines
            // from several navigators can be told apart.
            _log = NPLogManager.GetLogger(string.Format(CultureInfo.InvariantCulture, "{0}.[{1:0}]::{2}", GetType().FullName, _doc.Process.Id, _connectionString));
        }

        private void Close()
        {
            // Interlocked.Exchange lets exactly one caller receive the non-null document, so
            // repeated or concurrent Close calls close it at most once.
            var doc = Interlocked.Exchange(ref _doc, null);
            doc?.Close();
        }

        public DateTime StartupTimestamp { get; private set; }
        /// <summary>
        /// Threshold scales with core count: with 4 processors it is 0.245, with 8 it is 0.1225.
        /// </summary>
        private static readonly double StuckThresholdInIdle = 0.98 / Environment.ProcessorCount;

        /// <summary>
        /// Escalates through quick sample, two 400 ms samples, one 2000 ms sample and a 15000 ms
        /// WaitForIdle, returning as soon as any stage looks normal; only if all fail does it mark
        /// the navigator stuck and throw.
        /// </summary>
        private void CheckIxroRaHealth()
        {
            // check hasExited of the process
            Action checkHasExited = () =>
            {
                if (!_doc.Process.GetHasExitedEx())
                {
                    return;
                }
                _log.Warn("IxroRa monitor: process has exited unexpectedly.");
                Close();
                throw new NavigatorDiedException(_connectionString, new Exception("IxroRa exited unexpectedly or has been terminated."));
            };

            // check is stuck
            Action checkStuck = () =>
            {
                if (!_stuck)
                {
                    return;
                }
                Close();
                throw new NavigatorStuckException(_connectionString, new Exception("IxroRa was using too much CPU and has been killed."));
            };

            // Both checks run before sampling, so a dead or previously stuck process fails
            // immediately.
            checkHasExited();
            checkStuck();

            var sw = Stopwatch.StartNew();
            var result = _doc.GetLastCpuUsage();

            // Fast path: a low first sample skips all the timed waits, though an exited process is
            // still reported.
            if (result <= StuckThresholdInIdle)
            {
                checkHasExited();
                return;
            }

            _log.DebugFormat("IxroRa monitor: process seems stuck due to {0:P} cpu usage in idle", result);

            // otherwise let us figure out whether it is really stuck that fast
            result = _doc.GetLastCpuUsage(TimeSpan.FromMilliseconds(400), StuckThresholdInIdle);

            if (result <= StuckThresholdInIdle)
            {
                checkHasExited();
                _log.DebugFormat("IxroRa monitor: process returned to a normal cpu usage of {0:P} in {1}ms", result, sw.ElapsedMilliseconds);
                return;
            }

            // even double-check in case we have recently been really busy with e.g. noise sheets - we need to get 2 stuck results in a row
            result = _doc.GetLastCpuUsage(TimeSpan.FromMilliseconds(400), StuckThresholdInIdle);

            if (result <= StuckThresholdInIdle)
            {
                checkHasExited();
                _log.DebugFormat("IxroRa monitor: process returned to a normal cpu usage of {0:P} in {1}ms", result, sw.ElapsedMilliseconds);
                return;
            }


            _log.WarnFormat("IxroRa monitor: process seems stuck due to cpu usage of {0:P} in {1}ms. Waiting for idle for {2}ms", result, sw.ElapsedMilliseconds, StuckWaitForIdleTimeoutMs);

            // The two short samples were both high; this longer window gives a busy but healthy
            // process time to settle.
            result = _doc.GetLastCpuUsage(TimeSpan.FromMilliseconds(StuckWaitForIdleTimeoutMs), StuckThresholdInIdle);

            if (result <= StuckThresholdInIdle)
            {
                checkHasExited();
                _log.DebugFormat("IxroRa monitor: process returned to a normal cpu usage of {0:P} in {1}ms", result, sw.ElapsedMilliseconds);
                return;
            }
            
            _log.WarnFormat("IxroRa monitor: process seems stuck due to cpu usage of {0:P} in {1}ms. Waiting for idle for {2}ms", result, sw.ElapsedMilliseconds, FinalStuckWaitForIdleTimeoutMs);

            // A successful wait returns without another exit check or CPU sample.
            if (_doc.WaitForIdle(FinalStuckWaitForIdleTimeoutMs))
            {
                _log.DebugFormat("IxroRa monitor: process responded in {0}ms", sw.ElapsedMilliseconds);
                return;
            }

            _log.WarnFormat("IxroRa monitor: process is stuck due to cpu usage of {0:P} in {1}ms", result, sw.ElapsedMilliseconds);
                
            // The flag is set before checkStuck so this call throws, and so does any later call,
            // even if the process recovers.
            _stuck = true;
            checkStuck();
        }

        /// <summary>
        /// Returns rather than throws, so callers write "throw ThrowStuckOrDied(e)". A process that
        /// has exited, or exits within DiedWaitForProcessExitMs, is classed as died; anything else
        /// is classed as stuck.
        /// </summary>
        private Exception ThrowStuckOrDied(Exception e)
        {
            if (_process.GetHasExitedEx() || _process.WaitForExitEx(DiedWaitForProcessExitMs))
            {
                return new NavigatorDiedException(_doc.ConnectionString, e);
            }

            return new NavigatorStuckException(_doc.ConnectionString, e);
        }

        IxroRaConnectionString IIxroRaNavigator.ConnectionString => _connectionString;

        IFilterResponse IContentNavigator.Filter(IFilterRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            
            // health check
            CheckIxroRaHealth();
            var sw = Stopwatch.StartNew();

            try
            {
                var requestType = request.GetType();

                // Lookup uses only the exact runtime type with no base-type fallback; an
                // unregistered type yields an unapplied response rather than an error.
                if (!_filterResolverFactory.TryGetValue(requestType, out var resolverFactory))
                {
                    return new UnappliedFilterResponse { ExecutionTime = (int) sw.ElapsedMilliseconds };
                }

                var resolver = resolverFactory();
                    
                return resolver.Resolve(_doc, request);
            }
            catch (COMException e)
            {
                // COM errors point at the process itself, so they escalate instead of becoming an
                // unapplied response.
                throw ThrowStuckOrDied(e);
            }
            catch (Exception)
            {
                // Any other resolver failure is swallowed and reported as unapplied, with the
                // elapsed time.
                return new UnappliedFilterResponse
                {
                    ExecutionTime = (int) sw.ElapsedMilliseconds
                };
            }
            finally
            {
                // Takes a CPU sample after every filter call, whether it succeeded or threw; the
                // value is discarded.
                _doc.GetLastCpuUsage();
            }
        }

        /// <summary>
        /// Runs requests in parallel with no AsOrdered, so responses may come back in a different
        /// order than the requests.
        /// </summary>
        IEnumerable<IContentResponse> IContentNavigator.Process(IEnumerable<IContentRequest> requests)
        {
            if (requests == null) throw new ArgumentNullException(nameof(requests));

            // health check
            CheckIxroRaHealth();

            return requests.AsParallel()
                .Select(request =>
                {
                    var nodeRequest = request as ReportingObjectNodeRequest;
                    var cycleRequest = request as CycleObjectNodeRequest;
                    var contentRequest = request as ObjectContentRequest;
                    // Only these three request types carry an object id; other types get a null id
                    // and therefore a null object.
                    var id = nodeRequest?.ObjectId ?? cycleRequest?.ObjectId ?? contentRequest?.ObjectId;
                    // isObjectNode marks the two node-request kinds, so an unresolved request can
                    // later be reported as a missing sheet object.
                    return new
                    {
                        request,
                        @object = id != null ? _doc.GetObject(id) : null,
                        isObjectNode = cycleRequest != null || nodeRequest != null
                    };
                })
                .GroupBy(r => Tuple.Create(r.request.GetType(), r.@object?.GetType()))
                .Select(requestGroup =>
                {
                    // The first key tried is the exact request type paired with the exact object
                    // type. After that come the object's bases and generic forms, skipping
                    // anything IxroRaObject itself shares, so the most specific registered
                    // resolver wins.
                    IEnumerable<Tuple<Type, Type>> requestResolverKeys = requestGroup.Key.E();
                    // Null when the request had no id or the lookup produced no object; then only
                    // the keys from E are tried.
                    var objectType = requestGroup.Key.Item2;
                    if (objectType != null)
                    {
                        requestResolverKeys = requestResolverKeys.Concat(objectType.GetAllBaseAndGenericTypes()
                            .Where(t => t != objectType && !t.IsPartialGenericTypeDefinition())
                            .Except(typeof(IxroRaObject).GetAllBaseAndGenericTypes())
                            .Select(t => Tuple.Create(requestGroup.Key.Item1, t)));
                    }

                    // Keys are tried in order, and the first one with a registered factory wins.
                    var resolver = requestResolverKeys.Select(key =>
                    {
                        Func<IContentRequestResolver> resolverFactory;
                        return _contentRequestResolverFactories.TryGetValue(key, out resolverFactory)
                            ? resolverFactory
                            : null;
                    })
                        .NotNull()
                        .FirstOrDefault();

                    return new
                    {
                        resolverFactory = resolver,
                        requests = requestGroup
                    };
                })
                .SelectMany(rr =>
                {
                    // No resolver matched this request/object type pair, so every request in the
                    // group gets a failure response instead of throwing.
                    if (rr.resolverFactory == null)
                    {
                        // return failure responses
                        return rr.requests.Select(x =>
                        {
                            var request = x.request;
                            var nodeRequest = request as IContentNodeRequest;
                            Exception exc = new NotSupportedException($"Unsupported request type {request.GetType()}");

                            if (nodeRequest != null)
                            {
                                // For node requests on an object, including ones whose object was
                                // found, the failure is MissingSheetObjectException carrying the
                                // id instead of NotSupportedException.
                                if (x.isObjectNode)
                                {
                                    var id = (request as ReportingObjectNodeRequest)?.ObjectId ?? (request as CycleObjectNodeRequest)?.ObjectId;
                                    exc = new MissingSheetObjectException(id);
                                }
                                var invalidNodeResponse = new FailureContentNodeResponse(nodeRequest, exc)
                                {
                                    ResponseMetadata = nodeRequest.ResponseMetadata
                                };
                                return (IContentResponse) invalidNodeResponse;
                            }
                            return new FailureContentResponse(request, exc)
                            {
                                ResponseMetadata = request.ResponseMetadata
                            };
                        });
                    }
                    // One resolver instance serves the whole group, and the group's requests are
                    // resolved one after another on it.
                    var resolver = rr.resolverFactory();

                    return rr.requests.Select(request =>
                    {
                        
                        try
                        {
                            return resolver.Resolve(_doc, request.request, request.@object);
                        }
                        catch (NullReferenceException e)
                        {
                            throw ThrowStuckOrDied(e);
                        }
                        catch (COMException e)
                        {
                            throw ThrowStuckOrDied(e);
                        }
                        catch (BaseNavigatorException)
                        {
                            // Navigator exceptions, such as those from the health check, propagate
                            // unchanged instead of becoming failure responses.
                            throw;
                        }
                        catch (Exception e)
                        {
                            var req = request.request;
                            var nodeRequest = req as IContentNodeRequest;
                            _log.WarnFormat("Exception during cache generation in IxroRaNavigator: {0}\nMessage: {1} ",
                                e, e.Message, NPLog.MultiGuidsDict(req.ConnectionId, null, null, null, req.RequestId));

                            // Failure responses keep only the message; the original exception and
                            // its stack survive only in the log entry above.
                            if (nodeRequest != null)
                            {
                                return new FailureContentNodeResponse(nodeRequest, new Exception(e.Message))
                                {
                                    ResponseMetadata = nodeRequest.ResponseMetadata
                                };
                            }
                            return new FailureContentResponse(req, new Exception(e.Message))
                            {
                                ResponseMetadata = req.ResponseMetadata
                            };
                        }
                    });
                })
                .Cached(true)
                .ToArray();
        }

        /// <summary>
        /// Comparing this with LastDocumentReloadTimestamp shows whether the document has been
        /// reloaded since the navigator opened.
        /// </summary>
        public DateTime OpenDocumentReloadTimestamp()
        {
            return _openDocumentReloadTimestamp;
        }

        public DateTime OpenMetadataReloadTimestamp()
        {
            return _openMetadataReloadTimestamp;
        }

        /// <summary>
        /// Reads the live value from the document, unlike the Open* snapshot.
        /// </summary>
        public DateTime LastDocumentReloadTimestamp()
        {
            return _doc.GetUtcLastReloadDate();
        }

        public DateTime LastMetadataReloadTimestamp()
        {
            return _doc.GetUtcLastModifiedDate();
        }


        /// <summary>
        /// Delegates to the private Close; repeated calls do nothing further because the document
        /// field is already null.
        /// </summary>
        void IContentNavigator.Close()
        {
            Close();
        }

        IIxroRaDocument IIxroRaNavigator.Document => _doc;
    }
}
