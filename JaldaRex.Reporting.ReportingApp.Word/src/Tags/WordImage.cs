/*
 * Puts an exported picture in place of an image tag, where the tag sits in a shape's alternative
 * text or in paragraph text. PrepareOutput renames TagName to UniqueTagName so that Produce finds
 * this instance's own occurrence. Produce exports the image through a cached delegate and either
 * inserts it at the paragraph or loads it into the shape. The ImageStretch setting maps onto the
 * aspect-ratio and fallback values exposed through ITagTemplateImage.
 */
using System.Drawing;
using Aspose.Words;
using Aspose.Words.Drawing;
using System;
using System.IO;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Word.BaseTags;
using JaldaRex.Reporting.ReportingApp.Word.Properties;
using JaldaRex.Reporting.CustomProperties;
using Aspose.Words.Replacing;
using Telmerio.NET.DelphiInterop;

namespace JaldaRex.Reporting.ReportingApp.Word.Tags
{
	internal class WordImage : BaseWordEntityObject<ITemplateImage>, ITagTemplateImage, ITagTemplateEntity
	{
		/// <summary>
		/// Wraps the entity's property list. ImageStretch is stored as an integer and reads as
		/// FitInside when no value is stored.
		/// </summary>
		public class TagProperties : BaseWordObject.TagProperties
		{
			public enum ImageStretchKind { None, FitInside, FitWidth, FitHeight, Stretch }
			public TagProperties(IPropertyValueList PropertyValues) : base(PropertyValues)
			{

			}
			private ReportingPropertyValue<int>[] GetImageValueList()
			{
				return ImageStretchValues;
			}

			[ReportingPropertyLabel(typeof(Resources), "ImageTagStretchActionLabel"),
			 ReportingValueListMethod(ValueListType.Method, "GetImageValueList")]
			public ImageStretchKind ImageStretch
			{
				get
				{
					return Values.GetValue<ImageStretchKind>("ExcelImageTag.StretchAction", ImageStretchKind.FitInside);
				}
				set
				{
					Values.Integers["ExcelImageTag.StretchAction"] = (int)value;
				}
			}

			/// <summary>
			/// One entry per ImageStretchKind member. The list is offered to the property editor
			/// through GetImageValueList, which the attribute on ImageStretch names.
			/// </summary>
			private static readonly ReportingPropertyValue<int>[] ImageStretchValues = new ReportingPropertyValue<int>[]
			{
				new ReportingPropertyValue<int>() { Description = Resources.ImageTagStretchActionNone, Value = (int)ImageStretchKind.None },
				new ReportingPropertyValue<int>() { Description = Resources.ImageTagStretchActionFitInside, Value = (int)ImageStretchKind.FitInside },
				new ReportingPropertyValue<int>() { Description = Resources.ImageTagStretchActionFitWidth, Value = (int)ImageStretchKind.FitWidth },
				new ReportingPropertyValue<int>() { Description = Resources.ImageTagStretchActionFitHeight, Value = (int)ImageStretchKind.FitHeight},
				new ReportingPropertyValue<int>() { Description = Resources.ImageTagStretchActionStretch, Value = (int)ImageStretchKind.Stretch },
			};
		}
		private WordImage.TagProperties properties;
		readonly int _defaultDpi;

		public WordImage(BaseWordObject Parent, ITemplateImage TemplateImage, Node TemplateNode, string TagName, int[] TagIndex) : 
			base(Parent, TemplateImage, TemplateNode, TagName, TagIndex)
		{
			// properties stays null when the entity neither is nor supports a property list.
			// KeepAspectRatio and Fallback then both report None.
			if (Entity.UnknownIs<IPropertyValueList>())
			{
				properties = new WordImage.TagProperties(Entity.UnknownAs<IPropertyValueList>());
			}
			else if (Entity.UnknownSupports<IPropertyValueList>(out IPropertyValueList pv))
			{
				properties = new WordImage.TagProperties(pv.UnknownAs<IPropertyValueList>());
			}

			_defaultDpi = 96;
		}

