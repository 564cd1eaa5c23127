using System;
using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Common;
using Garvovex.Reporting.Reports.Tree.Template.Settings;

namespace Garvovex.Reporting.Reports.Tree.Template
{
	/// <summary>
	/// Root of an office report template branch.
	/// </summary>
	public class OfficeReportNode : BranchRootNode
    {
	    /// <summary>
		/// JSON constructor.
		/// </summary>
		[JsonConstructor]
		protected OfficeReportNode(IEnumerable<TemplateNode> children)
			: base(children)
		{
		}

		public OfficeReportNode()
			: this(null)
		{
		}

		public string ReportFormat { get; set; }

        public Guid TemplateFileId { get; set; }

		/// <summary>
		/// Yields the report's content root, which carries the format and the connection strings and
		/// takes the template children as references.
		/// </summary>
		public override IEnumerable<ContentNode> CreateContentNodes(TcTransformationContext transformationCtx)
		{
			var contentNode = new Content.OfficeReportNode { ReportFormat = ReportFormat, ConnectionStrings = transformationCtx.Configuration.ConnectionStrings, TemplateNode = this };
			contentNode.AddChildRangeAsRef(Children);
			return new ContentNode[] { contentNode };
		}
    }
}
