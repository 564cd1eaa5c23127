/*
 * Builds a report's content tree in rounds. Each entry point expands what it can under a lock on
 * the report, collects the engine requests it made, and then calls Send. Send either finishes the
 * report or registers timeouts and passes those requests to the resolver. Open requests are
 * tracked in one map shared by all reports and keyed by request id, so an answer or a timeout
 * finds its report and the placeholder it fills. A report ends at most once, through Ended,
 * whether by completion or by failure, and answers that arrive after that are dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;

namespace Garvovex.Printing
{
    /// <summary>
    /// Turns a report request's template tree into its content tree. Offline template nodes make
    /// their content at once; each online node sends a content request through the resolver and
    /// makes its content from the answer. Every content node made can hold references to further
    /// template nodes, which are turned the same way. When no request of a report is left open,
    /// the content tree is set on the request and OnTransformationCompleted is called; a failure,
    /// or a request that times out, ends the report with OnTransformationFailure.
    /// </summary>
    public abstract class TreeTransformationService : ITreeTransformationService, IContentTimeoutHandler
    {
        private readonly IContentResolver _resolver;
        /// <summary>
        /// May be null; then no timeouts are registered or removed.
        /// </summary>
        private readonly IContentTimeoutService _timeoutService;
        /// <summary>
        /// Shared by every report in progress. An entry is removed by its answer, its timeout or
        /// its report's failure, so each request is handled at most once.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, PendingNode> _pending = new ConcurrentDictionary<Guid, PendingNode>();

        protected TreeTransformationService(IContentResolver resolver, IContentTimeoutService timeoutService)
        {
            if (resolver == null) throw new ArgumentNullException(nameof(resolver));
            _resolver = resolver;
            _timeoutService = timeoutService;
        }

        /// <summary>
        /// State of one report's transformation; Open and Ended are changed only under a lock on
        /// the instance.
        /// </summary>
        private class Transformation
        {
            public IReportRequest Request;
            public TcTransformationConfig Config;
            /// <summary>
            /// Parentless node above the root placeholder, so the root can be replaced like any
            /// other placeholder.
            /// </summary>
            public ContentNode Holder;
            /// <summary>
            /// Requests sent and not yet answered; the report completes when this is zero at the
            /// end of a round.
            /// </summary>
            public int Open;
            public bool Ended;
        }

        /// <summary>
        /// What is needed to put an answer in place: the placeholder it replaces and the content
        /// node that placeholder hangs under.
        /// </summary>
        private class PendingNode
        {
            public Transformation Transformation;
            public TemplateNodeRef Ref;
            public ContentNode Parent;
            public OnlineTemplateNode Node;
            public IContentNodeRequest Request;
        }

        public virtual void Process(IReportRequest reportRequest)
        {
            if (reportRequest == null) throw new ArgumentNullException(nameof(reportRequest));

            var t = new Transformation
            {
                Request = reportRequest,
                Config = new TcTransformationConfig
                {
                    ConnectionStrings = reportRequest.ConnectionStrings ?? new Dictionary<Guid, string>(),
                    ExecutionId = reportRequest.ExecutionId,
                    OutputSettings = reportRequest.OutputSettings,
                    EmptyStrategy = reportRequest.EmptyStrategy,
                    DefaultEmptyContentText = reportRequest.DefaultEmptyContentText
                },
                Holder = new ContentNode(null)
            };

            var requests = new List<IContentRequest>();
            try
            {
                lock (t)
                {
                    // The root starts as a placeholder under the holder, so an offline root is
                    // expanded at once and an online root becomes the first request.
                    var root = t.Holder.AddChildAsRef(reportRequest.Template.Tree.Root);
                    Expand(t, t.Holder, new ContentNode[] { root }, requests);
                }
            }
            catch (Exception ex)
            {
                Fail(t, ex);
                return;
            }
            // Called even with no requests, so a template of offline nodes only completes here.
            Send(t, requests);
        }

        public virtual bool Accepts(IContentNodeResponse response)
        {
            // Lets a dispatcher hand over only answers to requests this service still waits for.
            return response != null && _pending.ContainsKey(response.RequestId);
        }

        public virtual void Process(IContentNodeResponse response)
        {
            PendingNode pending;
            // TryRemove claims the entry, so a duplicate answer, or one after a timeout or a
            // failure, is ignored.
            if (response == null || !_pending.TryRemove(response.RequestId, out pending))
                return;
            _timeoutService?.RemoveTimeout(response.RequestId);

            var t = pending.Transformation;
            var requests = new List<IContentRequest>();
            try
            {
                lock (t)
                {
                    // The report has already failed, so its answer is discarded.
                    if (t.Ended)
                        return;
                    var ctx = new TcTransformationContext(t.Config, pending.Parent);
                    var failure = response as FailureContentNodeResponse;
                    // A failure goes to ApplyFailure, which by default goes through ApplyResponse
                    // and throws unless the node has a method that takes failures.
                    var nodes = (failure != null
                        ? pending.Node.ApplyFailure(failure, ctx)
                        : pending.Node.ApplyResponse(response, ctx)).ToArray();
                    // The answer's content nodes take the placeholder's place, and then their own
                    // placeholders are expanded under the same parent.
                    var placed = Replace(pending.Parent, pending.Ref, nodes);
                    t.Open--;
                    Expand(t, pending.Parent, placed, requests);
                }
            }
            catch (Exception ex)
            {
                Fail(t, ex);
                return;
            }
            Send(t, requests);
        }

        public virtual void OnTimeout(IContentRequest request)
        {
            PendingNode pending;
            if (request == null || !_pending.TryRemove(request.RequestId, out pending))
                return;
            // A timeout of any one request fails the whole report.
            Fail(pending.Transformation, new TimeoutException(string.Format("Content request {0} got no answer in time", request.RequestId)));
        }

        public abstract void OnTransformationCompleted(IReportRequest reportRequest);

        public abstract void OnTransformationFailure(IReportRequest reportRequest, Exception exception);

        /// <summary>
        /// Turns the references among the given content nodes (and their descendants), which hang
        /// under parent: offline targets are replaced by their content at once, online targets by
        /// the answer to the request collected into requests.
        /// </summary>
        private void Expand(Transformation t, ContentNode parent, IEnumerable<ContentNode> nodes, List<IContentRequest> requests)
        {
            // Snapshot, since Replace and RemoveChild change the collection being walked.
            foreach (var node in nodes.ToArray())
            {
                var nodeRef = node as TemplateNodeRef;
                if (nodeRef == null)
                {
                    // A node that is not a placeholder is walked for placeholders, with itself as
                    // their parent.
                    Expand(t, node, node.Children, requests);
                    continue;
                }

                var ctx = new TcTransformationContext(t.Config, parent);
                var offline = nodeRef.Target as OfflineTemplateNode;
                if (offline != null)
                {
                    // Null content nodes are dropped; an offline node that makes none only removes
                    // its placeholder.
                    var placed = Replace(parent, nodeRef, offline.CreateContentNodes(ctx).Where(n => n != null).ToArray());
                    Expand(t, parent, placed, requests);
                    continue;
                }

                var online = nodeRef.Target as OnlineTemplateNode;
                if (online == null)
                    throw new NotSupportedException(string.Format("Template node {0} is neither online nor offline", nodeRef.Target.GetType()));

                var request = online.CreateContentNodeRequest(ctx);
                if (request == null)
                {
                    // No request means no content, so the placeholder is removed.
                    parent.RemoveChild(nodeRef);
                    continue;
                }
                var baseRequest = request as BaseContentNodeRequest;
                if (baseRequest != null)
                {
                    // The request takes the report's transformation id and priority; its own
                    // absolute timeout wins over the report's.
                    baseRequest.TransformationId = t.Request.TransformationId;
                    baseRequest.Priority = t.Request.Priority;
                    if (baseRequest.AbsoluteTimeout == null)
                        baseRequest.AbsoluteTimeout = t.Request.AbsoluteTimeout;
                }
                // Registered before the request is sent, so an answer that arrives right after
                // sending finds its entry.
                _pending[request.RequestId] = new PendingNode { Transformation = t, Ref = nodeRef, Parent = parent, Node = online, Request = request };
                t.Open++;
                requests.Add(request);
            }
        }

        /// <summary>
        /// Puts nodes in the place of nodeRef among parent's children, in order.
        /// </summary>
        private static ContentNode[] Replace(ContentNode parent, TemplateNodeRef nodeRef, ContentNode[] nodes)
        {
            // For example, children [A, R, B] with nodes [X, Y] give index 1 and then [A, X, Y,
            // B]; if the placeholder is not found, the nodes are appended at the end.
            var index = parent.Children.IndexOf(nodeRef);
            parent.RemoveChild(nodeRef);
            if (index < 0)
                index = parent.Children.Count;
            foreach (var node in nodes)
            {
                parent.AddChild(node);
                // Wherever AddChild puts the node, it is moved to the running index, clamped to
                // the list's length.
                parent.Children.Remove(node);
                parent.Children.Insert(Math.Min(index++, parent.Children.Count), node);
            }
            return nodes;
        }

        private void Send(Transformation t, List<IContentRequest> requests)
        {
            bool completed;
            lock (t)
            {
                // Setting Ended under the lock lets only one caller complete the report.
                completed = !t.Ended && t.Open == 0;
                if (completed)
                    t.Ended = true;
            }
            if (completed)
            {
                var holder = t.Holder;
                // A holder with exactly one child yields that child as root, detached from the
                // holder; with none or several children, the holder itself is the root.
                t.Request.ContentTree = new ContentTree(holder.Children.Count == 1 ? holder.Children[0] : holder);
                if (t.Request.ContentTree.Root != holder)
                    holder.RemoveChild(t.Request.ContentTree.Root);
                OnTransformationCompleted(t.Request);
                return;
            }

            // Each timeout is registered before its request goes out, so the timeout service can
            // report a request the resolver never answers.
            foreach (var request in requests)
            {
                if (_timeoutService != null)
                    _timeoutService.RegisterTimeout(request, this);
                _resolver.Process(request);
            }
        }

        private void Fail(Transformation t, Exception exception)
        {
            lock (t)
            {
                // Only the first ending counts; a later failure or completion is ignored.
                if (t.Ended)
                    return;
                t.Ended = true;
            }
            // Clears the report's other open requests and their timeouts, so later answers are
            // rejected by Accepts and Process.
            foreach (var entry in _pending.Where(p => p.Value.Transformation == t).ToArray())
            {
                PendingNode removed;
                _pending.TryRemove(entry.Key, out removed);
                _timeoutService?.RemoveTimeout(entry.Key);
            }
            OnTransformationFailure(t.Request, exception);
        }
    }
}
