/*
 * Extension methods over the automation object model. They wrap each kind of sheet object in a
 * property adapter, enumerate sheets, sheet objects and fields, find document and application
 * windows, and export or print objects. Each property adapter fetches a native properties object
 * once, in its constructor, exposes selected values through deferred read wrappers, and writes
 * that same object back when Apply is called. Native array properties are exposed as lock-guarded
 * lists that create an item wrapper the first time an index is read and keep it in that slot.
 * Window lookups go from the application's process to its main window that has an MDIClient child,
 * then to the MDI child windows. Exports write through a temporary file and return the result as a
 * stream.
 */
namespace Engine.Navigator.IxroRa.QV11
{
	using JaldaRex.Reporting;
	using Garvovex;
	using Garvovex.IxroRa11;
	using Garvovex.Windows;
	using Garvovex.Windows.Win32;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Drawing;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using Engine.Navigator.IxroRa.QV11.Exceptions;
	using IOPath = System.IO.Path;

	internal static class Extensions
	{
		#region SheetObject
		
		/// <summary>
		/// Each call builds a new adapter, which calls GetProperties on the button again; adapters
		/// from separate calls apply their own properties objects independently.
		/// </summary>
		public static INPButtonProperties GetPropertiesEx(this Button @this)
		{
			return new ButtonProperties(@this);
		}

		public static INPContainerProperties GetPropertiesEx(this Container @this)
		{
			return new ContainerProperties(@this);
		}

		public static INPCurrentSelectionProperties GetPropertiesEx(this CurrentSelection @this)
		{
			return new CurrentSelectionProperties(@this);
		}

		public static INPCustomObjectProperties GetPropertiesEx(this CustomObject @this)
		{
			return new CustomObjectProperties(@this);
		}

		/// <summary>
		/// Base of every sheet object adapter. Show is derived from the subclass's Frame, and Apply
		/// runs InnerApply, where each subclass writes its properties object back and then calls
		/// this no-op base.
		/// </summary>
		private abstract class SheetObjectProperties : INPSheetObjectProperties
		{
			private readonly IReadProperty<ICondDef> _show;

			protected SheetObjectProperties()
			{
				// Frame must not be read in this constructor, because subclass constructors assign
				// their frame property only after this one returns. The value is therefore reached
				// only through the lambda.
				_show = CachingProperty.New(() => Frame.Show);
			}

			protected abstract SheetObject BaseSheetObject { get; }

			public abstract IFrame Frame { get; }
			
			public ICondDef Show
			{
				get { return _show.Value; }
			}

			protected virtual void InnerApply()
			{
			}
			
			public void Apply()
			{
				InnerApply();
			}
		}
		
		/// <summary>
		/// Typed layer that keeps the concrete object for SetProperties calls and gives the base
		/// class a SheetObject view of it.
		/// </summary>
		private abstract class SheetObjectProperties<TSheetObject> : SheetObjectProperties
		{
			private readonly TSheetObject _sheetObject;
			
			protected SheetObjectProperties(TSheetObject sheetObject)
			{
				_sheetObject = sheetObject;
			}

			protected sealed override SheetObject BaseSheetObject
			{
				// The cast goes through object because TSheetObject has no constraint. A type
				// argument that is not a SheetObject fails here with InvalidCastException.
				get { return (SheetObject)((object)_sheetObject); }
			}

			protected TSheetObject SheetObject
			{
				get { return _sheetObject; }
			}
		}
		
		/// <summary>
		/// Button properties expose Frame directly, with no layout step in between; the search
		/// object and container adapters work the same way.
		/// </summary>
		private class ButtonProperties : SheetObjectProperties<Button>, INPButtonProperties
		{
			private readonly IButtonProperties _properties;
			private readonly IReadProperty<IFrame> _frame;

			public ButtonProperties(Button button) : base(button)
			{
				// Fetched once per adapter; Apply writes exactly this object back through
				// SetProperties.
				_properties = button.GetProperties();
				_frame = CachingProperty.New(() => _properties.Frame);
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				// Writes the properties object taken in the constructor back to the button before
				// the no-op base call.
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}
		}
		
		private class ContainerProperties : SheetObjectProperties<Container>, INPContainerProperties
		{
			private readonly IContainerProperties _properties;
			private readonly IReadProperty<IFrame> _frame;

			public ContainerProperties(Container container) : base(container)
			{
				_properties = container.GetProperties();
				_frame = CachingProperty.New(() => _properties.Frame);
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}
		}
		
		/// <summary>
		/// Frame is reached in two steps, from the properties to Layout and from Layout to Frame,
		/// and the frame lambda reuses the layout wrapper.
		/// </summary>
		private class CurrentSelectionProperties : SheetObjectProperties<CurrentSelection>, INPCurrentSelectionProperties
		{
			private readonly ICurrentSelectionProperties _properties;
			private readonly IReadProperty<ICurrentSelectionLayout> _layout;
			private readonly IReadProperty<IFrame> _frame;

			public CurrentSelectionProperties(CurrentSelection currentSelection) : base(currentSelection)
			{
				_properties = currentSelection.GetProperties();
				_layout = CachingProperty.New(() => _properties.Layout);
				_frame = CachingProperty.New(() => _layout.Value.Frame);
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}
		}
		
		private class CustomObjectProperties : SheetObjectProperties<CustomObject>, INPCustomObjectProperties
		{
			private readonly ICustomObjectProperties _properties;
			private readonly IReadProperty<ICustomObjectLayout> _layout;
			private readonly IReadProperty<IFrame> _frame;

			public CustomObjectProperties(CustomObject sheetObject) : base(sheetObject)
			{
				_properties = sheetObject.GetProperties();
				_layout = CachingProperty.New(() => _properties.Layout);
				_frame = CachingProperty.New(() => _layout.Value.Frame);
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}
			
			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}
		}

		#endregion SheetObject

		#region SheetInfo + SheetObjectInfo

		/// <summary>
		/// Probes internal control numbers 0, 1, 2 and so on in parallel and stops at the first
		/// index that returns null, so objects after a gap in the numbering are not reached.
		/// AsOrdered keeps index order, so TakeWhile cuts at the lowest null index.
		/// </summary>
		public static ParallelQuery<SheetObject> GetSheetObjects(this Doc @this)
		{
			return ParallelEnumerable.Range(0, Int32.MaxValue)
				.AsOrdered()
				.Select(@this.GetSheetObjectByInternalCtlNo)
				.TakeWhile(obj => !ReferenceEquals(obj, null));
		}

		/// <summary>
		/// Wraps each object in a SheetObjectInfo whose id and sheet are read only on first access.
		/// </summary>
		public static ParallelQuery<ISheetObjectInfo> GetSheetObjectInfos(this Doc @this)
		{
			return @this.GetSheetObjects()
				.Select(so => new SheetObjectInfo(so))
				.Cast<ISheetObjectInfo>();
		}

		/// <summary>
		/// Returns the number of leading non-null indices, assuming the objects occupy 0 to
		/// count-1. A positive previousCount is tested first with two lookups. If index
		/// previousCount-1 exists and previousCount does not, previousCount is returned; otherwise
		/// it narrows the range of the search.
		/// </summary>
		public static int GetSheetObjectsCount(this Doc @this, int? previousCount = null)
		{
			int min, max;

			if (previousCount != null && previousCount.Value > 0)
			{
				var firstIndex = previousCount.Value - 1;

				var firstEntry = @this.GetSheetObjectByInternalCtlNo(firstIndex);

				if (firstEntry != null)
				{
					var firstNotExistingIndex = previousCount.Value;

					var secondEntry = @this.GetSheetObjectByInternalCtlNo(firstNotExistingIndex);

					// Check if we were right
					if (secondEntry == null)
					{
						return previousCount.Value;
					}

					// Index previousCount exists, so the count is at least previousCount+1 and the
					// search starts one past it.
					min = firstNotExistingIndex + 1;
					max = Int32.MaxValue - 1;
				}
				else
				{
					min = 0;
					// Index previousCount-1 is missing, so the highest existing index is at most
					// previousCount-2. For example, previousCount 12 with objects 0 to 9 searches
					// 0 to 10 and ends with 10.
					max = firstIndex - 1;
				}
			}
			else
			{
				min = 0;
				max = Int32.MaxValue - 1;
			}

			while (min <= max)
			{
				// The probe lies a quarter of the way into the range rather than at its middle.
				// The long arithmetic keeps min+max from overflowing. Example: min 0 and max
				// 2147483646 give (0 + 1073741823) / 2 = 536870911.
				var index = (int)((min + ((long)min + max) / 2) / 2);

				var entry = @this.GetSheetObjectByInternalCtlNo(index);

				if (entry != null)
					min = index + 1;
				else
					max = index - 1;
			}

			// min ends one past the highest index found, which is the count. For example, objects
			// 0 to 9 and no previousCount end with min 10.
			return min;
		}

		/// <summary>
		/// Projects GetSheetInfos onto the sheets, keeping its position order.
		/// </summary>
		public static ParallelQuery<Sheet> GetSheets(this Doc @this)
		{
			if (@this == null)
				throw new ArgumentNullException("this");

			return @this.GetSheetInfos()
				.Select(si => si.Sheet);
		}

		/// <summary>
		/// Unites sheets reachable through their objects with sheets at positions that no object
		/// covers, and orders the union by sheet position.
		/// </summary>
		public static ParallelQuery<ISheetInfo> GetSheetInfos(this Doc @this)
		{
			if (@this == null)
				throw new ArgumentNullException("this");

			// Many objects share a sheet, so ToLookup groups them by sheet id first and
			// ToDictionary keeps the first SheetInfo per id. ToDictionary alone would throw on the
			// duplicate keys.
			var sheetsFromSheetObjects = @this.GetSheetObjectInfos()
				.Select(so => so.SheetInfo)
				.ToLookup(s => s.Id)
				.ToDictionary(l => l.Key, l => l.First());

			// Positions not covered by any object's sheet are looked up with the index as an
			// invariant-culture string. A lookup whose SheetInfo has a null Id is dropped, and so
			// is any sheet whose id was already found.
			var hiddenSheetsEnumerator = ParallelEnumerable.Range(0, @this.NoOfSheets())
				.Except(sheetsFromSheetObjects.Values.AsParallel().Select(si => si.Position))
				.Select(i => i.ToString(CultureInfo.InvariantCulture))
				.Select(si => new SheetInfo(@this.GetSheet(si)))
				.Where(soi => soi.Id != null && !sheetsFromSheetObjects.ContainsKey(soi.Id))
				.Cast<ISheetInfo>();

			// OrderBy merges both parts into one ascending sequence; reading Position triggers
			// each sheet's deferred position lookup.
			return hiddenSheetsEnumerator.Concat(
				sheetsFromSheetObjects.Values.AsParallel()
			).OrderBy(soi => soi.Position);
		}

