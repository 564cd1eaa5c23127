/*
 * Root content node of an office report. It holds the output format name, the template file bytes
 * and a map from connection ids to connection strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.Reporting.Reports.Tree.Content {
	public class OfficeReportNode : BranchRootNode, IReportContentNode {
		private Dictionary<Guid, string> _connectionStrings;
		private string _reportFormat;
		private byte[] _templateFileContent;

		[JsonConstructor]
		protected OfficeReportNode(IEnumerable<ContentNode> children, IDictionary<Guid,string> connectionStrings) : base(children) {
			// An empty or absent map leaves the field null; the ConnectionStrings getter creates
			// it on first read.
			if (connectionStrings == null || connectionStrings.Count == 0)
				return;
			_connectionStrings = connectionStrings.ToDictionary(kv => kv.Key, kv => kv.Value);
		}
		public OfficeReportNode() : this(null, null) { }

		public string ReportFormat {
			get => _reportFormat;
			set => _reportFormat = value;
		}
		public byte[] TemplateFileContent {
			get => _templateFileContent;
			set => _templateFileContent = value;
		}
		public new Template.BranchRootNode TemplateNode {
			get => (Template.BranchRootNode)base.TemplateNode;
			set => base.TemplateNode = value;
		}

		/// <summary>
		/// The getter wraps the live dictionary rather than a copy, so a view returned earlier sees
		/// later changes made by the setter.
		/// </summary>
		public IReadOnlyDictionary<Guid, string> ConnectionStrings {
			get => new ReadOnlyDictionary<Guid, String>((_connectionStrings ??= new Dictionary<Guid, String>()));
			set {
				if (_connectionStrings == null) {
					if (value == null || value.Count == 0)
						return;
					_connectionStrings = value.ToDictionary(kv => kv.Key, kv => kv.Value);
					return;
				}
				// The existing dictionary is cleared and refilled instead of replaced, so null or
				// empty input leaves it empty rather than null.
				_connectionStrings.Clear();
				if (value == null || value.Count == 0)
					return;
				foreach (var kv in value)
					_connectionStrings[kv.Key] = kv.Value;
			}
		}
	}
}
