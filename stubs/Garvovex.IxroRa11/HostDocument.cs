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
// rows whose values are selected in every field with a selection. The file's bookmarks are document
// bookmarks (Document\BM01); those the navigator makes are user bookmarks (User\BM01, ...); both
// recall the selections saved in them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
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
        internal readonly List<HostBookmark> Bookmarks = new List<HostBookmark>();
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
                Bookmarks.Add(new HostBookmark
                {
                    Id = @"Document\" + (string)bookmark["id"],
                    Name = (string)bookmark["name"] ?? (string)bookmark["id"],
                    Selections = ((JObject)bookmark["selections"]).Properties().ToDictionary(p => p.Name, p => new HashSet<string>(p.Value.Select(Text)), StringComparer.OrdinalIgnoreCase)
                });
            AllSheets = (json["sheets"] as JArray ?? new JArray()).Cast<JObject>().Select(s => new HostSheet(this, s)).ToList();
            Expressions = new HostExpression(this);
        }

        protected override Type[] Interfaces => new[] { typeof(Doc), typeof(Document) };

        internal IntPtr Window { get; }

        /// <summary>The active sheet; the first until another is activated.</summary>
        internal HostSheet Active { get; set; }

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
        public Sheet ActiveSheet() => As<Sheet>(Active ?? AllSheets.FirstOrDefault());

        /// <summary>Makes a sheet the active one, found by its id with its location (Document\SH02).</summary>
        public Sheet ActivateSheet(string _SheetNameOrNumber)
        {
            var sheet = AllSheets.FirstOrDefault(s => @"Document\" + s.Id == _SheetNameOrNumber);
            if (sheet != null)
                Active = sheet;
            return As<Sheet>(sheet);
        }

        public Sheet GetSheet(string _SheetNameOrNumber)
            => As<Sheet>(int.TryParse(_SheetNameOrNumber, out var index) && index >= 0 && index < AllSheets.Count ? AllSheets[index] : AllSheets.FirstOrDefault(s => s.Name == _SheetNameOrNumber));
        public Sheet Sheets(string _SheetNameOrNumber) => GetSheet(_SheetNameOrNumber);
        public Sheet GetSheetById(string _SheetId) => As<Sheet>(AllSheets.FirstOrDefault(s => string.Equals(s.Id, _SheetId, StringComparison.OrdinalIgnoreCase)));
        public SheetObject GetSheetObject(string _ObjectId) => As<SheetObject>(SheetObjects.FirstOrDefault(o => string.Equals(o.Id, _ObjectId, StringComparison.OrdinalIgnoreCase)));
        public SheetObject GetSheetObjectByInternalCtlNo(int _InternalCtlNo) => As<SheetObject>(SheetObjects.ElementAtOrDefault(_InternalCtlNo));
        public Field GetField(string _FieldName, string _StateName) => As<Field>(Fields.TryGetValue(_FieldName, out var field) ? field : null);
        public Variable GetVariable(string _Name) => As<Variable>(Variables.TryGetValue(_Name, out var variable) ? variable : null);

        public IReturn5 GetCurrentSelections(string _StateName) => HostBag.New<IReturn5>(("FieldNames", Selections.Keys.ToArray()));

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

        /// <summary>A bookmark of the document or of the user, by its id (with or without its location), or by its name.</summary>
        private HostBookmark FindBookmark(string key, string location)
            => Bookmarks.FirstOrDefault(b => b.Id == key || b.Id == location + "\\" + key)
               ?? Bookmarks.FirstOrDefault(b => b.Name == key && b.Id.StartsWith(location + "\\"));

        private void Recall(HostBookmark bookmark, string key)
        {
            if (bookmark == null)
                throw new ArgumentException("No bookmark " + key);
            if (!bookmark.Additive)
                Selections.Clear();
            foreach (var selection in bookmark.Selections)
                Selections[selection.Key] = new HashSet<string>(selection.Value);
        }

        private void CreateBookmark(string location, string id, string name, bool additive, bool excludeSelections, string infoText)
        {
            var index = Bookmarks.Where(b => b.Id.StartsWith(location + "\\BM")).Select(b => int.TryParse(b.Id.Substring(location.Length + 3), out var i) ? i : 0).DefaultIfEmpty(0).Max() + 1;
            Bookmarks.Add(new HostBookmark
            {
                Id = location + "\\" + (id ?? "BM" + index.ToString("00", CultureInfo.InvariantCulture)),
                Name = name,
                Additive = additive,
                InfoText = infoText,
                Selections = excludeSelections ? new Dictionary<string, HashSet<string>>() : Selections.ToDictionary(s => s.Key, s => new HashSet<string>(s.Value), StringComparer.OrdinalIgnoreCase)
            });
        }

        /// <summary>Writes the bookmarks of a location as the host's XML export (Bookmark: Id, Name).</summary>
        private int ExportBookmarks(string fileName, string location)
        {
            var bookmarks = Bookmarks.Where(b => b.Id.StartsWith(location + "\\")).ToList();
            var xml = new System.Xml.Linq.XElement("Bookmarks", bookmarks.Select(b => new System.Xml.Linq.XElement("Bookmark", new System.Xml.Linq.XElement("Id", b.Id), new System.Xml.Linq.XElement("Name", b.Name))));
            HostSheetObject.Write(fileName, System.Text.Encoding.UTF8.GetBytes(xml.ToString()));
            return bookmarks.Count;
        }

        /// <summary>The document has no reports.</summary>
        public IArrayOfReport GetDocReports() => HostArray.New<IArrayOfReport, IReport>(Enumerable.Empty<IReport>());

        /// <summary>
        /// Writes the document's layout as the host's XML (DocLayout): each object's properties with
        /// its frame (id without its location, title), the document bookmarks, the fields, the
        /// sheets with their objects, and the variables.
        /// </summary>
        public void ExportLayoutFile(string _FileName, string _CovertScriptPassword, string _ModulePassword)
        {
            XElement E(string name, params object[] content) => new XElement(name, content);
            XElement Frame(HostSheetObject o) => E("Frame", E("Name", E("v", o.Title)), E("ObjectId", o.Id));
            XElement Pool(string name, Func<short, bool> ofType, Func<HostSheetObject, XElement> layout)
                => E(name, SheetObjects.Where(o => ofType(o.GetObjectType())).Select(o => E(name, layout(o))));
            var layoutXml = E("DocLayout", E("AllProperties",
                E("DocInternals",
                    E("ObjectPool",
                        Pool("GraphProperties", t => t == 11 || t == 12, o => E("GraphLayout", Frame(o), E("WindowTitle", E("v", o.Title)))),
                        Pool("TableBoxProperties", t => t == 4, o => E("Layout", Frame(o))),
                        Pool("ListBoxProperties", t => t == 1, o => E("Layout", Frame(o))),
                        E("ContainerProperties")),
                    E("Bookmarks", Bookmarks.Where(b => b.Id.StartsWith("Document\\")).Select(b => E("Bookmark", E("Name", b.Name))))),
                E("FieldProperties", Fields.Keys.Select(n => E("FieldProperties", E("Name", n)))),
                E("LayoutProperties", AllSheets.Select(s => E("LayoutProperties", E("SheetProperties", E("Name", s.Name), E("SheetId", @"Document\" + s.Id),
                    E("ChildObjects", s.Objects.Select(o => E("FrameParentDef", E("ObjectId", o.GetObjectId())))))))),
                E("VariableProperties", Variables.Keys.Select(n => E("VariableProperties", E("Name", n))))));
            HostSheetObject.Write(_FileName, System.Text.Encoding.UTF8.GetBytes(layoutXml.ToString()));
        }

        public IReturn7 GetBookmark(string _Id)
        {
            var bookmark = FindBookmark(_Id, "Document") ?? FindBookmark(_Id, "User");
            return HostBag.New<IReturn7>(("Bookmark", HostBag.New<IBookmark>(("Id", bookmark?.Id ?? ""), ("Name", bookmark?.Name ?? ""), ("InfoText", bookmark?.InfoText ?? ""), ("ApplyAdditive", bookmark?.Additive ?? false))));
        }

        public object GetDocBookmarkNames() => Bookmarks.Where(b => b.Id.StartsWith("Document\\")).Select(b => (object)b.Name).ToArray();
        public object GetUserBookmarkNames() => Bookmarks.Where(b => b.Id.StartsWith("User\\")).Select(b => (object)b.Name).ToArray();
        public int ExportBookmarks(string _FileName) => ExportBookmarks(_FileName, "Document");
        public int ExportUserBookmarks(string _FileName) => ExportBookmarks(_FileName, "User");

        public void CreateDocBookmark(bool _Additive, string _Name, string _Id, short _Type, bool _ExcludeSelections, bool _LayoutState, bool _Hide, bool _ShowPopupInfo, string _InfoMsg, bool _InputFieldValuesFlag)
            => CreateBookmark("Document", _Id, _Name, _Additive, _ExcludeSelections, _InfoMsg);

        public void CreateUserBookmark(string _Name, bool _LayoutState, bool _Additive, bool _ShowPopupInfo, string _InfoMessage, bool _ExcludeSelections, bool _InputFieldValuesFlag)
            => CreateBookmark("User", null, _Name, _Additive, _ExcludeSelections, _InfoMessage);

        public void RecallDocBookmark(string _Name) => Recall(FindBookmark(_Name, "Document"), _Name);
        public void RecallDocBookmarkById(string _BookmarkId) => Recall(FindBookmark(_BookmarkId, "Document"), _BookmarkId);
        public void RecallUserBookmark(string _Name) => Recall(FindBookmark(_Name, "User"), _Name);
        public void RemoveDocBookmark(string _Name) => Bookmarks.Remove(FindBookmark(_Name, "Document"));
        public void RemoveUserBookmark(string _Name) => Bookmarks.Remove(FindBookmark(_Name, "User"));
    }

    /// <summary>A bookmark: its id with its location (Document\BM01, User\BM02), name and the selections it recalls.</summary>
    internal sealed class HostBookmark
    {
        public string Id, Name, InfoText;
        public bool Additive;
        public Dictionary<string, HashSet<string>> Selections;
    }
}
