// Stands in for Aspose.Cells.Workbook, WorkbookSettings and WorksheetCollection (a paid spreadsheet
// library). xlsx/xlsm are read and written with ClosedXML, BIFF .xls with NPOI (Biff.cs); open
// passwords encrypt the file (Helpers.cs, Biff.cs); pdf, html and tiff go through LibreOffice
// (Rendering.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;

namespace Aspose.Cells
{
    public class WorkbookSettings
    {
        internal WorkbookSettings(Workbook owner) { _owner = owner; }
        readonly Workbook _owner;
        /// <summary>
        /// MemorySetting is only stored in this stub and changes nothing, while in Aspose.Cells it
        /// selects how cell data is held in memory.
        /// </summary>
        public MemorySetting MemorySetting { get; set; }
        /// <summary>Open password; an xlsx or xls saved with it is encrypted.</summary>
        public string Password { get; set; } = "";
        public bool CreateCalcChain { get; set; } = true;
        public bool ReCalculateOnOpen
        {
            get => _owner.X.FullCalculationOnLoad;
            set => _owner.X.FullCalculationOnLoad = value;
        }
        public CountryCode Region { get; set; }
    }

    public partial class Workbook
    {
        internal XLWorkbook X;
        internal readonly WorksheetCollection Sheets;

        public Workbook() : this(FileFormatType.Xlsx) { }

        public Workbook(FileFormatType fileFormatType)
        {
            X = new XLWorkbook();
            X.AddWorksheet("Sheet1");
            FileFormat = fileFormatType;
            Settings = new WorkbookSettings(this);
            Sheets = new WorksheetCollection(this);
        }

        public Workbook(Stream stream) : this(stream, null) { }
        public Workbook(string file) : this(file, null) { }

        public Workbook(string file, LoadOptions loadOptions)
        {
            Settings = new WorkbookSettings(this);
            using (var fs = File.OpenRead(file))
                Load(fs, loadOptions, Path.GetExtension(file));
            FileName = file;
            Sheets = new WorksheetCollection(this);
        }

        public Workbook(Stream stream, LoadOptions loadOptions)
        {
            Settings = new WorkbookSettings(this);
            Load(stream, loadOptions, null);
            Sheets = new WorksheetCollection(this);
        }

        void Load(Stream stream, LoadOptions options, string extension)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            var bytes = ms.ToArray();
            var password = options?.Password;
            var kind = FileFormatUtil.Detect(bytes, extension);
            Settings = Settings ?? new WorkbookSettings(this);
            switch (kind)
            {
                case FileFormatType.Xlsx:
                case FileFormatType.Xlsm:
                    X = new XLWorkbook(new MemoryStream(bytes));
                    break;
                case FileFormatType.Unknown when Crypto.IsEncryptedOoxml(bytes):
                    X = new XLWorkbook(new MemoryStream(Crypto.Decrypt(bytes, password)));
                    kind = FileFormatType.Xlsx;
                    Settings.Password = password ?? "";
                    break;
                case FileFormatType.Excel97To2003:
                    X = Biff.Read(bytes, password, out var pictures);
                    PendingPictures = pictures;
                    if (!string.IsNullOrEmpty(password)) Settings.Password = password;
                    break;
                case FileFormatType.Csv:
                case FileFormatType.TabDelimited:
                    X = new XLWorkbook();
                    var ws = X.AddWorksheet("Sheet1");
                    var txt = options as TxtLoadOptions;
                    char sep = txt != null ? txt.Separator : (kind == FileFormatType.TabDelimited ? '\t' : Csv.GuessSeparator(bytes));
                    Csv.Import(ws, new MemoryStream(bytes), sep, txt?.ConvertNumericData ?? true, 0, 0, txt?.Encoding);
                    break;
                default:
                    throw new CellsException("The file format is not supported or the file is damaged.");
            }
            FileFormat = kind;
        }

        /// <summary>Pictures read from a BIFF file, handed to the sheets when they are wrapped.</summary>
        internal Dictionary<int, List<Drawing.Picture>> PendingPictures;

        public WorkbookSettings Settings { get; private set; }
        public WorksheetCollection Worksheets => Sheets;
        public string FileName { get; set; }
        public FileFormatType FileFormat { get; set; }

        public Style CreateStyle() => new Style();

        public void CalculateFormula() => CalculateFormula(true);

        /// <summary>Evaluates every formula with ClosedXML's calculation engine.</summary>
        public void CalculateFormula(bool ignoreError)
        {
            try { X.RecalculateAllFormulas(); }
            catch (Exception) when (ignoreError) { }
        }

