// Stands in for Aspose.Slides.Charts: a chart (c:chartSpace part of a p:graphicFrame) whose series,
// categories and data points refer to cells of the chart's embedded workbook. The workbook is read
// with ClosedXML; data points added by cell rewrite the series' formulas and value caches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using C = DocumentFormat.OpenXml.Drawing.Charts;

namespace Aspose.Slides.Charts
{
    public enum ChartType
    {
        ClusteredColumn, StackedColumn, PercentsStackedColumn, ClusteredBar, StackedBar, PercentsStackedBar,
        Line, StackedLine, LineWithMarkers, Pie, Pie3D, Doughnut, Area, StackedArea, Radar,
        XYScatter, XYScatterLines, XYScatterLinesNoMarkers, XYScatterSmooth, XYScatterSmoothNoMarkers,
        Bubble, Bubble3D
    }

    public interface IChart : IShape
    {
        /// <summary>
        /// Type can only be read in this stub; in Aspose.Slides it can also be set to change the
        /// chart's kind.
        /// </summary>
        ChartType Type { get; }
        IChartData ChartData { get; }
    }

    public class Chart : Shape, IChart
    {
        internal Chart(OpenXmlCompositeElement element, Slide slide) : base(element, slide) { }

        internal ChartPart Part
            => (ChartPart)((Slide)Slide).Part.GetPartById(Element.Descendants<C.ChartReference>().First().Id.Value);

        public IChartData ChartData
        {
            get
            {
                var part = Part;
                return Xml.Wrap(part, () => new ChartData(part));
            }
        }

        /// <summary>The kind of the plot area's first chart group.</summary>
        public ChartType Type
        {
            get
            {
                var group = ((ChartData)ChartData).Groups.FirstOrDefault();
                string Attr(string child) => group?.ChildElements.FirstOrDefault(c => c.LocalName == child)?.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value;
                switch (group?.LocalName)
                {
                    case "barChart":
                    case "bar3DChart":
                        bool bar = Attr("barDir") == "bar";
                        var grouping = Attr("grouping");
                        if (grouping == "stacked") return bar ? ChartType.StackedBar : ChartType.StackedColumn;
                        if (grouping == "percentStacked") return bar ? ChartType.PercentsStackedBar : ChartType.PercentsStackedColumn;
                        return bar ? ChartType.ClusteredBar : ChartType.ClusteredColumn;
                    case "lineChart":
                    case "line3DChart":
                        // Markers and percentStacked grouping are not looked at, so a line chart
                        // reads only as Line or StackedLine; Aspose.Slides reports line charts
                        // with markers and percent-stacked line charts as ChartType values of
                        // their own.
                        return Attr("grouping") == "stacked" ? ChartType.StackedLine : ChartType.Line;
                    case "pieChart": return ChartType.Pie;
                    case "pie3DChart": return ChartType.Pie3D;
                    case "doughnutChart": return ChartType.Doughnut;
                    case "areaChart":
                    case "area3DChart":
                        // A percentStacked area chart likewise reads as Area here, where
                        // Aspose.Slides gives PercentsStackedArea.
                        return Attr("grouping") == "stacked" ? ChartType.StackedArea : ChartType.Area;
                    // Every radar chart reads as Radar whatever its radarStyle, whereas
                    // Aspose.Slides tells filled radar and radar with markers apart.
                    case "radarChart": return ChartType.Radar;
                    case "bubbleChart": return Attr("bubble3D") == "1" ? ChartType.Bubble3D : ChartType.Bubble;
                    case "scatterChart":
                        var style = Attr("scatterStyle");
                        bool noLine = group.Descendants().Any(e => e.LocalName == "ser" && e.ChildElements.Any(s => s.LocalName == "spPr" && s.ChildElements.Any(l => l.LocalName == "ln" && l.ChildElements.Any(f => f.LocalName == "noFill"))));
                        bool noMarker = group.Descendants().Any(e => e.LocalName == "symbol" && e.GetAttributes().Any(a => a.LocalName == "val" && a.Value == "none"));
                        if (style == "smoothMarker" || style == "smooth") return noMarker ? ChartType.XYScatterSmoothNoMarkers : ChartType.XYScatterSmooth;
                        if (style == "marker" || noLine) return ChartType.XYScatter;
                        return noMarker || style == "line" ? ChartType.XYScatterLinesNoMarkers : ChartType.XYScatterLines;
                    // Any other chart group, such as a surface or stock chart, reads as
                    // ClusteredColumn in this stub, while Aspose.Slides has ChartType values of
                    // its own for those kinds.
                    default: return ChartType.ClusteredColumn;
                }
            }
        }
    }

