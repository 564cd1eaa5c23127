/*
 * Wraps one sheet of a document. It caches the ids of the sheet's objects and of all their
 * descendants, resolving them to objects through the owning document. It exports the sheet as an
 * image by resizing the document window step by step until fitting the sheet to the window gives a
 * usable zoom. It then runs the export in that state and afterwards restores the window size and
 * the sheet's saved properties. Recursive export begin and end calls are forwarded to each direct
 * sheet object.
 */
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV11.InternalModel;
using Garvovex;
using Garvovex.IxroRa11;
using Garvovex.Windows.Win32;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using ISheet = Engine.Navigator.IxroRa.QV11.InternalModel.ISheet;

namespace Engine.Navigator.IxroRa.QV11
{
    internal class IxroRaSheet : IxroRaGraphicalObject<INPSheetProperties>, ISheet, IParent, IIxroRaSheet, IIxroRaSheetObjectsParent, IIxroRaExportableAsImage
    {
        private const bool runningAsService = true;

        private readonly Sheet _sheet;
        private readonly IReadProperty<string[], ParallelQuery<IxroRaSheetObject>> _sheetObjects;
        private readonly IReadProperty<HashSet<string>, ParallelQuery<IxroRaSheetObject>> _allSheetObjects;

        public static string GetId(string id)
        {
            // Sheet ids use the 'S' prefix, the same as the id passed to the base constructor.
            return GetId('S', id);
        }

        public IxroRaSheet(IxroRaDocument ixroRaDocument, string sheetId, Sheet sheet)
            : base(ixroRaDocument, 'S', sheetId)
        {
            _sheet = sheet;

            // Caches the ordered array of wrapped ids of the sheet's objects; the value maps each
            // id through Document.GetSheetObject and keeps that order.
            _sheetObjects = IxroRaCachingProperty.New(() => ((object[])_sheet.GetSheetObjects()).Cast<SheetObject>()
                .AsParallel()
                .AsOrdered()
                .Select(obj => IxroRaSheetObject.GetId(obj.GetObjectId()))
                .ToArray(),
                ids => ids.AsParallel()
                    .AsOrdered()
                    .Select(Document.GetSheetObject));

            // Descendant ids are each direct object's id plus, for objects that are IParent, their
            // own AllChildren id cache read through Result; the HashSet drops duplicates and the
            // resulting query is unordered.
            _allSheetObjects = IxroRaCachingProperty.New(() => new HashSet<string>(_sheetObjects.Value.AsUnordered()
                .Select(so => new { so, getChildren = (so as IParent)?.AllChildren.PropertyCache.GetCacheAsync(false) })
                .SelectMany(info => info.so.Id.ToEnumerable().Concat((IEnumerable<string>)info.getChildren?.Result ?? new string[0]))),
                cache => cache.AsParallel().Select(Document.GetSheetObject));
        }

        public override void InitializeObject()
        {
            // Both caches start loading together and the call blocks until both are done; a
            // failure in either surfaces from Task.WaitAll as an AggregateException.
            var x = _sheetObjects.GetValueAsync(false);
            var y = _allSheetObjects.GetValueAsync(false);

            Task.WaitAll(new Task[] { x, y });
        }

        protected override void BeginGraphicalExport(bool recursive)
        {
            base.BeginGraphicalExport(recursive);

            // Children begin after the sheet itself and, in EndGraphicalExport, end before it.
            if (recursive)
                _sheetObjects.Value.AsUnordered().ForAll(so => IxroRaGraphicalObject.BeginGraphicalExport(so, true));
        }

        protected override void EndGraphicalExport(bool recursive)
        {
            if (recursive)
                _sheetObjects.Value.AsUnordered().ForAll(so => IxroRaGraphicalObject.EndGraphicalExport(so, true));

            base.EndGraphicalExport(recursive);
        }

        public Stream ExportToImage()
        {
            return ExportToImage(ImageFormat.Png);
        }

        public override Stream InnerExportToImage(ImageFormat format)
        {
            return ExportToImage(format);
        }