		#region ITagTemplateImage

		ITemplateEntity ITagTemplateImage.TemplateEntity
		{
			get
			{
				return Entity;
			}
		}

		double ITagTemplateImage.WidthMM
		{
			get
			{
				double widthAux = TemplateNode is Shape ? ((Shape)TemplateNode).Width : 0;
				if (widthAux == 0)
					return 0;

				// Shape sizes are in points (72 per inch, 25.4 mm per inch). For example, 144 pt
				// gives 50.8 mm. Non-shape nodes and zero sizes give 0.
				return (widthAux / 72.0) * 25.4;
			}
		}

		double ITagTemplateImage.HeightMM
		{
			get
			{
				double heightAux = TemplateNode is Shape ? ((Shape)TemplateNode).Height : 0;
				if (heightAux == 0)
					return 0;

				return (heightAux / 72.0) * 25.4;
			}
		}

		int ITagTemplateImage.DefaultDpi
		{
			get
			{
				return _defaultDpi;
			}
		}

		double ITagTemplateImage.Zoom
		{
			get
			{
				return 1;
			}
		}

		KeepAspectRatio ITagTemplateImage.KeepAspectRatio
		{
			get
			{
				if (properties == null)
					return KeepAspectRatio.None;

				// None and Stretch both give KeepAspectRatio.None, and FitInside gives Both. A
				// stored number outside the enum reaches the throw.
				switch (properties.ImageStretch)
				{
					case WordImage.TagProperties.ImageStretchKind.None:
						return KeepAspectRatio.None;
					case WordImage.TagProperties.ImageStretchKind.FitInside:
						return KeepAspectRatio.Both;
					case WordImage.TagProperties.ImageStretchKind.FitWidth:
						return KeepAspectRatio.FitWidth;
					case WordImage.TagProperties.ImageStretchKind.FitHeight:
						return KeepAspectRatio.FitHeight;
					case WordImage.TagProperties.ImageStretchKind.Stretch:
						return KeepAspectRatio.None;
				}
				throw new System.NotSupportedException();
			}

		}

		FallbackOperation ITagTemplateImage.Fallback
		{
			get
			{
				if (properties == null)
					return FallbackOperation.None;

				// Every stretch mode except None asks for ApplyAspectRatio as the fallback.
				switch (properties.ImageStretch)
				{
					case WordImage.TagProperties.ImageStretchKind.None:
						return FallbackOperation.None;
					case WordImage.TagProperties.ImageStretchKind.FitInside:
					case WordImage.TagProperties.ImageStretchKind.FitWidth:
					case WordImage.TagProperties.ImageStretchKind.FitHeight:
					case WordImage.TagProperties.ImageStretchKind.Stretch:
						return FallbackOperation.ApplyAspectRatio;
				}
				throw new System.NotSupportedException();
			}

		}

		#endregion

		/// <summary>
		/// Only a shape or a paragraph can host the image. Any other kind of node yields null.
		/// </summary>
		protected override Node GetOutputNode(bool Initialize)
		{
			Node outputNode = base.GetOutputNode(Initialize);
			if (outputNode is Shape || outputNode is Paragraph)
			{
				return outputNode;
			}
			return null;
		}

		protected override void PrepareOutput()
		{
			// string.Replace renames every occurrence in the alternative text. In a paragraph,
			// ReplaceAndStop renames only the first match.
			if (TrueOutputNode is Shape && ((Shape)TrueOutputNode).AlternativeText.Contains(TagName))
			{
				((Shape)TrueOutputNode).AlternativeText = ((Shape)TrueOutputNode).AlternativeText.Replace(TagName, UniqueTagName);
			}
			else if (TrueOutputNode is Paragraph && ((Paragraph)TrueOutputNode).GetText().Contains(TagName))
			{
				((Paragraph)TrueOutputNode).Range.Replace(TagName, delegate (ReplacingArgs e)
				{
					e.Replacement = UniqueTagName;
					return ReplaceAction.ReplaceAndStop;
				});
			}
		}

