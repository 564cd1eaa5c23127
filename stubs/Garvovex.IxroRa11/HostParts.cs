// Stands in for the sheets, sheet objects, fields and variables of a document of the stand-in IxroRa
// host (see HostDocument.cs): objects answer their rows from the document's selected rows, and
// images are drawn with System.Drawing (the object's title and its rows as text).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Garvovex.IxroRa11
{
    internal sealed class HostSheet : HostObject
    {
        private readonly HostDocument _document;

        public HostSheet(HostDocument document, JObject json)
        {
            _document = document;
            Id = (string)json["id"];
            Name = (string)json["name"] ?? Id;
            Objects = (json["objects"] as JArray ?? new JArray()).Cast<JObject>().Select(o => new HostSheetObject(document, this, o)).ToList();
        }

        protected override Type[] Interfaces => new[] { typeof(Sheet) };

        internal string Id { get; }
        internal string Name { get; }
        internal List<HostSheetObject> Objects { get; }

        public void Activate() => _document.Active = this;
        public int NoOfSheetObjects() => Objects.Count;
        public int GetPosition() => _document.AllSheets.IndexOf(this);
        public object GetSheetObjects() => Objects.Select(o => As<SheetObject>(o)).ToArray();
        public SheetObject SheetObjects(string _NameOrNumber)
            => As<SheetObject>(int.TryParse(_NameOrNumber, out var index) ? Objects.ElementAtOrDefault(index) : Objects.FirstOrDefault(o => o.Id == _NameOrNumber));
        public ISheetProperties GetProperties() => HostBag.New<ISheetProperties>(("Name", Name), ("SheetId", @"Document\" + Id));

        public bool ExportBitmapToFile(string _FileName, bool _DrawBackground)
            => HostSheetObject.Draw(_FileName, Name, Objects.Select(o => o.Title));
    }

    internal sealed class HostSheetObject : HostObject
    {
        private readonly HostDocument _document;
        private readonly string _type;

        public HostSheetObject(HostDocument document, HostSheet sheet, JObject json)
        {
            _document = document;
            Sheet = sheet;
            Id = (string)json["id"];
            Title = (string)json["title"] ?? Id;
            _type = (string)json["type"] ?? "table";
            Columns = (json["columns"] as JArray ?? new JArray()).Select(c => (string)c).ToList();
        }

        protected override Type[] Interfaces
            => _type == "chart" ? new[] { typeof(Graph), typeof(GraphBasics) }
               : _type == "straight" ? new[] { typeof(StraightTableBox), typeof(GraphBasics) }
               : _type == "list" ? new[] { typeof(ListBox) }
               : new[] { typeof(TableBox) };

        internal HostSheet Sheet { get; }
        internal string Id { get; }
        internal string Title { get; }
        internal List<string> Columns { get; }

        /// <summary>The object's rows on the selected rows: distinct dimension values, expressions computed per row.</summary>
        internal List<string[]> Table()
        {
            var dimensions = Columns.Where(c => !c.StartsWith("=")).ToList();
            var groups = _document.SelectedRows().GroupBy(r => string.Join("\u0001", dimensions.Select(d => HostDocument.Text(r[d]))));
            return groups.Select(g => Columns.Select(c => c.StartsWith("=")
                    ? HostExpression.ToText(_document.Expressions.Evaluate(c, g.ToList()))
                    : HostDocument.Text(g.First()[c])).ToArray())
                .OrderBy(r => r.FirstOrDefault(), StringComparer.Ordinal).ToList();
        }

        public void Activate() { }
        public string GetObjectId() => @"Document\" + Id;
        public short GetObjectType() => (short)(_type == "chart" ? 12 : _type == "straight" ? 11 : _type == "list" ? 1 : 4);
        public Sheet GetSheet() => As<Sheet>(Sheet);
        public ICaption GetCaption() => HostBag.New<ICaption>(("Name", HostBag.New<IStringValue>(("v", Title))));
        public int GetRowCount() => Table().Count + 1;
        public int GetColumnCount() => Columns.Count;

        public IRCCell GetCell(int _Row, int _Column)
        {
            var text = _Row == 0 ? Columns[_Column].TrimStart('=') : Table()[_Row - 1][_Column];
            var isNumber = double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number);
            return HostBag.New<IRCCell>(("Text", text), ("IsNull", text == null), ("IsNum", isNumber), ("Number", number));
        }

        /// <summary>One column's rows (the column and its force-text flag are passed as one int and one bool) as
        /// the host's blob: per row a 0 (null), or a 1 and the value: text as UTF-8 ending in a 0, or, unless
        /// forced to text, a number as its 8 bytes. Default is the number of rows.</summary>
        public IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows)
        {
            var column = (int)_Columns_ArrayOfInt;
            var rows = Table().Skip(_StartRow).Take(_NoOfRows < 0 ? int.MaxValue : _NoOfRows).ToList();
            var blob = new List<byte>();
            foreach (var value in rows.Select(r => r[column]))
            {
                blob.Add((byte)(value == null ? 0 : 1));
                if (value != null && !(bool)_ForceText_ArrayOfBool && IsNumber(value))
                    blob.AddRange(BitConverter.GetBytes(double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)));
                else if (value != null)
                    blob.AddRange(System.Text.Encoding.UTF8.GetBytes(value + "\0"));
            }
            return HostBag.New<IReturn2>(("Default", rows.Count), ("Data", blob.Select(b => (object)b).ToArray()));
        }

        /// <summary>A table box's columns: each with its field as label, the field's type. A chart's or straight
        /// table's dimensions (its fields) and expressions (its "=..." columns), all enabled and shown, and their
        /// display order: the columns' runs of dimensions and of expressions by turns, dimensions first.</summary>
        protected override void FillProperties(HostBag properties)
        {
            if (_type == "chart" || _type == "straight")
            {
                // A chart's or straight table's window title is its title.
                properties.Values["GraphLayout"] = new HostBag(typeof(IGraphLayout), ("WindowTitle", HostBag.New<IStringExpr>(("v", Title))));
                HostBag Always() => new HostBag(typeof(ICondExDef), ("Type", (short)1));
                var dimensions = Columns.Where(c => !c.StartsWith("=")).Select(c => HostBag.New<IChartDimensionDataDef>(("PseudoDef", HostBag.New<IFieldDefEx>(("Name", c), ("Type", (short)1))), ("EnableCondition", Always()), ("Show", Always())));
                var expressions = Columns.Where(c => c.StartsWith("=")).Select(c => HostArray.New<IArrayOfMainExpressionData, IMainExpressionData>(new[] { HostBag.New<IMainExpressionData>(("Data", HostBag.New<IExpressionDataEx>(("EnableCondition", Always()),
                    ("ExpressionData", HostBag.New<IExpressionData>(("Definition", HostBag.New<IValueExpr>(("v", c.Substring(1)))), ("Enable", true), ("Show", Always())))))) }));
                var runs = new List<int> { 0 };
                foreach (var isExpression in Columns.Select(c => c.StartsWith("=")))
                    if (isExpression == (runs.Count % 2 == 0))
                        runs[runs.Count - 1]++;
                    else
                        runs.Add(1);
                properties.Values["Dimensions"] = HostArray.New<IArrayOfChartDimensionDataDef, IChartDimensionDataDef>(dimensions);
                properties.Values["Expressions"] = HostArray.New<IArrayOfArrayOfMainExpressionData, IArrayOfMainExpressionData>(expressions);
                properties.Values["TableProperties"] = new HostBag(typeof(ITableProperties), ("DisplayOrder", runs.Select(r => (object)r).ToArray()));
            }
            if (_type != "table")
                return;
            var layouts = Columns.Select(c => HostBag.New<ILTableColLayout>(("Label", HostBag.New<IStringExpr>(("v", c))), ("Field", HostBag.New<IFieldDefEx>(("Name", c), ("Type", (short)1)))));
            properties.Values["Layout"] = new HostBag(typeof(ITableBoxLayout), ("ColLayouts", HostArray.New<IArrayOfLTableColLayout, ILTableColLayout>(layouts)));
        }

        public IRCTableInfo GetTableInfo() => HostBag.New<IRCTableInfo>(("ColumnWidths", Columns.Select(c => (object)100).ToArray()));

        /// <summary>The columns' names and types: numeric (Real) when all the column's values are numbers, else text.</summary>
        public IReturn1 DbGetTableInfo()
        {
            var rows = Table();
            var attributes = Columns.Select((c, i) => HostBag.New<IFieldAttributes>(("Type", (short)(rows.All(r => r[i] == null || IsNumber(r[i])) ? 2 : 1))));
            return HostBag.New<IReturn1>(("ColumnNames", Columns.Select(c => (object)c.TrimStart('=')).ToArray()), ("ColumnAttrs", HostArray.New<IArrayOfFieldAttributes, IFieldAttributes>(attributes)));
        }

        /// <summary>An object with columns has table data (DbGetTableInfo, DbGetTableData).</summary>
        public bool DbIsTable() => Columns.Count > 0;

        private static bool IsNumber(string text)
            => double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _);

        /// <summary>The header (column labels) and the rows, as the exports write them.</summary>
        private IEnumerable<string[]> Lines() => new[] { Columns.Select(c => c.TrimStart('=')).ToArray() }.Concat(Table());

        /// <summary>Exports the object's table: mode 5 as an Excel 97 (BIFF) workbook, others as delimited text.</summary>
        public bool ExportEx(string _FileName, int _Mode, bool _Append, string _Separator, int _CodePage)
            => Write(_FileName, _Mode == 5 ? Biff() : Csv(_Separator));

        public void ExportBiff(string _Path) => Write(_Path, Biff());

        public void Export(string _FileName, string _Separator, int _CodePage, bool _Append) => Write(_FileName, Csv(_Separator));

        private byte[] Csv(string separator)
            => System.Text.Encoding.UTF8.GetBytes(string.Concat(Lines().Select(l => string.Join(separator, l.Select(v => v == null ? "" : v.Contains(separator) || v.Contains("\"") ? "\"" + v.Replace("\"", "\"\"") + "\"" : v)) + "\r\n")));

        private byte[] Biff()
        {
            var workbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var sheet = workbook.CreateSheet(Title);
            var lines = Lines().ToList();
            for (var r = 0; r < lines.Count; r++)
            {
                var row = sheet.CreateRow(r);
                for (var c = 0; c < lines[r].Length; c++)
                {
                    if (lines[r][c] == null)
                        continue;
                    if (r > 0 && IsNumber(lines[r][c]))
                        row.CreateCell(c).SetCellValue(double.Parse(lines[r][c], System.Globalization.CultureInfo.InvariantCulture));
                    else
                        row.CreateCell(c).SetCellValue(lines[r][c]);
                }
            }
            var stream = new System.IO.MemoryStream();
            workbook.Write(stream);
            return stream.ToArray();
        }

        public bool ExportBitmapToFile(string _FileName)
            => Draw(_FileName, Title, Lines().Select(l => string.Join(" | ", l)));

        internal static bool Draw(string fileName, string title, IEnumerable<string> lines)
        {
            var all = new[] { title }.Concat(lines).ToList();
            using (var bitmap = new Bitmap(400, 20 * all.Count + 10))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            {
                graphics.Clear(Color.White);
                for (var i = 0; i < all.Count; i++)
                    graphics.DrawString(all[i], font, i == 0 ? Brushes.Navy : Brushes.Black, 5, 5 + 20 * i);
                var extension = System.IO.Path.GetExtension(fileName).ToLowerInvariant();
                var image = new System.IO.MemoryStream();
                bitmap.Save(image, extension == ".jpg" || extension == ".jpeg" ? ImageFormat.Jpeg : extension == ".bmp" ? ImageFormat.Bmp : extension == ".gif" ? ImageFormat.Gif : ImageFormat.Png);
                return Write(fileName, image.ToArray());
            }
        }

        /// <summary>Writes a file, or into a named pipe (\\.\pipe\name), as the host does for exports.</summary>
        internal static bool Write(string fileName, byte[] content)
        {
            const string pipePrefix = @"\\.\pipe\";
            if (!fileName.StartsWith(pipePrefix, StringComparison.OrdinalIgnoreCase))
            {
                System.IO.File.WriteAllBytes(fileName, content);
                return true;
            }
            using (var pipe = new System.IO.Pipes.NamedPipeClientStream(".", fileName.Substring(pipePrefix.Length), System.IO.Pipes.PipeDirection.Out))
            {
                pipe.Connect(10000);
                pipe.Write(content, 0, content.Length);
            }
            // The reader checks its accepted connection right after the export returns: let its
            // accept complete first, as a connection to a Windows pipe does at once.
            System.Threading.Thread.Sleep(100);
            return true;
        }
    }

    internal sealed class HostField : HostObject
    {
        private readonly HostDocument _document;

        public HostField(HostDocument document, string name)
        {
            _document = document;
            Name = name;
        }

        protected override Type[] Interfaces => new[] { typeof(Field) };

        internal string Name { get; }

        private IEnumerable<string> Values(IEnumerable<JObject> rows)
            => rows.Select(r => HostDocument.Text(r[Name])).Where(v => v != null).Distinct().OrderBy(v => v, StringComparer.Ordinal);

        /// <summary>The values the other fields' selections leave.</summary>
        private IEnumerable<string> Possible()
            => Values(_document.SelectedRows(_document.Selections.Where(s => !string.Equals(s.Key, Name, StringComparison.OrdinalIgnoreCase)).ToDictionary(s => s.Key, s => s.Value)));

        private IArrayOfFieldValue Array(IEnumerable<string> values, int max)
            => HostArray.New<IArrayOfFieldValue, IFieldValue>(values.Take(max < 0 ? int.MaxValue : max).Select(v =>
            {
                var isNumber = double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number);
                return HostBag.New<IFieldValue>(("Text", v), ("IsNumeric", isNumber), ("Number", number));
            }));

        public IArrayOfFieldValue GetNoValues() => Array(Enumerable.Empty<string>(), -1);
        /// <summary>System fields are the host's own, named with a leading "$".</summary>
        public IFieldDescription GetDescription() => HostBag.New<IFieldDescription>(("Name", Name), ("IsSystem", Name.StartsWith("$")));
        public int GetCardinal() => Values(_document.Rows).Count();
        public IArrayOfFieldValue GetPossibleValues(int _MaxNoOfValues, bool _UseDefaultSortOrder) => Array(_document.Selections.ContainsKey(Name) ? Possible().Where(_document.Selections[Name].Contains) : Possible(), _MaxNoOfValues);
        public IArrayOfFieldValue GetSelectedValues(int _MaxNoOfValues, bool _UseDefaultSortOrder) => Array(_document.Selections.TryGetValue(Name, out var s) ? Values(_document.Rows).Where(s.Contains) : Enumerable.Empty<string>(), _MaxNoOfValues);
        public IArrayOfFieldValue GetExcludedSelectedValues(int _MaxNoOfValues, bool _UseDefaultSortOrder) => Array(_document.Selections.TryGetValue(Name, out var s) ? Values(_document.Rows).Where(s.Contains).Except(Possible()) : Enumerable.Empty<string>(), _MaxNoOfValues);
        public IArrayOfFieldValue GetExcludedValues(int _MaxNoOfValues, bool _UseDefaultSortOrder) => Array(Values(_document.Rows).Except(Values(_document.SelectedRows())), _MaxNoOfValues);
        public IArrayOfFieldValue GetOptionalValues(int _MaxNoOfValues, bool _UseDefaultSortOrder) => Array(Possible().Where(v => !_document.Selections.ContainsKey(Name) || !_document.Selections[Name].Contains(v)), _MaxNoOfValues);
        /// <summary>The field's properties: its number of distinct values.</summary>
        protected override void FillProperties(HostBag properties) => properties.Values["NoOfValues"] = GetCardinal();
        public IFieldFlags GetFieldFlags(bool get_backend) => HostBag.New<IFieldFlags>(("HasSelection", _document.Selections.ContainsKey(Name)));
        /// <summary>The field's look: numeric when all its values are numbers, sorted by number or else by text.</summary>
        public FieldBg GetBackgroundColor(int _TextColor)
        {
            var numeric = GetNoOfNumericValues() == GetCardinal();
            return HostBag.New<FieldBg>(("IsNumeric", numeric), ("SortBy", numeric ? 1 : 2));
        }

        public int GetNoOfNumericValues() => Values(_document.Rows).Count(v => double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _));
        public bool Lock() => true;
        public bool Unlock() => true;

        public bool Clear() => _document.Selections.Remove(Name) || true;

        /// <summary>Selects the values that the search text matches; in toggle mode they are toggled in the field's selection.</summary>
        public bool Select(string _Match, bool toggleMode, int noEvents)
        {
            var matched = Values(_document.Rows).Where(v => HostExpression.Search(v, _Match)).ToList();
            if (toggleMode && _document.Selections.TryGetValue(Name, out var selected))
                matched = selected.Except(matched).Concat(matched.Except(selected)).ToList();
            return Keep(matched);
        }

        public bool SelectValues(IArrayOfFieldValue _FieldValues, bool softLock, bool noEvents)
            => Keep(Enumerable.Range(0, _FieldValues.Count).Select(i => _FieldValues[i]).Select(v => v.IsNumeric ? v.Number.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : v.Text));

        private bool Keep(IEnumerable<string> values)
        {
            var kept = new HashSet<string>(values.Where(Values(_document.Rows).Contains));
            if (kept.Count == 0)
                return false;
            _document.Selections[Name] = kept;
            return true;
        }
    }

    internal sealed class HostVariable : HostObject
    {
        private readonly HostDocument _document;
        private string _content;

        public HostVariable(HostDocument document, string name, string content)
        {
            _document = document;
            Name = name;
            _content = content;
        }

        protected override Type[] Interfaces => new[] { typeof(Variable) };

        internal string Name { get; }

        public string GetRawContent() => _content;
        public void SetContent(string _Content, bool _Recalculate) => _content = _Content;

        internal object GetContentValue()
            => _content != null && _content.StartsWith("=") ? _document.Expressions.Evaluate(_content) : _content;

        public IVariableValue GetContent()
        {
            var value = GetContentValue();
            var isNumber = value is double || double.TryParse(value as string, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _);
            return HostBag.New<IVariableValue>(("String", HostExpression.ToText(value)), ("IsNum", isNumber), ("Number", isNumber ? Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture) : 0d));
        }
    }

    /// <summary>An array of the type library (Count, items by index, Add).</summary>
    internal sealed class HostArray : HostObject
    {
        private readonly Type _type, _item;
        private readonly List<object> _items;

        private HostArray(Type type, Type item, IEnumerable<object> items)
        {
            _type = type;
            _item = item;
            _items = items.ToList();
        }

        protected override Type[] Interfaces => new[] { _type };

        public static T New<T, TItem>(IEnumerable<TItem> items) where T : class => As<T>(new HostArray(typeof(T), typeof(TItem), items.Cast<object>()));

        public int get_Count() => _items.Count;
        public object get_Item(int Index) => _items[Index];

        public object Add()
        {
            var item = new HostBag(_item).Proxy;
            _items.Add(item);
            return item;
        }
    }
}