    public interface IChartDataCell
    {
        int Row { get; }
        int Column { get; }
        /// <summary>
        /// Value can only be read in this stub; in Aspose.Slides a cell's Value can also be set,
        /// which writes it into the chart's workbook.
        /// </summary>
        object Value { get; }
    }

    /// <summary>A cell of the chart's workbook, rows and columns counted from 0.</summary>
    public class ChartDataCell : IChartDataCell
    {
        private readonly ChartData data;
        internal readonly string Sheet;

        internal ChartDataCell(ChartData data, string sheet, int row, int column)
        {
            this.data = data;
            Sheet = sheet;
            Row = row;
            Column = column;
        }

        public int Row { get; }
        public int Column { get; }
        public object Value => data.Read(Sheet, Row, Column);

        internal string Address => "$" + XLHelper.GetColumnLetterFromNumber(Column + 1) + "$" + (Row + 1);
    }

    public class ChartDataWorkbook
    {
        private readonly ChartData data;
        internal ChartDataWorkbook(ChartData data) { this.data = data; }

        public IChartDataCell GetCell(int worksheetIndex, int row, int column)
            => new ChartDataCell(data, data.SheetName(worksheetIndex), row, column);
    }

    /// <summary>A value of a data point or category: the workbook cell it refers to and that cell's value.</summary>
    public class ChartValue
    {
        private readonly object cached;
        internal ChartValue(ChartDataCell cell, object cached) { AsCell = cell; this.cached = cached; }

        public IChartDataCell AsCell { get; }
        public object Data => AsCell != null ? AsCell.Value : cached;
    }

    public interface IChartDataPoint
    {
        ChartValue Value { get; }
        ChartValue XValue { get; }
        ChartValue YValue { get; }
        ChartValue BubbleSize { get; }
    }

    public class ChartDataPoint : IChartDataPoint
    {
        private readonly ChartSeries series;
        private readonly int index;
        internal ChartDataPoint(ChartSeries series, int index) { this.series = series; this.index = index; }

        public ChartValue Value => series.ValueAt("val", index);
        public ChartValue XValue => series.ValueAt("xVal", index);
        public ChartValue YValue => series.ValueAt("yVal", index);
        public ChartValue BubbleSize => series.ValueAt("bubbleSize", index);
    }

    public interface IChartDataPointCollection : IEnumerable<IChartDataPoint>
    {
        int Count { get; }
        IChartDataPoint this[int index] { get; }
        void Clear();
        IChartDataPoint AddDataPointForBarSeries(IChartDataCell value);
        IChartDataPoint AddDataPointForLineSeries(IChartDataCell value);
        IChartDataPoint AddDataPointForPieSeries(IChartDataCell value);
        IChartDataPoint AddDataPointForAreaSeries(IChartDataCell value);
        IChartDataPoint AddDataPointForScatterSeries(IChartDataCell xValue, IChartDataCell yValue);
        IChartDataPoint AddDataPointForBubbleSeries(IChartDataCell xValue, IChartDataCell yValue, IChartDataCell bubbleSize);
    }

    public class ChartDataPointCollection : IChartDataPointCollection
    {
        private static readonly string[] ValueNames = { "val", "xVal", "yVal", "bubbleSize" };
        private readonly ChartSeries series;
        internal ChartDataPointCollection(ChartSeries series) { this.series = series; }

        private string[] Present => ValueNames.Where(n => series.Child(n) != null).ToArray();

        public int Count => Present.Select(n => Math.Max(series.Cells(n).Count, series.Cache(n).Count)).DefaultIfEmpty(0).Max();
        public IChartDataPoint this[int index] => new ChartDataPoint(series, index);

        public void Clear()
        {
            foreach (var name in Present)
                series.Write(name, new List<ChartDataCell>());
        }

