/*
 * Generic base for plan node executors. It keeps a locked list of nodes that have started and are
 * waiting for responses. StartProcessing registers a node and sends its requests. An incoming
 * response is matched to a waiting node, applied to it, and, when that yields a next step, the
 * follow-on nodes are handed to the executor registered for their type. The node is then dropped.
 * Subclasses supply request sending and may override the pre- and post-processing hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac.Features.Indexed;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Repo.Plan
{
    public abstract class BasePlanNodeExecutor<TP,TR> : IPlanNodeExecutor, IResponseExecutor
        where TP:PlanNode
        where TR:IContentNodeResponse
    {
        private readonly NPLog _log = NPLogManager.GetLogger(typeof (BasePlanNodeExecutor<TP,TR>));
        /// <summary>
        /// The nodes still waiting for responses; reached only under WithNodesLock.
        /// </summary>
        protected List<TP> Nodes = new List<TP>();

        protected BasePlanNodeExecutor(IIndex<Type,IPlanNodeExecutor> executors)
        {
            NodeExecutors = executors;
        }

        public IIndex<Type,IPlanNodeExecutor> NodeExecutors { get; protected set; }

        /// <summary>
        /// Throws ArgumentException if the node is not of type TP.
        /// </summary>
        public void StartProcessing(PlanNode node)
        {
            if (!(node is TP))
            {
                throw new ArgumentException(string.Format("PlanNodeExecutor {0} cannot process node of type {1}", GetType(), node.GetType()));
            }

            // The node is registered before its requests go out, so a response handled through
            // Accepts or FindNode can find it.
            WithNodesLock(() => Nodes.Add((TP) node));
            var requests = node.GenerateRequests();
            OnNodePreProcessing((TP)node);
            Process(requests);
        }

        /// <summary>
        /// Drops every waiting node of the plan, so later responses for it find no node and are
        /// ignored by Process.
        /// </summary>
        public void AbortPlan(Guid planId)
        {
            WithNodesLock(() => Nodes.RemoveAll(n => n.PlanId == planId));
        }

        private PlanNode FindNode(IContentNodeResponse response)
        {
            PlanNode res = null;
            WithNodesLock(() => res = Nodes.Find(n => n.Accepts(response)));
            return res;
        }

        /// <summary>
        /// True only when the response is of a handled type and at least one waiting node accepts
        /// it.
        /// </summary>
        public virtual bool Accepts(IContentNodeResponse response)
        {
            var res = response is TR || response is FailureContentNodeResponse || response is EmptyContentNodeResponse;
            if (res)
                WithNodesLock(() => res = Nodes.Any(n => n.Accepts(response)));

            return res;
        }

        /// <summary>
        /// Throws ArgumentException for a response type this executor does not handle.
        /// </summary>
        public virtual void Process(IContentNodeResponse response)
        {
            _log.DebugFormat("Processing Response : {0}", response);

            if (!(response is TR || response is FailureContentNodeResponse || response is EmptyContentNodeResponse))
            {
                throw new ArgumentException(string.Format("Plan node executor {0} cannot process response {1}", GetType(), response.GetType()));
            }

            // A response that no waiting node accepts is ignored without error.
            var node = FindNode(response);
            if (node == null)
                return;

            var result = node.ApplyResponse(response);
            OnNodePostProcessing((TP)node, result);

            // Each next node goes to the executor looked up by its runtime type, which may be this
            // same executor.
            if (result is ExecuteNextStep)
            {
                foreach (var n in (result as ExecuteNextStep).NodesToExecute)
                {
                    var executor = NodeExecutors[n.GetType()];
                    executor.StartProcessing(n);
                }

                // The node is removed only after the next nodes have started. Any other result
                // leaves it waiting for more responses.
                Action removeNode = () => Nodes.Remove((TP) node);
                WithNodesLock(removeNode);
            }
        }

        public abstract void Process(List<IContentNodeRequest> requests);

        public virtual void OnNodePreProcessing(TP node)
        {
            
        }

        public virtual void OnNodePostProcessing(TP node, NextPlanStep result)
        {
            
        }

        /// <summary>
        /// Runs the action while holding a lock on the Nodes list, so the list is never changed by
        /// two threads at once.
        /// </summary>
        protected void WithNodesLock(Action code)
        {
            lock (Nodes)
            {
                code();
            }
        }
    }
}
