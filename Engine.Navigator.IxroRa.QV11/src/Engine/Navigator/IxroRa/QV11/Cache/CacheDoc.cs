/*
 * Serves a IxroRa 11 document from a layout snapshot held in memory as a DocLayout. The snapshot
 * is loaded from, and written back to, cache files whose paths come from the shared CacheGlobal.
 * The constructor that takes a filename asks CacheGlobal for the cache path and deserializes it.
 * Save and SaveAs ask CacheGlobal for a path stamped with the current UTC time and serialize the
 * snapshot there through SaveTo. Lookups for sheets, fields, groups, variables and sheet objects
 * search the snapshot's arrays, wrap a hit in a Cache* adapter and return null on a miss.
 * ActivateSheetById and GetProperties write into the snapshot, and ImportLayoutFile replaces it
 * entirely.
 */
using System;
using System.Linq;
using System.Data;
using System.IO;
using System.IO.Compression;
using Garvovex.IxroRa11;
using Garvovex;

using Engine.Navigator.IxroRa.QV11.Cache.Definitions;

namespace Engine.Navigator.IxroRa.QV11.Cache
{
    /// <summary>
    /// Offline document backed by a cached layout snapshot instead of a live IxroRa connection.
    /// Lookups read from the snapshot. Members that have no meaning offline throw
    /// NotImplementedException, and callers must stay away from them.
    /// </summary>
    class CacheDoc : Garvovex.IxroRa11.Document, Garvovex.IxroRa11.Doc, ICacheDoc
    {

        #region ICacheDoc.Members

        /// <summary>
        /// The in-memory snapshot that every lookup reads. The single-argument constructor leaves
        /// it as a fresh DocLayout; the file constructor and ImportLayoutFile replace it with
        /// deserialized content.
        /// </summary>
        public DocLayout Cache { get { return this.cache; } } DocLayout cache = new DocLayout();

        #endregion


        /// <summary>
        /// Resolves and registers cache file paths for Save, SaveAs, CacheFile and CacheDate.
        /// GetApplication also returns it as this document's Application.
        /// </summary>
        private CacheGlobal global;
        
        /// <summary>
        /// Document name, not the cache path: it is the key passed to CacheGlobal to find the cache
        /// file. It stays null after the single-argument constructor. SaveAs changes it, and
        /// Evaluate parses it as a URI for computername().
        /// </summary>
        private string filename;


        /// <summary>
        /// Leaves the snapshot empty and the name null, so lookups see no sheets or fields until
        /// ImportLayoutFile loads a layout.
        /// </summary>
        public CacheDoc(CacheGlobal global)
        {
            this.global = global;
        }


        /// <summary>
        /// Chains to the first constructor so that global is set before the cache path is resolved.
        /// </summary>
        public CacheDoc(CacheGlobal global, string filename)
            : this(global)
        {
            DateTime date;

            // Only the path is used here; the date GetCacheFile reports is discarded.
            string cachefile = global.GetCacheFile(filename, out date);

            using (Stream stream = File.OpenRead(cachefile))
            {
                // If opening or deserializing throws, the exception leaves the constructor and
                // filename is never assigned.
                this.cache = BaseElement.Deserialize(this, stream);
            }

            this.filename = filename;
        }


        /// <summary>
        /// Used by Save and SaveAs after CacheGlobal picks the path. File.Create truncates an
        /// existing file, so the whole snapshot is rewritten on each save.
        /// </summary>
        public void SaveTo(string filename)
        {
            using (Stream stream = File.Create(filename))
            {
                BaseElement.Serialize(this.cache, stream);
            }
        }

        /// <summary>
        /// Linear search over every sheet object's properties, comparing each frame's ObjectId with
        /// the de-normalized input. Returns null when nothing matches. GetSheetObject uses it as
        /// the second half of its lookup.
        /// </summary>
        internal DocLayoutSheetObjectProperties GetSheetObjectProperties(string objid)
        {
            objid = CacheExtensions.DeNormalizeID(objid);
            var gps = this.cache.AllProperties.DocInternals.ObjectPool.AllSheetObjectProperties;
            return gps.FirstOrDefault(gp => gp.GetFrame().ObjectId.Equals(objid));
        }