        public Stream ExportToImage(ImageFormat format)
        {
            // The leading dot is trimmed, so a value such as ".png" reaches ExportImage as "png".
            var extension = format.ToMainFileExtension().TrimStart('.');
            return DoGraphicalExport(() => ExecuteGenericExportCode(sheet =>
            {
                // The document is waited on both before and after the export, even when
                // ExportImage throws.
                sheet.Activate();
                Document.WaitForIdle(30000);
                try
                {
                    return sheet.ExportImage(extension);
                }
                finally
                {
                    Document.WaitForIdle(30000);
                }
            }));
        }

        private T ExecuteGenericExportCode<T>(Func<Sheet, T> code)
        {
            var docHandle = Document.WindowHandle;

            Document.MaximizeApplication();
            NativeMethods.ShowWindow(docHandle, ShowWindowCommands.Restore);

            return Document.ExecuteGraphicalCode(status =>
            {
                Document.Activate();
                NativeMethods.SetWindowPos(docHandle, IntPtr.Zero, 0, 0, 0, 0, 9739u);
                Document.WaitForIdle(30000);

                _sheet.Activate();
                Document.WaitForIdle(30000);

                status.Restore();

                // The sheet's properties and the window rectangle are saved here and restored in
                // the finally block, whatever the resizing or the export does.
                var originalSheetStatus = _sheet.GetProperties();

                NativeMethods.RECT originalWndRct = default(NativeMethods.RECT);
                NativeMethods.GetWindowRect(new System.Runtime.InteropServices.HandleRef(null, docHandle), ref originalWndRct);
                try
                {
                    var wndRct = originalWndRct;
                    // The difference between window width and Document.SheetWidth() is measured on
                    // the first call, after which the delegate replaces itself with one returning
                    // the stored value. Assigning initialGetWidthDiff back forces a new
                    // measurement, and getHeightDiff works the same way.
                    Func<int> getWidthDiff = () =>
                    {
                        int temp = wndRct.Right - wndRct.Left - Document.SheetWidth();
                        getWidthDiff = () => temp;
                        return temp;
                    };
                    Func<int> initialGetWidthDiff = getWidthDiff;
                    Func<int> getHeightDiff = () =>
                    {
                        int temp = wndRct.Bottom - wndRct.Top - Document.SheetHeight();
                        getHeightDiff = () => temp;
                        return temp;
                    };
                    Func<int> initialGetHeightDiff = getHeightDiff;
                    // Sheet-area size is the tracked window size minus the measured difference,
                    // e.g. a 1000-wide window with difference 40 gives 960.
                    Func<int> getWindowWidth = () => wndRct.Right - wndRct.Left - getWidthDiff();
                    Func<int> getWindowHeight = () => wndRct.Bottom - wndRct.Top - getHeightDiff();
                    Action<int, int> setWindowSize = (width, height) =>
                    {
                        wndRct.Right = width + wndRct.Left;
                        wndRct.Bottom = height + wndRct.Top;
                        NativeMethods.SetWindowPos(docHandle, IntPtr.Zero, 0, 0, width, height, 9742u);
                    };
                    // Lets the sheet fit itself to the current window and reads back the resulting
                    // ZoomFactor, which also leaves that zoom applied.
                    Func<double> getOptimalZoom = () =>
                    {
                        _sheet.FitZoomToWindow();
                        return _sheet.GetProperties().ZoomFactor;
                    };
                    // Takes target sheet-area sizes, rounded up, and skips any dimension passed as
                    // -1. After a width change the height difference is measured again, and if no
                    // height was requested but that difference changed, the old sheet-area height
                    // is kept: a 600-high window with difference 100 and then 120 gets idy 500 and
                    // grows to 620.
                    Action<double, double> changeWindowSize = (dx, dy) =>
                    {
                        int idx = (int)(Math.Ceiling(dx));
                        int idy = (int)(Math.Ceiling(dy));
                        if (idx > -1)
                        {
                            var newWidth = getWidthDiff() + idx;
                            if (newWidth != wndRct.Right - wndRct.Left)
                            {
                                var oldHeightDiff = getHeightDiff();
                                setWindowSize(newWidth, wndRct.Bottom - wndRct.Top);
                                getHeightDiff = initialGetHeightDiff;
                                if (idy < 0 && oldHeightDiff != getHeightDiff())
                                    idy = wndRct.Bottom - wndRct.Top - oldHeightDiff;
                            }
                        }
                        if (idy > -1)
                        {
                            var newHeight = getHeightDiff() + idy;
                            if (newHeight != wndRct.Bottom - wndRct.Top)
                                setWindowSize(wndRct.Right - wndRct.Left, newHeight);
                        }
                    };

                    double zoom = getOptimalZoom();
                    double withConstraints;
                    int sheetWidth;

                    do
                    {
                        // Runs while the zoom is at or beyond 0.25 or 4, or while a difference is
                        // negative. Below zoom 1, the smaller side divided by the zoom and raised
                        // to at least 480 is used; otherwise the larger side divided by the zoom
                        // and capped at 480 is used. For example, zoom 0.2 on 400x300 gives 1500,
                        // and zoom 5 on 800x600 gives 160.
                        while (zoom <= 0.25 || zoom >= 4.0 || getWidthDiff() < 0 || getHeightDiff() < 0)
                        {
                            double maxSize;

                            if (zoom < 1)
                                maxSize = Math.Min(getWindowHeight(), getWindowWidth()) / zoom;
                            else
                                maxSize = Math.Max(getWindowHeight(), getWindowWidth()) / zoom;
                            maxSize = zoom < 1 ? Math.Max(maxSize, 480) : Math.Min(maxSize, 480);

                            // With a negative difference the size is applied to the whole window
                            // directly rather than to the sheet area.
                            if (getWidthDiff() < 0 || getHeightDiff() < 0)
                                setWindowSize((int)Math.Truncate(maxSize), (int)Math.Truncate(maxSize));
                            else
                                changeWindowSize(maxSize, maxSize);

                            zoom = getOptimalZoom();

                            // Reset to initial dimensions calculations
                            getWidthDiff = initialGetWidthDiff;
                            getHeightDiff = initialGetHeightDiff;
                        }

                        // Width stays, and the sheet-area height becomes its size at zoom 1, e.g.
                        // 500 at zoom 2 becomes 250; if the refitted zoom is out of range, the
                        // outer loop repeats from it.
                        int sheetHeight = getWindowHeight();
                        sheetWidth = getWindowWidth();
                        changeWindowSize(-1, sheetHeight / zoom);

                        withConstraints = getOptimalZoom();

                        if (withConstraints <= 0.25 || withConstraints >= 4.0)
                        {
                            zoom = withConstraints;

                            // Reset to initial dimensions calculations
                            getWidthDiff = initialGetWidthDiff;
                            getHeightDiff = initialGetHeightDiff;
                        }
                    } while (!(withConstraints > 0.25 && withConstraints < 4.0));

                    // compareToOne is zero, positive or negative as this CompareTo overload rates
                    // the fitted zoom against 1.0.
                    var compareToOne = withConstraints.CompareTo(1.0, null);
                    if (compareToOne == 0)
                    {
                        // Each step sets the sheet-area width to 26% of its value, e.g. 1000 to
                        // 260, until the zoom falls below 1 or the width reaches 1; the width is
                        // then scaled by 1/zoom, e.g. 260 at 0.8 becomes 325.
                        while (withConstraints >= 1.0)
                        {
                            int currentWidth = getWindowWidth();
                            if (currentWidth <= 1)
                                break;
                            changeWindowSize(currentWidth * 0.26, -1);
                            withConstraints = getOptimalZoom();
                        }
                        changeWindowSize(getWindowWidth() / withConstraints, -1);
                    }
                    else
                    {
                        // Above 1 with a changed zoom, width is scaled by the earlier zoom and
                        // height by the new one; below 1 with a changed zoom, only width is scaled
                        // by the new zoom; with an unchanged zoom, width returns to sheetWidth
                        // divided by the earlier zoom.
                        var compareToPrevious = withConstraints.CompareTo(zoom, null);
                        if (compareToOne > 0)
                        {
                            if (compareToPrevious != 0)
                                changeWindowSize(sheetWidth / zoom, getWindowHeight() / withConstraints);
                            else
                                changeWindowSize(sheetWidth / zoom, -1);
                        }
                        else
                        {
                            if (compareToPrevious != 0)
                                changeWindowSize(getWindowWidth() / withConstraints, -1);
                            else
                                changeWindowSize(sheetWidth / zoom, -1);
                        }
                        // When the height change left the zoom unchanged, the height is cut to 26%
                        // per step until the zoom is below 1 and is then scaled by 1/zoom, as the
                        // width is above.
                        if (compareToPrevious == 0)
                        {
                            double currentZoom = getOptimalZoom();
                            while (currentZoom >= 1.0)
                            {
                                changeWindowSize(-1, getWindowHeight() * 0.26);
                                currentZoom = getOptimalZoom();
                            }
                            changeWindowSize(-1, getWindowHeight() / currentZoom);
                        }
                    }

                    Document.ExecuteGraphicalCodeUnlocked(_sheet.FitZoomToWindow);

                    // The export delegate runs inside TemporaryUntoggleAndExecute after a forced
                    // refresh and a 10 ms pause, and it receives the wrapped Sheet.
                    return status.TemporaryUntoggleAndExecute(() =>
                    {
                        Document.ForceRefresh(false);
                        System.Threading.Thread.Sleep(10);

                        return code(_sheet);
                    });
                }
                finally
                {
                    NativeMethods.SetWindowPos(docHandle, IntPtr.Zero, 0, 0, originalWndRct.Right - originalWndRct.Left, originalWndRct.Bottom - originalWndRct.Top, 518u);
                    _sheet.SetProperties(originalSheetStatus);
                }
            });
        }

