/*
 * Content leaf for a table template node. It holds the table's exported content as raw bytes,
 * together with the TableExportedFormat value recorded for those bytes.
 */
namespace Garvovex.Reporting.Reports.Tree.Content {
	public class TableNode : ContentObjectLeafNode<Template.TableNode> {
		private byte[] _rawBytes;
		private Garvovex.Reporting.Engine.Messages.Requests.TableExportedFormat _exportedFormat;
		public TableNode(Template.TableNode tableTemplateNode) : base(tableTemplateNode) { }
		public byte[] RawBytes {
			get => _rawBytes;
			set => _rawBytes = value;
		}
		public Garvovex.Reporting.Engine.Messages.Requests.TableExportedFormat ExportedFormat {
			get => _exportedFormat;
			set => _exportedFormat = value;
		}
	}
}