        /// <summary>
        /// The customFunction argument is ignored in this stub, so ClosedXML evaluates every
        /// formula alone, while Aspose.Cells hands calls to user-defined functions to the given
        /// ICustomFunction.
        /// </summary>
        public void CalculateFormula(bool ignoreError, ICustomFunction customFunction) => CalculateFormula(ignoreError);

        /// <summary>Replaces this workbook's sheets and settings with copies of the source's.</summary>
        public void Copy(Workbook source)
        {
            var fresh = new XLWorkbook();
            foreach (var sheet in source.Sheets.List)
            {
                var copy = sheet.X.CopyTo(fresh, sheet.Name);
                copy.SetTabActive(sheet.X.TabActive);
            }
            X = fresh;
            Settings.Password = source.Settings.Password;
            FileFormat = source.FileFormat;
            Sheets.Rebuild(source.Sheets.List.Select(s => s.Shapes.List.Select(sh => sh.CloneShape()).ToList()).ToList());
        }

        public void Save(string fileName)
        {
            Save(fileName, FileFormatUtil.SaveFormatFromExtension(Path.GetExtension(fileName), FileFormat));
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            if (saveFormat == SaveFormat.Auto)
                saveFormat = FileFormatUtil.SaveFormatFromExtension(Path.GetExtension(fileName), FileFormat);
            switch (saveFormat)
            {
                case SaveFormat.Pdf:
                    Save(fileName, new PdfSaveOptions());
                    return;
                case SaveFormat.Html:
                case SaveFormat.Tiff:
                    Office.Convert(this, fileName, saveFormat, null);
                    return;
            }
            using (var fs = File.Create(fileName))
                Save(fs, saveFormat);
        }

