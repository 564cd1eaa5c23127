// Stands in for the app, field, generic object and pager classes of the SelneTro engine .NET SDK
// (Garvovex.Engine), computed from the stand-in data in Data.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Garvovex.Engine.Communication.IO;
using Newtonsoft.Json.Linq;
using SelneTro.Client;
using SelneTro.Client.Visualizations;

namespace Garvovex.Engine
{
    public interface IApp : IDisposable
    {
        AppSession Session { get; }
        event EventHandler CommunicationError;
        FieldValue EvaluateEx(string expression);
        string Evaluate(string expression);
        GenericObject GetGenericObject(string id);
        IField GetField(string name);
        AppField GetAppField(string name, bool selectionOnly = false, int pageHeight = 0);
        Task<IAppField> GetAppFieldAsync(string name);
        bool ClearAll(bool lockedAlso = false);
        GenericVariable GetVariableByName(string name);
        GenericDimension GetDimension(string id);
        GenericMeasure GetMeasure(string id);
        FieldDescription GetFieldDescription(string name);
        GenericObject CreateGenericSessionObject(GenericObjectProperties properties);
        bool DestroyGenericSessionObject(string id);
        bool ApplyGenericBookmark(string id);
        bool CreateBookmark(string id);
        bool DestroyBookmark(string id);
        ISheet GetSheet(string id);
        IVariableList GetVariableList();
        IFieldList GetFieldList();
        ISheetList GetSheetList();
        IEnumerable<ISheet> GetSheets();
    }

    public class App : IApp
    {
        internal readonly AppData Data;
        bool _disposed;

        internal App(AppData data, ISession session)
        {
            Data = data;
            Session = new AppSession { Session = session, App = this };
        }

        public AppSession Session { get; }
        public event EventHandler CommunicationError;

        void Check()
        {
            if (!_disposed) return;
            CommunicationError?.Invoke(this, EventArgs.Empty);
            throw new ObjectDisposedException("App");
        }

        public FieldValue EvaluateEx(string expression)
        {
            Check();
            var cell = new Evaluator(Data, Data.CurrentRows()).Cell(expression);
            return new FieldValue { IsNumeric = cell.IsNumeric(), Number = cell.Num, Text = cell.Text };
        }

        public string Evaluate(string expression) => EvaluateEx(expression).Text;

        public GenericObject GetGenericObject(string id)
        {
            Check();
            var json = Data.Object(id);
            return json == null ? null : GenericObject.Create(this, json);
        }

        public IField GetField(string name) { Check(); return new AppField(this, name); }

        public AppField GetAppField(string name, bool selectionOnly = false, int pageHeight = 0)
        {
            Check();
            return new AppField(this, name);
        }

        public Task<IAppField> GetAppFieldAsync(string name) => Task.Run(() => (IAppField)GetAppField(name));

        public bool ClearAll(bool lockedAlso = false) { Check(); Data.ClearAll(); return true; }

        public GenericVariable GetVariableByName(string name)
        {
            var v = Data.Variable(name);
            return v == null ? null : new GenericVariable(this, v);
        }

        public GenericDimension GetDimension(string id)
        {
            var d = Data.Items("dimensions").FirstOrDefault(x => (string)x["qInfo"]["qId"] == id);
            return d == null ? null : new GenericDimension { Session = Session, Properties = AbstractStructure.Wrap<DimensionProperties>(d) };
        }

        public GenericMeasure GetMeasure(string id)
        {
            var m = Data.Items("measures").FirstOrDefault(x => (string)x["qInfo"]["qId"] == id);
            return m == null ? null : new GenericMeasure { Session = Session, Properties = AbstractStructure.Wrap<MeasureProperties>(m) };
        }

        public FieldDescription GetFieldDescription(string name)
        {
            var values = Data.DistinctValues(Data.Rows, name).ToList();
            var numeric = values.Count > 0 && values.All(v => !double.IsNaN(AppData.Num(v)));
            return new FieldDescription
            {
                Name = name,
                IsSystem = name.StartsWith("$"),
                IsNumeric = numeric,
                Cardinal = values.Count,
                Tags = numeric ? new[] { "$numeric" } : new[] { "$text" },
            };
        }

        public GenericObject CreateGenericSessionObject(GenericObjectProperties properties)
        {
            var json = (JObject)properties.Json.DeepClone();
            var id = Guid.NewGuid().ToString("N");
            json["qInfo"] = new JObject { ["qId"] = id, ["qType"] = (string)json["qInfo"]?["qType"] };
            lock (Data.Sync) Data.SessionObjects[id] = json;
            return GenericObject.Create(this, json);
        }

        public bool DestroyGenericSessionObject(string id) { lock (Data.Sync) return Data.SessionObjects.Remove(id); }