        #region Document Members



        #region Doc Members

        void Doc.Activate()
        {
            throw new NotImplementedException();
        }

        Sheet Doc.ActivateSheet(string _SheetNameOrNumber)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// GetSheetById normalizes the id before matching. An unknown id returns null and leaves
        /// the active sheet unchanged. The cast to Doc is needed because explicit interface members
        /// can only be called through the interface.
        /// </summary>
        Sheet Doc.ActivateSheetById(string _SheetId)
        {
            var sheet = ((Doc)this).GetSheetById(_SheetId);
            if(sheet == null)
                return null;
            // Stored in de-normalized form. ActiveSheet later passes it back through GetSheetById,
            // which normalizes it again.
            cache.AllProperties.ActiveSheetId = CacheExtensions.DeNormalizeID(sheet.GetProperties().SheetId);
            return sheet;
        }

        /// <summary>
        /// Resolves the stored ActiveSheetId. If that id is unset or no longer matches, it falls
        /// back to the first layout entry without updating the stored id. It returns null only when
        /// the snapshot has no sheets.
        /// </summary>
        Sheet Doc.ActiveSheet()
        {
            var sheet = ((Doc)this).GetSheetById(this.cache.AllProperties.ActiveSheetId);
            if (sheet == null)
            {
                // Guards the [0] index below, so an empty LayoutProperties array yields null
                // instead of an exception.
                if (cache.AllProperties.LayoutProperties.Length <= 0)
                    return null;
                sheet = new CacheSheet(cache.AllProperties.LayoutProperties[0]);
            }
            return sheet;
        }

        string Doc.AddDocReport(IReport _Report)
        {
            throw new NotImplementedException();
        }

        string Doc.AddUserReport(IReport _Report)
        {
            throw new NotImplementedException();
        }

        void Doc.ApplyTheme(string _FileName)
        {
            throw new NotImplementedException();
        }

        void Doc.Back()
        {
            throw new NotImplementedException();
        }

        int Doc.BackCount()
        {
            throw new NotImplementedException();
        }

        IReturn6 Doc.CheckAlert(IAlert _Alert, IArrayOfBookmark _Bookmark)
        {
            throw new NotImplementedException();
        }

        IReturn6 Doc.CheckAlertAndReturnAction_OBSOLETE(string _AlertId)
        {
            throw new NotImplementedException();
        }

        void Doc.Clear()
        {
            throw new NotImplementedException();
        }

        void Doc.ClearAll(bool _LockedAlso, string _StateName)
        {
            throw new NotImplementedException();
        }

        void Doc.ClearBackForward()
        {
            throw new NotImplementedException();
        }

        void Doc.ClearCache()
        {
            throw new NotImplementedException();
        }

        void Doc.ClearDocBookmarks()
        {
            throw new NotImplementedException();
        }

        void Doc.ClearDocReports()
        {
            throw new NotImplementedException();
        }

        void Doc.ClearUserReports()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Does nothing: the snapshot and name stay loaded, so the object can still be queried
        /// after closing.
        /// </summary>
        void Doc.CloseDoc()
        {

        }

        void Doc.CopyCurrentSelectionsToClipboard(string _StateName)
        {
            throw new NotImplementedException();
        }

        void Doc.CreateDocBookmark(bool _Additive, string _Name, string _Id, short _Type, bool _ExcludeSelections, bool _LayoutState, bool _Hide, bool _ShowPopupInfo, string _InfoMsg, bool _InputFieldValuesFlag)
        {
            throw new NotImplementedException();
        }

        Group Doc.CreateGroup(string _Name)
        {
            throw new NotImplementedException();
        }

        Sheet Doc.CreateSheet()
        {
            throw new NotImplementedException();
        }

        void Doc.CreateUserBookmark(string _Name, bool _LayoutState, bool _Additive, bool _ShowPopupInfo, string _InfoMessage, bool _ExcludeSelections, bool _InputFieldValuesFlag)
        {
            throw new NotImplementedException();
        }

        bool Doc.CreateVariable(string _Name)
        {
            throw new NotImplementedException();
        }

        void Doc.DialogAlerts()
        {
            throw new NotImplementedException();
        }