        private IChartDataPoint Add(params (string name, IChartDataCell cell)[] values)
        {
            int index = 0;
            foreach (var (name, cell) in values)
            {
                var cells = series.Cells(name);
                index = cells.Count;
                cells.Add((ChartDataCell)cell);
                series.Write(name, cells);
            }
            return this[index];
        }

        public IChartDataPoint AddDataPointForBarSeries(IChartDataCell value) => Add(("val", value));
        public IChartDataPoint AddDataPointForLineSeries(IChartDataCell value) => Add(("val", value));
        public IChartDataPoint AddDataPointForPieSeries(IChartDataCell value) => Add(("val", value));
        public IChartDataPoint AddDataPointForAreaSeries(IChartDataCell value) => Add(("val", value));
        public IChartDataPoint AddDataPointForScatterSeries(IChartDataCell xValue, IChartDataCell yValue) => Add(("xVal", xValue), ("yVal", yValue));
        public IChartDataPoint AddDataPointForBubbleSeries(IChartDataCell xValue, IChartDataCell yValue, IChartDataCell bubbleSize)
            => Add(("xVal", xValue), ("yVal", yValue), ("bubbleSize", bubbleSize));

        public IEnumerator<IChartDataPoint> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IChartSeries
    {
        IChartDataPointCollection DataPoints { get; }
    }

    /// <summary>A series (c:ser): its values (c:cat, c:val, c:xVal, c:yVal, c:bubbleSize) as workbook cell references.</summary>
    public class ChartSeries : IChartSeries
    {
        internal readonly OpenXmlCompositeElement Element;
        private readonly ChartData data;

        internal ChartSeries(OpenXmlCompositeElement element, ChartData data)
        {
            Element = element;
            this.data = data;
        }

        public IChartDataPointCollection DataPoints => new ChartDataPointCollection(this);

        internal OpenXmlCompositeElement Child(string name) => (OpenXmlCompositeElement)Element.ChildElements.FirstOrDefault(c => c.LocalName == name);

        internal List<ChartDataCell> Cells(string name)
        {
            var f = Child(name)?.Descendants<C.Formula>().FirstOrDefault()?.Text;
            return string.IsNullOrWhiteSpace(f) ? new List<ChartDataCell>() : data.ParseFormula(f);
        }

        internal Dictionary<int, string> Cache(string name)
            => Child(name)?.Descendants().Where(e => e.LocalName == "pt")
                .ToDictionary(pt => int.Parse(pt.GetAttributes().First(a => a.LocalName == "idx").Value), pt => pt.InnerText)
               ?? new Dictionary<int, string>();

        internal ChartValue ValueAt(string name, int index)
        {
            var cells = Cells(name);
            var cache = Cache(name);
            object cached = null;
            if (cache.TryGetValue(index, out var text))
                cached = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (object)d : text;
            return new ChartValue(index < cells.Count ? cells[index] : null, cached);
        }

        private static readonly Dictionary<string, string[]> Following = new Dictionary<string, string[]>
        {
            ["cat"] = new[] { "val", "smooth", "shape", "extLst" },
            ["val"] = new[] { "smooth", "shape", "extLst" },
            ["xVal"] = new[] { "yVal", "smooth", "bubbleSize", "bubble3D", "extLst" },
            ["yVal"] = new[] { "smooth", "bubbleSize", "bubble3D", "extLst" },
            ["bubbleSize"] = new[] { "bubble3D", "extLst" },
        };