        public bool ApplyGenericBookmark(string id)
        {
            Check();
            JObject bookmark;
            lock (Data.Bookmarks) bookmark = Data.Bookmarks[id] as JObject;
            if (bookmark == null) return false;
            lock (Data.Sync)
            {
                Data.Selections.Clear();
                foreach (var p in bookmark.Properties())
                    Data.Selections[p.Name] = new HashSet<string>(((JArray)p.Value).Select(AppData.Text));
            }
            return true;
        }

        // Keeps the current selections under the id (session bookmark).
        public bool CreateBookmark(string id)
        {
            Check();
            var bookmark = new JObject();
            lock (Data.Sync)
                foreach (var selection in Data.Selections)
                    bookmark[selection.Key] = new JArray(selection.Value.ToArray());
            lock (Data.Bookmarks) Data.Bookmarks[id] = bookmark;
            return true;
        }

        public bool DestroyBookmark(string id)
        {
            Check();
            lock (Data.Bookmarks) return Data.Bookmarks.Remove(id);
        }

        public ISheet GetSheet(string id) => (ISheet)GetGenericObject(id);

        public IVariableList GetVariableList() => new VariableList(Data);

        public IFieldList GetFieldList() => new FieldList(Data);

        public ISheetList GetSheetList() => new SheetList(Data);

        public IEnumerable<ISheet> GetSheets() => Data.Items("sheets").Select(s => GetSheet((string)s["id"])).ToList();

        public void Dispose() => _disposed = true;
    }

    public class GenericVariable : QixClassBase
    {
        internal GenericVariable(App app, JObject json)
        {
            Session = app.Session;
            Properties = AbstractStructure.Wrap<GenericVariableProperties>(new JObject { ["qName"] = json["name"], ["qDefinition"] = json["definition"] });
        }

        public GenericVariableProperties Properties { get; }
    }

    public class GenericDimension : QixClassBase { public DimensionProperties Properties { get; internal set; } }

    public class GenericMeasure : QixClassBase { public MeasureProperties Properties { get; internal set; } }

    public interface IGenericObject : IQixClassBase
    {
        string Id { get; }
        NxInfo Info { get; }
        GenericObjectProperties Properties { get; }
        GenericObjectProperties GetProperties();
        void SetProperties(GenericObjectProperties properties);
        IEnumerable<HyperCubePager> GetAllHyperCubePagers();
        bool SelectHyperCubeValues(string path, int dimensionNo, IEnumerable<int> values, bool toggleMode);
        Task<T> ExportDataAsync<T>(Action<Response> onResponse, Func<Response, T> transform, NxExportFileType fileType, string path, string fileName, NxExportState exportState);
    }

    public class GenericObject : QixClassBase, IGenericObject
    {
        internal App OwnerApp;
        internal JObject Json;

        internal static GenericObject Create(App app, JObject json)
        {
            GenericObject o;
            switch (((string)json["qInfo"]?["qType"] ?? "").ToLowerInvariant())
            {
                case "sheet": o = new Sheet(); break;
                case "table": o = new Table(); break;
                case "barchart": o = new Barchart(); break;
                case "combochart": o = new Combochart(); break;
                case "filterpane": o = new Filterpane(); break;
                case "gauge": o = new Gauge(); break;
                case "kpi": o = new Kpi(); break;
                case "linechart": o = new Linechart(); break;
                case "listbox": o = new Listbox(); break;
                case "map": o = new Map(); break;
                case "piechart": o = new Piechart(); break;
                case "pivot-table": o = new Pivottable(); break;
                case "scatterplot": o = new Scatterplot(); break;
                case "text-image": o = new TextImage(); break;
                case "treemap": o = new Treemap(); break;
                default: o = new GenericObject(); break;
            }
            o.OwnerApp = app;
            o.Json = json;
            o.Session = app.Session;
            return o;
        }

        public string Id => (string)Json["qInfo"]["qId"];
        public NxInfo Info => AbstractStructure.Wrap<NxInfo>(Json["qInfo"]);
        public GenericObjectProperties Properties => AbstractStructure.Wrap<GenericObjectProperties>(Json);
        public GenericObjectProperties GetProperties() => Properties;

        public void SetProperties(GenericObjectProperties properties)
        {
            if (!ReferenceEquals(properties.Json, Json)) Json.Replace(properties.Json.DeepClone());
            OnChanged();
        }