        public string Label
        {
            get
            {
                // Names starting with "=" are expressions, so the display value of
                // Document.Evaluate is returned; other names are returned as stored.
                var name = _sheet.GetProperties().Name;
                if (name.StartsWith("="))
                    return Document.Evaluate(name).DisplayValue;
                return name;
            }
        }

        protected internal void Activate()
        {
            Document.ActivateSheet(this);
        }

        protected override INPSheetProperties GetGraphicalObjectProperties()
        {
            return _sheet.GetPropertiesEx();
        }

        public IReadProperty<ParallelQuery<IxroRaSheetObject>> SheetObjects => _sheetObjects;

        ParallelQuery<IIxroRaSheetObject> IIxroRaSheetObjectsParent.GetSheetObjects()
        {
            return _sheetObjects.Value.OfType<IIxroRaSheetObject>();
        }

        string[] IIxroRaSheetObjectsParent.GetSheetObjectIds()
        {
            return _sheetObjects.PropertyCache.GetCache();
        }

        ParallelQuery<IIxroRaSheetObject> IIxroRaSheetObjectsParent.GetAllSheetObjects()
        {
            // Each direct object that is itself an IIxroRaSheetObjectsParent contributes its own
            // sheet objects, and others contribute none.
            return _sheetObjects.Value.Y(so => (so as IIxroRaSheetObjectsParent)?.GetSheetObjects().OfType<IxroRaSheetObject>() ?? Enumerable.Empty<IxroRaSheetObject>()).Cast<IIxroRaSheetObject>().AsParallel();
        }

        HashSet<string> IIxroRaSheetObjectsParent.GetAllSheetObjectIds()
        {
            return new HashSet<string>(((IIxroRaSheetObjectsParent)this).GetAllSheetObjects().Select(so => so.Id));
        }

        /// <summary>
        /// These expose the two caches; a nested parent's AllChildren is what the descendant cache
        /// in the constructor reads.
        /// </summary>
        IReadProperty<string[], ParallelQuery<IxroRaSheetObject>> IParent.Children => _sheetObjects;
        IReadProperty<HashSet<string>, ParallelQuery<IxroRaSheetObject>> IParent.AllChildren => _allSheetObjects;
    }
}
