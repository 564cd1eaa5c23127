/*
 * Declares the COM-visible workbook contract. It covers worksheets as a wrapped collection, saving
 * by file name or stream, formula calculation, file format, settings, style creation and copying
 * from another wrapper.
 */
using Aspose.Cells;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Garvovex.Cells.Wrapper
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("78dd1c00-931f-475a-b526-d5511bd475cc"), ComVisible(true)]
    public interface IWorkbookWrapper
    {
        /// <summary>
        /// Sheets come back as wrapped worksheets, not as Aspose Worksheet objects.
        /// </summary>
        IWrappedWorksheetCollection Worksheets { get; }
        void Save(string fileName);
        void Save(string fileName, SaveFormat saveFormat);
        void Save(string fileName, SaveOptions saveOptions);
        void Save(Stream stream, SaveFormat saveFormat);
        string FileName { get; set; }
        WorkbookSettings Settings { get; }
        Style CreateStyle();
        void CalculateFormula();
        void CalculateFormula(bool ignoreError);
        void CalculateFormula(bool ignoreError, ICustomFunction customFunction);
        FileFormatType FileFormat { get; set; }
        void Copy(IWorkbookWrapper source);
    }
}