		/// <summary>
		/// With legacy false this is the same as GetSheetInfos(). With true, sheets are read by
		/// index only, and sheets sharing a position collapse to the first one grouped.
		/// </summary>
		public static ParallelQuery<ISheetInfo> GetSheetInfos(this Doc @this, bool legacy)
		{
			if (@this == null)
				throw new ArgumentNullException("this");

			if (!legacy) return @this.GetSheetInfos();
			
			// This algorithm is buggy. It misses hidden sheets
			return ParallelEnumerable.Range(0, @this.NoOfSheets())
				.Select(i => i.ToString(CultureInfo.InvariantCulture))
				.Select(si => new SheetInfo(@this.GetSheet(si)))
				.GroupBy(si => si.Position, (p, sii) => sii.First())
				.Cast<ISheetInfo>();
		}

		/// <summary>
		/// Returns null when SheetInfo ends with a null Id. That happens when GetSheetById yields
		/// no sheet, since the constructor then leaves the id unset, or when the sheet's SheetId is
		/// null.
		/// </summary>
		public static ISheetInfo GetSheetInfoById(this Doc @this, string sheetId)
		{
			var result = new SheetInfo(@this.GetSheetById(sheetId));

			return result.Id == null ? (ISheetInfo)null : result;
		}

		/// <summary>
		/// Holds a sheet and reads its id and position through Lazy values from LazyFactory, so
		/// each is fetched on first access only.
		/// </summary>
		private class SheetInfo : ISheetInfo
		{
			private readonly Sheet _sheet;
			private readonly Lazy<string> _id;
			private readonly Lazy<int> _position;

			public SheetInfo(Sheet sheet)
			{
				// A null sheet leaves every field unset, and Id then returns null; GetSheetInfos
				// and GetSheetInfoById use that null id to detect a missing sheet.
				if (sheet == null)
					return;

				_sheet = sheet;
				_id = LazyFactory.New(() => _sheet.GetProperties().SheetId, true);
				_position = LazyFactory.New(() => _sheet.GetPosition(), true);
			}
			
			public SheetInfo(SheetObject sheetObject)
			{
				// The sheet is taken from the object at construction; only the id and position are
				// deferred.
				_sheet = sheetObject.GetSheet();
				_id = LazyFactory.New(() => _sheet.GetProperties().SheetId, true);
				_position = LazyFactory.New(() => _sheet.GetPosition(), true);
			}
			
			public Sheet Sheet
			{
				get { return _sheet; }
			}

			public string Id
			{
				get { return _id != null ? _id.Value : null; }
			}

			public int Position
			{
				get { return _position.Value; }
			}
		}

		/// <summary>
		/// Id and SheetInfo are resolved on first access, so building many infos does not call into
		/// the document until those values are read.
		/// </summary>
		private class SheetObjectInfo : ISheetObjectInfo
		{
			private readonly SheetObject _sheetObject;
			private readonly Lazy<string> _id;
			private readonly Lazy<SheetInfo> _sheetInfo;

			public SheetObjectInfo(SheetObject sheetObject)
			{
				_sheetObject = sheetObject;
				_id = LazyFactory.New<string>(_sheetObject.GetObjectId, true);
				_sheetInfo = LazyFactory.New(() => new SheetInfo(_sheetObject), true);
			}

			public SheetObject SheetObject
			{
				get { return _sheetObject; }
			}

			public string Id
			{
				get { return _id.Value; }
			}

			public ISheetInfo SheetInfo
			{
				get { return _sheetInfo.Value; }
			}
		}

		#endregion SheetInfo + SheetObjectInfo

		#region FieldInfo

		/// <summary>
		/// Field descriptions are read once, up front. AsOrdered keeps their order, and each
		/// FieldInfo keeps its own description for deferred reads.
		/// </summary>
		public static ParallelQuery<IFieldInfo> GetFieldInfos(this Doc @this)
		{
			var descriptions = @this.GetFieldDescriptions();

			return ParallelEnumerable.Range(0, descriptions.Count)
				.AsOrdered()
				.Select(i => new FieldInfo(@this, descriptions[i]))
				.Cast<IFieldInfo>();
		}

		private class FieldInfo : IFieldInfo
		{
			private readonly Doc _doc;
			private readonly string _name;

			private Lazy<Field> _field;
			private readonly Lazy<bool> _isNumeric;
			private readonly Lazy<string[]> _srcTables;
			private readonly Lazy<string[]> _tags;

			public FieldInfo(Doc doc, IFieldDescription fieldDescription)
			{
				_doc = doc;
				_name = fieldDescription.Name;
				_field = LazyFactory.New(() => _doc.GetField(_name, null), true);
				_isNumeric = LazyFactory.New(() => fieldDescription.IsNumeric);
				// SrcTables may be null; the null-conditional then yields null instead of
				// throwing, and otherwise GetCastedCopy turns the object array into strings.
				_srcTables = LazyFactory.New(() => ((object[])fieldDescription.SrcTables)?.GetCastedCopy<string>(), true);
				_tags = LazyFactory.New(() => ((object[])fieldDescription.Tags).GetCastedCopy<string>(), true);
			}
			
			public string Name
			{
				get { return _name; }
			}

			public bool IsNumeric
			{
				get { return _isNumeric.Value; }
			}

			public string[] SrcTables
			{
				get { return _srcTables.Value; }
			}

			public string[] Tags
			{
				get { return _tags.Value; }
			}
		}

		#endregion FieldInfo

		#region IsValidDataSource + GetUsername

		/// <summary>
		/// True only when TryGetUsername finds a non-empty user name; the name itself is discarded.
		/// </summary>
		public static bool IsValidDataSource(this Doc @this)
		{
			string userprop;
			return TryGetUsername(@this, out userprop);
		}
		
		/// <summary>
		/// Looks for the user name in two places: first a document variable, then the layout's user
		/// property. Exceptions from either attempt are swallowed and lead to the next step or to
		/// false.
		/// </summary>
		public static bool TryGetUsername(this Doc @this, out string username)
		{
			if (@this == null)
			{
				username = null;
				return false;
			}

			try
			{
				// user = $(NP_USER_3245947ABD374B889C64214E8B0EFAE0)
				var v = @this.GetVariable("NP_USER_3245947ABD374B889C64214E8B0EFAE0");

				// When the variable exists, its content decides the result. An empty value returns
				// false without trying the layout.
				if (v != null)
				{
					username = v.GetContent().String;

					return !String.IsNullOrEmpty(username);
				}
			}
			catch
			{
				// ignore
			}

			// Reached when the variable is missing or reading it threw. The layout value is used
			// as it is, and an empty one gives false.
			try
			{
				// get from data source
				username = @this.GetLayout().QvUser;

				return !String.IsNullOrEmpty(username);
			}
			catch
			{
				// ignore
			}
			
			// Only reached when reading the layout threw.
			username = null;

			return false;
		}

		/// <summary>
		/// Throwing form of TryGetUsername: a null document or a failed lookup ends in
		/// ArgumentException naming doc.
		/// </summary>
		public static string GetUsername(this Doc @this)
		{
			string username;

			if(!@this.TryGetUsername(out username))
				throw new ArgumentException("doc");

			return username;
		}

		#endregion IsValidDataSource + GetUsername

		#region GetWindowHandle + GetFilenameAndQvpFlag + GetFilename + IsQvpDocument + SetDrawEnabled

		/// <summary>
		/// Finds the MDI child window that shows this document by bringing each document window to
		/// the top in turn and asking the application which document is active. Returns IntPtr.Zero
		/// for a null document, a missing application, no document windows or no match.
		/// </summary>
		public static IntPtr GetWindowHandle(this Doc @this)
		{
			if (@this == null)
				return IntPtr.Zero;

			var app = @this.GetApplication();
			if (app == null)
				return IntPtr.Zero;

			IntPtr topHandle;
			// The window on top at call time is captured so the finally block can bring it back.
			var windowHandles = app.GetDocumentWindowHandles(out topHandle).ToArray();
			if (!windowHandles.Any())
				return IntPtr.Zero;

			// This document's path name and qvp-aware filename, compared with each active document
			// when the references differ.
			var filename = @this.GetPathName();
			string docFilename;
			bool docIsQvp;

			@this.GetFilenameAndQvpFlag(out docFilename, out docIsQvp);

			// Drawing of the application window is off while windows are cycled. The finally block
			// restores the original top window and turns drawing back on, on every path including
			// the early returns.
			app.SetDrawEnabled(false);

			try
			{
				foreach (var wh in windowHandles)
				{
					NativeMethods.BringWindowToTop(wh);

					var activeDoc = app.ActiveDocument();

					if (activeDoc != null)
					{
						// The same object matches at once. Otherwise the active document must
						// match the path name and then both the filename and the qvp flag.
						if (activeDoc == @this)
							return wh;

						if (!string.Equals(activeDoc.GetPathName(), filename))
							continue;

						string curFilename;
						bool curIsQvp;

						activeDoc.GetFilenameAndQvpFlag(out curFilename, out curIsQvp);

						if (docIsQvp != curIsQvp || !string.Equals(docFilename, curFilename))
							continue;

						return wh;
					}
				}

				// not found
				return IntPtr.Zero;
			}
			finally
			{
				NativeMethods.BringWindowToTop(topHandle);
				app.SetDrawEnabled(true);
			}
		}
		