        public IEnumerable<HyperCubePager> GetAllHyperCubePagers()
        {
            var root = Properties.ExtendsObject != null ? Properties.ExtendsObject.Properties.Json : Json;
            return root.Descendants().OfType<JProperty>().Where(p => p.Name == "qHyperCubeDef" && p.Value is JObject)
                .Select(p => new HyperCubePager(this, "/" + string.Join("/", p.AncestorsAndSelf().TakeWhile(a => a != root).OfType<JProperty>().Reverse().Select(a => a.Name))))
                .ToList();
        }

        internal List<NxCell[]> CubeRows(string path)
        {
            var root = Properties.ExtendsObject != null ? Properties.ExtendsObject.Properties : Properties;
            return OwnerApp.Data.CubeRows(root.CloneSubstructureAs<HyperCubeDef>(path));
        }

        public bool SelectHyperCubeValues(string path, int dimensionNo, IEnumerable<int> values, bool toggleMode)
        {
            var def = Properties.CloneSubstructureAs<HyperCubeDef>(path);
            var field = def.Dimensions.ElementAt(dimensionNo).Def.FieldDefs.First();
            var rows = CubeRows(path);
            OwnerApp.Data.Select(field, values.Select(i => rows[i][dimensionNo].Text));
            OnChanged();
            return true;
        }

        public bool ClearSelections(string path, IEnumerable<int> columnsToClear)
        {
            var def = Properties.CloneSubstructureAs<HyperCubeDef>(path);
            foreach (var d in def.Dimensions)
                OwnerApp.Data.Select(d.Def.FieldDefs.First(), new string[0]);
            OnChanged();
            return true;
        }

        // The stand-in engine writes the exported table (a header row of labels, then the cube
        // rows) as an xlsx file, through ClosedXML, under "tempcontent" in the folder of the
        // stand-in data, and answers with its url relative to the proxy.
        public Task<T> ExportDataAsync<T>(Action<Response> onResponse, Func<Response, T> transform, NxExportFileType fileType, string path, string fileName, NxExportState exportState)
        {
            return Task.Run(() =>
            {
                var pager = GetAllHyperCubePagers().First();
                var def = Properties.CloneSubstructureAs<HyperCubeDef>(pager.Path);
                var labels = def.Dimensions.Select(d => d.Def?.FieldLabels.FirstOrDefault() ?? d.Def?.FieldDefs.FirstOrDefault() ?? d.LibraryId)
                    .Concat(def.Measures.Select(m => m.Def?.Label ?? m.Def?.Def ?? m.LibraryId)).ToList();
                var rows = CubeRows(pager.Path);
                var folder = System.IO.Path.Combine(AppData.Folder, "tempcontent");
                System.IO.Directory.CreateDirectory(folder);
                var name = (fileName ?? Guid.NewGuid().ToString("N")) + ".xlsx";
                using (var workbook = new ClosedXML.Excel.XLWorkbook())
                {
                    var sheet = workbook.AddWorksheet("Sheet1");
                    for (int c = 0; c < labels.Count; c++) sheet.Cell(1, c + 1).Value = labels[c];
                    for (int r = 0; r < rows.Count; r++)
                        for (int c = 0; c < rows[r].Length; c++)
                        {
                            var cell = rows[r][c];
                            if (cell.IsNumeric()) sheet.Cell(r + 2, c + 1).Value = cell.Num;
                            else sheet.Cell(r + 2, c + 1).Value = cell.Text;
                        }
                    workbook.SaveAs(System.IO.Path.Combine(folder, name));
                }
                var response = new Response(new JObject { ["result"] = new JObject { ["qUrl"] = "/tempcontent/" + name } });
                onResponse?.Invoke(response);
                return transform(response);
            });
        }
    }

    public class DataPager
    {
        internal readonly GenericObject Owner;
        public string Path { get; }

        internal DataPager(GenericObject owner, string path) { Owner = owner; Path = path; }

        public IEnumerable<NxPage> CurrentPages { get; set; } = new NxPage[0];

        public IEnumerable<bool> OutsideEdge
        {
            get
            {
                var rows = Owner.CubeRows(Path);
                var width = rows.Count == 0 ? 0 : rows[0].Length;
                return CurrentPages.Select(p => p.Top >= rows.Count || p.Left >= width).ToList();
            }
        }

        public IEnumerable<NxDataPage> GetData(IEnumerable<NxPage> pages)
        {
            var rows = Owner.CubeRows(Path);
            return pages.Select(p => NxDataPage.Cut(rows, p)).ToList();
        }

        public Task<IEnumerable<NxDataPage>> GetDataAsync()
        {
            var pages = CurrentPages.ToArray();
            return Task.Run(() => GetData(pages));
        }

        public void MoveCurrentPages(Func<IEnumerable<NxPage>, IEnumerable<NxPage>> transform)
            => CurrentPages = transform(CurrentPages).ToArray();
    }

