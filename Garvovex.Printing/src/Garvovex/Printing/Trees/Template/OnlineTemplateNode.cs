using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Garvovex.Printing.Trees.Content;

namespace Garvovex.Printing.Trees.Template
{
    /// <summary>
    /// Template node whose content an engine resolves: CreateContentNodeRequest makes the request,
    /// ApplyResponse turns the engine's answer into content nodes.
    /// </summary>
    public abstract partial class OnlineTemplateNode : TemplateNode
    {
        protected OnlineTemplateNode(IEnumerable<TemplateNode> children)
            : base(children)
        {
        }

        public abstract IContentNodeRequest CreateContentNodeRequest(TcTransformationContext transformationCtx);

        /// <summary>
        /// Hands the answer to the node's public ApplyEmptyResponse (for an empty answer) or
        /// ApplyResponse whose first parameter takes the answer's type (the most derived one wins).
        /// A node that returns null adds no content. An answer no method takes throws: a failure
        /// with its exception as the inner exception, any other answer as a mismatched type.
        /// </summary>
        public virtual IEnumerable<ContentNode> ApplyResponse(IContentNodeResponse response, TcTransformationContext transformationCtx)
        {
            if (response == null) throw new ArgumentNullException(nameof(response));

            var methodName = response is EmptyContentNodeResponse ? "ApplyEmptyResponse" : "ApplyResponse";
            var method = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == methodName && !m.IsGenericMethodDefinition)
                .Select(m => new { method = m, parameters = m.GetParameters() })
                .Where(m => m.parameters.Length == 2
                            && m.parameters[1].ParameterType == typeof(TcTransformationContext)
                            && m.parameters[0].ParameterType != typeof(IContentNodeResponse)
                            && m.parameters[0].ParameterType.IsInstanceOfType(response))
                .Aggregate((MethodInfo)null, (best, m) =>
                    best == null || best.GetParameters()[0].ParameterType.IsAssignableFrom(m.parameters[0].ParameterType) ? m.method : best);

            if (method == null)
            {
                if (response is FailureContentNodeResponse failure)
                    throw new InvalidOperationException(string.Format("Content request {0} of template node {1} failed", failure.RequestId, GetType()), failure.Exception);
                throw new ArgumentException(string.Format("Template node {0} takes no content response of type {1}", GetType(), response.GetType()), nameof(response));
            }

            object result;
            try
            {
                result = method.Invoke(this, new object[] { response, transformationCtx });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }

            switch (result)
            {
                case null:
                    return Enumerable.Empty<ContentNode>();
                case ContentNode contentNode:
                    return new[] { contentNode };
                default:
                    return ((IEnumerable<ContentNode>)result).Where(n => n != null).ToArray();
            }
        }

        /// <summary>
        /// Turns a failed request into content; nodes that can show a failure override this. By
        /// default the failure goes through ApplyResponse like any answer.
        /// </summary>
        public virtual IEnumerable<ContentNode> ApplyFailure(FailureContentNodeResponse response, TcTransformationContext transformationCtx)
        {
            return ApplyResponse(response, transformationCtx);
        }
    }
}