		private static void GetFilenameAndQvpFlag(this Doc @this, out string filename, out bool isQvp)
		{
			filename = @this.GetPathName();
			var docPath = @this.Evaluate("=DocumentPath()");
			
			isQvp = !PathEx.HasValidPathChars(filename, false) || !IOPath.IsPathRooted(filename)
				|| !PathEx.HasValidPathChars(docPath, false) || !IOPath.IsPathRooted(docPath)
					|| !FileEx.Equals(filename, docPath);
	
			if (!isQvp)
				return;

			var computerName = @this.Evaluate("=ComputerName()");

			filename = String.Format("qvp://{0}/{1}", computerName, docPath);
		}

		/// <summary>
		/// Returns the path name for a local document and the composed qvp URL otherwise; each call
		/// evaluates expressions in the document.
		/// </summary>
		public static string GetFilename(this Doc @this)
		{
			string filename;
			bool isQvp;

			@this.GetFilenameAndQvpFlag(out filename, out isQvp);

			return filename;
		}
		
		/// <summary>
		/// Same test as GetFilename, returning only the qvp flag.
		/// </summary>
		public static bool IsQvpDocument(this Doc @this)
		{
			string filename;
			bool isQvp;

			@this.GetFilenameAndQvpFlag(out filename, out isQvp);

			return isQvp;
		}

		/// <summary>
		/// Looks up the document window, which cycles the application's windows, and sends the draw
		/// message only when a window is found.
		/// </summary>
		public static void SetDrawEnabled(this Doc @this, bool enabled)
		{
			var hwnd = GetWindowHandle(@this);

			if (hwnd != IntPtr.Zero)
				NativeMethods.SendMessageWMSetDraw(hwnd, enabled);
		}

		#endregion GetWindowHandle + GetFilenameAndQvpFlag + GetFilename + IsQvpDocument + SetDrawEnabled

		#region GraphProperties + StraightTableBoxProperties + PivotTableBoxProperties + ChartProperties

		/// <summary>
		/// Table and chart types share one adapter built on GraphBasics. The overloads below reach
		/// it by casting through object, which throws InvalidCastException if the runtime object is
		/// not a GraphBasics.
		/// </summary>
		public static INPGraphProperties GetPropertiesEx(this GraphBasics @this)
		{
			return new GraphProperties(@this);
		}

		public static INPGraphProperties GetPropertiesEx(this StraightTableBox @this)
		{
			return new GraphProperties((GraphBasics)(object)@this);
		}

		public static INPGraphProperties GetPropertiesEx(this PivotTableBox @this)
		{
			return new GraphProperties((GraphBasics)(object)@this);
		}

		public static INPGraphProperties GetPropertiesEx(this Graph @this)
		{
			return new GraphProperties((GraphBasics)(object)@this);
		}
		
		/// <summary>
		/// Chart and table adapter that also serves as its own INPTableProperties, so
		/// TableProperties returns this and DisplayOrder is on the same instance.
		/// </summary>
		private class GraphProperties : SheetObjectProperties<GraphBasics>, INPGraphProperties, INPTableProperties
		{
			private readonly IGraphProperties _properties;
			private readonly IReadProperty<IGraphLayout> _layout;
			private readonly IReadProperty<IFrame> _frame;
			//
			private readonly IReadProperty<IxroRaReadOnlyArray<IArrayOfChartDimensionDataDef, INPChartDimensionDataDef>> _dimensions;
			private readonly IReadProperty<IxroRaReadOnlyArray<IArrayOfArrayOfMainExpressionData, IxroRaReadOnlyArray<IArrayOfMainExpressionData, INPMainExpressionData>>> _expressions;
			//
			private readonly IReadProperty<ITableProperties> _tableProperties;
			private readonly IReadProperty<Int32[]> _displayOrder;
			
			public GraphProperties(GraphBasics graphBasics) : base(graphBasics)
			{
				_properties = graphBasics.GetProperties();
				_layout = CachingProperty.New(() => _properties.GraphLayout);
				_frame = CachingProperty.New(() => _layout.Value.Frame);
				//
				_dimensions = CachingProperty.New(() =>
					IxroRaArray.New<IArrayOfChartDimensionDataDef, INPChartDimensionDataDef>(
						_properties.Dimensions,
						ds => ds.Count,
						(ds, i) => new ChartDimensionDataDef(ds[i])));
				// Dimensions and expressions become read-only arrays whose item wrappers are made
				// per index on first read. Expressions form two levels: an outer list whose items
				// are inner arrays of MainExpressionData.
				_expressions = CachingProperty.New(() =>
					IxroRaArray.New<IArrayOfArrayOfMainExpressionData, IxroRaReadOnlyArray<IArrayOfMainExpressionData, INPMainExpressionData>>(
						_properties.Expressions,
						es => es.Count,
						(es, i) => IxroRaArray.New<IArrayOfMainExpressionData, INPMainExpressionData>(
							es[i],
							ess => ess.Count,
							(ess, ii) => new MainExpressionData(ess[ii]))));
				//
				_tableProperties = CachingProperty.New(() => _properties.TableProperties);
				// DisplayOrder casts the native value through object to Array and each element to
				// Int32, producing a new Int32[].
				_displayOrder = CachingProperty.New(() => ((Array)(Object)_tableProperties.Value.DisplayOrder)
					.Cast<Int32>()
					.ToArray());
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}

			public IReadOnlyArrayOf<INPChartDimensionDataDef> Dimensions
			{
				get { return _dimensions.Value; }
			}

			public IReadOnlyArrayOf<IReadOnlyArrayOf<INPMainExpressionData>> Expressions
			{
				get { return _expressions.Value; }
			}

			public INPTableProperties TableProperties
			{
				get { return this; }
			}

			public Int32[] DisplayOrder
			{
				get { return _displayOrder.Value; }
			}
		}
		
		/// <summary>
		/// Read-only view of a conditional expression: its type, converted by GetQVType, and its
		/// expression text.
		/// </summary>
		private class CondExDef : INPCondExDef
		{
			private readonly ICondExDef _condExDef;
			private readonly IReadProperty<String> _expression;
			private readonly IReadProperty<CondExDefType> _type;

			public CondExDef(ICondExDef condExDef)
			{
				_condExDef = condExDef;
				_type = CachingProperty.New(() => _condExDef.GetQVType());
				_expression = CachingProperty.New(() => _condExDef.Expression);
			}
			
			public CondExDefType Type
			{
				get { return _type.Value; }
			}

			public String Expression
			{
				get { return _expression.Value; }
			}
		}
		
		/// <summary>
		/// Plain numeric cast with no range check, so a native value with no matching member passes
		/// through as an undefined CondExDefType.
		/// </summary>
		public static CondExDefType GetQVType(this ICondExDef @this)
		{
			return (CondExDefType)@this.Type;
		}
		
		/// <summary>
		/// Column layout view that also hands out the native column through NativeInstance.
		/// Alignments go through FixAdjust, so out-of-range native values read as None.
		/// </summary>
		private class LTableColLayout : INPLTableColLayout, IIxroRaWrapper<ILTableColLayout>
		{
			private readonly ILTableColLayout _lTableColLayout;
			private readonly IReadProperty<String> _label;
			private readonly IReadProperty<FieldDefEx> _field;
			private readonly IReadProperty<IxroRaHorizontalAlignment> _labelAdjust;
			private readonly IReadProperty<IxroRaHorizontalAlignment> _textAdjust;
			private readonly IReadProperty<IxroRaHorizontalAlignment> _numAdjust;
			
			public LTableColLayout(ILTableColLayout lTableColLayout)
			{
				_lTableColLayout = lTableColLayout;
				// Label and each other value are read through their own property wrapper only when
				// first asked for; the label is the native label's v member.
				_label = CachingProperty.New(() => _lTableColLayout.Label.v);
				_field = CachingProperty.New(() => new FieldDefEx(_lTableColLayout.Field));
				_labelAdjust = CachingProperty.New(() => _lTableColLayout.GetLabelAdjust());
				_textAdjust = CachingProperty.New(() => _lTableColLayout.GetTextAdjust());
				_numAdjust = CachingProperty.New(() => _lTableColLayout.GetNumAdjust());
			}
			
			#region INPLTableColLayout Members

			public String Label
			{
				get { return _label.Value; }
			}

			public INPFieldDefEx Field
			{
				get { return _field.Value; }
			}

			public IxroRaHorizontalAlignment TextAdjust
			{
				get { return _textAdjust.Value; }
			}

			public IxroRaHorizontalAlignment NumAdjust
			{
				get { return _numAdjust.Value; }
			}

			public IxroRaHorizontalAlignment LabelAdjust
			{
				get { return _labelAdjust.Value; }
			}

			#endregion

			#region IIxroRaWrapper<ILTableColLayout> Members
			
			public ILTableColLayout NativeInstance
			{
				get { return _lTableColLayout; }
			}

			#endregion
		}

		/// <summary>
		/// Each alignment reader sends the raw Int16 through FixAdjust. The same three readers
		/// exist for expression visuals and chart dimensions.
		/// </summary>
		public static IxroRaHorizontalAlignment GetLabelAdjust(this ILTableColLayout @this)
		{
			return FixAdjust(@this.LabelAdjust);
		}

		public static IxroRaHorizontalAlignment GetTextAdjust(this ILTableColLayout @this)
		{
			return FixAdjust(@this.TextAdjust);
		}

		public static IxroRaHorizontalAlignment GetNumAdjust(this ILTableColLayout @this)
		{
			return FixAdjust(@this.NumAdjust);
		}

		public static IxroRaHorizontalAlignment GetLabelAdjust(this IExpressionVisualDef @this)
		{
			return FixAdjust(@this.LabelAdjust);
		}

		public static IxroRaHorizontalAlignment GetTextAdjust(this IExpressionVisualDef @this)
		{
			return FixAdjust(@this.TextAdjust);
		}

		public static IxroRaHorizontalAlignment GetNumAdjust(this IExpressionVisualDef @this)
		{
			return FixAdjust(@this.NumAdjust);
		}

		/// <summary>
		/// Flattens the native main expression into one object that answers for the main data, the
		/// expression data and the visual definition, so ExpressionData and ExpressionVisual both
		/// return this.
		/// </summary>
		private class MainExpressionData : INPMainExpressionData, INPExpressionData, INPExpressionVisualDef
		{
			private readonly IMainExpressionData _mainExpressionData;
			private readonly IReadProperty<IExpressionDataEx> _data;
			private IReadProperty<IExpressionData> _expressionData;
			private readonly IReadProperty<IExpressionVisualDef> _expressionVisual;