        /// <summary>Points the value element at the cells: formula plus a cache of their current values.</summary>
        internal void Write(string name, List<ChartDataCell> cells)
        {
            var element = Child(name);
            if (element == null)
            {
                element = name == "cat" ? new C.CategoryAxisData() : name == "val" ? new C.Values() : name == "xVal" ? new C.XValues()
                    : name == "yVal" ? new C.YValues() : (OpenXmlCompositeElement)new C.BubbleSize();
                var after = Element.ChildElements.FirstOrDefault(c => Following[name].Contains(c.LocalName));
                if (after != null) Element.InsertBefore(element, after); else Element.AppendChild(element);
            }
            element.RemoveAllChildren();
            var values = cells.Select(c => c.Value).ToList();
            bool numeric = values.All(v => v == null || v is double);
            var count = new C.PointCount { Val = (uint)cells.Count };
            if (cells.Count == 0)
            {
                element.AppendChild(numeric ? (OpenXmlElement)new C.NumberLiteral(count) : new C.StringLiteral(count));
                return;
            }
            var formula = new C.Formula(data.Formula(cells));
            if (numeric)
            {
                var cache = new C.NumberingCache(new C.FormatCode("General"), count);
                for (int i = 0; i < values.Count; i++)
                    if (values[i] != null)
                        cache.AppendChild(new C.NumericPoint(new C.NumericValue(((double)values[i]).ToString("R", CultureInfo.InvariantCulture))) { Index = (uint)i });
                element.AppendChild(new C.NumberReference(formula, cache));
            }
            else
            {
                var cache = new C.StringCache(count);
                for (int i = 0; i < values.Count; i++)
                    if (values[i] != null)
                        cache.AppendChild(new C.StringPoint(new C.NumericValue(Convert.ToString(values[i], CultureInfo.InvariantCulture))) { Index = (uint)i });
                element.AppendChild(new C.StringReference(formula, cache));
            }
        }
    }

    public interface IChartSeriesCollection : IEnumerable<IChartSeries>
    {
        int Count { get; }
        IChartSeries this[int index] { get; }
        int IndexOf(IChartSeries series);
    }

    public class ChartSeriesCollection : IChartSeriesCollection
    {
        private readonly List<IChartSeries> items;
        internal ChartSeriesCollection(List<IChartSeries> items) { this.items = items; }
        public int Count => items.Count;
        public IChartSeries this[int index] => items[index];
        public int IndexOf(IChartSeries series) => items.IndexOf(series);
        public IEnumerator<IChartSeries> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IChartCategory
    {
        object Value { get; }
        IChartDataCell AsCell { get; }
    }

    public class ChartCategory : IChartCategory
    {
        private readonly ChartValue value;
        internal ChartCategory(ChartValue value) { this.value = value; }
        public object Value => value.Data;
        public IChartDataCell AsCell => value.AsCell;
    }

    /// <summary>The categories, shared by all series of the chart (each series' c:cat).</summary>
    public class ChartCategoryCollection : IEnumerable<IChartCategory>
    {
        private readonly ChartData data;
        internal ChartCategoryCollection(ChartData data) { this.data = data; }

        private ChartSeries First => data.AllSeries.FirstOrDefault();

        public int Count => First == null ? 0 : Math.Max(First.Cells("cat").Count, First.Cache("cat").Count);
        public IChartCategory this[int index] => new ChartCategory(First.ValueAt("cat", index));

        public void Clear()
        {
            foreach (var s in data.AllSeries)
                s.Write("cat", new List<ChartDataCell>());
        }

        public IChartCategory Add(object value)
        {
            foreach (var s in data.AllSeries)
            {
                var cells = s.Cells("cat");
                // Only a workbook cell is accepted: any other object fails this cast with
                // InvalidCastException, whereas Aspose.Slides also takes a literal value as a new
                // category.
                cells.Add((ChartDataCell)value);
                s.Write("cat", cells);
            }
            return this[Count - 1];
        }

        public IEnumerator<IChartCategory> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IChartData
    {
        IChartSeriesCollection Series { get; }
        ChartCategoryCollection Categories { get; }
        ChartDataWorkbook ChartDataWorkbook { get; }
        MemoryStream ReadWorkbookStream();
        void WriteWorkbookStream(Stream stream);
    }

    public class ChartData : IChartData
    {
        private readonly ChartPart part;
        private XLWorkbook workbook;

        internal ChartData(ChartPart part) { this.part = part; }

        internal IEnumerable<OpenXmlCompositeElement> Groups
            => part.ChartSpace.Descendants<C.PlotArea>().First().ChildElements.OfType<OpenXmlCompositeElement>()
                .Where(e => e.LocalName.EndsWith("Chart"));

        internal List<ChartSeries> AllSeries
            => Groups.SelectMany(g => g.ChildElements.Where(e => e.LocalName == "ser"))
                .Select(e => Xml.Wrap(e, () => new ChartSeries((OpenXmlCompositeElement)e, this))).ToList();

