/*
 * Exposes an Aspose.Cells workbook to COM and .NET callers through IWorkbookWrapper. The library
 * object is held in AsposeWorkbook, and saving, formula calculation, styles, file name and format
 * are passed straight to it. Every constructor builds or adopts the library workbook, then forces
 * the normal memory mode on it and on each of its sheets. Sheet wrappers come from a collection
 * that is built lazily and cached until InvalidateInstances clears it, as Copy does. Saving to a
 * stream unlinks the cached cell wrappers of the wrapped sheets around the library call and
 * relinks them afterwards.
 */
using System;
using System.IO;
using Aspose.Cells;
using System.Runtime.InteropServices;

namespace Garvovex.Cells.Wrapper
{
    /// <summary>
    /// The fixed GUID and ComDefaultInterface let COM clients create this class and see
    /// IWorkbookWrapper as its default interface.
    /// </summary>
    [Guid("ad17f74c-ff71-43cb-99d4-9b8b8583b011"),
    ComVisible(true),
    ComDefaultInterface(typeof(IWorkbookWrapper))]
    public class Workbook : IWorkbookWrapper
    {
        /// <summary>
        /// Public so other wrappers can reach the library workbook; Copy reads it from the source
        /// wrapper this way.
        /// </summary>
        public Aspose.Cells.Workbook AsposeWorkbook;

        #region constructor
        public Workbook() {
            AsposeWorkbook = new Aspose.Cells.Workbook();
            SetMemorySetting();
        }
        public Workbook(Aspose.Cells.FileFormatType fileFormatType) {
            AsposeWorkbook = new Aspose.Cells.Workbook(fileFormatType);
            SetMemorySetting();
        }
        public Workbook(Stream stream) {
            AsposeWorkbook = new Aspose.Cells.Workbook(stream);
            SetMemorySetting();
        }
        public Workbook(string file) {
            AsposeWorkbook = new Aspose.Cells.Workbook(file);
            SetMemorySetting();
        }
        /// <summary>
        /// Adopts an existing library workbook instead of loading one, but its memory settings are
        /// still overwritten.
        /// </summary>
        public Workbook(Aspose.Cells.Workbook wb) {
            AsposeWorkbook = wb;
            SetMemorySetting();
        }
        public Workbook(Stream stream, LoadOptions loadOptions) {
            AsposeWorkbook = new Aspose.Cells.Workbook(stream, loadOptions);
            SetMemorySetting();
        }
        public Workbook(string file, LoadOptions loadOptions) {
            AsposeWorkbook = new Aspose.Cells.Workbook(file, loadOptions);
            SetMemorySetting();
        }

        /// <summary>
        /// Sets the workbook-level mode first, then the mode of each sheet's cells present at this
        /// point; sheets added later are not touched here.
        /// </summary>
        private void SetMemorySetting()
        {
            AsposeWorkbook.Settings.MemorySetting = Aspose.Cells.MemorySetting.Normal;
            foreach (Aspose.Cells.Worksheet s in AsposeWorkbook.Worksheets)
                s.Cells.MemorySetting = Aspose.Cells.MemorySetting.Normal;
        }
        #endregion

        #region Worksheetcreation
        /// <summary>
        /// Drops the cached collection, so the next read of Worksheets builds a new one over the
        /// current library sheets.
        /// </summary>
        internal void InvalidateInstances()
        {
            worksheets = null;
        }

        private WrappedWorksheetCollection worksheets;
        public WrappedWorksheetCollection Worksheets {
            get {
                // Built on first read and then reused, so repeated reads return the same
                // collection and its sheet wrappers.
                return worksheets ?? (worksheets = new WrappedWorksheetCollection(this, AsposeWorkbook.Worksheets));
            }
        }
        IWrappedWorksheetCollection IWorkbookWrapper.Worksheets => Worksheets;

        #endregion

        #region Workbook functions
        void UnlinkCells() {
            // Nothing to do when Worksheets has never been read, because no collection of sheet
            // wrappers was built.
            if (worksheets == null)
                return;
                // The null-conditional skips any slot for which the collection yields null.
                for (int i = 0; i < worksheets.Count; i++)
                    worksheets[i]?.Cells.UnlinkCells();
        }

        void RelinkCells() {
            if (worksheets == null)
                return;
            for (int i = 0; i < worksheets.Count; i++)
                worksheets[i]?.Cells.RelinkCells();
        }

        public void Save(string fileName)
        {
            AsposeWorkbook.Save(fileName);
        }
        public void Save(string fileName, SaveFormat saveFormat)
        {
            AsposeWorkbook.Save(fileName, saveFormat);
        }
        public void Save(string fileName, SaveOptions saveOptions)
        {
            AsposeWorkbook.Save(fileName, saveOptions);
        }
        public void Save(Stream stream, SaveFormat saveFormat)
        {
            // The finally block relinks the cells even when the library save throws, so the
            // wrappers are not left unlinked.
            try
            {
                UnlinkCells();
                AsposeWorkbook.Save(stream, saveFormat);
            }
            finally
            {
                RelinkCells();
            }
        }
        public void Save(Stream stream, FileFormatType fileFormatType)
        {
            // Routed through the stream overload above so the same unlink and relink happen around
            // the save.
            Save(stream, FileFormatUtil.FileFormatTypeToSaveFormat(fileFormatType));
        }
        public string FileName {
            get
            {
                return AsposeWorkbook.FileName;
            }
            set
            {
                AsposeWorkbook.FileName = value;
            }
        }

        public WorkbookSettings Settings
        {
            get
            {
                return AsposeWorkbook.Settings;
            }
        }

        public Style CreateStyle()
        {
            return AsposeWorkbook.CreateStyle();
        }

        public void CalculateFormula()
        {
            AsposeWorkbook.CalculateFormula();
        }

        public void CalculateFormula(bool ignoreError)
        {
            AsposeWorkbook.CalculateFormula(ignoreError);
        }

        public void CalculateFormula(bool ignoreError, ICustomFunction customFunction)
        {
            AsposeWorkbook.CalculateFormula(ignoreError, customFunction);
        }

        public FileFormatType FileFormat
        {
            get
            {
                return AsposeWorkbook.FileFormat;
            }
            set
            {
                AsposeWorkbook.FileFormat = value;
            }
        }

        public void Copy(IWorkbookWrapper source)
        {
            // source must be this Workbook class: any other IWorkbookWrapper makes the cast throw
            // InvalidCastException, and null throws NullReferenceException on the field access.
            AsposeWorkbook.Copy(((Workbook)source).AsposeWorkbook);
            // The cached sheet collection was built over the sheets as they were before the copy,
            // so it is discarded.
            InvalidateInstances();
        }

        #endregion
    }
}