        void Doc.DialogEditModule()
        {
            throw new NotImplementedException();
        }

        void Doc.DialogEditScript()
        {
            throw new NotImplementedException();
        }

        void Doc.DialogMoreBookmarks()
        {
            throw new NotImplementedException();
        }

        bool Doc.DialogProperties(int _Page)
        {
            throw new NotImplementedException();
        }

        void Doc.DialogReports()
        {
            throw new NotImplementedException();
        }

        bool Doc.DoReload(int _Mode, bool _Partial, bool _Debug)
        {
            throw new NotImplementedException();
        }

        IReturn10 Doc.DynamicUpdateCommand(string _Statements)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Computes only computername() and resolves any other expression from results captured in
        /// the snapshot. Unresolved text comes back unchanged, so "=Sum(X)" with no stored entry
        /// returns "=Sum(X)".
        /// </summary>
        string Doc.Evaluate(string _Expression)
        {
            if (!string.IsNullOrEmpty(_Expression) && _Expression.StartsWith("="))
            {
                // TrimStart removes every leading '=', and the function name is compared
                // case-insensitively. Both "=ComputerName()" and "== computername() " therefore
                // match, while " =computername()" fails the StartsWith test above.
                var fxn = _Expression.TrimStart('=').Trim();
                if (fxn.Equals("computername()", StringComparison.InvariantCultureIgnoreCase))
                {
                    Uri uri;
                    // A name with the qvp scheme yields the URI's host. A null name, a relative
                    // name, or a local path (which parses with the file scheme) falls back to this
                    // machine's name.
                    if (Uri.TryCreate(filename, UriKind.Absolute, out uri) && uri.Scheme == "qvp")
                        return uri.Host;
                    return Environment.MachineName;
                }
            }

            // Either null level in the stored-results chain gives ee = null. The match uses
            // string.Equals on the full expression, including the '=', so it is ordinal and
            // case-sensitive.
            var ee = !(cache.JaldaRexReserved != null && cache.JaldaRexReserved.EvaluatedExpressions != null) ? null :
                    cache.JaldaRexReserved.EvaluatedExpressions.FirstOrDefault(v => v.Expression.Equals(_Expression));

            // A miss returns the input itself, so callers cannot tell an unresolved expression
            // from one whose stored result equals its text.
            return ee == null ? _Expression : ee.Result;
        }

        /// <summary>
        /// Goes through Evaluate, so computername() and the stored-result fallback apply here too;
        /// the string is wrapped as a CacheFieldValue.
        /// </summary>
        IFieldValue Doc.EvaluateEx(string _Expression)
        {
            return new CacheFieldValue(((Doc)this).Evaluate(_Expression));
        }

        int Doc.ExportBookmarks(string _FileName)
        {
            throw new NotImplementedException();
        }

        void Doc.ExportLayoutFile(string _FileName, string _CovertScriptPassword, string _ModulePassword)
        {
            throw new NotImplementedException();
        }

        void Doc.ExportSheetLayoutFile(string _FileName, string _SheetId)
        {
            throw new NotImplementedException();
        }

        int Doc.ExportUserBookmarks(string _FileName)
        {
            throw new NotImplementedException();
        }

        Field Doc.Fields(string _Name, string _StateName)
        {
            throw new NotImplementedException();
        }

        void Doc.FireQvEvent(string _EventCategory, string _EventSource)
        {
            throw new NotImplementedException();
        }

        void Doc.FireQvUserEvent(string _EventSource)
        {
            throw new NotImplementedException();
        }

        void Doc.Forward()
        {
            throw new NotImplementedException();
        }

        int Doc.ForwardCount()
        {
            throw new NotImplementedException();
        }

        IReturn8 Doc.GetAlert(string _Id)
        {
            throw new NotImplementedException();
        }

        IReturn9 Doc.GetAlertAndBookmark(string _Id)
        {
            throw new NotImplementedException();
        }

        object Doc.GetAlertList(short _Mode, short _Event)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the CacheGlobal passed to the constructor, typed as Application.
        /// </summary>
        Application Doc.GetApplication()
        {
            return this.global;
        }

