/*
 * Turns cached layout property nodes into COM-visible sheet objects that answer the IxroRa 11
 * interfaces. New looks up the exact runtime type of a properties node in a map built by
 * reflection over the nested wrapper classes, each derived from BaseCacheSheetObject<T>. It then
 * invokes that class's constructor with the node, the owning sheet's layout properties and the
 * frame-parent definition. The abstract base keeps those inputs, plus the frame and layout read at
 * construction, and answers shared SheetObject calls such as caption, id, sheet, table info and
 * object type from them. BaseCacheSheetObject<T> derives the object type from T and, for graphs,
 * from the layout's graph-mode string. It also renders a placeholder icon PNG sized from the frame
 * rectangle, and the graph wrapper intercepts COM interface queries so that table and chart
 * interfaces are offered only when the graph mode matches.
 */
namespace Engine.Navigator.IxroRa.QV11.Cache
{
    using Definitions;
    using Garvovex.IxroRa11;
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Base for every cached sheet object. Each one wraps one cached properties node and answers
    /// the IxroRa 11 SheetObject interface from that cached data, without a live server.
    /// </summary>
    internal abstract class CacheSheetObject : CacheBase<DocLayoutSheetObjectProperties>, Garvovex.IxroRa11.SheetObject
    {

        #region Shared

        /// <summary>
        /// Maps each properties type to the constructor of the nested wrapper class built for it.
        /// Only private nested classes whose direct base is a closed BaseCacheSheetObject&lt;T&gt;
        /// qualify; BaseCacheSheetObject&lt;&gt; itself drops out because its base,
        /// CacheSheetObject, is not generic. The key is T and the value is the first public
        /// constructor, so a new wrapper needs exactly one public constructor taking (properties,
        /// sheet, frameParentDef). Two wrappers closed over the same T make ToDictionary throw,
        /// which surfaces as a type-initialization failure on first use of CacheSheetObject.
        /// </summary>
        protected static readonly Dictionary<Type, ConstructorInfo> propertyTypeToConstructor =
            typeof(CacheSheetObject)
                .GetNestedTypes(
                    BindingFlags.NonPublic)
                .Where(t => t.BaseType.IsGenericType
                    && t.BaseType.GetGenericTypeDefinition() == typeof(BaseCacheSheetObject<>))
                .ToDictionary(
                    t => t.BaseType.GetGenericArguments()[0],
                    t => t.GetConstructors()[0]);