			private readonly IReadProperty<String> _label;
			private readonly IReadProperty<CondExDef> _enableCondition;
			private readonly IReadProperty<String> _definition;
			private readonly IReadProperty<Boolean> _enable;
			private readonly IReadProperty<CondExDef> _show;
			private readonly IReadProperty<IxroRaHorizontalAlignment> _labelAdjust;
			private readonly IReadProperty<IxroRaHorizontalAlignment> _textAdjust;
			private readonly IReadProperty<IxroRaHorizontalAlignment> _numAdjust;
			private readonly IReadProperty<String> _comment;
			
			public MainExpressionData(IMainExpressionData mainExpressionData)
			{
				_mainExpressionData = mainExpressionData;
				// Every value goes through Data. Label and alignments come from its
				// ExpressionVisual; Definition, Enable, Show and Comment come from its
				// ExpressionData; EnableCondition comes from Data itself.
				_data = CachingProperty.New(() => _mainExpressionData.Data);
				_expressionData = CachingProperty.New(() => _data.Value.ExpressionData);
				_expressionVisual = CachingProperty.New(() => _data.Value.ExpressionVisual);
				//
				_label = CachingProperty.New(() => _expressionVisual.Value.Label.v);
				_enableCondition = CachingProperty.New(() => new CondExDef(_data.Value.EnableCondition));
				_definition = CachingProperty.New(() => _expressionData.Value.Definition.v);
				_enable = CachingProperty.New(() => _expressionData.Value.Enable);
				_show = CachingProperty.New(() => new CondExDef(_expressionData.Value.Show));
				_labelAdjust = CachingProperty.New(() => _expressionVisual.Value.GetLabelAdjust());
				_textAdjust = CachingProperty.New(() => _expressionVisual.Value.GetTextAdjust());
				_numAdjust = CachingProperty.New(() => _expressionVisual.Value.GetNumAdjust());
				_comment = CachingProperty.New(() => _expressionData.Value.Comment);
			}
			
			#region INPMainExpressionData Members

			public INPExpressionData ExpressionData
			{
				get { return this; }
			}

			public INPExpressionVisualDef ExpressionVisual
			{
				get { return this; }
			}

			#endregion

			#region INPExpressionData Members

			public String Label
			{
				get { return _label.Value; }
			}

			public INPCondExDef EnableCondition
			{
				get { return _enableCondition.Value; }
			}

			public String Definition
			{
				get { return _definition.Value; }
			}

			public bool Enable
			{
				get { return _enable.Value; }
			}

			public INPCondExDef Show
			{
				get { return _show.Value; }
			}

			public String Comment
			{
				get { return _comment.Value; }
			}

			#endregion

			#region INPExpressionVisualDef Members

			public IxroRaHorizontalAlignment LabelAdjust
			{
				get { return _labelAdjust.Value; }
			}

			public IxroRaHorizontalAlignment TextAdjust
			{
				get { return _textAdjust.Value; }
			}

			public IxroRaHorizontalAlignment NumAdjust
			{
				get { return _numAdjust.Value; }
			}

			#endregion
		}

		/// <summary>
		/// Values 0 to 3 are cast unchanged to IxroRaHorizontalAlignment; anything else, such as -1
		/// or 7, becomes None.
		/// </summary>
		public static IxroRaHorizontalAlignment FixAdjust(Int16 value)
		{
			if (value >= 0 && value <= 3)
				return (IxroRaHorizontalAlignment)value;

			return IxroRaHorizontalAlignment.None;
		}

		public static IxroRaHorizontalAlignment GetLabelAdjust(this IChartDimensionDataDef @this)
		{
			return FixAdjust(@this.LabelAdjust);
		}

		public static IxroRaHorizontalAlignment GetTextAdjust(this IChartDimensionDataDef @this)
		{
			return FixAdjust(@this.TextAdjust);
		}

		public static IxroRaHorizontalAlignment GetNumAdjust(this IChartDimensionDataDef @this)
		{
			return FixAdjust(@this.NumAdjust);
		}

		
		/// <summary>
		/// Dimension view. PseudoDef is wrapped in FieldDefEx and the conditions in CondExDef,
		/// while Title and Comment come from the v member of the native strings.
		/// </summary>
		private class ChartDimensionDataDef : INPChartDimensionDataDef
		{
			private readonly IChartDimensionDataDef _chartDimensionDataDef;
			private readonly IReadProperty<CondExDef> _enableCondition;
			private readonly IReadProperty<FieldDefEx> _pseudoDef;
			private readonly IReadProperty<String> _title;
			private readonly IReadProperty<Boolean> _showLabel;
			private readonly IReadProperty<IxroRaHorizontalAlignment> _labelAdjust;
			private readonly IReadProperty<IxroRaHorizontalAlignment> _textAdjust;
			private readonly IReadProperty<IxroRaHorizontalAlignment> _numAdjust;
			private readonly IReadProperty<CondExDef> _show;
			private readonly IReadProperty<String> _comment;
			
			public ChartDimensionDataDef(IChartDimensionDataDef chartDimensionDataDef)
			{
				_chartDimensionDataDef = chartDimensionDataDef;
				_enableCondition = CachingProperty.New(() => new CondExDef(_chartDimensionDataDef.EnableCondition));
				_pseudoDef = CachingProperty.New(() => new FieldDefEx(_chartDimensionDataDef.PseudoDef));
				_title = CachingProperty.New(() => _chartDimensionDataDef.Title.v);
				_showLabel = CachingProperty.New(() => _chartDimensionDataDef.ShowLabel);
				_labelAdjust = CachingProperty.New(() => _chartDimensionDataDef.GetLabelAdjust());
				_textAdjust = CachingProperty.New(() => _chartDimensionDataDef.GetTextAdjust());
				_numAdjust = CachingProperty.New(() => _chartDimensionDataDef.GetNumAdjust());
				_show = CachingProperty.New(() => new CondExDef(_chartDimensionDataDef.Show));
				_comment = CachingProperty.New(() => _chartDimensionDataDef.Comment.v);
			}
			
			public INPCondExDef EnableCondition
			{
				get { return _enableCondition.Value; }
			}

			public String Comment
			{
				get { return _comment.Value; }
			}

			public INPFieldDefEx PseudoDef
			{
				get { return _pseudoDef.Value; }
			}

			public String Title
			{
				get { return _title.Value; }
			}

			public bool ShowLabel
			{
				get { return _showLabel.Value; }
			}

			public IxroRaHorizontalAlignment LabelAdjust
			{
				get { return _labelAdjust.Value; }
			}

			public IxroRaHorizontalAlignment TextAdjust
			{
				get { return _textAdjust.Value; }
			}

			public IxroRaHorizontalAlignment NumAdjust
			{
				get { return _numAdjust.Value; }
			}

			public INPCondExDef Show
			{
				get { return _show.Value; }
			}
		}

		#endregion GraphProperties + StraightTableBoxProperties + PivotTableBoxProperties + ChartProperties

		#region TextObjectProperties

		public static INPTextObjectProperties GetPropertiesEx(this TextObject @this)
		{
			return new TextObjectProperties(@this);
		}

		private class TextObjectProperties : SheetObjectProperties<TextObject>, INPTextObjectProperties
		{
			private readonly ITextObjectProperties _properties;
			private readonly IReadProperty<ITextObjectLayout> _layout;
			private readonly IReadProperty<IFrame> _frame;

			public TextObjectProperties(TextObject textObject) : base(textObject)
			{
				// Reads through the base class's SheetObject, which the base constructor has
				// already set, so this is the textObject passed in.
				_properties = SheetObject.GetProperties();
				_layout = CachingProperty.New(() => _properties.Layout);
				_frame = CachingProperty.New(() => _layout.Value.Frame);
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}
		}

		#endregion TextObjectProperties

		#region InputBoxProperties + LineArrowProperties + MultiBoxProperties + SearchObjectProperties + TableBoxProperties + SheetProperties

		public static INPInputBoxProperties GetPropertiesEx(this InputBox @this)
		{
			return new InputBoxProperties(@this);
		}

		public static INPLineArrowProperties GetPropertiesEx(this LineArrow @this)
		{
			return new LineArrowProperties(@this);
		}

		public static INPMultiBoxProperties GetPropertiesEx(this MultiBox @this)
		{
			return new MultiBoxProperties(@this);
		}

		public static INPSearchObjectProperties GetPropertiesEx(this SearchObject @this)
		{
			return new SearchObjectProperties(@this);
		}

		public static INPTableBoxProperties GetPropertiesEx(this TableBox @this)
		{
			return new TableBoxProperties(@this);
		}

		/// <summary>
		/// A sheet is not a sheet object, so it gets the standalone SheetProperties adapter.
		/// </summary>
		public static INPSheetProperties GetPropertiesEx(this Sheet @this)
		{
			return new SheetProperties(@this);
		}

		private class InputBoxProperties : SheetObjectProperties<InputBox>, INPInputBoxProperties
		{
			private readonly IInputBoxProperties _properties;
			private readonly IReadProperty<IInputBoxLayout> _layout;
			private readonly IReadProperty<IFrame> _frame;

			public InputBoxProperties(InputBox inputBox) : base(inputBox)
			{
				_properties = inputBox.GetProperties();
				_layout = CachingProperty.New(() => _properties.Layout);
				_frame = CachingProperty.New(() => _layout.Value.Frame);
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}
		}

		private class LineArrowProperties : SheetObjectProperties<LineArrow>, INPLineArrowProperties
		{
			private readonly ILineArrowProperties _properties;
			private readonly IReadProperty<ILineArrowLayout> _layout;
			private readonly IReadProperty<IFrame> _frame;

			public LineArrowProperties(LineArrow lineArrow) : base(lineArrow)
			{
				_properties = lineArrow.GetProperties();
				_layout = CachingProperty.New(() => _properties.Layout);
				_frame = CachingProperty.New(() => _layout.Value.Frame);
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}
		}

		private class MultiBoxProperties : SheetObjectProperties<MultiBox>, INPMultiBoxProperties
		{
			#region Fields

			private readonly IMultiBoxProperties _properties;
			private readonly IReadProperty<IMultiBoxLayout> _layout;
			private readonly IReadProperty<IFrame> _frame;