        IReturn7 Doc.GetBookmark(string _Id)
        {
            throw new NotImplementedException();
        }

        int Doc.GetCurrentModuleSecurity()
        {
            throw new NotImplementedException();
        }

        IReturn5 Doc.GetCurrentSelections(string _StateName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Projects the names of the snapshot's document bookmarks into an array, in stored order,
        /// typed as object to match the interface.
        /// </summary>
        object Doc.GetDocBookmarkNames()
        {
            return this.cache.AllProperties.DocInternals.Bookmarks.Select(b => b.Name).ToArray();
        }

        IReport Doc.GetDocReport(string _Id)
        {
            throw new NotImplementedException();
        }

        IArrayOfReportInfo Doc.GetDocReportInfo()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Exposes the snapshot's document reports through the IArrayOfReport adapter.
        /// </summary>
        IArrayOfReport Doc.GetDocReports()
        {
            return new DocLayoutAllPropertiesDocInternalsReportIArrayOfReport
            {
                Elements = this.cache.AllProperties.DocInternals.Reports
            };
        }

        /// <summary>
        /// First field whose name matches exactly (ordinal, case-sensitive). _StateName is ignored,
        /// so every state sees the same field.
        /// </summary>
        Field Doc.GetField(string _FieldName, string _StateName)
        {
            var field = this.cache.AllProperties.FieldProperties.FirstOrDefault(f => f.Name.Equals(_FieldName));
            return field == null ? null : new CacheField(field);
        }

        int Doc.GetFieldCount()
        {
            throw new NotImplementedException();
        }

        IFieldDescription Doc.GetFieldDescription(string _FieldName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Exposes the snapshot's field properties through the IArrayOfFieldDescription adapter.
        /// </summary>
        IArrayOfFieldDescription Doc.GetFieldDescriptions()
        {
            return new DocLayoutAllPropertiesFieldPropertiesIArrayOfFieldDescription
            {
                Elements = this.cache.AllProperties.FieldProperties,
            };
        }

        /// <summary>
        /// First group whose name matches exactly (ordinal, case-sensitive); null when none does.
        /// </summary>
        Group Doc.GetGroup(string _Name)
        {
            var g = this.cache.AllProperties.GroupProperties.FirstOrDefault(f => f.Name.Equals(_Name));
            return g == null ? null : new CacheGroup(g);
        }

        IGroupDescription Doc.GetGroupDescription(string _GroupName)
        {
            throw new NotImplementedException();
        }

        object Doc.GetGroups()
        {
            throw new NotImplementedException();
        }

        IDocLayout Doc.GetLayout()
        {
            throw new NotImplementedException();
        }

        int Doc.GetLayoutRedoCount()
        {
            throw new NotImplementedException();
        }

        int Doc.GetLayoutUndoCount()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads DocProperties directly, without the null-filling done in GetProperties.
        /// </summary>
        ILocaleInfo Doc.GetLocaleInfo()
        {
            return this.cache.AllProperties.DocProperties.LocaleInfo;
        }

        object Doc.GetLooselyCoupledVector()
        {
            throw new NotImplementedException();
        }

        object Doc.GetMessageBoxTexts()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always false, and SetModified ignores its argument, so callers never see unsaved changes
        /// from this document.
        /// </summary>
        bool Doc.GetModified()
        {
            return false;
        }

        IArrayOfColorAreaDef Doc.GetPalette()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads FileName from the snapshot's document properties (via GetProperties), not the
        /// filename field used for cache paths.
        /// </summary>
        string Doc.GetPathName()
        {
            return ((Doc)this).GetProperties().FileName;
        }

        /// <summary>
        /// Fills in a missing AllProperties or DocProperties and stores it in the snapshot, so
        /// later calls and saves see the same objects. The caller receives the result of Clone.
        /// </summary>
        IDocumentProperties Doc.GetProperties()
        {
            var allprops = this.cache.AllProperties ?? (this.cache.AllProperties = this.cache.AllProperties.New());
            var docprops = allprops.DocProperties ?? (allprops.DocProperties = allprops.DocProperties.New(this));
            return docprops.Clone();
        }

        string Doc.GetRemoteLoginName()
        {
            throw new NotImplementedException();
        }

        IReport Doc.GetReport(string _Id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Name match wins first. Only if no sheet has that exact name is the text parsed as a
        /// zero-based index with the invariant culture. For example, "2" returns a sheet literally
        /// named "2" if one exists, otherwise the third sheet.
        /// </summary>
        Sheet Doc.GetSheet(string _SheetNameOrNumber)
        {
            // object.Equals tolerates a null sheet name on either side without throwing.
            var sheet = this.cache.AllProperties.LayoutProperties.Where(s => object.Equals(s.SheetProperties.Name, _SheetNameOrNumber)).FirstOrDefault();
            if (sheet != null)
                return new CacheSheet(sheet);

            int iNum;
            // Non-numeric text that matched no name returns null.
            if (!int.TryParse(_SheetNameOrNumber, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out iNum))
                return null;

            // An index past the end returns null. Skip with a negative count skips nothing, so
            // "-1" yields the first sheet.
            sheet = this.cache.AllProperties.LayoutProperties.Skip(iNum).FirstOrDefault();
            if (sheet == null)
                return null;

            return new CacheSheet(sheet);
        }

        /// <summary>
        /// The id is normalized before comparing, so stored SheetIds are matched in normalized
        /// form. An exact match returns a new CacheSheet; a miss returns null.
        /// </summary>
        Sheet Doc.GetSheetById(string _SheetId)
        {
            _SheetId = CacheExtensions.NormalizeID(_SheetId);
            var sx = this.cache.AllProperties.LayoutProperties.Where(s => object.Equals(s.SheetProperties.SheetId, _SheetId)).FirstOrDefault();
            return sx == null ? null : new CacheSheet(sx);
        }

        /// <summary>
        /// Needs two independent matches: a placement entry (the owning sheet and the object's
        /// definition) and the properties record from the object pool. If either is missing, the
        /// result is null.
        /// </summary>
        SheetObject Doc.GetSheetObject(string _ObjectId)
        {
            _ObjectId = CacheExtensions.DeNormalizeID(_ObjectId);
            // Rebuilt on each call and keyed by frame ObjectId. Duplicate ids make ToDictionary
            // throw ArgumentException.
            var containers = this.cache.AllProperties.DocInternals.ObjectPool.ContainerProperties.ToDictionary(cp => cp.GetFrame().ObjectId);
            // Each sheet's child objects enter as top-level entries with an empty parent chain,
            // all tagged with their sheet and a de-normalized ObjectId for the match below.
            var sobj = this.cache.AllProperties.LayoutProperties.SelectMany(s =>
                s.SheetProperties.ChildObjects.Select(co => new { Sheet = s, ParentContainerIDs = new string[0], ObjectId = CacheExtensions.DeNormalizeID(co.ObjectId), SheetObject = co })
            ).Y(sco =>
            {
                DocLayoutAllPropertiesDocInternalsObjectPoolContainerProperties cp;
                // An entry that is not a container produces null from this lambda.
                if (!containers.TryGetValue(sco.ObjectId, out cp))
                    return null;
                // Builds the chain for the container's contents: the current chain plus this
                // container's id. For example, a container with two parents gives a three-element
                // array ending in its own id.
                string[] pcids = new string[sco.ParentContainerIDs.Length + 1];
                Array.Copy(sco.ParentContainerIDs, pcids, sco.ParentContainerIDs.Length);
                pcids[sco.ParentContainerIDs.Length] = sco.ObjectId;
                // Contained objects keep the outer sheet, so an object nested in containers still
                // reports the sheet that holds the top-level container.
                return cp.ContainedObjects.Select(co => new { Sheet = sco.Sheet, ParentContainerIDs = pcids, ObjectId = CacheExtensions.DeNormalizeID(co.Def.ObjectId), SheetObject = co.Def });
            }).FirstOrDefault(sco => sco.ObjectId == _ObjectId);
            // Looked up separately from the placement, because the properties live in the object
            // pool and not in the sheet's child list.
            var pro = GetSheetObjectProperties(_ObjectId);
            if (pro == null || sobj == null)
                return null;

            return CacheSheetObject.New(pro, sobj.Sheet, sobj.SheetObject);
        }

        SheetObject Doc.GetSheetObjectByInternalCtlNo(int _InternalCtlNo)
        {
            throw new NotImplementedException();
        }

        ISortCriteria Doc.GetSortCriteriaFor(IFieldDefEx _FieldDef)
        {
            throw new NotImplementedException();
        }

        int Doc.GetTableCount()
        {
            throw new NotImplementedException();
        }

        string Doc.GetTableName(int _Number)
        {
            throw new NotImplementedException();
        }

        int Doc.GetTableNumber(string _Name)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns null rather than an empty array, so callers must check for null before
        /// enumerating.
        /// </summary>
        object Doc.GetUserBookmarkNames()
        {
            return null;
        }

        IDocumentUserPermissions Doc.GetUserPermissions()
        {
            throw new NotImplementedException();
        }

        IReport Doc.GetUserReport(string _Id)
        {
            throw new NotImplementedException();
        }

        IArrayOfReportInfo Doc.GetUserReportInfo()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Like GetUserBookmarkNames, returns null rather than an empty collection.
        /// </summary>
        IArrayOfReport Doc.GetUserReports()
        {
            return null;
        }

        /// <summary>
        /// First variable whose name matches exactly (ordinal, case-sensitive); null when none
        /// does.
        /// </summary>
        Variable Doc.GetVariable(string _Name)
        {
            var variable = this.cache.AllProperties.VariableProperties.FirstOrDefault(v => v.Name.Equals(_Name));
            return variable == null ? null : new CacheVariable(variable);
        }

        /// <summary>
        /// Exposes the snapshot's variable properties through the IArrayOfVariableDescription
        /// adapter.
        /// </summary>
        IArrayOfVariableDescription Doc.GetVariableDescriptions()
        {
            return new DocLayoutAllPropertiesVariablePropertiesIArrayOfVariableDescription
            {
                Elements = this.cache.AllProperties.VariableProperties,
            };
        }

        bool Doc.HasTableOriginOfFields()
        {
            throw new NotImplementedException();
        }

        int Doc.ImportBookmarks(string _FileName, short _MergeMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Replaces the snapshot only after deserialization returns, so a failed read leaves the
        /// previous snapshot in place. filename is not changed, so a later Save writes to the cache
        /// path of the original name.
        /// </summary>
        void Doc.ImportLayoutFile(string _FileName)
        {
            using (Stream stream = File.OpenRead(_FileName))
            {
                this.cache = BaseElement.Deserialize(this, stream);
            }
        }

        void Doc.ImportSheetLayoutFile(string _FileName)
        {
            throw new NotImplementedException();
        }

        void Doc.LayoutRedo()
        {
            throw new NotImplementedException();
        }

        void Doc.LayoutUndo()
        {
            throw new NotImplementedException();
        }

        void Doc.LockAll(string _StateName)
        {
            throw new NotImplementedException();
        }

        IArrayOfPerFieldSearchResult Doc.MultipleFieldSearch(object _FieldNames_ArrayOfString, object _ExcludedFieldNames_ArrayOfString, string _SearchMask, bool _IncludeExcluded, int _CollapseLimit, short _SearchMode)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws, so callers wanting a name should use GetPathName or GetProperties.
        /// </summary>
        string Doc.Name
        {
            get { throw new NotImplementedException(); }
        }

        void Doc.NextTab()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Counts the layout entries, which is the same range GetSheet's numeric index walks.
        /// </summary>
        int Doc.NoOfSheets()
        {
            return this.cache.AllProperties.LayoutProperties.Count();
        }

        void Doc.PartialReload(int _Mode)
        {
            throw new NotImplementedException();
        }

        int Doc.PartialReloadEx(int _Mode, int _ControlProgress)
        {
            throw new NotImplementedException();
        }

        void Doc.PerformAlertAction(IAlertAction _Action)
        {
            throw new NotImplementedException();
        }

        void Doc.PlaySound(string _file)
        {
            throw new NotImplementedException();
        }

        void Doc.PrevTab()
        {
            throw new NotImplementedException();
        }

        void Doc.PrintAllSheets(bool _DrawBackground)
        {
            throw new NotImplementedException();
        }

        void Doc.PrintDocReport(string _Id, string _PrinterName, bool _ShowPrinterDlg)
        {
            throw new NotImplementedException();
        }

        void Doc.PrintReport(string _Id, string _PrinterName, bool _ShowPrinterDlg)
        {
            throw new NotImplementedException();
        }

        IPrintResponse Doc.PrintReportEx(string _ReportId)
        {
            throw new NotImplementedException();
        }

        void Doc.PrintUserReport(string _Id, string _PrinterName, bool _ShowPrinterDlg)
        {
            throw new NotImplementedException();
        }

        IPrintResponse Doc.QVBPrintReportEx(string _ReportId, string _ReportDirectory)
        {
            throw new NotImplementedException();
        }

        void Doc.RecallDocBookmark(string _Name)
        {
            throw new NotImplementedException();
        }

        void Doc.RecallDocBookmarkById(string _BookmarkId)
        {
            throw new NotImplementedException();
        }

        void Doc.RecallUserBookmark(string _Name)
        {
            throw new NotImplementedException();
        }

        bool Doc.ReduceAndSaveAs(string _FileName, string _BookmarkIdOrName, object _DropFieldNames_ArrayOfString)
        {
            throw new NotImplementedException();
        }

        void Doc.ReduceData(bool _Confirm, object _DropFieldNames_ArrayOfString)
        {
            throw new NotImplementedException();
        }

        void Doc.Reload(int _Mode)
        {
            throw new NotImplementedException();
        }

        int Doc.ReloadEx(int _Mode, int _ControlProgress)
        {
            throw new NotImplementedException();
        }

        void Doc.RememberAndClearSelectionsToReapplyAfterReduce()
        {
            throw new NotImplementedException();
        }

        void Doc.RemoveAllData(bool _Confirm)
        {
            throw new NotImplementedException();
        }

        void Doc.RemoveBookmarkById(string _Id)
        {
            throw new NotImplementedException();
        }

        void Doc.RemoveDocBookmark(string _Name)
        {
            throw new NotImplementedException();
        }

        void Doc.RemoveDocReport(string _Id)
        {
            throw new NotImplementedException();
        }

        void Doc.RemoveGroup(string _index)
        {
            throw new NotImplementedException();
        }

        void Doc.RemoveReport(string _Id)
        {
            throw new NotImplementedException();
        }

        int Doc.RemoveSheet(string _SheetNameOrNumber)
        {
            throw new NotImplementedException();
        }

        int Doc.RemoveSheetById(string _SheetId)
        {
            throw new NotImplementedException();
        }

        void Doc.RemoveUserBookmark(string _Name)
        {
            throw new NotImplementedException();
        }

        void Doc.RemoveUserReport(string _Id)
        {
            throw new NotImplementedException();
        }

        bool Doc.RemoveVariable(string _Name)
        {
            throw new NotImplementedException();
        }

        void Doc.ResetClearState()
        {
            throw new NotImplementedException();
        }

        void Doc.ResetObjectIDs()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// CacheGlobal maps the current name and UTC time to a cache path, and SaveTo writes the
        /// snapshot there.
        /// </summary>
        void Doc.Save()
        {
            string cachefile = this.global.SetCacheFile(this.filename, DateTime.Now.ToUniversalTime());
            SaveTo(cachefile);
        }

        /// <summary>
        /// _Format is ignored. The name changes only after the write succeeds, so later Save,
        /// CacheFile and CacheDate calls follow the new name.
        /// </summary>
        void Doc.SaveAs(string _FileName, short _Format)
        {
            string cachefile = this.global.SetCacheFile(_FileName, DateTime.Now.ToUniversalTime());
            SaveTo(cachefile);
            this.filename = _FileName;
        }

        void Doc.SaveMemoryStatistics(string _FileName)
        {
            throw new NotImplementedException();
        }

        void Doc.ScrambleField(string _FieldName, bool _AlphaNum)
        {
            throw new NotImplementedException();
        }

        void Doc.SetBookmarkAsClearState(string _BookmarkId)
        {
            throw new NotImplementedException();
        }

        void Doc.SetClearState()
        {
            throw new NotImplementedException();
        }

        bool Doc.SetCurrentModuleSecurity(int _SecurityLevel)
        {
            throw new NotImplementedException();
        }

        bool Doc.SetDocBookmarkId(string _OldId, string _NewId)
        {
            throw new NotImplementedException();
        }

        void Doc.SetErrorMessages(object _Messages_ArrayOfString)
        {
            throw new NotImplementedException();
        }

        bool Doc.SetLooselyCoupledVector(object _v_ArrayOfByte)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ignores its argument, matching GetModified, which always reports false.
        /// </summary>
        void Doc.SetModified(bool _Modified)
        {

        }

        bool Doc.SetOpeningPicture(string _Path)
        {
            throw new NotImplementedException();
        }

        bool Doc.SetOpeningSound(string _Path)
        {
            throw new NotImplementedException();
        }

        void Doc.SetPalette(IArrayOfColorAreaDef _Pal)
        {
            throw new NotImplementedException();
        }

        void Doc.SetProperties(IDocumentProperties _Properties)
        {
            throw new NotImplementedException();
        }

        void Doc.SetTabOrder(object _SheetIds_ArrayOfString)
        {
            throw new NotImplementedException();
        }

        bool Doc.SetWallpaper(string _Path, int _ShowMode)
        {
            throw new NotImplementedException();
        }

        int Doc.SheetHeight()
        {
            throw new NotImplementedException();
        }

        int Doc.SheetWidth()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Same result as GetSheet: name first, then a zero-based index.
        /// </summary>
        Sheet Doc.Sheets(string _SheetNameOrNumber)
        {
            return ((Doc)this).GetSheet(_SheetNameOrNumber);
        }

        void Doc.ShowPopup(string _Text, int _Timeout, int _BkgColorIdx, int _TxtColorIdx, int _IconIdx)
        {
            throw new NotImplementedException();
        }

        bool Doc.ShowSystemFields()
        {
            throw new NotImplementedException();
        }

        bool Doc.ShowSystemVariables()
        {
            throw new NotImplementedException();
        }

        bool Doc.SwapStates(string _State1, string _State2)
        {
            throw new NotImplementedException();
        }

        IArrayOfTestInfoContainer Doc.TestGetContainers()
        {
            throw new NotImplementedException();
        }

        bool Doc.TransferState(string _SourceState, string _TargetState)
        {
            throw new NotImplementedException();
        }

        void Doc.UnlockAll(string _StateName)
        {
            throw new NotImplementedException();
        }

        Variable Doc.Variables(string _Name)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Recomputed from CacheGlobal on each read and never cached; the date from GetCacheFile is
        /// discarded.
        /// </summary>
        public string CacheFile
        {
            get
            {
                DateTime date;
                return this.global.GetCacheFile(filename, out date);
            }
        }

        /// <summary>
        /// Returns the date CacheGlobal reports only if the file exists. Otherwise it returns
        /// DateTime.MinValue, so callers can test for MinValue to detect a missing cache.
        /// </summary>
        public DateTime CacheDate
        {
            get
            {
                DateTime date;
                // This local variable hides the field, which is why the field is named explicitly
                // as this.filename in the call.
                string filename = this.global.GetCacheFile(this.filename, out date);
                if (File.Exists(filename))
                    return date;
                return DateTime.MinValue;
            }
        }

        #endregion


        /// <summary>
        /// Delegates to Layout. An argument that is not a IxroRa 11 Document reaches Layout as
        /// null because of the "as" cast.
        /// </summary>
        public void CreateLayoutFile(string _FileName, object IxroRaDocument)
        {
            // A new Layout is created on each call; this document's snapshot is not passed in.
            var l = new Layout();
            l.CreateLayoutFile(_FileName, IxroRaDocument as Garvovex.IxroRa11.Document);
        }

        /// <summary>
        /// Hands the current in-memory snapshot to a new Layout together with the live document. A
        /// non-Document argument arrives as null here too.
        /// </summary>
        public void UpdateLayoutFile(object IxroRaDocument)
        {
            var l = new Layout();
            l.UpdateLayoutFile(cache, IxroRaDocument as Garvovex.IxroRa11.Document);
        }

 
    }
}