        /// <summary>
        /// Picks the wrapper by the properties node's runtime type and builds it through the map
        /// above. Returns null for a null node and also for a node whose exact type has no wrapper,
        /// so callers must handle null. A subclass of a mapped properties type does not match,
        /// because the lookup is by exact Type, not by assignability.
        /// </summary>
        public static CacheSheetObject New(DocLayoutSheetObjectProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
        {
            if (properties == null)
                return null;

            // The key is GetType() of the node, so the mapped types must be the concrete classes
            // the cache deserializes, not their bases or interfaces.
            if (!propertyTypeToConstructor.TryGetValue(properties.GetType(), out var constructor))
                return null;

            // The argument array order must match the wrapper constructors' parameter order; a
            // mismatch in count or type throws from Invoke at run time, not at compile time. An
            // exception thrown inside a constructor arrives wrapped in TargetInvocationException.
            // The as cast gives null only if a mapped constructor built something that is not a
            // CacheSheetObject, which the base-type filter on the map rules out.
            return constructor.Invoke(new object[] { properties, sheet, frameParentDef }) as CacheSheetObject;
        }

        #endregion

        #region Common

        #region Base

        /// <summary>
        /// Generic middle layer shared by every wrapper: T fixes the concrete properties type, so
        /// each subclass gets a typed properties accessor, an object type chosen from T, and the
        /// placeholder-icon export. Wrappers derive from this class rather than from
        /// CacheSheetObject directly, and that derivation is what puts them in the constructor map.
        /// </summary>
        private class BaseCacheSheetObject<T> : CacheSheetObject
            where T : DocLayoutSheetObjectProperties
        {
            /// <summary>
            /// Protected, so it is not a public constructor and could not be picked by
            /// GetConstructors even if this type passed the base-type filter.
            /// </summary>
            protected BaseCacheSheetObject(T properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
                 : base(properties, sheet, frameParentDef) { }
            /// <summary>
            /// Hides the inherited properties member with a T-typed view. The cast succeeds as long
            /// as the base keeps the node handed to it, since the constructor accepts only a T.
            /// </summary>
            protected new T properties { get { return (T)base.properties; } }
            /// <summary>
            /// Resolves the object type anew on every call, with nothing cached. Because T is fixed
            /// per closed class, every instance of a given wrapper takes the same typeof branch;
            /// only the graph wrapper looks further, into its layout's GraphMode string, so one
            /// graph class covers all chart and table modes.
            /// </summary>
            protected override SheetObjectGetObjectType GetObjectType()
            {
                if (typeof(T) == typeof(DocLayoutAllPropertiesDocInternalsObjectPoolGraphProperties))
                {
                    // Given the typeof check above, this conversion cannot yield null for a
                    // non-null node.
                    var graph_properties = properties as DocLayoutAllPropertiesDocInternalsObjectPoolGraphProperties;
                    // The layout returned by GetLayout must be this concrete graph layout type.
                    // The cast sits outside the try below, so any other type throws
                    // InvalidCastException to the caller instead of producing Unknown.
                    var graph_layout = (DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesGraphLayout)graph_properties.GetLayout();

                    try
                    {
                        // Enum.Parse matches the stored string against the member names
                        // case-sensitively, so "GRAPH_MODE_PIE" yields Piechart. A null string, an
                        // empty one or an unknown name throws and is caught below. A numeric
                        // string parses to the enum value with that number even when no member has
                        // it, and then lands in the default branch unless it equals one of the
                        // listed members.
                        switch ((IGraphLayoutGraphMode)Enum.Parse(typeof(IGraphLayoutGraphMode), graph_layout.GraphMode))
                        {
                            case IGraphLayoutGraphMode.GRAPH_MODE_BAR: return SheetObjectGetObjectType.Barchart;
                            case IGraphLayoutGraphMode.GRAPH_MODE_PIE: return SheetObjectGetObjectType.Piechart;
                            case IGraphLayoutGraphMode.GRAPH_MODE_PIVOTTABLE: return SheetObjectGetObjectType.Pivottable;
                            case IGraphLayoutGraphMode.GRAPH_MODE_SCATTER: return SheetObjectGetObjectType.Scatterchart;
                            case IGraphLayoutGraphMode.GRAPH_MODE_LINE: return SheetObjectGetObjectType.Linechart;
                            // A graph in straight-table mode reports a table type, not a chart
                            // type; the query-interface hook relies on this to offer
                            // StraightTableBox.
                            case IGraphLayoutGraphMode.GRAPH_MODE_STRAIGHTTABLE: return SheetObjectGetObjectType.Straighttablebox;
                            case IGraphLayoutGraphMode.GRAPH_MODE_COMBO: return SheetObjectGetObjectType.Combochart;
                            case IGraphLayoutGraphMode.GRAPH_MODE_RADAR: return SheetObjectGetObjectType.Radarchart;
                            case IGraphLayoutGraphMode.GRAPH_MODE_GAUGE: return SheetObjectGetObjectType.Gaugechart;
                            case IGraphLayoutGraphMode.GRAPH_MODE_GRID: return SheetObjectGetObjectType.Gridchart;
                            case IGraphLayoutGraphMode.GRAPH_MODE_BLOCK: return SheetObjectGetObjectType.Blockchart;
                            case IGraphLayoutGraphMode.GRAPH_MODE_FUNNEL: return SheetObjectGetObjectType.Funnelchart;
                            case IGraphLayoutGraphMode.GRAPH_MODE_MEKKO: return SheetObjectGetObjectType.Mekkochart;
                            // Covers modes that parse but have no mapping here. For those,
                            // ExportBitmapToFile draws the generic icon and the graph wrapper
                            // refuses the Graph, straight-table and pivot-table interfaces.
                            default: return SheetObjectGetObjectType.Unknown;
                        }
                    }
                    catch
                    {
                        // Swallows every exception from parsing, so callers such as the
                        // query-interface hook and the icon export see Unknown rather than a parse
                        // error.
                        return SheetObjectGetObjectType.Unknown;
                    }
                }
                else if (typeof(T) == typeof(DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxProperties))
                    return SheetObjectGetObjectType.Tablebox;
                else if (typeof(T) == typeof(DocLayoutAllPropertiesDocInternalsObjectPoolStatisticsBoxProperties))
                    return SheetObjectGetObjectType.Statisticsbox;
                else if (typeof(T) == typeof(DocLayoutAllPropertiesDocInternalsObjectPoolMultiBoxProperties))
                    return SheetObjectGetObjectType.Multibox;
                else if (typeof(T) == typeof(DocLayoutAllPropertiesDocInternalsObjectPoolListBoxProperties))
                    return SheetObjectGetObjectType.Listbox;
                else if (typeof(T) == typeof(DocLayoutAllPropertiesDocInternalsObjectPoolLineArrowProperties))
                    return SheetObjectGetObjectType.Linearrow;
                else if (typeof(T) == typeof(DocLayoutAllPropertiesDocInternalsObjectPoolInputBoxProperties))
                    return SheetObjectGetObjectType.Inputbox;
                else if (typeof(T) == typeof(DocLayoutAllPropertiesDocInternalsObjectPoolCurrentSelectionProperties))
                    return SheetObjectGetObjectType.Currentselectionbox;
                else if (typeof(T) == typeof(DocLayoutAllPropertiesDocInternalsObjectPoolButtonProperties))
                    return SheetObjectGetObjectType.Button;
                else if (typeof(T) == typeof(DocLayoutAllPropertiesDocInternalsObjectPoolTextObjectProperties))
                    return SheetObjectGetObjectType.Textarea;
                else if (typeof(T) == typeof(DocLayoutAllPropertiesDocInternalsObjectPoolSliderProperties))
                    return SheetObjectGetObjectType.Slider;
                else if (typeof(T) == typeof(DocLayoutAllPropertiesDocInternalsObjectPoolContainerProperties))
                    return SheetObjectGetObjectType.Container;

                // Reached for any T with no branch above; a wrapper added to the map without a
                // branch here reports Unknown and gets the generic icon.
                return SheetObjectGetObjectType.Unknown;
            }
            /// <summary>
            /// Writes a PNG placeholder: a flat background the size of the object's frame, scaled
            /// down, with a square type icon drawn inside. Each side comes from frameParentDef.Rect
            /// divided by 3.125, with 200 pixels used for a missing Rect or a non-positive side.
            /// Returns true whenever it completes; failures from the image resource, GDI+ or the
            /// file write surface as exceptions, not as false.
            /// </summary>
            public override bool ExportBitmapToFile(string _FileName)
            {
                // Math.Round rounds midpoints to even by default. A frame 1000 wide gives exactly
                // 320 pixels, while one 640 wide gives 204.8, rounded to 205.
                int width = frameParentDef.Rect != null && frameParentDef.Rect.Width > 0 ? (int)Math.Round(frameParentDef.Rect.Width / 3.125) : 200;
                // Height follows the same rule independently of width, so a missing Rect yields
                // 200 by 200, while a frame 1000 by 625 yields 320 by 200.
                int height = frameParentDef.Rect != null && frameParentDef.Rect.Height > 0 ? (int)Math.Round(frameParentDef.Rect.Height / 3.125) : 200;
                // The icon is a square sized by the shorter side; at 320 by 200 it starts at 200.
                int imageLength = width > height ? height : width;
                // Vertical gap that would centre the square. It is 0 whenever height is the
                // shorter side, which always sends such images into the first branch below.
                int imageTopPos = (height - imageLength) / 2;
                if (imageTopPos < 10) //for safety if it should overlap border
                {
                    // Shrinks the square by 20 minus twice the gap and then pins it to the top, so
                    // all the freed space ends up below the icon. At 320 by 200 the gap is 0, the
                    // square becomes 180 at top 0, and 20 pixels stay below it. A gap of 4 shrinks
                    // the square by 12.
                    imageLength = imageLength - (20 - (imageTopPos * 2));
                    imageTopPos = 0;
                }
                else if (imageTopPos < 20) //if it to close to the border, so it is not looking like the object is bigger
                {
                    // Gaps of 10 to 19 move the square up by 10 without resizing it. For example,
                    // 200 by 230 gives length 200 and gap 15, so top becomes 5 and 25 pixels stay
                    // below. Gaps of 20 or more keep the centred position.
                    imageTopPos = imageTopPos - 10;
                }
                // Horizontal centring uses the length after any shrink above, so the 320 by 200
                // case places the 180 square at left 70.
                int imageLeftPos = (width - imageLength) / 2;

                Stream resource;
                // Picks an embedded image from the same object type GetObjectType reports. Types
                // without a chart-specific image, which includes table, list, multi and statistics
                // boxes, buttons, text, sliders, line arrows and containers, use the generic image
                // in the default branch.
                switch (GetObjectType())
                {
                    case SheetObjectGetObjectType.Barchart: resource = CacheGlobal.GetImageStream("Bar chart.png"); break;
                    case SheetObjectGetObjectType.Piechart: resource = CacheGlobal.GetImageStream("Pie Chart.png"); break;
                    // Pivot and straight table modes of a graph get their own images, like the
                    // chart modes.
                    case SheetObjectGetObjectType.Pivottable: resource = CacheGlobal.GetImageStream("PIvot Table.png"); break;
                    case SheetObjectGetObjectType.Scatterchart: resource = CacheGlobal.GetImageStream("Scatter Chart.png"); break;
                    case SheetObjectGetObjectType.Linechart: resource = CacheGlobal.GetImageStream("Line chart.png"); break;
                    case SheetObjectGetObjectType.Straighttablebox: resource = CacheGlobal.GetImageStream("Straight Table.png"); break;
                    case SheetObjectGetObjectType.Combochart: resource = CacheGlobal.GetImageStream("Combo Chart.png"); break;
                    case SheetObjectGetObjectType.Radarchart: resource = CacheGlobal.GetImageStream("Radar Chart.png"); break;
                    case SheetObjectGetObjectType.Gaugechart: resource = CacheGlobal.GetImageStream("Gauge Chart.png"); break;
                    case SheetObjectGetObjectType.Gridchart: resource = CacheGlobal.GetImageStream("Grid Chart.png"); break;
                    case SheetObjectGetObjectType.Blockchart: resource = CacheGlobal.GetImageStream("Block Chart.png"); break;
                    case SheetObjectGetObjectType.Funnelchart: resource = CacheGlobal.GetImageStream("Funnel Chart.png"); break;
                    case SheetObjectGetObjectType.Mekkochart: resource = CacheGlobal.GetImageStream("Mekko Chart.png"); break;
                    default: resource = CacheGlobal.GetImageStream("IxroRa Object.png"); break;
                }
                // The nested using blocks dispose the graphics context, bitmap, decoded image and
                // stream in reverse order of creation, including when the save throws.
                using (resource)
                {
                    // GDI+ requires the source stream to stay open for as long as the Image is
                    // used, which the enclosing using provides until drawing is done.
                    using (Image image = Image.FromStream(resource))
                    {
                        // A Bitmap built from a width and height alone is 32-bit ARGB and starts
                        // fully transparent, so the fill below is what makes the margins opaque.
                        using (Bitmap bitmap = new Bitmap(width, height))
                        {
                            using (Graphics graphic = Graphics.FromImage(bitmap))
                            {
                                // Fills the whole canvas with one fixed opaque colour before
                                // drawing, so the margins left by the sizing rules show as a flat
                                // background.
                                graphic.Clear(Color.FromArgb(215, 224, 231));
                                // High-quality bicubic sampling is used because the source image
                                // is scaled to whatever square size the frame produced, not drawn
                                // at its native size.
                                graphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                // DrawImage stretches the source to the computed square, so a
                                // non-square source would be distorted.
                                graphic.DrawImage(image, imageLeftPos, imageTopPos, imageLength, imageLength);
                            }
                            // The save runs only after the Graphics object is disposed, so all
                            // drawing is complete in the bitmap. The file is PNG whatever
                            // extension _FileName carries.
                            bitmap.Save(_FileName, ImageFormat.Png);
                        }
                    }
                }
                return true;
            }
        }

        #endregion

        #region Generic Graph

        /// <summary>
        /// Single wrapper for every graph properties node, whatever mode it is in. It implements
        /// the basic graph, straight table, pivot table and chart interfaces together, and uses
        /// ICustomQueryInterface to hide from COM callers the interfaces that do not fit the node's
        /// current graph mode. GetDoc on each interface and the public GetProperties answer from
        /// cached data.
        /// </summary>
        private class CacheGraphBasics : BaseCacheSheetObject<DocLayoutAllPropertiesDocInternalsObjectPoolGraphProperties>,
            ICustomQueryInterface, Garvovex.IxroRa11.GraphBasics, Garvovex.IxroRa11.StraightTableBox, Garvovex.IxroRa11.PivotTableBox, Garvovex.IxroRa11.Graph
        {
            public CacheGraphBasics(DocLayoutAllPropertiesDocInternalsObjectPoolGraphProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
                 : base(properties, sheet, frameParentDef) { }
            /// <summary>
            /// COM query-interface hook. NotHandled lets the runtime's normal lookup continue,
            /// which then succeeds because this class implements the interface; Failed makes the
            /// query report the interface as unsupported. A graph in pivot-table mode thus answers
            /// for PivotTableBox and refuses StraightTableBox and Graph, while a pie chart answers
            /// for Graph only. Any other IID, including SheetObject and GraphBasics, is left to the
            /// runtime. Every query re-parses the graph mode.
            /// </summary>
            CustomQueryInterfaceResult ICustomQueryInterface.GetInterface(ref Guid iid, out IntPtr ppv)
            {
                // The out pointer must be assigned; it is ignored unless the result is Handled,
                // which this hook never returns.
                ppv = IntPtr.Zero;
                // GUID lookup on the interop type reads its Guid attribute, so this compares
                // against the COM IID the caller asked for.
                if (typeof(Garvovex.IxroRa11.StraightTableBox).GUID == iid)
                {
                    // Offered only while the graph is in straight-table mode; Unknown and every
                    // chart mode are refused.
                    if (GetObjectType() == SheetObjectGetObjectType.Straighttablebox)
                        return CustomQueryInterfaceResult.NotHandled;
                    else
                        return CustomQueryInterfaceResult.Failed;
                }
                else if (typeof(Garvovex.IxroRa11.PivotTableBox).GUID == iid)
                {

                    // Offered only while the graph is in pivot-table mode.
                    if (GetObjectType() == SheetObjectGetObjectType.Pivottable)
                        return CustomQueryInterfaceResult.NotHandled;
                    else
                        return CustomQueryInterfaceResult.Failed;
                }
                else if (typeof(Garvovex.IxroRa11.Graph).GUID == iid)
                {
                    // Chart modes listed in graphTypes qualify; the pivot and straight table modes
                    // and Unknown do not.
                    if (graphTypes.Contains(GetObjectType()))
                        return CustomQueryInterfaceResult.NotHandled;
                    else
                        return CustomQueryInterfaceResult.Failed;
                }
                else
                    return CustomQueryInterfaceResult.NotHandled;
            }

            void Garvovex.IxroRa11.GraphBasics.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddBarOffsetExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddBkgColorExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddDimension(string _Name)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddErrorExpression(string _Definition, int _Type, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddExpression(string _Definition)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddExpressionGaugeSegment(int _ExpNo, string _Name, string _Value, IColorAreaDef _Color)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddGaugeSegment(string _Name, string _Value, IColorAreaDef _Color)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddGroupDimension(string _Group)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddLineStyleExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddPiePopoutExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddShowValueExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddStockExpression(string _Definition, int _Type, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddTextColorExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddTextFormatExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.AddVariable(string _Name)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.Attach()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.CanPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.ClearMemberFields(bool _SoftLock)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.GraphBasics.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.GraphBasics.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.Deactivate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.Detach()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.Export(string _FileName, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.ExportEx(string _FileName, int _Mode, bool _Append, string _Separator, int _CodePage)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.ExportHtml(string _FileName)
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.GraphBasics.GetCaption()
            {
                throw new NotImplementedException();
            }
            /// <summary>
            /// Returns the CacheDoc exposed by the base, the same value SheetObject.GetDoc gives.
            /// </summary>
            Doc Garvovex.IxroRa11.GraphBasics.GetDoc()
            {
                return CacheDoc;
            }
            IFrame Garvovex.IxroRa11.GraphBasics.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.GraphBasics.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.GraphBasics.GetObjectType()
            {
                throw new NotImplementedException();
            }
            IArrayOfColorAreaDef Garvovex.IxroRa11.GraphBasics.GetPalette()
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.GraphBasics.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            /// <summary>
            /// Public rather than explicitly qualified, so by C# interface mapping this one method
            /// serves GetProperties for each implemented interface that declares this signature and
            /// has no explicit member of its own. It returns the cached graph node itself through
            /// the T-typed accessor.
            /// </summary>
            public IGraphProperties GetProperties()
            {
                return properties;
            }
            IRect Garvovex.IxroRa11.GraphBasics.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.GraphBasics.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.GraphBasics.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.GraphBasics.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.GraphBasics.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.GraphBasics.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.PrintOut()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.RemoveDimension(int _index)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.RemoveExpression(int _index)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.RemoveVariable(int _index)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.GraphBasics.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.GraphBasics.SetChartType(int _ChartType)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.SetPalette(IArrayOfColorAreaDef _Pal)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.SetProperties(IGraphProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.GraphBasics.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddBarOffsetExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddBkgColorExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddDimension(string _Name)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddErrorExpression(string _Definition, int _Type, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddExpression(string _Definition)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddExpressionGaugeSegment(int _ExpNo, string _Name, string _Value, IColorAreaDef _Color)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddGaugeSegment(string _Name, string _Value, IColorAreaDef _Color)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddGroupDimension(string _Group)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddLineStyleExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddPiePopoutExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddShowValueExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddStockExpression(string _Definition, int _Type, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddTextColorExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddTextFormatExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.AddVariable(string _Name)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.AppendExport(string _Path, string _Separator, int _CodePage)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.Attach()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.CanPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.ClearMemberFields(bool _SoftLock)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.StraightTableBox.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.StraightTableBox.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.Deactivate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.Detach()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.EqualPixWidths(int _RulingColumn)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.Export(string _FileName, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.ExportBiff(string _Path)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.ExportEx(string _FileName, int _Mode, bool _Append, string _Separator, int _CodePage)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.ExportHtml(string _FileName)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.ExportXml(string _Path, int _CodePage)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.GeneralSelect(IArrayOfRect _Selection)
            {
                throw new NotImplementedException();
            }
            ICalculationLimits Garvovex.IxroRa11.StraightTableBox.GetCalculationLimits()
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.StraightTableBox.GetCaption()
            {
                throw new NotImplementedException();
            }
            IRCCell Garvovex.IxroRa11.StraightTableBox.GetCell(int _Row, int _Column)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.StraightTableBox.GetCells(IRect _Rect)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.StraightTableBox.GetCells2(int _Left, int _Top, int _Width, int _Height)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.GetColumnCount()
            {
                throw new NotImplementedException();
            }
            /// <summary>
            /// Same CacheDoc as the other interfaces' GetDoc on this wrapper.
            /// </summary>
            Doc Garvovex.IxroRa11.StraightTableBox.GetDoc()
            {
                return CacheDoc;
            }
            Field Garvovex.IxroRa11.StraightTableBox.GetField(int _Col)
            {
                throw new NotImplementedException();
            }
            IFrame Garvovex.IxroRa11.StraightTableBox.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.GetNoOfRows()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.StraightTableBox.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.StraightTableBox.GetObjectType()
            {
                throw new NotImplementedException();
            }
            IArrayOfColorAreaDef Garvovex.IxroRa11.StraightTableBox.GetPalette()
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.StraightTableBox.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            IRect Garvovex.IxroRa11.StraightTableBox.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.StraightTableBox.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.StraightTableBox.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.GetRowCount()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.StraightTableBox.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.StraightTableBox.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.StraightTableBox.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            IRCTableInfo Garvovex.IxroRa11.StraightTableBox.GetTableInfo()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.Minimize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.MoveColumn(short _Src, short _Dst)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.MoveDimension(short _Src, short _Dst)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.MoveExpression(short _Src, short _Dst)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.PrintOut()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.RemoveDimension(int _index)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.RemoveExpression(int _index)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.RemoveVariable(int _index)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.ResetInputFieldValues(short _ResetMode, int _Col, int _Row)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StraightTableBox.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.SetCalculationLimits(ICalculationLimits _CalculationLimits)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StraightTableBox.SetChartType(int _ChartType)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.SetInputFieldCell(int _Row, int _Col, string _Value)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.SetPalette(IArrayOfColorAreaDef _Pal)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.SetPixWidths(int _ColOffset, object _PixWidths_ArrayOfShort)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.SetPixWidths_Horizontal(bool _Dim, short _PixWidths)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.SetProperties(IGraphProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.StraightTableBox.SortBy(int _Col)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StraightTableBox.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddBarOffsetExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddBkgColorExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddDimension(string _Name)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddErrorExpression(string _Definition, int _Type, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddExpression(string _Definition)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddExpressionGaugeSegment(int _ExpNo, string _Name, string _Value, IColorAreaDef _Color)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddGaugeSegment(string _Name, string _Value, IColorAreaDef _Color)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddGroupDimension(string _Group)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddLineStyleExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddPiePopoutExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddShowValueExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddStockExpression(string _Definition, int _Type, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddTextColorExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddTextFormatExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.AddVariable(string _Name)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.AppendExport(string _Path, string _Separator, int _CodePage)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.Attach()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.CanPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.ClearMemberFields(bool _SoftLock)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.Close()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.CollapseLeft_OBSOLETE(int _Row, int _Col, bool _All)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.CollapseTop_OBSOLETE(int _Row, int _Col, bool _All)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.PivotTableBox.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.PivotTableBox.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.Deactivate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.Detach()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.EqualPixWidth(int _RulingColumn)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.ExpandLeft_OBSOLETE(int _Row, int _Col, bool _All)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.ExpandTop_OBSOLETE(int _Row, int _Col, bool _All)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.Export(string _FileName, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.ExportBiff(string _Path)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.ExportEx(string _FileName, int _Mode, bool _Append, string _Separator, int _CodePage)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.ExportHtml(string _FileName)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.ExportXml(string _Path, int _CodePage)
            {
                throw new NotImplementedException();
            }
            ICalculationLimits Garvovex.IxroRa11.PivotTableBox.GetCalculationLimits()
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.PivotTableBox.GetCaption()
            {
                throw new NotImplementedException();
            }
            IRCCell Garvovex.IxroRa11.PivotTableBox.GetCell(int _Row, int _Column)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.PivotTableBox.GetCells(IRect _Rect)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.PivotTableBox.GetCells2(int _Left, int _Top, int _Width, int _Height)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.GetColumnCount()
            {
                throw new NotImplementedException();
            }
            /// <summary>
            /// Same CacheDoc as the other interfaces' GetDoc on this wrapper.
            /// </summary>
            Doc Garvovex.IxroRa11.PivotTableBox.GetDoc()
            {
                return CacheDoc;
            }
            IFrame Garvovex.IxroRa11.PivotTableBox.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.PivotTableBox.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.PivotTableBox.GetObjectType()
            {
                throw new NotImplementedException();
            }
            IArrayOfColorAreaDef Garvovex.IxroRa11.PivotTableBox.GetPalette()
            {
                throw new NotImplementedException();
            }
            IReturn3 Garvovex.IxroRa11.PivotTableBox.GetPixWidths(int _ColOffs, int _NoOfColumns)
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.PivotTableBox.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            IRect Garvovex.IxroRa11.PivotTableBox.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.PivotTableBox.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.PivotTableBox.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.GetRowCount()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.PivotTableBox.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.PivotTableBox.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.PivotTableBox.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            IRCTableInfo Garvovex.IxroRa11.PivotTableBox.GetTableInfo()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.PrintOut()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.RemoveDimension(int _index)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.RemoveExpression(int _index)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.RemoveVariable(int _index)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.ResetInputFieldValues(short _ResetMode, int _Col, int _Row)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.PivotTableBox.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.SetCalculationLimits(ICalculationLimits _CalculationLimits)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.PivotTableBox.SetChartType(int _ChartType)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.SetInputFieldCell(int _Row, int _Col, string _Value)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.SetPalette(IArrayOfColorAreaDef _Pal)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.SetPixWidth(int _Col, short _PixWidth)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.SetProperties(IGraphProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.PivotTableBox.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddBarOffsetExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddBkgColorExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddDimension(string _Name)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddErrorExpression(string _Definition, int _Type, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddExpression(string _Definition)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddExpressionGaugeSegment(int _ExpNo, string _Name, string _Value, IColorAreaDef _Color)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddFractLine(int _Level, short _Axis, IColorAreaDef _Color)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddGaugeSegment(string _Name, string _Value, IColorAreaDef _Color)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddGroupDimension(string _Group)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddLineStyleExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddPiePopoutExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddRefLine(string _Definition, short _Axis, IColorAreaDef _Color)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddShowValueExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddStockExpression(string _Definition, int _Type, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddText(string _Text, int _x, int _y)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddTextColorExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddTextFormatExpression(string _Definition, int _ParentExp)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.AddTrend(int _ExpIndex, short _Type, short _Order)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.AddVariable(string _Name)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.AppendExport(string _Path, string _Separator, int _CodePage)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.Attach()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.CanPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.CanReference()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.ClearMemberFields(bool _SoftLock)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.ClearReference()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.Graph.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.Graph.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.Deactivate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.Detach()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.Export(string _FileName, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.ExportEx(string _FileName, int _Mode, bool _Append, string _Separator, int _CodePage)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.ExportHtml(string _FileName)
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.Graph.GetCalcstatus()
            {
                throw new NotImplementedException();
            }
            ICalculationLimits Garvovex.IxroRa11.Graph.GetCalculationLimits()
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.Graph.GetCaption()
            {
                throw new NotImplementedException();
            }
            IRCCell Garvovex.IxroRa11.Graph.GetCell(int _Row, int _Column)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.Graph.GetCells(IRect _Rect)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.Graph.GetCells2(int _Left, int _Top, int _Width, int _Height)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.GetColumnCount()
            {
                throw new NotImplementedException();
            }
            /// <summary>
            /// Same CacheDoc as the other interfaces' GetDoc on this wrapper.
            /// </summary>
            Doc Garvovex.IxroRa11.Graph.GetDoc()
            {
                return CacheDoc;
            }
            IFrame Garvovex.IxroRa11.Graph.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.Graph.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.Graph.GetObjectType()
            {
                throw new NotImplementedException();
            }
            IArrayOfColorAreaDef Garvovex.IxroRa11.Graph.GetPalette()
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.Graph.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            IRect Garvovex.IxroRa11.Graph.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.Graph.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.Graph.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.GetRowCount()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.Graph.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.Graph.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.Graph.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            IRCTableInfo Garvovex.IxroRa11.Graph.GetTableInfo()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.HasReference()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.PrintOut()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.RemoveDimension(int _index)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.RemoveExpression(int _index)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.RemoveRefLine(int _index)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.RemoveText(int _index)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.RemoveTrend(int _ExpIndex, short _Type, short _Order)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.RemoveVariable(int _index)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Graph.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.SetCalculationLimits(ICalculationLimits _CalculationLimits)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.SetChartType(int _ChartType)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.SetPalette(IArrayOfColorAreaDef _Pal)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.SetProperties(IGraphProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.SetReference()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Graph.WriteToFile(string _FileName, int _Format)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Graph.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Modes treated as charts for the Graph interface query. Pivottable and
            /// Straighttablebox are absent, so graphs in those modes are refused Graph and offered
            /// only their table interface. The array is static and read-only, shared by all
            /// instances.
            /// </summary>
            private static readonly SheetObjectGetObjectType[] graphTypes = new SheetObjectGetObjectType[] {
                SheetObjectGetObjectType.Barchart,
                SheetObjectGetObjectType.Piechart,
                SheetObjectGetObjectType.Scatterchart,
                SheetObjectGetObjectType.Linechart,
                SheetObjectGetObjectType.Combochart,
                SheetObjectGetObjectType.Radarchart,
                SheetObjectGetObjectType.Gaugechart,
                SheetObjectGetObjectType.Gridchart,
                SheetObjectGetObjectType.Blockchart,
                SheetObjectGetObjectType.Funnelchart,
                SheetObjectGetObjectType.Mekkochart,
            };
        }

        #endregion

        #region Table Box

        /// <summary>
        /// Wrapper for table box nodes, chosen by New for that exact properties type; it reports
        /// Tablebox. SheetObject calls reach the shared base members, while calls through TableBox
        /// reach the explicit members declared here.
        /// </summary>
        private class CacheTableBox : BaseCacheSheetObject<DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxProperties>, Garvovex.IxroRa11.TableBox
        {
            public CacheTableBox(DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
                 : base(properties, sheet, frameParentDef) { }
            void Garvovex.IxroRa11.TableBox.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TableBox.AddField(string _Name)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.AppendExport(string _Path, string _Separator, int _CodePage)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.CanPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.ClearMemberFields(bool _SoftLock)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.TableBox.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.TableBox.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.Deactivate()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.EqualPixWidth(int _RulingColumn)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.Export(string _Path, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.ExportBiff(string _Path)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.ExportHtml(string _Path)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TableBox.ExportXml(string _Path, int _CodePage)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.GeneralSelect(IArrayOfRect _Selection)
            {
                throw new NotImplementedException();
            }
            ICalculationLimits Garvovex.IxroRa11.TableBox.GetCalculationLimits()
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.TableBox.GetCaption()
            {
                throw new NotImplementedException();
            }
            IRCCell Garvovex.IxroRa11.TableBox.GetCell(int _Row, int _Column)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.TableBox.GetCells(IRect _Rect)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.TableBox.GetCells2(int _Left, int _Top, int _Width, int _Height)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TableBox.GetColumnCount()
            {
                throw new NotImplementedException();
            }
            Doc Garvovex.IxroRa11.TableBox.GetDoc()
            {
                throw new NotImplementedException();
            }
            Field Garvovex.IxroRa11.TableBox.GetField(int _Col)
            {
                throw new NotImplementedException();
            }
            IFrame Garvovex.IxroRa11.TableBox.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TableBox.GetNoOfRows()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TableBox.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.TableBox.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TableBox.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.TableBox.GetObjectType()
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.TableBox.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            /// <summary>
            /// Returns the cached node, so the table box properties class itself is what callers
            /// receive as ITableBoxProperties.
            /// </summary>
            ITableBoxProperties Garvovex.IxroRa11.TableBox.GetProperties()
            {
                return properties;
            }
            IRect Garvovex.IxroRa11.TableBox.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.TableBox.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.TableBox.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TableBox.GetRowCount()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.TableBox.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.TableBox.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.TableBox.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            IRCTableInfo Garvovex.IxroRa11.TableBox.GetTableInfo()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TableBox.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TableBox.PrintOut()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TableBox.RemoveField(int _index)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.ResetInputFieldValues(short _ResetMode, int _Col, int _Row)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TableBox.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.SetCalculationLimits(ICalculationLimits _CalculationLimits)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.SetInputFieldCell(int _Row, int _Col, string _Value)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.SetPixWidths(int _ColOffset, object _PixWidths_ArrayOfInt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.SetProperties(ITableBoxProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.SortBy(int _Col)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TableBox.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region List Box

        /// <summary>
        /// Wrapper for list box nodes, chosen by New for that exact properties type; it reports
        /// Listbox. Caption, id, sheet, object type and the placeholder export come from the shared
        /// base through SheetObject, while calls through ListBox reach only the explicit members
        /// declared here.
        /// </summary>
        private class CacheListBox : BaseCacheSheetObject<DocLayoutAllPropertiesDocInternalsObjectPoolListBoxProperties>, Garvovex.IxroRa11.ListBox
        {
            public CacheListBox(DocLayoutAllPropertiesDocInternalsObjectPoolListBoxProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
                 : base(properties, sheet, frameParentDef) { }
            void Garvovex.IxroRa11.ListBox.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.AppendExport(string _Path, string _Separator, int _CodePage)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.CanPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.Clear()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.ClearAllButThis(bool _SoftLock)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.ListBox.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.ListBox.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.Deactivate()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.Export(string _Path, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.ExportBiff(string _Path)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.ExportHtml(string _Path)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.ListBox.ExportXml(string _Path, int _CodePage)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.GeneralSelect(IArrayOfRect _Selection)
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.ListBox.GetCaption()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.ListBox.GetCardinal()
            {
                throw new NotImplementedException();
            }
            IRCCell Garvovex.IxroRa11.ListBox.GetCell(int _Row, int _Column)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.ListBox.GetCells(IRect _Rect)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.ListBox.GetCells2(int _Left, int _Top, int _Width, int _Height)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.ListBox.GetColumnCount()
            {
                throw new NotImplementedException();
            }
            Doc Garvovex.IxroRa11.ListBox.GetDoc()
            {
                throw new NotImplementedException();
            }
            Field Garvovex.IxroRa11.ListBox.GetField()
            {
                throw new NotImplementedException();
            }
            IFrame Garvovex.IxroRa11.ListBox.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.ListBox.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.ListBox.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.ListBox.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.ListBox.GetObjectType()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.ListBox.GetPossibleValues(short _Format)
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.ListBox.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            IListBoxProperties Garvovex.IxroRa11.ListBox.GetProperties()
            {
                throw new NotImplementedException();
            }
            IRect Garvovex.IxroRa11.ListBox.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.ListBox.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.ListBox.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.ListBox.GetRowCount()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.ListBox.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.ListBox.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.ListBox.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            IRCTableInfo Garvovex.IxroRa11.ListBox.GetTableInfo()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.ListBox.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.IsMinimized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.Lock()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.PrintOut()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.ResetInputFieldValues(short _ResetMode, int _Row)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.Restore()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.SelectAll(bool _SoftLock)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.SelectExcluded(bool _SoftLock)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.SelectPossible(bool _SoftLock)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.ListBox.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.SetInputFieldCell(int _Row, string _Value)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.SetProperties(IListBoxProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.ShowSearchDialog(bool _FuzzySearch)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.ListBox.Unlock()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.ListBox.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region Statistics Box

        /// <summary>
        /// Wrapper for statistics box nodes, chosen by New for that exact properties type; it
        /// reports Statisticsbox and exports the generic placeholder image. Calls through
        /// StatisticsBox reach only the explicit members declared here.
        /// </summary>
        private class CacheStatisticsBox : BaseCacheSheetObject<DocLayoutAllPropertiesDocInternalsObjectPoolStatisticsBoxProperties>, Garvovex.IxroRa11.StatisticsBox
        {
            public CacheStatisticsBox(DocLayoutAllPropertiesDocInternalsObjectPoolStatisticsBoxProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
                 : base(properties, sheet, frameParentDef) { }
            void Garvovex.IxroRa11.StatisticsBox.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.AddMember(int _MemberNumber)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.CanPrint()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.StatisticsBox.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.StatisticsBox.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.Deactivate()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.ExportBiff(string _Path)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.StatisticsBox.GetCaption()
            {
                throw new NotImplementedException();
            }
            IRCCell Garvovex.IxroRa11.StatisticsBox.GetCell(int _Row, int _Column)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.StatisticsBox.GetCells(IRect _Rect)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.StatisticsBox.GetCells2(int _Left, int _Top, int _Width, int _Height)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StatisticsBox.GetColumnCount()
            {
                throw new NotImplementedException();
            }
            Doc Garvovex.IxroRa11.StatisticsBox.GetDoc()
            {
                throw new NotImplementedException();
            }
            Field Garvovex.IxroRa11.StatisticsBox.GetField()
            {
                throw new NotImplementedException();
            }
            IFrame Garvovex.IxroRa11.StatisticsBox.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StatisticsBox.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.StatisticsBox.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StatisticsBox.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.StatisticsBox.GetObjectType()
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.StatisticsBox.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            IStatisticsBoxProperties Garvovex.IxroRa11.StatisticsBox.GetProperties()
            {
                throw new NotImplementedException();
            }
            IRect Garvovex.IxroRa11.StatisticsBox.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.StatisticsBox.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.StatisticsBox.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StatisticsBox.GetRowCount()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.StatisticsBox.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.StatisticsBox.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.StatisticsBox.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            IRCTableInfo Garvovex.IxroRa11.StatisticsBox.GetTableInfo()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StatisticsBox.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.HasMember(int _MemberNumber)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.PrintOut()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.StatisticsBox.RemoveMember(int _MemberNumber)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.StatisticsBox.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.SetPixWidths(short _PixWidthLabel, short _PixWidthValue, short _PixWidthErrValue)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.SetProperties(IStatisticsBoxProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.StatisticsBox.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region Multi Box

        /// <summary>
        /// Wrapper for multi box nodes, chosen by New for that exact properties type; it reports
        /// Multibox and exports the generic placeholder image. Calls through MultiBox reach only
        /// the explicit members declared here.
        /// </summary>
        private class CacheMultiBox : BaseCacheSheetObject<DocLayoutAllPropertiesDocInternalsObjectPoolMultiBoxProperties>, Garvovex.IxroRa11.MultiBox
        {
            public CacheMultiBox(DocLayoutAllPropertiesDocInternalsObjectPoolMultiBoxProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
                 : base(properties, sheet, frameParentDef) { }
            void Garvovex.IxroRa11.MultiBox.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.MultiBox.AddField(string _Name)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.MultiBox.AddVariable(string _Name)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.CanPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.ClearMemberFields(bool _SoftLock)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.MultiBox.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.MultiBox.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.Deactivate()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.MultiBox.GetCaption()
            {
                throw new NotImplementedException();
            }
            IRCCell Garvovex.IxroRa11.MultiBox.GetCell(int _Row, int _Column)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.MultiBox.GetCells(IRect _Rect)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.MultiBox.GetCells2(int _Left, int _Top, int _Width, int _Height)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.MultiBox.GetColumnCount()
            {
                throw new NotImplementedException();
            }
            Doc Garvovex.IxroRa11.MultiBox.GetDoc()
            {
                throw new NotImplementedException();
            }
            Field Garvovex.IxroRa11.MultiBox.GetField(int _Row)
            {
                throw new NotImplementedException();
            }
            IFrame Garvovex.IxroRa11.MultiBox.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.MultiBox.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.MultiBox.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.MultiBox.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.MultiBox.GetObjectType()
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.MultiBox.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            IMultiBoxProperties Garvovex.IxroRa11.MultiBox.GetProperties()
            {
                throw new NotImplementedException();
            }
            IRect Garvovex.IxroRa11.MultiBox.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.MultiBox.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.MultiBox.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.MultiBox.GetRowCount()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.MultiBox.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.MultiBox.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.MultiBox.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            IRCTableInfo Garvovex.IxroRa11.MultiBox.GetTableInfo()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.MultiBox.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.MultiBox.PrintOut()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.MultiBox.RemoveField(int _index)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.MultiBox.RemoveVariable(int _index)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.MultiBox.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.SetPixWidths(short _PixWidthLabel, short _PixWidthData)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.SetProperties(IMultiBoxProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.MultiBox.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region Button

        /// <summary>
        /// Wrapper for button nodes, chosen by New for that exact properties type; it reports
        /// Button and exports the generic placeholder image. Calls through Button reach only the
        /// explicit members declared here.
        /// </summary>
        private class CacheButton : BaseCacheSheetObject<DocLayoutAllPropertiesDocInternalsObjectPoolButtonProperties>, Garvovex.IxroRa11.Button
        {
            public CacheButton(DocLayoutAllPropertiesDocInternalsObjectPoolButtonProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
                 : base(properties, sheet, frameParentDef) { }
            void Garvovex.IxroRa11.Button.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Button.AddField_OBSOLETE(string _Name, bool _MultiValue)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.CanPrint()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.Button.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.Button.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.Deactivate()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.Button.GetCaption()
            {
                throw new NotImplementedException();
            }
            IRCCell Garvovex.IxroRa11.Button.GetCell(int _Row, int _Column)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.Button.GetCells(IRect _Rect)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.Button.GetCells2(int _Left, int _Top, int _Width, int _Height)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Button.GetColumnCount()
            {
                throw new NotImplementedException();
            }
            Doc Garvovex.IxroRa11.Button.GetDoc()
            {
                throw new NotImplementedException();
            }
            IFrame Garvovex.IxroRa11.Button.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Button.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.Button.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Button.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.Button.GetObjectType()
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.Button.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            IButtonProperties Garvovex.IxroRa11.Button.GetProperties()
            {
                throw new NotImplementedException();
            }
            IRect Garvovex.IxroRa11.Button.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.Button.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.Button.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Button.GetRowCount()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.Button.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.Button.GetState()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.Button.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.Button.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            IRCTableInfo Garvovex.IxroRa11.Button.GetTableInfo()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.Button.GetText()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Button.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.Press()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Button.PrintOut()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Button.RemoveField_OBSOLETE(int _index)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Button.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.SetProperties(IButtonProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Button.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
        }

        #endregion



        #region Text Area

        /// <summary>
        /// Wrapper for text object nodes, chosen by New for that exact properties type; it reports
        /// Textarea and exports the generic placeholder image. Calls through TextObject reach only
        /// the explicit members declared here.
        /// </summary>
        private class CacheTextObject : BaseCacheSheetObject<DocLayoutAllPropertiesDocInternalsObjectPoolTextObjectProperties>, Garvovex.IxroRa11.TextObject
        {
            public CacheTextObject(DocLayoutAllPropertiesDocInternalsObjectPoolTextObjectProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
                 : base(properties, sheet, frameParentDef) { }
            void Garvovex.IxroRa11.TextObject.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.CanPrint()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.TextObject.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.TextObject.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.Deactivate()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            IReturn4 Garvovex.IxroRa11.TextObject.Evaluate(string _Expression)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.TextObject.GetCaption()
            {
                throw new NotImplementedException();
            }
            IRCCell Garvovex.IxroRa11.TextObject.GetCell(int _Row, int _Column)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.TextObject.GetCells(IRect _Rect)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.TextObject.GetCells2(int _Left, int _Top, int _Width, int _Height)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TextObject.GetColumnCount()
            {
                throw new NotImplementedException();
            }
            Doc Garvovex.IxroRa11.TextObject.GetDoc()
            {
                throw new NotImplementedException();
            }
            IFrame Garvovex.IxroRa11.TextObject.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TextObject.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.TextObject.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TextObject.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.TextObject.GetObjectType()
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.TextObject.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            ITextObjectProperties Garvovex.IxroRa11.TextObject.GetProperties()
            {
                throw new NotImplementedException();
            }
            IRect Garvovex.IxroRa11.TextObject.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.TextObject.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.TextObject.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TextObject.GetRowCount()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.TextObject.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.TextObject.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.TextObject.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            IRCTableInfo Garvovex.IxroRa11.TextObject.GetTableInfo()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.TextObject.GetText()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TextObject.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.TextObject.PrintOut()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.TextObject.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.SetProperties(ITextObjectProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.SetText(string _s)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.Subscribe(string _Expressions)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.TextObject.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region Current Selection Box

        /// <summary>
        /// Wrapper for current-selection nodes, chosen by New for that exact properties type; it
        /// reports Currentselectionbox and exports the generic placeholder image. Calls through
        /// CurrentSelection reach only the explicit members declared here.
        /// </summary>
        private class CacheCurrentSelection : BaseCacheSheetObject<DocLayoutAllPropertiesDocInternalsObjectPoolCurrentSelectionProperties>, Garvovex.IxroRa11.CurrentSelection
        {
            public CacheCurrentSelection(DocLayoutAllPropertiesDocInternalsObjectPoolCurrentSelectionProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
                 : base(properties, sheet, frameParentDef) { }
            void Garvovex.IxroRa11.CurrentSelection.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.AppendExport(string _Path, string _Separator, int _CodePage)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.CanPrint()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.CurrentSelection.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.CurrentSelection.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.Deactivate()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.Export(string _Path, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.ExportHtml(string _Path)
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.CurrentSelection.GetCaption()
            {
                throw new NotImplementedException();
            }
            IRCCell Garvovex.IxroRa11.CurrentSelection.GetCell(int _Row, int _Column)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.CurrentSelection.GetCells(IRect _Rect)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.CurrentSelection.GetCells2(int _Left, int _Top, int _Width, int _Height)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.CurrentSelection.GetColumnCount()
            {
                throw new NotImplementedException();
            }
            Doc Garvovex.IxroRa11.CurrentSelection.GetDoc()
            {
                throw new NotImplementedException();
            }
            IFrame Garvovex.IxroRa11.CurrentSelection.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.CurrentSelection.GetNoOfRows()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.CurrentSelection.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.CurrentSelection.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.CurrentSelection.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.CurrentSelection.GetObjectType()
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.CurrentSelection.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            ICurrentSelectionProperties Garvovex.IxroRa11.CurrentSelection.GetProperties()
            {
                throw new NotImplementedException();
            }
            IRect Garvovex.IxroRa11.CurrentSelection.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.CurrentSelection.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.CurrentSelection.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.CurrentSelection.GetRowCount()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.CurrentSelection.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.CurrentSelection.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.CurrentSelection.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            IRCTableInfo Garvovex.IxroRa11.CurrentSelection.GetTableInfo()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.CurrentSelection.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.CurrentSelection.PrintOut()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.CurrentSelection.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.SetPixWidths(object _PixWidths_ArrayOfShort)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.SetProperties(ICurrentSelectionProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.CurrentSelection.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region Input Box

        /// <summary>
        /// Wrapper for input box nodes, chosen by New for that exact properties type; it reports
        /// Inputbox and exports the generic placeholder image. Calls through InputBox reach only
        /// the explicit members declared here.
        /// </summary>
        private class CacheInputBox : BaseCacheSheetObject<DocLayoutAllPropertiesDocInternalsObjectPoolInputBoxProperties>, Garvovex.IxroRa11.InputBox
        {
            public CacheInputBox(DocLayoutAllPropertiesDocInternalsObjectPoolInputBoxProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
                 : base(properties, sheet, frameParentDef) { }
            void Garvovex.IxroRa11.InputBox.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.InputBox.AddVariable(string _Name)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.CanPrint()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.InputBox.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.InputBox.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.Deactivate()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.InputBox.GetCaption()
            {
                throw new NotImplementedException();
            }
            IRCCell Garvovex.IxroRa11.InputBox.GetCell(int _Row, int _Column)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.InputBox.GetCells(IRect _Rect)
            {
                throw new NotImplementedException();
            }
            IArrayOfArrayOfRCCell Garvovex.IxroRa11.InputBox.GetCells2(int _Left, int _Top, int _Width, int _Height)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.InputBox.GetColumnCount()
            {
                throw new NotImplementedException();
            }
            Doc Garvovex.IxroRa11.InputBox.GetDoc()
            {
                throw new NotImplementedException();
            }
            IFrame Garvovex.IxroRa11.InputBox.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.InputBox.GetMRUList(int _Row)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.InputBox.GetNoOfRows()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.InputBox.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.InputBox.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.InputBox.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.InputBox.GetObjectType()
            {
                throw new NotImplementedException();
            }
            INumberSeries Garvovex.IxroRa11.InputBox.GetPreDefinedSeries(int _Row)
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.InputBox.GetPreDefinedValues(int _Row)
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.InputBox.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            IInputBoxProperties Garvovex.IxroRa11.InputBox.GetProperties()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.InputBox.GetRawContent(int _Row)
            {
                throw new NotImplementedException();
            }
            IRect Garvovex.IxroRa11.InputBox.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.InputBox.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.InputBox.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.InputBox.GetRowCount()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.InputBox.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.InputBox.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.InputBox.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            IRCTableInfo Garvovex.IxroRa11.InputBox.GetTableInfo()
            {
                throw new NotImplementedException();
            }
            Variable Garvovex.IxroRa11.InputBox.GetVariable(int _Row)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.InputBox.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.PrintOut()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.InputBox.RemoveVariable(int _index)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.InputBox.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.SetPixWidths(short _PixWidthLabel, short _PixWidthData)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.SetProperties(IInputBoxProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.InputBox.SetVariableContent(int _Row, string _Content, bool _UpdateMRU)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.InputBox.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region Line Arrow

        /// <summary>
        /// Wrapper for line and arrow nodes, chosen by New for that exact properties type; it
        /// reports Linearrow and exports the generic placeholder image. Calls through LineArrow
        /// reach only the explicit members declared here.
        /// </summary>
        private class CacheLineArrow : BaseCacheSheetObject<DocLayoutAllPropertiesDocInternalsObjectPoolLineArrowProperties>, Garvovex.IxroRa11.LineArrow
        {
            public CacheLineArrow(DocLayoutAllPropertiesDocInternalsObjectPoolLineArrowProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
                 : base(properties, sheet, frameParentDef) { }
            void Garvovex.IxroRa11.LineArrow.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.CanPrint()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.LineArrow.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.LineArrow.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.Deactivate()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.LineArrow.GetCaption()
            {
                throw new NotImplementedException();
            }
            Doc Garvovex.IxroRa11.LineArrow.GetDoc()
            {
                throw new NotImplementedException();
            }
            IFrame Garvovex.IxroRa11.LineArrow.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.LineArrow.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.LineArrow.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.LineArrow.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.LineArrow.GetObjectType()
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.LineArrow.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            ILineArrowProperties Garvovex.IxroRa11.LineArrow.GetProperties()
            {
                throw new NotImplementedException();
            }
            IRect Garvovex.IxroRa11.LineArrow.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.LineArrow.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.LineArrow.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.LineArrow.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.LineArrow.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.LineArrow.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.LineArrow.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.LineArrow.PrintOut()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.LineArrow.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.SetProperties(ILineArrowProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.LineArrow.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region Slider

        /// <summary>
        /// Wrapper for slider nodes, chosen by New for that exact properties type; it reports
        /// Slider and exports the generic placeholder image. Calls through Slider reach only the
        /// explicit members declared here.
        /// </summary>
        private class CacheSlider : BaseCacheSheetObject<DocLayoutAllPropertiesDocInternalsObjectPoolSliderProperties>, Garvovex.IxroRa11.Slider
        {
            public CacheSlider(DocLayoutAllPropertiesDocInternalsObjectPoolSliderProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
                 : base(properties, sheet, frameParentDef) { }
            void Garvovex.IxroRa11.Slider.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.CanPrint()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.Slider.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.Slider.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.Deactivate()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.Slider.GetCaption()
            {
                throw new NotImplementedException();
            }
            Doc Garvovex.IxroRa11.Slider.GetDoc()
            {
                throw new NotImplementedException();
            }
            IFrame Garvovex.IxroRa11.Slider.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Slider.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.Slider.GetObjectId()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Slider.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.Slider.GetObjectType()
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.Slider.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            ISliderProperties Garvovex.IxroRa11.Slider.GetProperties()
            {
                throw new NotImplementedException();
            }
            IRect Garvovex.IxroRa11.Slider.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.Slider.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.Slider.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.Slider.GetSheet()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.Slider.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.Slider.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Slider.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Slider.PrintOut()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Slider.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.SetProperties(ISliderProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Slider.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region Container

        /// <summary>
        /// Wrapper for container nodes, chosen by New for that exact properties type; it reports
        /// Container. Its Container interface reuses the base's id and sheet helpers and returns
        /// the cached node as its properties.
        /// </summary>
        private class CacheContainer : BaseCacheSheetObject<DocLayoutAllPropertiesDocInternalsObjectPoolContainerProperties>, Garvovex.IxroRa11.Container
        {
            public CacheContainer(DocLayoutAllPropertiesDocInternalsObjectPoolContainerProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
                 : base(properties, sheet, frameParentDef) { }
            void Garvovex.IxroRa11.Container.Activate()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.ActivateAlso()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.ApplyTheme(string _FileName)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.CanPrint()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.Close()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.CopyBitmapToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.CopyTableToClipboard(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.CopyTextToClipboard()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.CopyValuesToClipboard()
            {
                throw new NotImplementedException();
            }
            IReturn2 Garvovex.IxroRa11.Container.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
            {
                throw new NotImplementedException();
            }
            IReturn1 Garvovex.IxroRa11.Container.DbGetTableInfo()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.DbIsTable()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.Deactivate()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.DialogPrint()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.DialogProperties(int _Page)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.ExportBitmapToFile(string _FileName)
            {
                throw new NotImplementedException();
            }
            ICaption Garvovex.IxroRa11.Container.GetCaption()
            {
                throw new NotImplementedException();
            }
            Doc Garvovex.IxroRa11.Container.GetDoc()
            {
                throw new NotImplementedException();
            }
            IFrame Garvovex.IxroRa11.Container.GetFrameDef()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Container.GetObjectCalcTime()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.Container.GetObjectId()
            {
                // Uses the shared id helper, so the id matches what SheetObject.GetObjectId
                // returns for the same object.
                return GetOjectId();
            }
            int Garvovex.IxroRa11.Container.GetObjectMemoryUsage()
            {
                throw new NotImplementedException();
            }
            short Garvovex.IxroRa11.Container.GetObjectType()
            {
                throw new NotImplementedException();
            }
            IPrinterOptions Garvovex.IxroRa11.Container.GetPrintOptions()
            {
                throw new NotImplementedException();
            }
            IContainerProperties Garvovex.IxroRa11.Container.GetProperties()
            {
                // Returns the cached container node itself, typed as IContainerProperties.
                return properties;
            }
            IRect Garvovex.IxroRa11.Container.GetRect()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.Container.GetRelevantSelections()
            {
                throw new NotImplementedException();
            }
            object Garvovex.IxroRa11.Container.GetReplacementObject()
            {
                throw new NotImplementedException();
            }
            Sheet Garvovex.IxroRa11.Container.GetSheet()
            {
                // Delegates to the protected helper, so each call yields a new CacheSheet over the
                // same sheet properties, as SheetObject.GetSheet does.
                return GetSheet();
            }
            short Garvovex.IxroRa11.Container.GetStatus()
            {
                throw new NotImplementedException();
            }
            string Garvovex.IxroRa11.Container.GetTableAsText(bool _IncludeLabels)
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Container.GetZedLevel()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.IsActive()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.IsMaximized()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.IsMinimized()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.Maximize()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.Minimize()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.MoveToSheet_OBSOLETE(string _SheetId)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.Print()
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
            {
                throw new NotImplementedException();
            }
            bool Garvovex.IxroRa11.Container.PrintOut()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.Restore()
            {
                throw new NotImplementedException();
            }
            int Garvovex.IxroRa11.Container.SendToExcel()
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.SetBorder(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.SetFont(IBaseFont _Font)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.SetFrameDef(IFrame _Frame)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.SetLayer(short _Level)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.SetPrintOptions(IPrinterOptions _Opt)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.SetProperties(IContainerProperties _Properties)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.SetRect(IRect _WinRect)
            {
                throw new NotImplementedException();
            }
            void Garvovex.IxroRa11.Container.WriteXmlPropertiesFile(string _FileName)
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        /// <summary>
        /// Frame node read from the properties once, at construction. GetCaption reads its name
        /// from this field, while the id helper asks the properties for the frame again.
        /// </summary>
        protected DocLayoutFrame frame;
        /// <summary>
        /// Layout properties of the sheet holding this object; GetSheet wraps them in a new
        /// CacheSheet on every call.
        /// </summary>
        protected DocLayoutAllPropertiesLayoutProperties sheet;
        /// <summary>
        /// Frame-parent definition whose Rect sets the placeholder bitmap size in
        /// ExportBitmapToFile; a null Rect gives 200 by 200.
        /// </summary>
        protected FrameParentDef frameParentDef;
        protected DocLayoutSheetObjectLayout graphLayout;

        /// <summary>
        /// Calls GetLayout and GetFrame on the node straight away, so properties must not be null;
        /// New returns null before reaching here for a null node. The node itself is kept by the
        /// base class.
        /// </summary>
        protected CacheSheetObject(DocLayoutSheetObjectProperties properties, DocLayoutAllPropertiesLayoutProperties sheet, FrameParentDef frameParentDef)
            : base(properties)
        {
            this.sheet = sheet;
            this.frameParentDef = frameParentDef;
            this.graphLayout = properties.GetLayout();
            this.frame = properties.GetFrame();
        }
        void Garvovex.IxroRa11.SheetObject.Activate()
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.ActivateAlso()
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.ApplyTheme(string _FileName)
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.CanPrint()
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.Close()
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.CopyBitmapToClipboard()
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.CopyTableToClipboard(bool _IncludeLabels)
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.CopyTextToClipboard()
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.CopyValuesToClipboard()
        {
            throw new NotImplementedException();
        }
        IReturn2 Garvovex.IxroRa11.SheetObject.DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
        {
            throw new NotImplementedException();
        }
        IReturn1 Garvovex.IxroRa11.SheetObject.DbGetTableInfo()
        {
            // Answers from the value stored on the cached node, with no lookup or computation.
            return properties.DbGetTableInfo;
        }
        bool Garvovex.IxroRa11.SheetObject.DbIsTable()
        {
            // Answers from the flag stored on the cached node.
            return properties.DbIsTable;
        }
        void Garvovex.IxroRa11.SheetObject.Deactivate()
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.DialogPrint()
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.DialogProperties(int _Page)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Forwards to the public abstract method, whose only implementation here is the icon
        /// renderer in BaseCacheSheetObject&lt;T&gt;. Interfaces that declare their own explicit
        /// ExportBitmapToFile, such as the graph and box interfaces, dispatch to those members
        /// instead.
        /// </summary>
        bool Garvovex.IxroRa11.SheetObject.ExportBitmapToFile(string _FileName)
        {
            return ExportBitmapToFile(_FileName);
        }
        ICaption Garvovex.IxroRa11.SheetObject.GetCaption()
        {
            // Builds a new CacheCaption on every call from the frame name captured at
            // construction; frame and its Name must be non-null.
            return new CacheCaption(this.frame.Name.v);
        }
        Doc Garvovex.IxroRa11.SheetObject.GetDoc()
        {
            // The same CacheDoc the graph wrapper returns from each of its interfaces.
            return CacheDoc;
        }
        IFrame Garvovex.IxroRa11.SheetObject.GetFrameDef()
        {
            throw new NotImplementedException();
        }
        int Garvovex.IxroRa11.SheetObject.GetObjectCalcTime()
        {
            throw new NotImplementedException();
        }
        string Garvovex.IxroRa11.SheetObject.GetObjectId()
        {
            // Shares the protected helper with the container wrapper, so both interfaces give the
            // same id.
            return GetOjectId();
        }
        /// <summary>
        /// Reads the frame from the properties again rather than using the cached frame field, then
        /// passes its ObjectId through NormalizeID.
        /// </summary>
        protected string GetOjectId()
        {
            return this.properties.GetFrame().ObjectId.NormalizeID();
        }
        int Garvovex.IxroRa11.SheetObject.GetObjectMemoryUsage()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// The unqualified GetObjectType call inside resolves to the protected abstract method, not
        /// back to this explicit member, because explicit interface members cannot be called by
        /// simple name; there is no recursion.
        /// </summary>
        short Garvovex.IxroRa11.SheetObject.GetObjectType()
        {
            // Casts the enum to the short that COM callers expect, so the enum values must stay
            // aligned with the IxroRa object type codes.
            return (short)GetObjectType();
        }
        IPrinterOptions Garvovex.IxroRa11.SheetObject.GetPrintOptions()
        {
            throw new NotImplementedException();
        }
        IRect Garvovex.IxroRa11.SheetObject.GetRect()
        {
            throw new NotImplementedException();
        }
        object Garvovex.IxroRa11.SheetObject.GetRelevantSelections()
        {
            throw new NotImplementedException();
        }
        object Garvovex.IxroRa11.SheetObject.GetReplacementObject()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Explicit member delegates to the protected helper so the container wrapper can reuse the
        /// same logic.
        /// </summary>
        Sheet Garvovex.IxroRa11.SheetObject.GetSheet()
        {
            return GetSheet();
        }
        /// <summary>
        /// No instance is cached. Each call returns a new CacheSheet over the same sheet
        /// properties, so callers should not rely on reference equality between calls.
        /// </summary>
        protected Sheet GetSheet()
        {
            return new CacheSheet(this.sheet);
        }

        short Garvovex.IxroRa11.SheetObject.GetStatus()
        {
            throw new NotImplementedException();
        }
        string Garvovex.IxroRa11.SheetObject.GetTableAsText(bool _IncludeLabels)
        {
            throw new NotImplementedException();
        }
        int Garvovex.IxroRa11.SheetObject.GetZedLevel()
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.IsActive()
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.IsMaximized()
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.IsMinimized()
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.Maximize()
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.Minimize()
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.MoveToSheet_OBSOLETE(string _SheetId)
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.Print()
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.PrintEx(string _PrinterName, bool _ShowPrinterDlg)
        {
            throw new NotImplementedException();
        }
        bool Garvovex.IxroRa11.SheetObject.PrintOut()
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.Restore()
        {
            throw new NotImplementedException();
        }
        int Garvovex.IxroRa11.SheetObject.SendToExcel()
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.SetBorder(IFrame _Frame)
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.SetFont(IBaseFont _Font)
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx)
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.SetFrameDef(IFrame _Frame)
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.SetLayer(short _Level)
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.SetPrintOptions(IPrinterOptions _Opt)
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.SetRect(IRect _WinRect)
        {
            throw new NotImplementedException();
        }
        void Garvovex.IxroRa11.SheetObject.WriteXmlPropertiesFile(string _FileName)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Specific
        /// <summary>
        /// Implemented once, in BaseCacheSheetObject&lt;T&gt;, which derives the value from T and,
        /// for graphs, from the graph mode. SheetObject.GetObjectType casts the result to short,
        /// and ExportBitmapToFile and the graph query hook branch on it.
        /// </summary>
        protected abstract SheetObjectGetObjectType GetObjectType();
        /// <summary>
        /// Public so SheetObject.ExportBitmapToFile can forward to it; overridden only by
        /// BaseCacheSheetObject&lt;T&gt; with the placeholder renderer.
        /// </summary>
        public abstract bool ExportBitmapToFile(string _FileName);
        
        #endregion
    }
}
