/*
 * Presents one sheet's layout entry from a cached document through the Sheet interface, reading
 * only from the properties object passed to the constructor. Queries are answered from that data:
 * the sheet's position in the document's layout list, the active-sheet check, the child count, and
 * child lookups that pair each child record with its cached object properties through CacheDoc and
 * wrap them with CacheSheetObject.New. Exporting a bitmap does not render the sheet; it draws a
 * stored dashboard image on a plain canvas sized from the children's rectangles. Activate and
 * FitZoomToWindow do nothing, and every other creation, editing, printing and enumeration member
 * throws NotSupportedException.
 */
using Engine.Navigator.IxroRa.QV11.Cache.Definitions;
using Garvovex.IxroRa11;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
 
namespace Engine.Navigator.IxroRa.QV11.Cache {
    /// <summary>
    /// No member here writes to the wrapped layout entry, so a sheet's answers change only when
    /// that entry changes.
    /// </summary>
    internal class CacheSheet : CacheBase<DocLayoutAllPropertiesLayoutProperties>, Sheet {
        public CacheSheet(DocLayoutAllPropertiesLayoutProperties properties) : base(properties) { }
        /// <summary>
        /// Activate does nothing instead of throwing, so callers that activate a sheet before
        /// reading it can still proceed; IsActive keeps reporting the active sheet stored in the
        /// document.
        /// </summary>
        void Sheet.Activate() { }
        void Sheet.ActivateAll() {
            // Unsupported members throw NotSupportedException instead of returning defaults, so
            // callers must not reach them on a cached sheet.
            throw new NotSupportedException();
        }
        void Sheet.AdjustOffScreenObjects() {
            throw new NotSupportedException();
        }
        void Sheet.ApplyTheme(string _FileName) {
            throw new NotSupportedException();
        }
        void Sheet.ApplyZoomToAllSheets() {
            throw new NotSupportedException();
        }
        bool Sheet.CalanvaLix() {
            throw new NotSupportedException();
        }
        bool Sheet.CanResizeMove() {
            throw new NotSupportedException();
        }
        void Sheet.Close() {
            throw new NotSupportedException();
        }
        bool Sheet.CopyBitmapToClipboard(bool _DrawBackground) {
            throw new NotSupportedException();
        }
        Graph Sheet.CreateBarChart() {
            throw new NotSupportedException();
        }
        BookmarkObject Sheet.CreateBookmarkObject() {
            throw new NotSupportedException();
        }
        Button Sheet.CreateButton() {
            throw new NotSupportedException();
        }
        Graph Sheet.CreateComboChart() {
            throw new NotSupportedException();
        }
        Container Sheet.CreateContainer() {
            throw new NotSupportedException();
        }
        CurrentSelection Sheet.CreateCurrentSelectionBox() {
            throw new NotSupportedException();
        }
        CustomObject Sheet.CreateCustomObject() {
            throw new NotSupportedException();
        }
        Graph Sheet.CreateGaugeChart() {
            throw new NotSupportedException();
        }
        Graph Sheet.CreateGridChart() {
            throw new NotSupportedException();
        }
        InputBox Sheet.CreateInputBox() {
            throw new NotSupportedException();
        }
        LineArrow Sheet.CreateLineArrowObject() {
            throw new NotSupportedException();
        }
        Graph Sheet.CreateLineChart() {
            throw new NotSupportedException();
        }
        ListBox Sheet.CreateListBox() {
            throw new NotSupportedException();
        }
        MultiBox Sheet.CreateMultiBox() {
            throw new NotSupportedException();
        }
        void Sheet.CreateObjectFromXmlPropertiesFile(string _FileName) {
            throw new NotSupportedException();
        }
        Graph Sheet.CreatePieChart() {
            throw new NotSupportedException();
        }
        PivotTableBox Sheet.CreatePivotTable() {
            throw new NotSupportedException();
        }
        Graph Sheet.CreateRadarChart() {
            throw new NotSupportedException();
        }
        Graph Sheet.CreateScatterChart() {
            throw new NotSupportedException();
        }
        SearchObject Sheet.CreateSearchObject() {
            throw new NotSupportedException();
        }
        Slider Sheet.CreateSlider() {
            throw new NotSupportedException();
        }
        StatisticsBox Sheet.CreateStatisticsBox() {
            throw new NotSupportedException();
        }
        StraightTableBox Sheet.CreateStraightTable() {
            throw new NotSupportedException();
        }
        PivotTableBox Sheet.CreateSystemTable() {
            throw new NotSupportedException();
        }
        TableBox Sheet.CreateTableBox() {
            throw new NotSupportedException();
        }
        TextObject Sheet.CreateTextObject() {
            throw new NotSupportedException();
        }
        void Sheet.DeactivateAll() {
            throw new NotSupportedException();
        }
        void Sheet.Demote() {
            throw new NotSupportedException();
        }
        bool Sheet.DialogPrint() {
            throw new NotSupportedException();
        }
        bool Sheet.DialogProperties(int _Page) {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Draws none of the sheet's content: only the stored image on a fixed background, at a
        /// size taken from the child layout.
        /// </summary>
        bool Sheet.ExportBitmapToFile(string _FileName, bool _DrawBackground) {
            // The canvas size is the right-most and bottom-most edge over all child rectangles.
            // With no children both stay 0; the scaled extent is kept at least 1 pixel.
            var x = 0; var y = 0;
            var children = properties.SheetProperties.ChildObjects;
            for (var i = 0; i < children.Length; i++) {
                if (children[i].Rect.Left + children[i].Rect.Width > x) { x = children[i].Rect.Left + children[i].Rect.Width; }
                if (children[i].Rect.Top + children[i].Rect.Height > y) { y = children[i].Rect.Top + children[i].Rect.Height; }
            }
            // Example: a right-most edge of 1000 and a bottom-most edge of 625 give x = 320 and y
            // = 200 after dividing by 3.125 and rounding.
            x = Math.Max(1, (int)Math.Round(x / 3.125)); y = Math.Max(1, (int)Math.Round(y / 3.125));

            // The image is drawn as a square whose side is the shorter canvas side, and top
            // centres it vertically; in the example size = 200 and top = 0.
            var size = (x > y) ? y : x;
            var top = (y - size) / 2;
            // With a vertical margin under 10, the square shrinks by 20 minus twice the margin and
            // moves to the top edge, leaving about 20 pixels free below it; the example gives size
            // 180 and top 0. A margin of 10 to 19 moves the image up by 10, and from 20 on it
            // stays centred.
            if (top < 10) {
                size -= 20 - top * 2;
                top = 0;
            } else if (top < 20) {
                top -= 10;
            }
            // Centres the square, possibly shrunk, across the width: (320 - 180) / 2 = 70 in the
            // example.
            var left = (x - size) / 2;

            // The using blocks dispose the stream, image, bitmap and Graphics in order, and the
            // Graphics is disposed before Save so drawing is finished before the file is written.
            // True is returned only after Save; a failed load or save raises an exception rather
            // than returning false.
            using (var rs = CacheGlobal.GetImageStream("DashBoard.png")) {
                using (var img = Image.FromStream(rs)) {
                    using (var bmp = new Bitmap(x, y)) {
                        using (var ig = Graphics.FromImage(bmp)) {
                            // Fills with a fixed RGB colour first so areas outside the square have
                            // a known background, and uses bicubic interpolation to scale the
                            // stored image to size by size.
                            ig.Clear(Color.FromArgb(215, 224, 231));
                            ig.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            ig.DrawImage(img, left, top, size, size);
                        }
                        bmp.Save(_FileName, System.Drawing.Imaging.ImageFormat.Png);
                        return true;
                    }
                }
            }
        }
        /// <summary>
        /// Like Activate, a no-op instead of an error.
        /// </summary>
        void Sheet.FitZoomToWindow() { }
        object Sheet.GetActiveSheetObjects() {
            throw new NotSupportedException();
        }
        object Sheet.GetButtons() {
            throw new NotSupportedException();
        }
        object Sheet.GetCurrentSelectionBoxes() {
            throw new NotSupportedException();
        }
        object Sheet.GetCurrentSelections() {
            throw new NotSupportedException();
        }
        object Sheet.GetGraphs() {
            throw new NotSupportedException();
        }
        object Sheet.GetInputBoxes() {
            throw new NotSupportedException();
        }
        object Sheet.GetLineArrowObjects() {
            throw new NotSupportedException();
        }
        object Sheet.GetListBoxes() {
            throw new NotSupportedException();
        }
        object Sheet.GetMultiBoxes() {
            throw new NotSupportedException();
        }
        IArrayOfColorAreaDef Sheet.GetPalette() {
            throw new NotSupportedException();
        }
        object Sheet.GetPivotTableBoxes() {
            throw new NotSupportedException();
        }
        int Sheet.GetPosition() {
            // Zero-based index of this entry in the document's layout properties array, found with
            // Array.IndexOf; the result is -1 if the array does not hold this entry.
            return Array.IndexOf(CacheDoc.Cache.AllProperties.LayoutProperties, properties);
        }
        ISheetProperties Sheet.GetProperties() {
            // Returns the sheet properties held in the wrapped layout entry; the matching setter
            // throws.
            return properties.SheetProperties;
        }
        object Sheet.GetSheetObjects() {
            var objects = properties.SheetProperties.ChildObjects;
            // Keeps the child order but drops any child whose object id has no cached properties,
            // so the array can be shorter than NoOfSheetObjects. Each element is built by
            // CacheSheetObject.New from the cached properties, this layout entry and the child
            // record, and the array is returned typed as object.
            return objects
                    .Select(o => new {
                        ChildObject = o,
                        Properties = CacheDoc.GetSheetObjectProperties(o.ObjectId),
                    })
                    .Where(od => od.Properties != null)
                    .Select(od => CacheSheetObject.New(od.Properties, properties, od.ChildObject))
                    .ToArray();
        }
        object Sheet.GetStatisticsBoxes() {
            throw new NotSupportedException();
        }
        object Sheet.GetStraightTableBoxes() {
            throw new NotSupportedException();
        }
        object Sheet.GetTableBoxes() {
            throw new NotSupportedException();
        }
        object Sheet.GetTextObjects() {
            throw new NotSupportedException();
        }
        bool Sheet.IsActive() {
            // Only the document's active sheet id goes through NormalizeID; this sheet's id is
            // compared exactly as stored.
            return properties.SheetProperties.SheetId.Equals(properties.CacheDoc.Cache.AllProperties.ActiveSheetId.NormalizeID());
        }
        int Sheet.NoOfSheetObjects() {
            // Counts every child record, including children that GetSheetObjects and SheetObjects
            // skip because they have no cached properties.
            return properties.SheetProperties.ChildObjects.Length;
        }
        bool Sheet.Print(bool _DrawBackground) {
            throw new NotSupportedException();
        }
        bool Sheet.PrintOut(bool _DrawBackground) {
            throw new NotSupportedException();
        }
        void Sheet.Promote() {
            throw new NotSupportedException();
        }
        void Sheet.RearrangeSheetObjects() {
            throw new NotSupportedException();
        }
        void Sheet.Remove() {
            throw new NotSupportedException();
        }
        void Sheet.SetFont(IBaseFont _Font) {
            throw new NotSupportedException();
        }
        void Sheet.SetLayer(short _z) {
            throw new NotSupportedException();
        }
        void Sheet.SetPalette(IArrayOfColorAreaDef _Pal) {
            throw new NotSupportedException();
        }
        /// <summary>
        /// The position can be read through GetPosition but not changed here.
        /// </summary>
        void Sheet.SetPosition(int _Position) {
            throw new NotSupportedException();
        }
        void Sheet.SetProperties(ISheetProperties __Properties) {
            throw new NotSupportedException();
        }
        bool Sheet.SetWallpaper(string _Path, int _ShowMode) {
            throw new NotSupportedException();
        }
        SheetObject Sheet.SheetObjects(string _NameOrNumber) {
            var objects = properties.SheetProperties.ChildObjects;
            // An id match takes precedence over an index. Only when no child id equals
            // _NameOrNumber is it parsed as an invariant-culture integer index: with three
            // children whose ids do not equal "2", "2" returns the third child, while "3", "-1" or
            // non-numeric text return null.
            var obj = objects.FirstOrDefault(o => Equals(o.ObjectId, _NameOrNumber));
            if (obj == null) {
                if (!int.TryParse(_NameOrNumber, NumberStyles.Integer, CultureInfo.InvariantCulture, out int idx) || idx < 0 || idx >= objects.Length) return null;
                obj = objects[idx];
            }
            // A child that was found still yields null when CacheDoc holds no properties for its
            // object id.
            var soProperties = CacheDoc.GetSheetObjectProperties(obj.ObjectId);
            return soProperties == null ? null : CacheSheetObject.New(soProperties, properties, obj);
        }
    }
}