			#endregion

			public MultiBoxProperties(MultiBox sheetObject) : base(sheetObject)
			{
				_properties = sheetObject.GetProperties();
				_layout = CachingProperty.New(() => _properties.Layout);
				_frame = CachingProperty.New(() => _layout.Value.Frame);
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}
		}

		private class SearchObjectProperties : SheetObjectProperties<SearchObject>, INPSearchObjectProperties
		{
			private readonly ISearchObjectProperties _properties;
			private readonly IReadProperty<IFrame> _frame;

			public SearchObjectProperties(SearchObject sheetObject) : base(sheetObject)
			{
				_properties = sheetObject.GetProperties();
				_frame = CachingProperty.New(() => _properties.Frame);
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}
		}

		/// <summary>
		/// Adapter that doubles as its own layout view: Layout returns this, and ColLayouts wraps
		/// the native column layouts in a read-only array of LTableColLayout.
		/// </summary>
		private class TableBoxProperties : SheetObjectProperties<TableBox>, INPTableBoxProperties, INPTableBoxLayout
		{
			#region Fields

			private readonly ITableBoxProperties _properties;
			private readonly IReadProperty<ITableBoxLayout> _layout;
			private readonly IReadProperty<IFrame> _frame;
			private readonly IReadProperty<IxroRaReadOnlyArray<IArrayOfLTableColLayout, LTableColLayout>> _colLayouts;
			
			#endregion

			public TableBoxProperties(TableBox tableBox)
				: base(tableBox)
			{
				_properties = tableBox.GetProperties();
				_layout = CachingProperty.New(() => _properties.Layout);
				_frame = CachingProperty.New(() => _layout.Value.Frame);
				// The column array takes its size from the native count when it is created, and
				// each LTableColLayout is built when its index is first read.
				_colLayouts = CachingProperty.New(() =>
					IxroRaArray.New(
						_layout.Value.ColLayouts,
						cl => cl.Count,
						(cl, i) => new LTableColLayout(cl[i])));
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}

			public INPTableBoxLayout Layout
			{
				get { return this; }
			}

			public IReadOnlyArrayOf<INPLTableColLayout> ColLayouts
			{
				get { return _colLayouts.Value; }
			}
		}

		/// <summary>
		/// Sheet counterpart of the sheet object adapters. Properties are fetched once, Show reads
		/// them directly rather than through a frame, and Apply writes them back with
		/// SetProperties.
		/// </summary>
		internal class SheetProperties : INPSheetProperties
		{
			private readonly Sheet _sheet;
			private readonly ISheetProperties _properties;
			private readonly IReadProperty<ICondDef> _show;

			public SheetProperties(Sheet sheet)
			{
				_sheet = sheet;
				_properties = sheet.GetProperties();
				_show = CachingProperty.New(() => _properties.Show);
			}

			#region ISheetProperties Members

			public void Apply()
			{
				_sheet.SetProperties(_properties);
			}

			public ICondDef Show
			{
				get { return _show.Value; }
			}

			#endregion
		}

		#endregion InputBoxProperties + LineArrowProperties + MultiBoxProperties + SearchObjectProperties + TableBoxProperties + SheetProperties

