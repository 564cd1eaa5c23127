// Stands in for a document of the IxroRa host: read from a plain JSON file made for it,
//   {"rows": [{"Region": "North", "Year": 2020, "Amount": 10}, ...],
//    "variables": {"vTarget": "100"},
//    "bookmarks": [{"id": "BM01", "name": "North", "selections": {"Region": ["North"]}}],
//    "sheets": [{"id": "SH01", "name": "Sales", "objects": [
//        {"id": "TB01", "type": "table", "title": "Rows", "columns": ["Region", "Amount"]},
//        {"id": "CH01", "type": "chart", "title": "By region", "columns": ["Region", "=Sum(Amount)"]},
//        {"id": "LB01", "type": "list", "title": "Region", "columns": ["Region"]}]}]}
// Object types: table (table box), straight (straight table), chart, list (list box). A column is a
// field, or an expression ("=...") computed per row of the object's dimensions. Selections keep the
// rows whose values are selected in every field with a selection; bookmarks recall saved selections.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Garvovex.IxroRa11
{
    internal sealed class HostDocument : HostObject
    {
        private readonly ApplicationClass _application;
        private readonly string _path;
        internal readonly List<JObject> Rows;
        internal readonly Dictionary<string, HashSet<string>> Selections = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, HostVariable> Variables = new Dictionary<string, HostVariable>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, Dictionary<string, HashSet<string>>> Bookmarks = new Dictionary<string, Dictionary<string, HashSet<string>>>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<HostSheet> AllSheets;
        internal readonly Dictionary<string, HostField> Fields = new Dictionary<string, HostField>(StringComparer.OrdinalIgnoreCase);
        internal readonly HostExpression Expressions;

        public HostDocument(ApplicationClass application, string path, IntPtr window)
        {
            _application = application;
            _path = path;
            Window = window;
            var json = JObject.Parse(File.ReadAllText(path));
            Rows = (json["rows"] as JArray ?? new JArray()).Cast<JObject>().ToList();
            foreach (var name in Rows.SelectMany(r => r.Properties().Select(p => p.Name)).Distinct())
                Fields[name] = new HostField(this, name);
            foreach (var variable in (json["variables"] as JObject ?? new JObject()).Properties())
                Variables[variable.Name] = new HostVariable(this, variable.Name, Text(variable.Value));
            foreach (JObject bookmark in json["bookmarks"] as JArray ?? new JArray())
                Bookmarks[(string)bookmark["id"]] = ((JObject)bookmark["selections"]).Properties()
                    .ToDictionary(p => p.Name, p => new HashSet<string>(p.Value.Select(Text)), StringComparer.OrdinalIgnoreCase);
            AllSheets = (json["sheets"] as JArray ?? new JArray()).Cast<JObject>().Select(s => new HostSheet(this, s)).ToList();
            Expressions = new HostExpression(this);
        }

        protected override Type[] Interfaces => new[] { typeof(Doc) };

        internal IntPtr Window { get; }

        internal static string Text(JToken token)
            => token == null || token.Type == JTokenType.Null ? null
               : token.Type == JTokenType.Float || token.Type == JTokenType.Integer ? ((double)token).ToString("R", CultureInfo.InvariantCulture) : (string)token;

        /// <summary>The rows that every selection keeps (all with ignore set, but the selection of that field).</summary>
        internal IEnumerable<JObject> SelectedRows(IDictionary<string, HashSet<string>> selections = null)
            => Rows.Where(r => (selections ?? Selections).All(s => s.Value.Contains(Text(r[s.Key]))));

        internal IEnumerable<HostSheetObject> SheetObjects => AllSheets.SelectMany(s => s.Objects);

        public Application GetApplication() => _application;
        public string GetPathName() => _path;
        public void SetModified(bool _Modified) { }
        public void CloseDoc() => _application.Close(this);
        public void UnlockAll(string _StateName) { }
        public void ClearAll(bool _LockedAlso, string _StateName) => Selections.Clear();
        public int NoOfSheets() => AllSheets.Count;
        public Sheet ActiveSheet() => As<Sheet>(AllSheets.FirstOrDefault());
        public Sheet GetSheet(string _SheetNameOrNumber)
            => As<Sheet>(int.TryParse(_SheetNameOrNumber, out var index) && index >= 0 && index < AllSheets.Count ? AllSheets[index] : AllSheets.FirstOrDefault(s => s.Name == _SheetNameOrNumber));
        public Sheet Sheets(string _SheetNameOrNumber) => GetSheet(_SheetNameOrNumber);
        public Sheet GetSheetById(string _SheetId) => As<Sheet>(AllSheets.FirstOrDefault(s => string.Equals(s.Id, _SheetId, StringComparison.OrdinalIgnoreCase)));
        public SheetObject GetSheetObject(string _ObjectId) => As<SheetObject>(SheetObjects.FirstOrDefault(o => string.Equals(o.Id, _ObjectId, StringComparison.OrdinalIgnoreCase)));
        public SheetObject GetSheetObjectByInternalCtlNo(int _InternalCtlNo) => As<SheetObject>(SheetObjects.ElementAtOrDefault(_InternalCtlNo));
        public Field GetField(string _FieldName, string _StateName) => As<Field>(Fields.TryGetValue(_FieldName, out var field) ? field : null);
        public Variable GetVariable(string _Name) => As<Variable>(Variables.TryGetValue(_Name, out var variable) ? variable : null);

        public IArrayOfVariableDescription GetVariableDescriptions()
            => HostArray.New<IArrayOfVariableDescription, IVariableDescription>(Variables.Keys.Select(n => HostBag.New<IVariableDescription>(("Name", n))));

        public IArrayOfFieldDescription GetFieldDescriptions()
            => HostArray.New<IArrayOfFieldDescription, IFieldDescription>(Fields.Keys.Select(n => HostBag.New<IFieldDescription>(("Name", n))));

        public bool CreateVariable(string _Name)
        {
            if (Variables.ContainsKey(_Name))
                return false;
            Variables[_Name] = new HostVariable(this, _Name, "");
            return true;
        }

        public string Evaluate(string _Expression) => Expressions.EvaluateText(_Expression);

        public IFieldValue EvaluateEx(string _Expression)
        {
            var value = Expressions.Evaluate(_Expression);
            return HostBag.New<IFieldValue>(("Text", HostExpression.ToText(value)), ("IsNumeric", value is double), ("Number", value is double d ? d : 0d));
        }

        public void CreateDocBookmark(bool _Additive, string _Name, string _Id, short _Type, bool _ExcludeSelections, bool _LayoutState, bool _Hide, bool _ShowPopupInfo, string _InfoMsg, bool _InputFieldValuesFlag)
            => Bookmarks[_Id ?? _Name] = Selections.ToDictionary(s => s.Key, s => new HashSet<string>(s.Value), StringComparer.OrdinalIgnoreCase);

        public void RecallDocBookmark(string _Name)
        {
            if (!Bookmarks.TryGetValue(_Name, out var bookmark))
                throw new ArgumentException("No bookmark " + _Name);
            Selections.Clear();
            foreach (var selection in bookmark)
                Selections[selection.Key] = new HashSet<string>(selection.Value);
        }

        public void RemoveDocBookmark(string _Name) => Bookmarks.Remove(_Name);

        public void CreateUserBookmark(string _Name, bool _LayoutState, bool _Additive, bool _ShowPopupInfo, string _InfoMessage, bool _ExcludeSelections, bool _InputFieldValuesFlag)
            => CreateDocBookmark(_Additive, _Name, _Name, 0, _ExcludeSelections, _LayoutState, false, _ShowPopupInfo, _InfoMessage, _InputFieldValuesFlag);

        public void RecallUserBookmark(string _Name) => RecallDocBookmark(_Name);

        public void RemoveUserBookmark(string _Name) => Bookmarks.Remove(_Name);
    }
}
