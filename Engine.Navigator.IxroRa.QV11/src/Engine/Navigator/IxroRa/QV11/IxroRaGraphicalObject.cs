/*
 * Shows a graphical object inside its chain of parent containers, exports it as an image, and
 * rescales that image. BeginGraphicalExport and EndGraphicalExport both run inside
 * Document.ExecuteGraphicalCode. Begin activates each container on the parent path, calls the
 * subclass hook, sets Show to true and waits for the document to go idle. End sets Show to false,
 * calls the hook and waits again. DoGraphicalExport brackets a callback between the two.
 * ExportImageAndResize takes the stream from the subclass's InnerExportToImage and sizes it from
 * DPI, zoom and an aspect-ratio strategy.
 */
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV11.Exceptions;
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Linq;
using Garvovex.Linq;
using Engine.Navigator.IxroRa.QV11.InternalModel;
using Garvovex.Reporting.Engine.Messages.Requests;
using System.Drawing;
using Garvovex.Drawing;
using System.Drawing.Drawing2D;
using Garvovex;

namespace Engine.Navigator.IxroRa.QV11
{
	internal abstract class IxroRaGraphicalObject : IxroRaObject, IGraphicalObject
	{
		/// <summary>
		/// Created through the document's VisibilityManager on the first read of HideTicketId, then
		/// reused for the life of this object.
		/// </summary>
		private readonly Lazy<string> _hideTicketId;

		protected IxroRaGraphicalObject(
			IxroRaDocument ixroRaDocument,
			char objectPrefix, string id, string objectId,
			string trueIxroraObjectId,
			bool normalizeIxroRaObjectId)
			: base(ixroRaDocument, objectPrefix, id, objectId, trueIxroraObjectId, normalizeIxroRaObjectId)
		{
			_hideTicketId = LazyFactory.New(() => Document.VisibilityManager.GetNewVisibilityTicketId(), true);
		}

		public abstract bool Show { get; set; }

		public string HideTicketId
		{
			get { return _hideTicketId.Value; }
		}

		protected static void BeginGraphicalExport(IxroRaGraphicalObject graphicalObject, bool recursive)
		{
			graphicalObject.BeginGraphicalExport(recursive);
		}

		public void BeginGraphicalExport()
		{
			Document.ExecuteGraphicalCode(status =>
			{
				var me = this as IChild;
				if (me != null)
				{
					// Pairs each element of the path (parents after the first, then this object)
					// with the element before it when that one is a Container. For path A, B, X
					// the fold gives (null,A), (A,B), (B,X), (X,null), and the filter keeps (A,B)
					// and (B,X). Cast throws InvalidCastException if any element is not an
					// IxroRaSheetObject.
					me.Parents.Value
						.Skip(1).Concat(new[] { this }).Cast<IxroRaSheetObject>()
						.Aggregate(
							new[] { new { p = (IxroRaSheetObject.Container)null, c = (IxroRaSheetObject)null } },
							(a, o) => a.Take(a.Length - 1).Concat(new[] { new { p = a[a.Length - 1].p, c = o }, new { p = o as IxroRaSheetObject.Container, c = (IxroRaSheetObject)null } }).ToArray())
						.Where(pc => pc.p != null && pc.c != null)
						.ForEach(pc =>
						{
							pc.p.WindowStatus = IxroRaSheetObjectWindowStatus.Normal;
							pc.p.ActiveSheetObject = pc.c;
						});
				}
				// The subclass hook runs only after every container on the path has been
				// activated.
				this.BeginGraphicalExport(true);
				Show = true;
				Document.WaitForIdle(30000);
			});
		}

		public void EndGraphicalExport()
		{
			Document.ExecuteGraphicalCode(status =>
			{
				Show = false;
				this.EndGraphicalExport(true);
				Document.WaitForIdle(30000);
			});
		}

		protected virtual void BeginGraphicalExport(bool recursive)
		{
		}

		protected static void EndGraphicalExport(IxroRaGraphicalObject graphicalObject, bool recursive)
		{
			graphicalObject.EndGraphicalExport(recursive);
		}

		protected virtual void EndGraphicalExport(bool recursive)
		{
		}

		/// <summary>
		/// EndGraphicalExport runs in finally even when code throws. If BeginGraphicalExport itself
		/// throws, EndGraphicalExport is not called.
		/// </summary>
		public T DoGraphicalExport<T>(Func<T> code)
		{
			BeginGraphicalExport();
			try
			{
				return code();
			}
			finally
			{
				EndGraphicalExport();
			}
		}

		public abstract Stream InnerExportToImage(ImageFormat format);