    public class HyperCubePager : DataPager
    {
        internal HyperCubePager(GenericObject owner, string path) : base(owner, path) { }

        public int NumberOfRows => Owner.CubeRows(Path).Count;
        public int NumberOfColumns
        {
            get
            {
                var def = Owner.Properties.CloneSubstructureAs<HyperCubeDef>(Path);
                return def == null ? 0 : def.Dimensions.Count() + def.Measures.Count();
            }
        }
    }

    public enum NxExportFileType { EXPORT_CSV_C, EXPORT_CSV_T, EXPORT_OOXML }

    public enum NxExportState { EXPORT_POSSIBLE, EXPORT_ALL }
}

namespace SelneTro.Client
{
    using Garvovex.Engine;

    public interface IField
    {
        bool Select(string match, bool softLock = false, int excludedValuesMode = 0);
    }

    public interface IAppField : IGenericObject, IField
    {
        Size GetSelectedSize();
        Size GetOptionalSize();
        Task<Size> GetSelectedSizeAsync();
        Task<Size> GetOptionalSizeAsync();
        IEnumerable<NxDataPage> GetSelected(IEnumerable<NxPage> pages);
        IEnumerable<NxDataPage> GetOptional(IEnumerable<NxPage> pages);
        Task<IEnumerable<NxDataPage>> GetSelectedAsync(IEnumerable<NxPage> pages);
        Task<IEnumerable<NxDataPage>> GetOptionalAsync(IEnumerable<NxPage> pages);
        NxFieldDef DimensionInfo { get; }
    }

    public class AppField : GenericObject, IAppField
    {
        readonly App _app;
        readonly string _name;

        internal AppField(App app, string name)
        {
            _app = app;
            _name = name;
            OwnerApp = app;
            Session = app.Session;
            Json = new JObject { ["qInfo"] = new JObject { ["qId"] = name, ["qType"] = "field" } };
        }

        public NxFieldDef DimensionInfo
            => AbstractStructure.Wrap<NxFieldDef>(new JObject { ["qFieldDefs"] = new JArray(_name), ["qGroupFieldDefs"] = new JArray(_name) });

        List<NxCell[]> Selected()
        {
            HashSet<string> set;
            lock (_app.Data.Sync)
                if (!_app.Data.Selections.TryGetValue(_name, out set)) return new List<NxCell[]>();
            return _app.Data.DistinctValues(_app.Data.Rows, _name).Where(v => set.Contains(AppData.Text(v)))
                .Select(v => new[] { NxCell.From(v) }).ToList();
        }

        List<NxCell[]> Optional()
            => _app.Data.DistinctValues(_app.Data.CurrentRows(), _name).Select(v => new[] { NxCell.From(v) }).ToList();

        public Size GetSelectedSize() => new Size { cx = 1, cy = Selected().Count };
        public Size GetOptionalSize() => new Size { cx = 1, cy = Optional().Count };
        public Task<Size> GetSelectedSizeAsync() => Task.Run(() => GetSelectedSize());
        public Task<Size> GetOptionalSizeAsync() => Task.Run(() => GetOptionalSize());
        public IEnumerable<NxDataPage> GetSelected(IEnumerable<NxPage> pages) => pages.Select(p => NxDataPage.Cut(Selected(), p)).ToList();
        public IEnumerable<NxDataPage> GetOptional(IEnumerable<NxPage> pages) => pages.Select(p => NxDataPage.Cut(Optional(), p)).ToList();
        public Task<IEnumerable<NxDataPage>> GetSelectedAsync(IEnumerable<NxPage> pages) => Task.Run(() => GetSelected(pages));
        public Task<IEnumerable<NxDataPage>> GetOptionalAsync(IEnumerable<NxPage> pages) => Task.Run(() => GetOptional(pages));

        // A search string: '*' matches any run of characters; without one the text must match whole.
        public bool Select(string match, bool softLock = false, int excludedValuesMode = 0)
        {
            var pattern = "^" + System.Text.RegularExpressions.Regex.Escape(match).Replace("\\*", ".*") + "$";
            var regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var texts = _app.Data.DistinctValues(_app.Data.CurrentRows(), _name).Select(AppData.Text).Where(t => regex.IsMatch(t)).ToList();
            _app.Data.Select(_name, texts);
            OnChanged();
            return texts.Count > 0;
        }

        public bool SelectValues(IEnumerable<FieldValue> values, bool toggle = false)
        {
            _app.Data.Select(_name, values.Select(v => v.IsNumeric ? v.Number.ToString(CultureInfo.InvariantCulture) : v.Text));
            OnChanged();
            return true;
        }

        public bool Clear() { _app.Data.Select(_name, new string[0]); OnChanged(); return true; }
    }

}