		/// <summary>
		/// Picks the typed adapter from the object's entity type, casting through object to the
		/// matching class. Sliders and calendars share the slider adapter, and web extensions use
		/// the GraphBasics adapter. Unknown and unlisted types throw the error ExceptionManager
		/// builds from the object type.
		/// </summary>
		public static INPSheetObjectProperties GetPropertiesEx(this SheetObject @this)
		{
			switch (@this.GetEntityType())
			{
				case IxroRaEntityType.etListBox:
					return ((ListBox)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etMultiBox:
					return ((MultiBox)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etStatisticsBox:
					return ((StatisticsBox)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etTableBox:
					return ((TableBox)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etButton:
					return ((Button)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etTextArea:
					return ((TextObject)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etCurrentSelectionBox:
					return ((CurrentSelection)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etInputBox:
					return ((InputBox)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etLineArrow:
					return ((LineArrow)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etPivotTable:
					return ((PivotTableBox)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etStraightTableBox:
					return ((StraightTableBox)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etChart:
					return ((Graph)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etCustomObject:
					return ((CustomObject)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etBookmarkObject:
					return ((BookmarkObject)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etSlider:
				case IxroRaEntityType.etCalendar:
					return ((Slider)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etSearchObject:
					return ((SearchObject)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etContainer:
					return ((Container)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etWebExtension:
					return ((GraphBasics)(object)@this).GetPropertiesEx();
				case IxroRaEntityType.etUnknown:
				default:
					throw ExceptionManager.UnsupportedSheetObjectType(@this.GetObjectType());
			}
		}

		#region StatisticsBoxProperties + SliderProperties + BookmarkObjectProperties

		public static INPStatisticsBoxProperties GetPropertiesEx(this StatisticsBox sheetObject)
		{
			return new StatisticsBoxProperties(sheetObject);
		}

		public static INPSliderProperties GetPropertiesEx(this Slider sheetObject)
		{
			return new SliderProperties(sheetObject);
		}

		public static INPBookmarkObjectProperties GetPropertiesEx(this BookmarkObject sheetObject)
		{
			return new BookmarkObjectProperties(sheetObject);
		}

		private class StatisticsBoxProperties : SheetObjectProperties<StatisticsBox>, INPStatisticsBoxProperties
		{
			private readonly IStatisticsBoxProperties _properties;
			private readonly IReadProperty<IStatisticsBoxLayout> _layout;
			private readonly IReadProperty<IFrame> _frame;

			public StatisticsBoxProperties(StatisticsBox statisticsBox) : base(statisticsBox)
			{
				_properties = statisticsBox.GetProperties();
				_layout = CachingProperty.New(() => _properties.Layout);
				_frame = CachingProperty.New(() => _layout.Value.Frame);
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}
		}

		private class SliderProperties : SheetObjectProperties<Slider>, INPSliderProperties
		{
			private readonly ISliderProperties _properties;
			private readonly IReadProperty<ISliderLayout> _layout;
			private readonly IReadProperty<IFrame> _frame;

			public SliderProperties(Slider slider) : base(slider)
			{
				_properties = slider.GetProperties();
				_layout = CachingProperty.New(() => _properties.Layout);
				_frame = CachingProperty.New(() => _layout.Value.Frame);
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}
		}

		private class BookmarkObjectProperties : SheetObjectProperties<BookmarkObject>, INPBookmarkObjectProperties
		{
			private readonly IBookmarkObjectProperties _properties;
			private readonly IReadProperty<IBookmarkObjectLayout> _layout;
			private readonly IReadProperty<IFrame> _frame;

			public BookmarkObjectProperties(BookmarkObject bookmarkObject) : base(bookmarkObject)
			{
				_properties = bookmarkObject.GetProperties();
				_layout = CachingProperty.New(() => _properties.Layout);
				_frame = CachingProperty.New(() => _layout.Value.Frame);
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}
		}
		#endregion StatisticsBoxProperties + SliderProperties + BookmarkObjectProperties
		
		/// <summary>
		/// Accepts only qvp or qvps schemes, compared without regard to case. The document list is
		/// fetched at once, while the URLs are built as the result is enumerated.
		/// </summary>
		public static IEnumerable<Uri> GetServerDocuments(this Global @this, Uri serverUrl)
		{
			if (serverUrl.Scheme == null || (!serverUrl.Scheme.Equals("qvp", StringComparison.OrdinalIgnoreCase) && !serverUrl.Scheme.Equals("qvps", StringComparison.OrdinalIgnoreCase)))
				throw ExceptionManager.InvalidServerUrl(serverUrl, "serverUrl");

			var list = @this.GetServerDocList(serverUrl.GetIxroRaComponents(UriComponents.AbsoluteUri));

			// Generate URLs
			var serverBaseUrl = new Uri(serverUrl.GetIxroRaComponents(UriComponents.Scheme | UriComponents.UserInfo | UriComponents.Host | UriComponents.Port));
			// Each document name is resolved against the base made of scheme, user info, host and
			// port, so any path in serverUrl plays no part in the result.
			return Enumerable.Range(0, list.Count)
				.AsParallel()
				.Select(i => new Uri(serverBaseUrl, list[i].DocName));
		}

		#region GetProcessId + GetProcess + IsAlive + GetWindowHandle + GetWindow + GetDocumentWindowHandles + SetDrawEnabled + GetActiveDocumentOrDefault
		
		/// <summary>
		/// Any exception from GetProcessId yields false with pid -1.
		/// </summary>
		public static bool TryGetProcessId(this Global @this, out int pid)
		{
			try
			{
				pid = @this.GetProcessId();
				return true;
			}
			catch
			{
			}

			pid = -1;

			return false;
		}
		
		/// <summary>
		/// With suppressExceptions the failure value -1 is returned instead of an exception.
		/// </summary>
		public static int GetProcessId(this Global @this, bool suppressExceptions)
		{
			if (!suppressExceptions) return @this.GetProcessId();

			int pid;

			TryGetProcessId(@this, out pid);

			return pid;
		}

		/// <summary>
		/// Returns null for a null application, a failed or zero process id, or a process id with
		/// no running process. The caller disposes the returned Process, as IsAlive and the window
		/// helpers do.
		/// </summary>
		public static Process GetProcess(this Global @this)
		{
			if (@this == null)
				return null;

			int pid;

			if (!TryGetProcessId(@this, out pid) || pid == 0)
				return null;

			try
			{
				return Process.GetProcessById(pid);
			}
			catch
			{
			}

			return null;
		}
		
		/// <summary>
		/// Alive means the process was found and GetHasExitedEx reports it running; the using block
		/// disposes the Process.
		/// </summary>
		public static bool IsAlive(this Global @this)
		{
			using (var p = GetProcess(@this))
				return p != null && !p.GetHasExitedEx();
		}

		/// <summary>
		/// Prefers the process's MainWindowHandle. When that is zero, it looks for a top-level
		/// window with an MDIClient child, first thread by thread and then across all windows by
		/// process id.
		/// </summary>
		public static IntPtr GetWindowHandle(this Global @this)
		{
			using (var p = GetProcess(@this))
			{
				if (p == null)
					return IntPtr.Zero;

				IntPtr mainHandle = p.MainWindowHandle;
				if (mainHandle != IntPtr.Zero)
					return mainHandle;

				// HACK assumes that the window we are looking for contains an MDIClient window
				// cache handlers to avoid delegate instantiations
				NativeMethods.EnumWindowsCallback enumWindowsCallback = null;

				foreach (var t in p.Threads.OfType<ProcessThread>())
				{
					var threadId = t.Id;
					if (enumWindowsCallback == null)
					{
						// Created once and reused for each thread. It stores the first window with
						// an MDIClient child in the captured mainHandle and returns false to stop
						// that thread's enumeration.
						enumWindowsCallback = (wnd, _) =>
						{
							var mdiClient = NativeMethods.FindWindowEx(wnd, IntPtr.Zero, "MDIClient", null);
							if (mdiClient == IntPtr.Zero)
								return true;

							mainHandle = wnd;
							return false;
						};
					}
					NativeMethods.UnsafeEnumThreadWindows(threadId, enumWindowsCallback, IntPtr.Zero);
					
					// A handle set by the callback ends the search at the first thread that owns
					// such a window.
					if (mainHandle != IntPtr.Zero)
						return mainHandle;
				}

				// Where the process lists no threads (Mono), its top-level windows are found by process id.
				return Window.GetWindows(wnd =>
				{
					// Matches windows by owning process id plus an MDIClient child; FirstOrDefault
					// gives IntPtr.Zero when none match.
					NativeMethods.User32.GetWindowThreadProcessId(wnd.Handle, out var processId);
					return processId == p.Id && NativeMethods.FindWindowEx(wnd.Handle, IntPtr.Zero, "MDIClient", null) != IntPtr.Zero;
				}).Select(wnd => wnd.Handle).FirstOrDefault();
			}
		}
		
		/// <summary>
		/// Returns the first window of the process's first listed thread that has an MDIClient
		/// child, or null. The child found during each test is disposed at once.
		/// </summary>
		public static Window GetWindow(this Global @this)
		{
			using (var p = GetProcess(@this))
			{
				if (p == null)
					return null;

				var thread = p.Threads.OfType<ProcessThread>().FirstOrDefault();
				if (thread == null)
				{
					// Where the process lists no threads (Mono), its main window is found by process id.
					var handle = @this.GetWindowHandle();
					// Wraps a non-zero handle from GetWindowHandle in a new Window, else null.
					return handle == IntPtr.Zero ? null : new Window(handle);
				}

				return thread.GetWindows(wnd =>
				{
					using (var mdiClient = wnd.FindChildWindowByClassName("MDIClient"))
						return mdiClient != null;
				}, (wnd, previousCheck) => previousCheck).FirstOrDefault();
			}
		}

		public static IEnumerable<IntPtr> GetDocumentWindowHandles(this Global @this)
		{
			IntPtr currentTopHandle;
			return @this.GetDocumentWindowHandles(out currentTopHandle);
		}

		/// <summary>
		/// Returns the set of MDI child windows under the main window's MDIClient, and through
		/// currentTopHandle the one highest in Z-order. With no main window it returns an empty
		/// sequence and IntPtr.Zero.
		/// </summary>
		public static IEnumerable<IntPtr> GetDocumentWindowHandles(this Global @this, out IntPtr currentTopHandle)
		{
			var wndMain = @this.GetWindowHandle();
			if (wndMain == IntPtr.Zero)
			{
				currentTopHandle = IntPtr.Zero;
				return Enumerable.Empty<IntPtr>();
			}

			var wndMdiClient = NativeMethods.FindWindowEx(wndMain, IntPtr.Zero, "MDIClient", null);

			// users can change the Z-order of the MDI windows, so we need to check all children
			var mdiChildHandles = new HashSet<IntPtr>();
			NativeMethods.UnsafeEnumChildWindows(wndMdiClient, (wnd, _) =>
			{
				// Keeps each enumerated child that has the MDI child extended style; the HashSet
				// holds each handle once.
				if ((NativeMethods.GetWindowLong(wnd, GWL.GWL_EXSTYLE) & (int)WS_EX.WS_EX_MDICHILD) != 0 && !mdiChildHandles.Contains(wnd))
					mdiChildHandles.Add(wnd);
				return true;
			}, IntPtr.Zero);

			// Walks the MDIClient's children from the top of the Z-order down. The first one found
			// in the set becomes currentTopHandle.
			for (var wnd = NativeMethods.GetTopWindow(wndMdiClient); wnd != IntPtr.Zero; wnd = NativeMethods.GetNextWindow(wnd, NativeMethods.GW_HWNDNEXT))
			{
				if (mdiChildHandles.Contains(wnd))
				{
					currentTopHandle = wnd;
					return mdiChildHandles;
				}
			}

			// probably never reached
			currentTopHandle = IntPtr.Zero;
			return mdiChildHandles;
		}

		/// <summary>
		/// Sends the draw message to the main window found by GetWindowHandle, and does nothing if
		/// there is none.
		/// </summary>
		public static void SetDrawEnabled(this Global @this, bool enabled)
		{
			var hwnd = GetWindowHandle(@this);

			if (hwnd != IntPtr.Zero)
				NativeMethods.SendMessageWMSetDraw(hwnd, enabled);
		}
		
		/// <summary>
		/// Only InvalidOperationException maps to null; other exceptions from ActiveDocument
		/// propagate.
		/// </summary>
		public static Doc GetActiveDocumentOrDefault(this Global @this)
		{
			try
			{
				return @this.ActiveDocument();
			}
			catch (InvalidOperationException)
			{
				// There is no active document.
			}
			
			return null;
		}

		#endregion GetProcessId + GetProcess + IsAlive + GetWindowHandle + GetWindow + GetDocumentWindowHandles + SetDrawEnabled + GetActiveDocumentOrDefault

		#region IxroRaCollections

		/// <summary>
		/// Read-only list over a native array. The slot count is read once at construction, and
		/// each slot keeps the wrapper getItem builds the first time that index is read. Code that
		/// may fill a slot holds the upgradeable read lock and switches to write mode through a
		/// Lock.
		/// </summary>
		private class IxroRaReadOnlyArray<TIxroRaArray, TIxroRaItem> : IReadOnlyArrayExOf<TIxroRaItem>, IReadOnlyArrayOf<TIxroRaItem>, IIxroRaWrapper<TIxroRaArray> where TIxroRaItem : class
		{
			#region Fields

			/// <summary>
			/// Default no-recursion policy: entering the write lock from the upgradeable read lock
			/// is allowed, but re-entering the same mode on one thread throws.
			/// </summary>
			private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
			//
			private ItemStore[] _elements;
			//
			private readonly TIxroRaArray _arrayInstance;
			private readonly Func<TIxroRaArray, Int32, TIxroRaItem> _getItem;

			#endregion

			public IxroRaReadOnlyArray(TIxroRaArray arrayInstance, Func<TIxroRaArray, int> getCount, Func<TIxroRaArray, int, TIxroRaItem> getItem)
			{
				_arrayInstance = arrayInstance;
				_getItem = getItem;

				// Allocate (but do not initialize) the buffer
				_elements = new ItemStore[getCount(arrayInstance)];
			}

			#region IIxroRaWrapper<TIxroRaArray> Members

			public TIxroRaArray NativeInstance
			{
				get { return _arrayInstance; }
			}

			#endregion

			#region Protected Members

			/// <summary>
			/// Plain read lock, for code that only inspects slots and never fills them.
			/// </summary>
			protected T ReadElements<T>(Func<IReadOnlyList<ItemStore>, T> code)
			{
				_lock.EnterReadLock();
				try
				{
					return code(_elements);
				}
				finally
				{
					_lock.ExitReadLock();
				}
			}

			/// <summary>
			/// Exclusive access, with the slot array passed by ref so the code can replace it, for
			/// example through Array.Resize.
			/// </summary>
			protected T WriteElements<T>(WriteFunction<T> code)
			{
				_lock.EnterWriteLock();
				try
				{
					return code(ref _elements);
				}
				finally
				{
					_lock.ExitWriteLock();
				}
			}

			protected void WriteElements(WriteAction code)
			{
				WriteElements<object>((ref ItemStore[] elements) =>
				{
					code(ref elements);
					return null;
				});
			}

			/// <summary>
			/// Upgradeable read: one thread at a time may hold it, alongside plain readers, and the
			/// Lock passed in lets the code switch to write mode to change slots.
			/// </summary>
			protected T ReadElements<T>(Func<IReadOnlyList<ItemStore>, Lock, T> code)
			{
				_lock.EnterUpgradeableReadLock();
				try
				{
					return code(_elements, new Lock(this));
				}
				finally
				{
					_lock.ExitUpgradeableReadLock();
				}
			}

			protected void ReadElements(Action<IReadOnlyList<ItemStore>, Lock> code)
			{
				ReadElements<object>((elements, @lock) =>
				{
					code(elements, @lock);
					return null;
				});
			}

			/// <summary>
			/// Must run under the upgradeable lock behind the given Lock. The method call acts on
			/// the array element itself, not a copy of the struct, so the stored value and flag
			/// persist. getItem gets the native array and index only on the slot's first read.
			/// </summary>
			protected TIxroRaItem GetItem(Lock @lock, int index)
			{
				return _elements[index].GetAndStoreValue(@lock, () => _getItem(NativeInstance, index));
			}

			/// <summary>
			/// Compares only slots that were already read, using Object.Equals. An item never
			/// handed out is reported as -1.
			/// </summary>
			protected static Int32 IndexOf(IReadOnlyList<ItemStore> elements, TIxroRaItem item)
			{
				var count = elements.Count;
				for (int i = 0; i < count; i++)
				{
					TIxroRaItem storedItem;
					if (elements[i].TryGetValue(out storedItem) && Object.Equals(storedItem, item))
						return i;
				}

				return -1;
			}

			#endregion

			#region IReadOnlyArrayOf<TIxroRaItem> Members

			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<TIxroRaItem>)this).GetEnumerator();
			}

			IEnumerator<TIxroRaItem> IEnumerable<TIxroRaItem>.GetEnumerator()
			{
				// Builds every item into a List under one upgradeable lock, so the enumerator
				// walks that copy and later changes to the array do not reach it.
				return ReadElements((elements, @lock) => Enumerable.Range(0, elements.Count).Select(i => GetItem(@lock, i)).ToList()).GetEnumerator();
			}

			#endregion

			#region IReadOnlyCollection<TIxroRaItem> Members

			int IReadOnlyCollection<TIxroRaItem>.Count
			{
				// The slot count, which a plain read-only instance never changes after
				// construction.
				get { return ReadElements(e => e.Count); }
			}

			#endregion

			#region IReadOnlyList<TIxroRaItem> Members

			TIxroRaItem IReadOnlyList<TIxroRaItem>.this[int index]
			{
				// An index outside 0 to Count-1 throws IndexOutOfRangeException from the slot
				// array.
				get { return ReadElements((e, l) => GetItem(l, index)); }
			}

			#endregion

			#region IReadOnlyArrayExOf<TIxroRaItem> Members

			Int32 IReadOnlyArrayExOf<TIxroRaItem>.IndexOf(TIxroRaItem item)
			{
				return ReadElements(elements => IndexOf(elements, item));
			}

			Boolean IReadOnlyArrayExOf<TIxroRaItem>.Contains(TIxroRaItem item)
			{
				return ReadElements(e => IndexOf(e, item)) >= 0;
			}

			/// <summary>
			/// Checks its arguments, then checks under the lock that all items fit from arrayIndex.
			/// For example, 3 items at arrayIndex 2 need a target of length 5 or more, or
			/// ArgumentException is thrown.
			/// </summary>
			void IReadOnlyArrayExOf<TIxroRaItem>.CopyTo(TIxroRaItem[] array, Int32 arrayIndex)
			{
				if (array == null)
					throw new ArgumentNullException("array");
				if (arrayIndex < 0)
					throw new ArgumentOutOfRangeException("arrayIndex");

				// Do not enumerate over the local list but the remote list to handle modifications inside the loop correctly
				ReadElements((elements, @lock) =>
				{
					int count = elements.Count;
					if (arrayIndex + count > array.Length)
						throw new System.ArgumentException("array");

					for (int i = 0; i < count; ++i)
					{
						array[arrayIndex++] = GetItem(@lock, i);
					}
				});
			}

			#endregion

			#region Nested Types

			/// <summary>
			/// Delegates that receive the slot array by ref, so write code can resize or replace
			/// it.
			/// </summary>
			protected delegate void WriteAction(ref ItemStore[] elements);
			protected delegate T WriteFunction<out T>(ref ItemStore[] elements);

			/// <summary>
			/// Handle given to code running under the upgradeable read lock. Upgrade and Downgrade
			/// enter and leave the write lock, and the code-taking overloads leave it again in a
			/// finally block.
			/// </summary>
			protected class Lock
			{
				#region Fields

				private readonly IxroRaReadOnlyArray<TIxroRaArray, TIxroRaItem> _array;

				#endregion

				public Lock(IxroRaReadOnlyArray<TIxroRaArray, TIxroRaItem> array)
				{
					_array = array;
				}

				public void Upgrade()
				{
					_array._lock.EnterWriteLock();
				}

				public void Downgrade()
				{
					_array._lock.ExitWriteLock();
				}

				public TResult Upgrade<TResult>(Func<TResult> code)
				{
					Upgrade();
					try { return code(); }
					finally
					{
						Downgrade();
					}
				}

				public void Upgrade(Action code)
				{
					Upgrade<object>(() =>
					{
						code();
						return null;
					});
				}

				public TResult Upgrade<TResult>(WriteFunction<TResult> code)
				{
					// Runs the code against the owning list's slot field by ref, so a resize here
					// replaces the array the list reads from.
					return Upgrade(() => code(ref _array._elements));
				}

				public void Upgrade(WriteAction code)
				{
					Upgrade<object>(() =>
					{
						code(ref _array._elements);
						return null;
					});
				}
			}

			/// <summary>
			/// Per-slot store: a flag for whether the slot was read, and the wrapper stored then. A
			/// default instance is an unread slot, which is how Insert and CopyFrom reset slots.
			/// </summary>
			protected struct ItemStore
			{
				#region Fields

				private bool _read;
				private TIxroRaItem _value;

				#endregion Fields

				#region Methods

				public bool TryGetValue(out TIxroRaItem value)
				{
					if (_read)
					{
						value = _value;
						return true;
					}

					value = default(TIxroRaItem);
					return false;
				}

				public TIxroRaItem GetAndStoreValue(Lock @lock, Func<TIxroRaItem> getItem)
				{
					// A filled slot returns without entering the write lock.
					if (_read)
					{
						return _value;
					}

					@lock.Upgrade();
					try
					{
						// Checked again after entering the write lock; a filled slot returns its
						// stored value without calling getItem.
						if (_read)
							return _value;

						var item = getItem();

						_value = item;
						var result = item;

						// The flag is set only after the value is stored and getItem has returned.
						// An exception from getItem leaves the slot unread, so the next read calls
						// getItem again.
						_read = true;

						return result;
					}
					finally
					{
						@lock.Downgrade();
					}
				}

				#endregion Methods
			}

			#endregion
		}

		/// <summary>
		/// Mutable variant. Each change runs on the native array through the supplied delegates,
		/// and the slot array is moved in step so every kept wrapper stays at its item's index.
		/// </summary>
		private class IxroRaArray<TIxroRaArray, TIxroRaItem> : IxroRaReadOnlyArray<TIxroRaArray, TIxroRaItem>, IArrayOf<TIxroRaItem> where TIxroRaItem : class
		{
			#region Fields
			
			private readonly Func<TIxroRaArray, Int32> _getCount;
			private readonly Action<TIxroRaArray> _add;
			private readonly Action<TIxroRaArray, Int32> _removeAt;
			private readonly Action<TIxroRaArray, Int32, Int32> _move;
			private readonly Action<TIxroRaArray, TIxroRaArray> _copyFrom;

			#endregion

			public IxroRaArray(TIxroRaArray arrayInstance, Func<TIxroRaArray, int> getCount, Func<TIxroRaArray, int, TIxroRaItem> getItem, Action<TIxroRaArray> add, Action<TIxroRaArray, Int32> removeAt, Action<TIxroRaArray, Int32, Int32> move, Action<TIxroRaArray, TIxroRaArray> copyFrom)
				: base(arrayInstance, getCount, getItem)
			{
				_getCount = getCount;
				_add = add;
				_removeAt = removeAt;
				_move = move;
				_copyFrom = copyFrom;
			}

			#region Private Members

			/// <summary>
			/// Appends a native item and grows the slots by one. If index is not the end, the new
			/// native item and its slot both move from the end to index, so with 3 items and index
			/// 1 they move from 3 to 1. The new slot is then read through GetItem.
			/// </summary>
			private TIxroRaItem Insert(IReadOnlyList<ItemStore> elements, Lock @lock, int index)
			{
				@lock.Upgrade((ref ItemStore[] e) =>
				{
					var oldSize = e.Length;
					_add(NativeInstance);
					Array.Resize(ref e, oldSize + 1);
					if (oldSize != index)
					{
						_move(NativeInstance, oldSize, index);
						e.Move(oldSize, index);
					}
					// The target slot is reset to unread, so GetItem builds a wrapper for the new
					// native item instead of returning one kept for another item.
					e[index] = new ItemStore();
				});

				return GetItem(@lock, index);
			}

			/// <summary>
			/// Removes the native item first, then moves its slot to the end and drops it. If the
			/// native removal throws, the slots stay unchanged.
			/// </summary>
			private void RemoveAt(ref ItemStore[] elements, int index)
			{
				_removeAt(NativeInstance, index);
				elements.Move(index, elements.Length - 1);
				Array.Resize(ref elements, elements.Length - 1);
			}

			#endregion

			#region IArrayOf<TIxroRaItem&TIxroRaObj> Members

			/// <summary>
			/// Inserting at the current slot count appends.
			/// </summary>
			TIxroRaItem IArrayOf<TIxroRaItem>.Add()
			{
				return ReadElements((e, l) => Insert(e, l, e.Count));
			}

			TIxroRaItem IArrayOf<TIxroRaItem>.Insert(int index)
			{
				return ReadElements((e, l) => Insert(e, l, index));
			}

			/// <summary>
			/// Equal indices are a no-op. Otherwise the native move and the slot move run together
			/// under the write lock.
			/// </summary>
			void IArrayOf<TIxroRaItem>.Move(Int32 from, Int32 to)
			{
				if (from == to)
					return;

				WriteElements((ref ItemStore[] elements) =>
				{
					_move(NativeInstance, from, to);
					elements.Move(from, to);
				});
			}

			void IArrayOf<TIxroRaItem>.RemoveAt(Int32 index)
			{
				WriteElements((ref ItemStore[] elements) => RemoveAt(ref elements, index));
			}

			/// <summary>
			/// Finds the item among already read slots under the upgradeable lock, then upgrades to
			/// remove it. An item not found returns false.
			/// </summary>
			Boolean IArrayOf<TIxroRaItem>.Remove(TIxroRaItem item)
			{
				return ReadElements((e, l) =>
				{
					var idx = IndexOf(e, item);
					if (idx < 0)
						return false;

					l.Upgrade((ref ItemStore[] elements) => RemoveAt(ref elements, idx));

					return true;
				});
			}

			/// <summary>
			/// Removes native items from the last index down. If a removal throws, the slots are
			/// cut to the items still present and the exception is rethrown: with 5 items and a
			/// failure at index 2, items 4 and 3 are gone and 3 slots remain.
			/// </summary>
			void IArrayOf<TIxroRaItem>.Clear()
			{
				WriteElements((ref ItemStore[] elements) =>
				{
					var index = elements.Length - 1;
					try
					{
						for (; index >= 0; index--)
							_removeAt(NativeInstance, index);
						Array.Resize(ref elements, 0);
					}
					catch
					{
						Array.Resize(ref elements, index + 1);
						throw;
					}
				});
			}

			/// <summary>
			/// The source must wrap the same native array type, or the cast throws
			/// InvalidCastException. After the native copy the slots are resized to the new native
			/// count and all reset, so every item is rebuilt on its next read.
			/// </summary>
			void IArrayOf<TIxroRaItem>.CopyFrom(IArrayOf<TIxroRaItem> from)
			{
				var casted = (IIxroRaWrapper<TIxroRaArray>)(object)from;
				WriteElements((ref ItemStore[] e) =>
				{
					_copyFrom(NativeInstance, casted.NativeInstance);
					var count = _getCount(NativeInstance);
					Array.Resize(ref e, count);
					Array.Clear(e, 0, count);
				});
			}

			#endregion
		}

		/// <summary>
		/// Lets a wrapper hand out the native object it wraps, as CopyFrom needs from its source.
		/// </summary>
		private interface IIxroRaWrapper<out TIxroRaType>
		{
			TIxroRaType NativeInstance { get; }
		}
		
		/// <summary>
		/// Factory methods that let the generic arguments be inferred from the delegates passed in.
		/// </summary>
		private static class IxroRaArray
		{
			public static IxroRaReadOnlyArray<TIxroRaArray, TIxroRaItem> New<TIxroRaArray, TIxroRaItem>(TIxroRaArray arrayInstance, Func<TIxroRaArray, Int32> getCount, Func<TIxroRaArray, Int32, TIxroRaItem> getItem) where TIxroRaItem : class
			{
				return new IxroRaReadOnlyArray<TIxroRaArray, TIxroRaItem>(arrayInstance, getCount, getItem);
			}

			public static IxroRaArray<TIxroRaArray, TIxroRaItem> New<TIxroRaArray, TIxroRaItem>(TIxroRaArray arrayInstance, Func<TIxroRaArray, Int32> getCount, Func<TIxroRaArray, int, TIxroRaItem> getItem, Action<TIxroRaArray> add, Action<TIxroRaArray, Int32> removeAt, Action<TIxroRaArray, Int32, Int32> move, Action<TIxroRaArray, TIxroRaArray> copyFrom) where TIxroRaItem : class
			{
				return new IxroRaArray<TIxroRaArray, TIxroRaItem>(arrayInstance, getCount, getItem, add, removeAt, move, copyFrom);
			}
		}
		
		#endregion

		#region ListBoxProperties

		public static INPListBoxProperties GetPropertiesEx(this ListBox @this)
		{
			return new ListBoxProperties(@this);
		}

		private class ListBoxProperties : SheetObjectProperties<ListBox>, INPListBoxProperties
		{
			private readonly IListBoxProperties _properties;
			private readonly IReadProperty<IListBoxLayout> _layout;
			private readonly IReadProperty<IFrame> _frame;

			public ListBoxProperties(ListBox listBox) : base(listBox)
			{
				_properties = listBox.GetProperties();
				_layout = CachingProperty.New(() => _properties.Layout);
				_frame = CachingProperty.New(() => _layout.Value.Frame);
			}

			public override IFrame Frame
			{
				get { return _frame.Value; }
			}

			protected override void InnerApply()
			{
				SheetObject.SetProperties(_properties);
				base.InnerApply();
			}
		}

		#endregion ListBoxProperties

		#region ExportImage + ExportBiff + ExportCsv

		/// <summary>
		/// Exports the sheet to a temporary image and returns it as a stream. An image that carries
		/// DPI information is returned as exported, rewound to the start. Otherwise it is
		/// re-encoded in the same format by GetDpiNormalizedImage into a new memory stream, and the
		/// original stream, which the image reads from until then, is disposed after that.
		/// </summary>
		public static Stream ExportImage(this Sheet @this, String extension = "png")
		{
			if (@this == null)
				throw new ArgumentNullException("this");
			if (extension == null)
				throw new ArgumentNullException("extension");
			// Leading dots are stripped, so .png and png both give png.
			extension = extension.TrimStart(new[] { '.' });

			// IxroRaBuffer.Write passes the callback a file name to export to, and Read turns the
			// written file into the stream examined below.
			var stream = IxroRaBuffer.Write(extension, fn => @this.ExportBitmapToFile(fn, true)).Read();
			using (var image = Image.FromStream(stream))
			{
				if (image.GetDpi() != null)
				{
					stream.Position = 0L;
					return stream;
				}

				using (var dpiNormalizedImage = image.GetDpiNormalizedImage())
				{
					var result = new MemoryStream();

					// Saving with image.RawFormat keeps the exported encoding, so a PNG export
					// stays PNG.
					dpiNormalizedImage.Save(result, image.RawFormat);
					stream.Dispose();

					result.Position = 0L;

					return result;
				}
			}
		}

		/// <summary>
		/// Same flow as the sheet overload, except that the exporter is the object's own
		/// ExportBitmapToFile, given only the file name.
		/// </summary>
		public static Stream ExportImage(this SheetObject @this, String extension = "png")
		{
			if (@this == null)
				throw new ArgumentNullException("this");
			if (extension == null)
				throw new ArgumentNullException("extension");
			extension = extension.TrimStart(new[] { '.' });

			var stream = IxroRaBuffer.Write(extension, @this.ExportBitmapToFile).Read();
			using (var image = Image.FromStream(stream))
			{
				// Image.FromStream has moved the stream's position, so a stream returned unchanged
				// is first rewound.
				if (image.GetDpi() != null)
				{
					stream.Position = 0L;
					return stream;
				}

				using (var dpiNormalizedImage = image.GetDpiNormalizedImage())
				{
					var result = new MemoryStream();

					dpiNormalizedImage.Save(result, image.RawFormat);
					// The source stream is disposed only after Save, because the image was loaded
					// from it.
					stream.Dispose();

					result.Position = 0L;

					return result;
				}
			}
		}

		/// <summary>
		/// Exports table-like objects to a uniquely named .xls file in the temp folder and returns
		/// a stream that deletes the file when closed. Other entity types, export exceptions and a
		/// missing output file all give null.
		/// </summary>
		public static Stream ExportBiff(this SheetObject @this)
		{
			if (@this == null)
				throw new ArgumentNullException("this");

			var tempFn = IOPath.Combine(IOPath.GetTempPath(), Guid.NewGuid() + ".xls");
			try
			{
				switch (@this.GetEntityType())
				{
					case IxroRaEntityType.etTableBox:
						((TableBox)(Object)@this).ExportBiff(tempFn);
						break;
					// The three ExportEx calls pass the same arguments: 5, false, a semicolon
					// separator and code page 65001, which is UTF-8.
					case IxroRaEntityType.etPivotTable:
						((PivotTableBox)(Object)@this).ExportEx(tempFn, 5, false, ";", 65001);
						break;
					case IxroRaEntityType.etStraightTableBox:
						((StraightTableBox)(Object)@this).ExportEx(tempFn, 5, false, ";", 65001);
						break;
					case IxroRaEntityType.etChart:
						((Graph)(Object)@this).ExportEx(tempFn, 5, false, ";", 65001);
						break;
					default:
						return null;
				}
			}
			catch (Exception)
			{
				// A partly written file is deleted if possible; a failure to delete is ignored.
				if (!File.Exists(tempFn))
					return null;

				try
				{
					File.Delete(tempFn);
				}
				catch { }

				return null;
			}

			if (!File.Exists(tempFn))
				return null;

			// DeleteOnClose removes the temporary file when the caller disposes the stream, and
			// FileShare.None keeps other handles off it until then.
			return new FileStream(tempFn, FileMode.Open, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
		}

		/// <summary>
		/// Covers the same entity types as ExportBiff, but every export goes through IxroRaBuffer
		/// with the caller's separator and code page 65001, and ExportEx gets 1 where ExportBiff
		/// passes 5. Unsupported types return null.
		/// </summary>
		public static Stream ExportCsv(this SheetObject @this, String separator)
		{
			if (@this == null)
				throw new ArgumentNullException("this");

			switch (@this.GetEntityType())
			{
				case IxroRaEntityType.etTableBox:
					// Unlike the ExportEx callbacks, the table box callback returns a fixed true
					// after Export.
					return IxroRaBuffer.Write("xls", _ =>
					{
						((TableBox)(Object)@this).Export(_, separator, 65001, false);
						return true;
					}).Read();
				case IxroRaEntityType.etPivotTable:
					return IxroRaBuffer.Write("xls", _ => ((PivotTableBox)(Object)@this).ExportEx(_, 1, false, separator, 65001)).Read();
				case IxroRaEntityType.etStraightTableBox:
					return IxroRaBuffer.Write("xls", _ => ((StraightTableBox)(Object)@this).ExportEx(_, 1, false, separator, 65001)).Read();
				case IxroRaEntityType.etChart:
					return IxroRaBuffer.Write("xls", _ => ((Graph)(Object)@this).ExportEx(_, 1, false, separator, 65001)).Read();
				default:
					return null;
			}
		}

		#endregion ExportImage + ExportBiff + ExportCsv

		#region PrintEx

		/// <summary>
		/// Prints through the PrintEx of the object's concrete class. etUnknown uses the base
		/// SheetObject method, sliders and calendars share the Slider cast, and unlisted types
		/// throw ArgumentOutOfRangeException.
		/// </summary>
		public static bool PrintEx2(this SheetObject @this, String _PrinterName = null, Boolean _ShowPrinterDlg = false)
		{
			switch (@this.GetEntityType())
			{
				case IxroRaEntityType.etUnknown:
					return @this.PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etListBox:
					return ((ListBox)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etMultiBox:
					return ((MultiBox)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etStatisticsBox:
					return ((StatisticsBox)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etTableBox:
					return ((TableBox)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etButton:
					return ((Button)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etTextArea:
					return ((TextObject)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etCurrentSelectionBox:
					return ((CurrentSelection)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etInputBox:
					return ((InputBox)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etLineArrow:
					return ((LineArrow)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etPivotTable:
					return ((PivotTableBox)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etStraightTableBox:
					return ((StraightTableBox)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etChart:
					return ((Graph)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etCustomObject:
					return ((CustomObject)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etBookmarkObject:
					return ((BookmarkObject)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etSlider:
				case IxroRaEntityType.etCalendar:
					return ((Slider)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etSearchObject:
					return ((SearchObject)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etContainer:
					return ((Container)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				case IxroRaEntityType.etWebExtension:
					return ((GraphBasics)(Object)@this).PrintEx(_PrinterName, _ShowPrinterDlg);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		#endregion PrintEx
	}
}