        public IChartSeriesCollection Series => new ChartSeriesCollection(AllSeries.Cast<IChartSeries>().ToList());
        public ChartCategoryCollection Categories => new ChartCategoryCollection(this);
        public ChartDataWorkbook ChartDataWorkbook => new ChartDataWorkbook(this);

        public MemoryStream ReadWorkbookStream()
        {
            var ms = new MemoryStream();
            if (part.EmbeddedPackagePart != null)
                using (var s = part.EmbeddedPackagePart.GetStream())
                    s.CopyTo(ms);
            ms.Position = 0;
            return ms;
        }

        /// <summary>Replaces the embedded workbook; cell values are read from the new one.</summary>
        public void WriteWorkbookStream(Stream stream)
        {
            var embedded = part.EmbeddedPackagePart
                ?? part.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "rId" + Guid.NewGuid().ToString("N").Substring(0, 8));
            embedded.FeedData(stream);
            workbook?.Dispose();
            workbook = null;
        }

        private XLWorkbook Workbook
        {
            get
            {
                if (workbook == null && part.EmbeddedPackagePart != null)
                    workbook = new XLWorkbook(ReadWorkbookStream());
                return workbook;
            }
        }

        internal string SheetName(int index) => Workbook?.Worksheet(index + 1).Name ?? "Sheet1";

        /// <summary>Numbers come back as double, text as string, an empty cell as null.</summary>
        internal object Read(string sheet, int row, int column)
        {
            if (Workbook == null || !Workbook.TryGetWorksheet(sheet, out var ws))
                return null;
            var value = ws.Cell(row + 1, column + 1).Value;
            if (value.IsBlank) return null;
            if (value.IsNumber) return value.GetNumber();
            if (value.IsDateTime) return value.GetDateTime().ToOADate();
            if (value.IsTimeSpan) return value.GetTimeSpan().TotalDays;
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static readonly Regex CellRef = new Regex(@"^\$?([A-Za-z]+)\$?(\d+)$");

        /// <summary>"Sheet1!$B$2:$B$5" or "(Sheet1!$B$2,Sheet1!$B$4)" as its cells, row by row.</summary>
        internal List<ChartDataCell> ParseFormula(string formula)
        {
            var result = new List<ChartDataCell>();
            foreach (var item in formula.Trim().TrimStart('(').TrimEnd(')').Split(','))
            {
                int bang = item.LastIndexOf('!');
                var sheet = bang < 0 ? SheetName(0) : item.Substring(0, bang).Trim().Trim('\'').Replace("''", "'");
                var ends = item.Substring(bang + 1).Split(':').Select(p => CellRef.Match(p.Trim())).ToList();
                if (ends.Any(m => !m.Success))
                    continue;
                int Col(Match m) => XLHelper.GetColumnNumberFromLetter(m.Groups[1].Value) - 1;
                int Row(Match m) => int.Parse(m.Groups[2].Value) - 1;
                var last = ends[ends.Count - 1];
                for (int r = Row(ends[0]); r <= Row(last); r++)
                    for (int c = Col(ends[0]); c <= Col(last); c++)
                        result.Add(new ChartDataCell(this, sheet, r, c));
            }
            return result;
        }

        internal string Formula(List<ChartDataCell> cells)
        {
            string Sheet(string s) => Regex.IsMatch(s, @"^[A-Za-z_][A-Za-z0-9_.]*$") ? s : "'" + s.Replace("'", "''") + "'";
            var first = cells[0];
            bool column = cells.Select((c, i) => c.Sheet == first.Sheet && c.Column == first.Column && c.Row == first.Row + i).All(b => b);
            bool row = cells.Select((c, i) => c.Sheet == first.Sheet && c.Row == first.Row && c.Column == first.Column + i).All(b => b);
            if (cells.Count == 1)
                return Sheet(first.Sheet) + "!" + first.Address;
            if (column || row)
                return Sheet(first.Sheet) + "!" + first.Address + ":" + cells[cells.Count - 1].Address;
            return "(" + string.Join(",", cells.Select(c => Sheet(c.Sheet) + "!" + c.Address)) + ")";
        }
    }
}
