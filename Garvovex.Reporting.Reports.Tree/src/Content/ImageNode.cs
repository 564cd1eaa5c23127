/*
 * Content leaf for an image template node; it carries the image as raw bytes assigned by whoever
 * builds it.
 */
namespace Garvovex.Reporting.Reports.Tree.Content {
	public class ImageNode : ContentObjectLeafNode<Template.ImageNode> {
		private byte[] _rawBytes;
		public ImageNode(Template.ImageNode templateImageNode) : base(templateImageNode) { }
		public byte[] RawBytes {
			get => _rawBytes;
			set => _rawBytes = value;
		}
	}
}