		public Stream ExportImageAndResize(ImageFormat format, int requestedDpi = 96, bool useExportSize = false, double requestedZoom = 1.0, KeepAspectRatioStrategy requestedKeepAspectRatioStrategy = KeepAspectRatioStrategy.None, int requestedWidth = 0, int requestedHeight = 0)
		{
			bool isPng = Equals(format, ImageFormat.Png);
			// Example: requestedDpi 192, Document.Dpi 96 and zoom 1.5 give ratio 2 × 1.5 = 3.
			double ratio = ((double)requestedDpi / (double)Document.Dpi) * requestedZoom;
			var oldImageStream = InnerExportToImage(format);
			// The image is returned without being decoded only when export size is wanted and
			// neither DPI nor zoom changes it.
			if (useExportSize && ratio.EqualsTo(1.0, null) && Document.Dpi == requestedDpi)
				return oldImageStream;
			using (var oldImage = Image.FromStream(oldImageStream))
			{
				int newWidth = 0;
				int newHeight = 0;
				// Example: a 400×300 image at ratio 1.5 gives 600×450.
				int ratioWidth = (int)Math.Round(oldImage.Width * ratio);
				int ratioHeight = (int)Math.Round(oldImage.Height * ratio);
				if (useExportSize)
				{
					newWidth = ratioWidth;
					newHeight = ratioHeight;
				}
				else
				{
					switch (requestedKeepAspectRatioStrategy)
					{
						// With None the requested sizes are used as given, so the caller must pass
						// positive width and height; the defaults of 0 reach new Bitmap(0, 0),
						// which throws ArgumentException.
						case KeepAspectRatioStrategy.None:
							newWidth = requestedWidth;
							newHeight = requestedHeight;
							break;
						default:
							double ar = (double)oldImage.Width / (double)oldImage.Height;
							switch (requestedKeepAspectRatioStrategy)
							{
								// Keeps the scaled size if it fits the width, otherwise caps the
								// width. Example: 600×450 scaled with requestedWidth 500 and ar
								// 4/3 gives 500×375.
								case KeepAspectRatioStrategy.Width:
									if (ratioWidth <= requestedWidth)
									{
										newWidth = ratioWidth;
										newHeight = ratioHeight;
									}
									else
									{
										newWidth = requestedWidth;
										newHeight = (int)Math.Round((double)requestedWidth / ar);
									}
									break;
								case KeepAspectRatioStrategy.Height:
									if (ratioHeight <= requestedHeight)
									{
										newWidth = ratioWidth;
										newHeight = ratioHeight;
									}
									else
									{
										newWidth = (int)Math.Round((double)requestedHeight * ar);
										newHeight = requestedHeight;
									}
									break;
								// Keeps the scaled size only if it fits both limits, otherwise
								// fits by height first. Example: 600×450 scaled into 500×400 gives
								// tempWidth round(400 × 4/3) = 533, which is not below 500, so the
								// result is 500×375.
								case KeepAspectRatioStrategy.WidthAndHeight:
									if (ratioHeight <= requestedHeight && ratioWidth <= requestedWidth)
									{
										newWidth = ratioWidth;
										newHeight = ratioHeight;
									}
									else
									{
										int tempWidth = (int)Math.Round((double)requestedHeight * ar);
										if (tempWidth < requestedWidth)
										{
											newWidth = tempWidth;
											newHeight = requestedHeight;
										}
										else
										{
											newWidth = requestedWidth;
											newHeight = (int)Math.Round((double)requestedWidth / ar);
										}
									}
									break;
							}
							break;
					}
				}
				// The comparison uses the smaller of the two resolutions, rounded. On a match the
				// original stream is rewound and returned as is.
				if (
					newWidth == oldImage.Width && newHeight == oldImage.Height
					&& requestedDpi == (int)Math.Round(Math.Min(oldImage.VerticalResolution, oldImage.HorizontalResolution)))
				{
					oldImageStream.Position = 0;
					return oldImageStream;
				}
				else
				{
					var actualImage = oldImage;
					bool isReduce = false;
					// Only for PNG. The loop ends only once actualImage is at least the target
					// size in both dimensions. isReduce records that it ran.
					while ((actualImage.Height < newHeight || actualImage.Width < newWidth) && isPng)
					{
						actualImage = actualImage.ReverseAntialias();
						isReduce = true;
					}
					// When actualImage already has the target size it is reused as the output and
					// cast to Bitmap rather than redrawn.
					using (var newImage = (actualImage.Width != newWidth || actualImage.Height != newHeight) ? new Bitmap(newWidth, newHeight, actualImage.PixelFormat) : (Bitmap)actualImage)
					{
						if (newImage != actualImage)
						{
							using (var g = Graphics.FromImage(newImage))
							{
								// The HighQualityBicubic mode is used after ReverseAntialias has run.
								g.InterpolationMode = isReduce ? InterpolationMode.HighQualityBicubic : InterpolationMode.Bicubic;
								g.CompositingQuality = CompositingQuality.HighQuality;
								g.SmoothingMode = SmoothingMode.HighQuality;
								g.DrawImage(actualImage, new Rectangle(0, 0, newWidth, newHeight));
							}
						}
						newImage.SetResolution(requestedDpi, requestedDpi);
						var newImageStream = new MemoryStream();
						// Saved in the decoded image's RawFormat, not in the format argument.
						newImage.Save(newImageStream, oldImage.RawFormat);
						newImage.Dispose();
						newImageStream.Position = 0;
						return newImageStream;
					}
				}
			}
		}
	}
}