		protected override void Produce()
		{
			if (TrueOutputNode != null && TrueOutputNode.ParentNode != null)
			{
				string exportedImg = null;
				IExportToFile dataImage = Entity.DataImage.UnknownAs<IExportToFile>();
				// The first non-null file name is kept, so the paragraph and shape paths reuse one
				// exported file.
				Func<string> exportImage = () => exportedImg ?? (exportedImg = dataImage.ExportToFile());

				if (TrueOutputNode is Paragraph)
				{
					((Paragraph)TrueOutputNode).Range.Replace(UniqueTagName, delegate (ReplacingArgs e)
					{
						// The builder inserts the picture at the paragraph, and the unique tag
						// text is replaced with nothing. ReplaceAndStop limits this to the first
						// match.
						DocumentBuilder builder = new DocumentBuilder(OutputDocument);
						builder.MoveTo(TrueOutputNode);
						builder.InsertImage(exportImage());
						e.Replacement = "";

						return ReplaceAction.ReplaceAndStop;
					});
				}
				else
				{
					SetImage(TrueOutputNode, exportImage);
				}
			}
		}

		private void SetImage(Node node, Func<string> exportImage)
		{
			if (node is Shape)
			{
				// Accepts the shape whether its alternative text still holds TagName or was
				// renamed to UniqueTagName.
				if (((Shape)node).AlternativeText.Contains(TagName) || ((Shape)node).AlternativeText.Contains(UniqueTagName))
				{
					string fileName = exportImage();

					// When the export yields no file, or the file does not exist, the shape is
					// removed so no placeholder is left.
					if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
					{
						using (Image img = Image.FromFile(fileName))
						{
							_ = properties?.ImageStretch;
							SetImageStretch(node, img);

							// Puts TagName back into the alternative text in place of
							// UniqueTagName.
							if(node != null)
								((Shape)node).AlternativeText = ((Shape)node).AlternativeText.Replace(UniqueTagName, TagName);
						}
					}
					else
					{
						node.Remove();
					}
				}
			}
		}

		/// <summary>
		/// An image shape gets its picture replaced in place. Any other shape is replaced by a new
		/// image shape inserted at its position with the same anchoring, offsets, size, wrap type,
		/// alignments and wrap side, and the original is removed.
		/// </summary>
		private void SetImageStretch(Node TemplateNode, Image ExportImage)
		{
			Shape shape = (Shape)TemplateNode;
			
			if (shape.IsImage)
			{
				shape.ImageData.SetImage(ExportImage);
			}
			else
			{
				DocumentBuilder builder = new DocumentBuilder(shape.Document as Document);

				builder.MoveTo(shape);

				Shape imageShape = builder.InsertImage(
					ExportImage,
					shape.RelativeHorizontalPosition,
					shape.Left,
					shape.RelativeVerticalPosition,
					shape.Top,
					shape.Width,
					shape.Height,
					shape.WrapType);

				imageShape.HorizontalAlignment = shape.HorizontalAlignment;
				imageShape.VerticalAlignment = shape.VerticalAlignment;
				imageShape.WrapSide = shape.WrapSide;

				shape.Remove();
				shape = imageShape;
			}
			// Unlocking the aspect ratio lets height and width be set independently, without one
			// rescaling the other.
			shape.AspectRatioLocked = false;

			// Points = 72 / rounded dpi × pixels, using the vertical resolution for both
			// dimensions. For example, 192 px at 96 dpi gives 144 pt.
			shape.Height = (72f / (float)Math.Round(ExportImage.VerticalResolution)) * ExportImage.Height;
			shape.Width = (72f / (float)Math.Round(ExportImage.VerticalResolution)) * ExportImage.Width;
		}
	}
}