        /// <summary>
        /// Apart from PdfSaveOptions, this stub uses only the options' SaveFormat and drops every
        /// other setting, while Aspose.Cells also applies the rest of the options object.
        /// </summary>
        public void Save(string fileName, SaveOptions saveOptions)
        {
            if (saveOptions is PdfSaveOptions pdf)
                Office.Convert(this, fileName, SaveFormat.Pdf, pdf);
            else
                Save(fileName, saveOptions.SaveFormat);
        }

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            switch (saveFormat)
            {
                case SaveFormat.Xlsx:
                case SaveFormat.Xlsm:
                case SaveFormat.Xltx:
                case SaveFormat.Xltm:
                case SaveFormat.Auto:
                    var bytes = AsType(SaveOoxml(), saveFormat);
                    if (!string.IsNullOrEmpty(Settings.Password))
                        bytes = Crypto.Encrypt(bytes, Settings.Password);
                    stream.Write(bytes, 0, bytes.Length);
                    break;
                case SaveFormat.Excel97To2003:
                    Biff.Write(this, stream, Settings.Password);
                    break;
                case SaveFormat.Csv:
                case SaveFormat.TabDelimited:
                    Csv.Export(Sheets[Sheets.ActiveSheetIndex], stream, saveFormat == SaveFormat.Csv ? ',' : '\t');
                    break;
                default:
                    var tmp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + FileFormatUtil.Extension(saveFormat));
                    try
                    {
                        Save(tmp, saveFormat);
                        using (var fs = File.OpenRead(tmp)) fs.CopyTo(stream);
                    }
                    finally { if (File.Exists(tmp)) File.Delete(tmp); }
                    break;
            }
        }

        /// <summary>
        /// Gives the package the content type of the format it is saved as; a plain workbook or
        /// template keeps no macros (an xlsm template saved as xlsx).
        /// </summary>
        static byte[] AsType(byte[] package, SaveFormat format)
        {
            if (format == SaveFormat.Auto) return package;
            var ms = new MemoryStream();
            ms.Write(package, 0, package.Length);
            using (var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(ms, true))
            {
                var type = format == SaveFormat.Xlsm ? SpreadsheetDocumentType.MacroEnabledWorkbook : format == SaveFormat.Xltx ? SpreadsheetDocumentType.Template
                    : format == SaveFormat.Xltm ? SpreadsheetDocumentType.MacroEnabledTemplate : SpreadsheetDocumentType.Workbook;
                if (doc.DocumentType != type) doc.ChangeDocumentType(type);
                var vba = doc.WorkbookPart.VbaProjectPart;
                if (vba != null && (format == SaveFormat.Xlsx || format == SaveFormat.Xltx)) doc.WorkbookPart.DeletePart(vba);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Writes the workbook as xlsx. The sheets' pictures are placed into a fresh copy at their
        /// anchors, so the live workbook is never changed by a save.
        /// </summary>
        internal byte[] SaveOoxml()
        {
            var options = new ClosedXML.Excel.SaveOptions { GenerateCalculationChain = Settings.CreateCalcChain, EvaluateFormulasBeforeSaving = false, ValidatePackage = false };
            var ms = new MemoryStream();
            X.SaveAs(ms, options);
            if (!Sheets.List.Any(s => s.Shapes.List.OfType<Drawing.Picture>().Any()))
                return ms.ToArray();
            ms.Position = 0;
            using (var copy = new XLWorkbook(ms))
            {
                foreach (var sheet in Sheets.List)
                {
                    var target = copy.Worksheet(sheet.X.Position);
                    foreach (var pic in sheet.Shapes.List.OfType<Drawing.Picture>())
                        pic.AddTo(target, sheet.Cells);
                }
                var outStream = new MemoryStream();
                copy.SaveAs(outStream, options);
                return outStream.ToArray();
            }
        }
    }

    public class CellsException : Exception
    {
        public CellsException(string message) : base(message) { }
        public CellsException(string message, Exception inner) : base(message, inner) { }
    }

    public class WorksheetCollection : CollectionBase<Worksheet>
    {
        readonly Workbook _book;

        internal WorksheetCollection(Workbook book)
        {
            _book = book;
            Rebuild(null);
        }

        /// <summary>Wraps the ClosedXML sheets in position order; existing wrappers keep their identity.</summary>
        internal void Rebuild(List<List<Drawing.Shape>> shapes)
        {
            InnerList.Clear();
            int i = 0;
            foreach (var xs in _book.X.Worksheets.OrderBy(w => w.Position))
            {
                var w = new Worksheet(_book, xs);
                if (shapes != null)
                    w.Shapes.ReplaceAll(i < shapes.Count ? shapes[i] : new List<Drawing.Shape>());
                else if (_book.PendingPictures != null && _book.PendingPictures.TryGetValue(i, out var pics))
                    w.Shapes.ReplaceAll(pics.Cast<Drawing.Shape>().ToList());
                else
                    w.Shapes.TakePictures();
                InnerList.Add(w);
                i++;
            }
            _book.PendingPictures = null;
        }

        internal List<Worksheet> List => InnerList;

        void Reorder()
        {
            InnerList.Sort((a, b) => a.X.Position.CompareTo(b.X.Position));
        }

        public new Worksheet this[int index] => InnerList[index];

        public Worksheet this[string sheetName] => InnerList.FirstOrDefault(w => string.Equals(w.Name, sheetName, StringComparison.OrdinalIgnoreCase));

        string NewName()
        {
            int n = Count + 1;
            while (InnerList.Any(w => string.Equals(w.Name, "Sheet" + n, StringComparison.OrdinalIgnoreCase))) n++;
            return "Sheet" + n;
        }

        public int Add() => Add(SheetType.Worksheet);

        public int Add(SheetType type)
        {
            Insert(Count, type);
            return Count - 1;
        }

        public int Add(string sheetName)
        {
            var xs = _book.X.AddWorksheet(sheetName);
            InnerList.Add(new Worksheet(_book, xs));
            Reorder();
            return InnerList.Count - 1;
        }

        public Worksheet Insert(int index, SheetType sheetType) => Insert(index, sheetType, NewName());

        public Worksheet Insert(int index, SheetType sheetType, string sheetName)
        {
            var xs = _book.X.AddWorksheet(sheetName, index + 1);
            // The sheet type is only recorded on the wrapper, and the ClosedXML sheet is always a
            // plain worksheet, while Aspose.Cells creates a sheet of the requested kind, such as a
            // chart sheet.
            var w = new Worksheet(_book, xs) { Type = sheetType };
            InnerList.Add(w);
            Reorder();
            return w;
        }

        public new void RemoveAt(int index)
        {
            var w = InnerList[index];
            int active = ActiveSheetIndex;
            w.X.Delete();
            InnerList.RemoveAt(index);
            if (InnerList.Count > 0)
                ActiveSheetIndex = Math.Min(active > index ? active - 1 : active, InnerList.Count - 1);
        }

        public void RemoveAt(string name)
        {
            var w = this[name];
            if (w != null) RemoveAt(InnerList.IndexOf(w));
        }

        public int ActiveSheetIndex
        {
            get
            {
                var i = InnerList.FindIndex(w => w.X.TabActive);
                return i < 0 ? 0 : i;
            }
            set
            {
                for (int i = 0; i < InnerList.Count; i++)
                {
                    InnerList[i].X.TabActive = i == value;
                    InnerList[i].X.TabSelected = i == value;
                }
            }
        }
    }
}
