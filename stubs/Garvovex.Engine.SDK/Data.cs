// Stands in for the data side of the SelneTro engine (QIX) behind the Garvovex.Engine SDK: the
// engine can't be had, so apps are read from JSON files (one app per file) in the folder named by
// the SELNETRO_ENGINE_DATA environment variable (default: "selnetro-engine" beside the program).
// An app file holds {id, name, rows:[{field:value}], variables:[{name, definition, isConfig,
// isReserved}], sheets:[{id, title, columns, rows, cells:[{name,col,row,colspan,rowspan}]}],
// objects:[generic object properties with qInfo], dimensions/measures:[library items],
// bookmarks:{id:{field:[values]}}}. Selections filter the rows; fields, hypercubes and
// expressions are computed from the rows that remain.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Garvovex.Engine
{
    internal class AppData
    {
        public string Id, Name;
        public JObject Json;
        public List<JObject> Rows;
        public readonly Dictionary<string, HashSet<string>> Selections = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, JObject> SessionObjects = new Dictionary<string, JObject>();
        public readonly object Sync = new object();

        public static string Folder
            => Environment.GetEnvironmentVariable("SELNETRO_ENGINE_DATA") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "selnetro-engine");

        public static IEnumerable<AppData> All()
        {
            if (!Directory.Exists(Folder)) return Enumerable.Empty<AppData>();
            return Directory.GetFiles(Folder, "*.json").OrderBy(f => f).Select(Load).ToList();
        }

        static AppData Load(string file)
        {
            var json = JObject.Parse(File.ReadAllText(file));
            return new AppData
            {
                Id = (string)json["id"],
                Name = (string)json["name"],
                Json = json,
                Rows = (json["rows"] as JArray ?? new JArray()).Cast<JObject>().ToList(),
            };
        }

        // The bookmarks of each app opened in this process: the engine keeps those made in a
        // session for the app, so every later opening of the app sees them.
        static readonly Dictionary<string, JObject> OpenedBookmarks = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        public JObject Bookmarks;

        public static AppData Open(string appId)
        {
            var data = All().FirstOrDefault(a => string.Equals(a.Id, appId, StringComparison.OrdinalIgnoreCase))
                       ?? throw new MethodInvocationException("App not found: " + appId);
            var key = Path.Combine(Folder, data.Id);
            lock (OpenedBookmarks)
            {
                if (!OpenedBookmarks.TryGetValue(key, out data.Bookmarks))
                    OpenedBookmarks[key] = data.Bookmarks = (JObject)(data.Json["bookmarks"] as JObject ?? new JObject()).DeepClone();
            }
            return data;
        }

        public IEnumerable<JObject> Items(string key) => (Json[key] as JArray ?? new JArray()).Cast<JObject>();

        public IEnumerable<string> FieldNames
            => Rows.SelectMany(r => r.Properties().Select(p => p.Name)).Distinct().ToList();

        public static string Text(JToken t)
            => t == null || t.Type == JTokenType.Null ? null
               : t.Type == JTokenType.Float || t.Type == JTokenType.Integer ? ((double)t).ToString(CultureInfo.InvariantCulture) : (string)t;

        public static double Num(JToken t)
            => t != null && (t.Type == JTokenType.Float || t.Type == JTokenType.Integer) ? (double)t : double.NaN;

        public IEnumerable<JObject> CurrentRows()
        {
            lock (Sync)
                return Rows.Where(r => Selections.All(s => s.Value.Contains(Text(r[s.Key]) ?? ""))).ToList();
        }

        public IEnumerable<JToken> DistinctValues(IEnumerable<JObject> rows, string field)
            => rows.Select(r => r[field]).Where(t => t != null && t.Type != JTokenType.Null)
                   .GroupBy(Text).Select(g => g.First()).OrderBy(Text, StringComparer.Ordinal).ToList();

        public void Select(string field, IEnumerable<string> texts)
        {
            lock (Sync)
            {
                var set = new HashSet<string>(texts);
                if (set.Count == 0) Selections.Remove(field); else Selections[field] = set;
            }
        }

        public void ClearAll() { lock (Sync) Selections.Clear(); }

        public JObject Variable(string name)
            => Items("variables").FirstOrDefault(v => string.Equals((string)v["name"], name, StringComparison.OrdinalIgnoreCase));

        public JObject Object(string id)
        {
            lock (Sync)
                if (SessionObjects.TryGetValue(id, out var o)) return o;
            return Items("objects").Concat(Items("sheets").Select(SheetProperties))
                .FirstOrDefault(o => (string)o["qInfo"]?["qId"] == id);
        }

        static JObject SheetProperties(JObject sheet) => new JObject
        {
            ["qInfo"] = new JObject { ["qId"] = sheet["id"], ["qType"] = "sheet" },
            ["qMetaDef"] = new JObject { ["title"] = sheet["title"] },
            ["columns"] = sheet["columns"] ?? 24,
            ["rows"] = sheet["rows"] ?? 12,
            ["cells"] = sheet["cells"] ?? new JArray(),
        };

        // Rows of a straight hypercube: one per distinct combination of the dimensions' first
        // field definitions, then one column per measure evaluated over the rows of that group.
        public List<NxCell[]> CubeRows(HyperCubeDef def)
        {
            var dims = def.Dimensions.Select(d => d.LibraryId != null ? LibraryField(d.LibraryId) : d.Def.FieldDefs.First()).ToList();
            var measures = def.Measures.Select(m => m.LibraryId != null ? LibraryMeasure(m.LibraryId) : m.Def.Def).ToList();
            var rows = CurrentRows();
            var groups = dims.Count == 0
                ? new[] { rows.ToList() }.Where(g => g.Count > 0 || measures.Count > 0).ToList()
                : rows.GroupBy(r => string.Join("\u0001", dims.Select(d => Text(r[d]))))
                      .Select(g => g.ToList()).ToList();
            return groups.Select(g =>
                dims.Select(d => NxCell.From(g[0][d]))
                    .Concat(measures.Select(m => new Evaluator(this, g).Cell(m)))
                    .ToArray()).ToList();
        }

        string LibraryField(string id) => (string)Items("dimensions").First(d => (string)d["qInfo"]["qId"] == id)["qDim"]["qFieldDefs"][0];

        string LibraryMeasure(string id) => (string)Items("measures").First(d => (string)d["qInfo"]["qId"] == id)["qMeasure"]["qDef"];
    }

    // Evaluates the expressions the navigator sends: numbers, 'strings', variables (by name or
    // $(name)), Sum/Count/Min/Max/Avg/Only/Concat over a field, + - * / &, comparisons and
    // and/or (true = -1), and a leading '='.
    internal class Evaluator
    {
        readonly AppData _app;
        readonly IEnumerable<JObject> _rows;
        string _s;
        int _p;

        public Evaluator(AppData app, IEnumerable<JObject> rows) { _app = app; _rows = rows; }

        public NxCell Cell(string expression)
        {
            var v = Evaluate(expression);
            return v is double d ? new NxCell { Num = d, Text = d.ToString(CultureInfo.InvariantCulture) }
                 : v == null ? new NxCell { Num = double.NaN, IsNull = true, Text = "-" }
                 : new NxCell { Num = double.NaN, Text = (string)v };
        }

        public object Evaluate(string expression)
        {
            _s = Expand(expression ?? "").Trim();
            if (_s.StartsWith("=")) _s = _s.Substring(1);
            _p = 0;
            var v = Logical();
            Skip();
            if (_p != _s.Length) throw new MethodInvocationException("Syntax error in expression: " + expression);
            return v;
        }

        string Expand(string s)
        {
            int i;
            while ((i = s.IndexOf("$(", StringComparison.Ordinal)) >= 0)
            {
                var end = s.IndexOf(')', i);
                var name = s.Substring(i + 2, end - i - 2);
                // A definition starting with '=' is evaluated and its value put in its place.
                var definition = (string)_app.Variable(name)?["definition"] ?? "";
                if (definition.TrimStart().StartsWith("="))
                    definition = Convert.ToString(new Evaluator(_app, _rows).Evaluate(definition), CultureInfo.InvariantCulture);
                s = s.Substring(0, i) + definition + s.Substring(end + 1);
            }
            return s;
        }

        void Skip() { while (_p < _s.Length && char.IsWhiteSpace(_s[_p])) _p++; }

        bool Eat(string token)
        {
            Skip();
            if (string.Compare(_s, _p, token, 0, token.Length, StringComparison.Ordinal) != 0) return false;
            _p += token.Length;
            return true;
        }

        void Expect(string token)
        {
            if (!Eat(token)) throw new MethodInvocationException("'" + token + "' expected at " + _p + " in " + _s);
        }

        bool Word(string word)
        {
            Skip();
            if (_p + word.Length >= _s.Length || string.Compare(_s, _p, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0 || !char.IsWhiteSpace(_s[_p + word.Length])) return false;
            _p += word.Length;
            return true;
        }

        // and / or between comparisons; true is -1, false 0.
        object Logical()
        {
            var v = Compare();
            while (true)
            {
                if (Word("and")) { var r = Compare(); v = ToNum(v) != 0 && ToNum(r) != 0 ? -1.0 : 0.0; }
                else if (Word("or")) { var r = Compare(); v = ToNum(v) != 0 || ToNum(r) != 0 ? -1.0 : 0.0; }
                else return v;
            }
        }

        object Compare()
        {
            var left = Sum();
            foreach (var op in new[] { "<=", ">=", "<>", "=", "<", ">" })
            {
                if (!Eat(op)) continue;
                var right = Sum();
                int c = left is double a && right is double b ? a.CompareTo(b) : string.CompareOrdinal(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture));
                bool r = op == "=" ? c == 0 : op == "<>" ? c != 0 : op == "<" ? c < 0 : op == ">" ? c > 0 : op == "<=" ? c <= 0 : c >= 0;
                return r ? -1.0 : 0.0;
            }
            return left;
        }

        object Sum()
        {
            var v = Product();
            while (true)
            {
                if (Eat("+")) v = ToNum(v) + ToNum(Product());
                else if (Eat("-")) v = ToNum(v) - ToNum(Product());
                else if (Eat("&")) v = Convert.ToString(v, CultureInfo.InvariantCulture) + Convert.ToString(Product(), CultureInfo.InvariantCulture);
                else return v;
            }
        }

        object Product()
        {
            var v = Atom();
            while (true)
            {
                if (Eat("*")) v = ToNum(v) * ToNum(Atom());
                else if (Eat("/")) v = ToNum(v) / ToNum(Atom());
                else return v;
            }
        }

        static double ToNum(object v) => v is double d ? d : double.TryParse(v as string, NumberStyles.Float, CultureInfo.InvariantCulture, out var r) ? r : double.NaN;

        object Atom()
        {
            Skip();
            if (_p >= _s.Length) throw new MethodInvocationException("Unexpected end of expression");
            if (Eat("(")) { var v = Logical(); Expect(")"); return v; }
            if (Eat("-")) return -ToNum(Atom());
            if (_s[_p] == '\'')
            {
                var end = _s.IndexOf('\'', _p + 1);
                var text = _s.Substring(_p + 1, end - _p - 1);
                _p = end + 1;
                return text;
            }
            if (char.IsDigit(_s[_p]))
            {
                var start = _p;
                while (_p < _s.Length && (char.IsDigit(_s[_p]) || _s[_p] == '.')) _p++;
                return double.Parse(_s.Substring(start, _p - start), CultureInfo.InvariantCulture);
            }
            var name = Name();
            if (Eat("("))
            {
                var distinct = Eat("distinct ");
                var field = Name();
                Expect(")");
                var values = _rows.Select(r => r[field]).Where(t => t != null && t.Type != JTokenType.Null).ToList();
                if (distinct) values = values.GroupBy(AppData.Text).Select(g => g.First()).ToList();
                var nums = values.Select(AppData.Num).Where(n => !double.IsNaN(n)).ToList();
                switch (name.ToLowerInvariant())
                {
                    case "sum": return nums.Sum();
                    case "count": return (double)values.Count;
                    case "min": return nums.Count > 0 ? nums.Min() : (object)null;
                    case "max": return nums.Count > 0 ? nums.Max() : (object)null;
                    case "avg": return nums.Count > 0 ? nums.Average() : (object)null;
                    case "concat": return string.Join(",", values.Select(AppData.Text).Distinct());
                    case "only":
                        var distinctValues = values.GroupBy(AppData.Text).ToList();
                        if (distinctValues.Count != 1) return null;
                        var only = distinctValues[0].First();
                        return only.Type == JTokenType.Float || only.Type == JTokenType.Integer ? (object)(double)only : AppData.Text(only);
                    default: throw new MethodInvocationException("Unknown function: " + name);
                }
            }
            var variable = _app.Variable(name);
            if (variable != null)
            {
                // A variable named in an expression gives its expression's value, or its text.
                var definition = (string)variable["definition"] ?? "";
                if (definition.TrimStart().StartsWith("=")) return new Evaluator(_app, _rows).Evaluate(definition);
                return double.TryParse(definition, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? (object)number : definition;
            }
            throw new MethodInvocationException("Unknown name: " + name);
        }

        string Name()
        {
            Skip();
            if (_p < _s.Length && _s[_p] == '[')
            {
                var end = _s.IndexOf(']', _p);
                var n = _s.Substring(_p + 1, end - _p - 1);
                _p = end + 1;
                return n;
            }
            var start = _p;
            while (_p < _s.Length && (char.IsLetterOrDigit(_s[_p]) || _s[_p] == '_' || _s[_p] == '.')) _p++;
            if (start == _p) throw new MethodInvocationException("Syntax error at " + _p + " in " + _s);
            return _s.Substring(start, _p - start);
        }
    }

    public class MethodInvocationException : Exception
    {
        public MethodInvocationException(string message) : base(message) { }
    }
}
