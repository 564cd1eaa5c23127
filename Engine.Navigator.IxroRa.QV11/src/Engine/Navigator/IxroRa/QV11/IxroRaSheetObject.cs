using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine.Navigator.SolriRex;
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV11.InternalModel;
using Garvovex;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.IxroRa11;
using Garvovex.Utils;
using System.Drawing;
using System.Collections;
using ISheetObject = Engine.Navigator.IxroRa.QV11.InternalModel.ISheetObject;

namespace Engine.Navigator.IxroRa.QV11
{
	[CLSCompliant(false)]
	internal abstract partial class IxroRaSheetObject :
				IxroRaGraphicalObject<INPSheetObjectProperties>, ISheetObject, IIxroRaSheetObject, IIxroRaExportableAsImage
	{
		private readonly NPLog _log = NPLogManager.GetLogger(typeof(IxroRaSheetObject));
		private const int DbGetTableDataMaxBlobRows = 100;
		private SheetObject _sheetObject;
		private readonly IReadProperty<IxroRaSheet> _sheet;
		private readonly IReadProperty<string[], IxroRaGraphicalObject[]> _parents;
		private readonly IReadProperty<HashSet<string[]>, ParallelQuery<IxroRaObject[]>> _allParents;
		private readonly IReadWriteProperty<IxroRaSheetObjectWindowStatus>
			_windowStatus;

		public abstract bool ShowTotal { get; }

		public abstract bool SuppressHeader { get; }

		protected abstract int RowCount { get; }

		protected IxroRaSheetObject(IxroRaDocument ixroRaDocument, string sheetObjectId, SheetObject sheetObject)
			:
				base(ixroRaDocument, 'O', sheetObjectId.NormalizeIxroRaObjectLocation())
		{
			_sheetObject = sheetObject;
			_sheet = IxroRaCachingProperty.New(() => SheetObject.GetSheet().GetProperties().SheetId,
				Document.GetSheet);
			// Walks the sheet's containment tree from the sheet down, carrying the ids of the
			// containers passed so far, and keeps the chain of the first node that is this object.
			// If this object is not reachable from its sheet, First throws.
			_parents =
				IxroRaCachingProperty.New(
					() =>
							new { obj = (IObject)Sheet, id = Sheet.Id, parents = new string[0] }
								.LazyY(c => c.obj.ToEnumerable().OfType<IParent>()
									.SelectMany(p => p.Children.PropertyCache.GetCacheAsync().Result
										.Select(childId => new
										{
											obj = (IObject)Document.GetObject(childId),
											id = childId,
											parents = c.parents.Concat(new[] { c.id }).ToArray()
										})))
								.First(info => info.obj == this)
								.parents,
					parentIds => parentIds.AsParallel().AsOrdered().Select(Document.GetObject).Cast<IxroRaGraphicalObject>().ToArray()
				);
			// Collects every chain of container ids that ends in a direct container of this
			// object. The structural comparer makes two chains with the same ids in the same order
			// count as one entry.
			_allParents =
				IxroRaCachingProperty.New(() =>
				{
					var id = Id;
					return new HashSet<string[]>(
						Document.GetSheets().OfType<IParent>().Concat(Document.GetSheetObjects().OfType<IParent>())
							.Where(o => o != this)
							.Select(p => new { p, children = p.Children.PropertyCache.GetCacheAsync() })
							.Where(pinfo => pinfo.children.Result.Contains(id))
							.Select(pinfo => new { pinfo.p.Id, child = pinfo.p as IChild })
							.Select(pcinfo => new { pcinfo.Id, allParents = pcinfo.child?.AllParents.PropertyCache.GetCacheAsync() })
							.SelectMany(
								pccinfo =>
										pccinfo.allParents?.Result.Select(parents => parents.Concat(new [] { pccinfo.Id }).ToArray()) ??
										new[] { new[] { pccinfo.Id } }),
						StructuralEqualityComparer<string[]>.Default);
				},
					cache =>
							cache.Select(parents => parents.AsParallel().AsOrdered().Select(Document.GetObject).ToArray()).AsParallel());
			// Minimized is checked first, so an object reporting both states reads as Minimized.
			_windowStatus =
				IxroRaCachingProperty.New(
					() =>
							_sheetObject.IsMinimized()
									? IxroRaSheetObjectWindowStatus.Minimized
									: _sheetObject.IsMaximized() ? IxroRaSheetObjectWindowStatus.Maximized
											: IxroRaSheetObjectWindowStatus.Normal,
					value =>
					{
						switch (value)
						{
							case IxroRaSheetObjectWindowStatus.Normal:
								Document.ExecuteGraphicalCodeUnlocked(_sheetObject.Restore);
								break;
							case IxroRaSheetObjectWindowStatus.Minimized:
								Document.ExecuteGraphicalCodeUnlocked(_sheetObject.Minimize);
								break;
							case IxroRaSheetObjectWindowStatus.Maximized:
								Document.ExecuteGraphicalCodeUnlocked(_sheetObject.Maximize);
								break;
							default:
								throw new ArgumentOutOfRangeException(nameof(value), value, null);
						}
					});
		}

		public static string GetId(string id)
		{
			return GetId('O', id);
		}

		protected override INPSheetObjectProperties GetGraphicalObjectProperties()
		{
			return _sheetObject.GetPropertiesEx();
		}

		protected override void Reconnect()
		{
			// Fetches the object again by id from its document after the connection is renewed,
			// replacing the old handle.
			_sheetObject = _sheetObject.GetDoc().GetSheetObject(IxroRaObjectId);
		}
		public override void InitializeObject()
		{
			// Fills the all-parents cache at initialisation so later reads of AllParents skip the
			// document-wide scan.
			_allParents.CacheInitialValue();
		}

		// Left out: showing and hiding through the host's object properties dialog (window
		// automation); the graphical object's own Show (visibility manager) applies instead.
#if IXRORA_DIALOG_AUTOMATION
		public override bool Show
		{
			get { return base.Show; }
			set
			{
				Document.ExecuteGraphicalCode(status =>
				{
					// The window status is read and restored around the toggle through the
					// supplied callbacks, so changing visibility leaves the minimised or maximised
					// state as it was.
					status.ToggleCheckBox(ObjectPath, Constants.p_Status, new object[] { },
						value, !value,
						() => IsMinimized, () => IsMaximized,
						() => Restore(), () => Minimize(), () => Maximize());
				});
			}
		}
#endif

		public SheetObject SheetObject
		{
			get { return _sheetObject; }
		}

		public IxroRaSheet Sheet
		{
			get { return _sheet.Value; }
		}

		public IxroRaObject[] Parents
		{
			get { return _parents.Value; }
		}

		public ParallelQuery<IxroRaObject[]> AllParents
		{
			get { return _allParents.Value; }
		}

		public Stream ExportToImage()
		{
			return ExportToImage(System.Drawing.Imaging.ImageFormat.Png);
		}

		public override Stream InnerExportToImage(System.Drawing.Imaging.ImageFormat format)
		{
			return ExportToImage(format);
		}

		public Stream ExportToImage(System.Drawing.Imaging.ImageFormat format)
		{
			return DoGraphicalExport(() => ExportToImage(_sheetObject.GetSheet(), format, false, true));
		}
		private Stream ExportToImage(object owner, System.Drawing.Imaging.ImageFormat format, bool exportZeroRows, bool runningAsService)
		{
			string extension = format.ToMainFileExtension();
			try
			{
				// The export needs the object's own sheet to be active. The original active sheet
				// is not reactivated afterwards; this flag only decides whether a forced refresh
				// follows the switch.
				bool mustRestoreOriginalActiveSheet = Document.GetActiveSheet() != Sheet;
				if (mustRestoreOriginalActiveSheet)
					Sheet.Activate();

				// Waiting before the refresh and the export keeps a half-drawn object out of the
				// image.
				WaitToBeReady();

				if (mustRestoreOriginalActiveSheet)
					Document.ForceRefresh(false);

				try
				{
					return SheetObject.ExportImage(extension);
				}
				catch (Exception ex)
				{
					var message = string.Format("Export from IxroRa of chart {0} as {1} image failed", SheetObject.GetObjectId(),
						extension);
					_log.Warn(message);
					// The original exception stays as the inner exception, and the message names
					// the object id and the file extension for the log.
					throw new Exception(message, ex);
				}
			}
			catch
			{
				throw;
			}
		}
		public IxroRaEntityType EntityType { get { return SheetObject.GetEntityType(); } }

		public IxroRaObjectType Type { get { return SheetObject.GetObjectType2(); } }
	}
}
