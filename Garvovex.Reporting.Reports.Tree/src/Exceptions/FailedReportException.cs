/*
 * Describes a failed report node. The constructor copies the node type, request id, applied filter
 * and the response's exception. It also takes the template id and template path when the node is a
 * template node, and the object id when it is an object node. Message builds these into one
 * multi-line text each time it is read.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.Reporting.Reports.Tree.Exceptions
{
    /// <summary>
    /// Report generation exception.
    /// </summary>
    public class FailedReportException : Exception
    {
        private Guid _requestId;
        private String _nodeType;
        private String _nodeTemplateId;
        private String _nodeTemplateLevel;
        private String _objectId;
        private FilterSequence _appliedFilters;
        private Exception _innerException;

        /// <summary>
        /// Report generation failure message.
        /// </summary>
        public override string Message
        {
            get
            {
                // With type X and request id G, the first line is "Report generation failed. Error
                // in node of type X for request G". Each later part goes on its own line, and only
                // when its value is present.
                string rValue = string.Format("Report generation failed. Error in node of type {0} for request {1}", _nodeType, _requestId);
                if (_innerException != null)
                    rValue += '\n' + _innerException.Message;

                if (_objectId != null)
                {
                    rValue += string.Format("\nFailed object: {0}", _objectId);
                }
                // Either value alone is enough to add the line; the missing one prints as empty
                // text.
                if (_nodeTemplateId != null || _nodeTemplateLevel != null)
                {
                    rValue += string.Format("\nTemplate id: {0}, template level: {1}", _nodeTemplateId, _nodeTemplateLevel);
                }
                if (_appliedFilters != null)
                {
                    rValue += $"\nRequest filter: {_appliedFilters}";
                }

                return rValue;
            }
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info"><see cref="SerializationInfo"/></param>
        /// <param name="context"><see cref="StreamingContext"/></param>
        protected FailedReportException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="node">Failed node</param>
        /// <param name="response">Response of failed node</param>
        public FailedReportException(OnlineTemplateNode node, Printing.FailureContentNodeResponse response)
        {
            _nodeType = node.GetType().ToString();
            _requestId = response.RequestId;
            _appliedFilters = response.AppliedFilter;
            _innerException = response.Exception;

            if (node is ITemplateNode tn)
            {
                this._nodeTemplateId = tn.TemplateId;
                // The level is "root" followed by the template ids of the node sequence derived
                // from tn.Parent, in reversed order, joined with dots. If that sequence yields ids
                // B then A, the result is "root.A.B".
                this._nodeTemplateLevel = string.Join(".", new[] { "root" }
                    .Concat(tn.Parent.Y(n => n.Parent.N()).Reverse().Select(n => n.TemplateId)));
            }

            // Only object template nodes carry an object id, so for other nodes _objectId stays
            // null and Message leaves out that line.
            if (node is ITemplateObjectNode ton)
                this._objectId = ton.ObjectId;

        }
    }
}
