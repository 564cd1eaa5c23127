/*
 * Copies the structure of a loaded document into a fresh document and exports its layout, and
 * refreshes an existing parsed layout from a live document. CreateLayoutFile opens a copy of an
 * embedded empty template. It generates and reloads an inline load script that recreates the
 * source's field names and tags, then copies field, group, variable, sheet, sheet-object, report
 * and bookmark definitions into that copy. It saves, reopens and prunes the copy before exporting
 * the layout file. CreateSheetObjectCopy is its per-object copy step. UpdateLayoutFile writes back
 * into a DocLayout the flags, table info and evaluated captions it reads from the live document,
 * using the field and variable iterators for name joins.
 */
namespace Engine.Navigator.IxroRa.QV11.Cache
{
    using Engine.Navigator.IxroRa.QV11.Cache.Definitions;
    using Garvovex.Linq;
    using Garvovex.IxroRa11;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Holds no instance state: each method works only on its arguments, so one instance can be
    /// reused for any number of documents.
    /// </summary>
    class Layout
    {
        /// <summary>
        /// For every field in the generated script, an untag statement is emitted for each of these
        /// tags before the source's own tags are applied, so the source tags are what remain after
        /// reload.
        /// </summary>
        static readonly string[] autotags =
        {
            "$hidden", "$numeric", "$integer", "$text", "$ascii", "$date", "$timestamp"
        };

        /// <summary>
        /// Iterator over the field descriptions by index; because it is deferred,
        /// GetFieldDescriptions runs only when enumeration starts, and the count is read on each
        /// loop test.
        /// </summary>
        static IEnumerable<IFieldDescription> GetFields(Doc doc)
        {
            var fields = doc.GetFieldDescriptions();
            for (var i = 0; i < fields.Count; ++i)
            {
                yield return fields[i];
            }
        }
        /// <summary>
        /// Same deferred index walk for variable descriptions; UpdateLayoutFile joins its output by
        /// Name against the cached variable properties.
        /// </summary>
        static IEnumerable<IVariableDescription> GetVariables(Doc doc)
        {
            var vars = doc.GetVariableDescriptions();
            for (var i = 0; i < vars.Count; ++i)
            {
                yield return vars[i];
            }
        }
        /// <summary>
        /// Yields table names for indexes 0 to count-1; the table count is read once, before the
        /// first name is returned.
        /// </summary>
        static IEnumerable<string> GetSrcTables(Doc doc)
        {
            for (int tl = doc.GetTableCount(), t = 0; t < tl; ++t)
            {
                yield return doc.GetTableName(t);
            }
        }
        /// <summary>
        /// Yields the child object definitions listed in the sheet's properties, in stored order.
        /// </summary>
        static IEnumerable<IFrameParentDef> GetChildObjects(Sheet sht)
        {
            var cos = sht.GetProperties().ChildObjects;
            for (var i = 0; i < cos.Count; ++i)
            {
                yield return cos[i];
            }
        }
        /// <summary>
        /// Creates an object of the same kind on dstSheet and copies the source's properties onto
        /// it, returning the new object. Codes with a case that throws raise ArgumentException.
        /// Codes with no case, and chart codes whose object is not a Graph, return null without
        /// creating anything. Each case reads properties through an as-cast, so the object code and
        /// the runtime type must agree.
        /// </summary>
        static SheetObject CreateSheetObjectCopy(SheetObject srcSheetObject, Sheet dstSheet)
        {
            short sheetObjectType = srcSheetObject.GetObjectType();

            SheetObject dstSheetObject = null;

            switch (sheetObjectType)
            {
                case 1: // ixroRaObjectListBox
                    var dstListBox = dstSheet.CreateListBox();
                    dstListBox.SetProperties((srcSheetObject as ListBox).GetProperties());
                    dstSheetObject = dstListBox;
                    break;
                case 2: // ixroRaObjectMultiBox
                    var dstMultiBox = dstSheet.CreateMultiBox();
                    dstMultiBox.SetProperties((srcSheetObject as MultiBox).GetProperties());
                    dstSheetObject = dstMultiBox;
                    break;
                case 3: // ixroRaObjectStats
                    var dstStatisticsBox = dstSheet.CreateStatisticsBox();
                    dstStatisticsBox.SetProperties((srcSheetObject as StatisticsBox).GetProperties());
                    dstSheetObject = dstStatisticsBox;
                    break;
                case 4: // ixroRaObjectTablebox
                    var dstTableBox = dstSheet.CreateTableBox();
                    dstTableBox.SetProperties((srcSheetObject as TableBox).GetProperties());
                    dstSheetObject = dstTableBox;
                    break;
                case 5: // ixroRaObjectButton
                    var dstButton = dstSheet.CreateButton();
                    dstButton.SetProperties((srcSheetObject as Button).GetProperties());
                    dstSheetObject = dstButton;
                    break;
                case 6: // ixroRaObjectTextObject
                    var dstTextObject = dstSheet.CreateTextObject();
                    dstTextObject.SetProperties((srcSheetObject as TextObject).GetProperties());
                    dstSheetObject = dstTextObject;
                    break;
                case 7: // ixroRaObjectCurrentSelection
                    var dstCurSel = dstSheet.CreateCurrentSelectionBox();
                    dstCurSel.SetProperties((srcSheetObject as CurrentSelection).GetProperties());
                    dstSheetObject = dstCurSel;
                    break;
                case 8: // ixroRaObjectInputBox
                    var dstInputBox = dstSheet.CreateInputBox();
                    dstInputBox.SetProperties((srcSheetObject as InputBox).GetProperties());
                    dstSheetObject = dstInputBox;
                    break;
                case 9: // ixroRaObjectLineArrow
                    var dstLineArrow = dstSheet.CreateLineArrowObject();
                    dstLineArrow.SetProperties((srcSheetObject as LineArrow).GetProperties());
                    dstSheetObject = dstLineArrow;
                    break;
                case 10: // ixroRaObjectPivotTable
                    var dstPivTable = dstSheet.CreatePivotTable();
                    dstPivTable.SetProperties((srcSheetObject as PivotTableBox).GetProperties());
                    dstSheetObject = dstPivTable;
                    break;
                case 11: // ixroRaObjectStraightTable
                    var dstStraTable = dstSheet.CreateStraightTable();
                    dstStraTable.SetProperties((srcSheetObject as StraightTableBox).GetProperties());
                    dstSheetObject = dstStraTable;
                    break;
                case 17: // ixroRaObjectExtension
                    var dstCustomObj = dstSheet.CreateCustomObject();
                    dstCustomObj.SetProperties((srcSheetObject as CustomObject).GetProperties());
                    dstSheetObject = dstCustomObj;
                    break;
                case 18: // ixroRaObjectBookmark
                    var dstBookmarkObj = dstSheet.CreateBookmarkObject();
                    dstBookmarkObj.SetProperties((srcSheetObject as BookmarkObject).GetProperties());
                    dstSheetObject = dstBookmarkObj;
                    break;
                case 24: // ixroRaObjectIcon
                    // These codes have no copy path; the exception is not caught in
                    // CreateLayoutFile, so one such object ends the whole layout build, after the
                    // outer finally deletes the temporary template copy.
                    throw new ArgumentException($"Invalid Object Type: {sheetObjectType}");
                case 25: //ixroRaObjectSequence
                    throw new ArgumentException($"Invalid Object Type: {sheetObjectType}");
                case 26: // ixroRaObjectNetWork
                    throw new ArgumentException($"Invalid Object Type: {sheetObjectType}");
                case 29: // ixroRaObjectSocial
                    throw new ArgumentException($"Invalid Object Type: {sheetObjectType}");
                case 30: // ixroRaObjectBingMaps
                    throw new ArgumentException($"Invalid Object Type: {sheetObjectType}");
                case 31: // ixroRaObjectSearch
                    var dstSearchObj = dstSheet.CreateSearchObject();
                    dstSearchObj.SetProperties((srcSheetObject as SearchObject).GetProperties());
                    dstSheetObject = dstSearchObj;
                    break;
                case 32: // ixroRaObjectRichText
                    throw new ArgumentException($"Invalid Object Type: {sheetObjectType}");
                case 33: // ixroRaObjectVariableImage
                    throw new ArgumentException($"Invalid Object Type: {sheetObjectType}");
                // All three slider codes share one slider type, so they are copied the same way.
                case 19: // ixroRaObjectSlider
                case 34: // ixroRaObjectSlider2
                case 35: // ixroRaObjectSlider3
                    var dstSliderVar = dstSheet.CreateSlider();
                    dstSliderVar.SetProperties((srcSheetObject as Slider).GetProperties());
                    dstSheetObject = dstSliderVar;
                    break;
                case 36: // ixroRaObjectContainer
                    var dstContainer = dstSheet.CreateContainer();
                    dstContainer.SetProperties((srcSheetObject as Container).GetProperties());
                    dstSheetObject = dstContainer;
                    break;
                case 0: // ixroRaObjectChart
                case 12: // ixroRaObjectMapChart
                case 13: // ixroRaObjectGrid3DBarChart
                case 14: // ixroRaObject3DBarChart
                case 15: // ixroRaObjectScatterChart3D
                case 16: // ixroRaObjectPieChart3D
                case 20: // ixroRaObjectLineChart
                case 21: // ixroRaObjectRadarChart                            
                case 22: // ixroRaObjectGaugeChart
                case 23: // ixroRaObjectBulletChart                            
                case 27: // ixroRaObjectOrgChart
                case 28: // ixroRaObjectTreemap
                case 37: // ixroRaObjectKPI
                    // Every chart-family code is copied through the Graph type; a source of
                    // another type yields null and leaves the destination sheet unchanged.
                    if (!(srcSheetObject is Graph))
                    {
                        return null;
                    }
                    // A bar chart is always created first as the carrier; the copied properties
                    // then set the real chart kind. The id is captured before SetProperties so the
                    // same object can be fetched again by id for code 0.
                    var dstChart = dstSheet.CreateBarChart();
                    var uid = dstChart.GetObjectId();
                    dstChart.SetProperties((srcSheetObject as Graph).GetProperties());
                    if (sheetObjectType == 0) // we only need to do something in ExtendedChart type since the one we instantiated by default is a HorizontalBarV2 that we don't need
                    {
                        dstChart = dstSheet.SheetObjects(uid) as Graph;
                        dstChart.SetProperties((srcSheetObject as Graph).GetProperties());
                    }
                    dstSheetObject = dstChart;
                    break;
            }
            return dstSheetObject;
        }

        /// <summary>
        /// Order matters here: the template copy must be reloaded with the generated script before
        /// field properties are copied, holding sheets must exist before objects are spread over
        /// them, and the saved copy must be reopened before helper sheets are removed. Both
        /// temporary files are deleted in finally blocks even if a step throws.
        /// </summary>
        public void CreateLayoutFile(string _FileName, Document IxroRaDocument)
        {
            // The application object is used to open the temporary documents and to create empty
            // reports.
            var GarvovexCacheDocument = IxroRaDocument.GetApplication();
            IxroRaDocument.ClearAll(true, null);
            // GetRandomFileName gives a name with its own extension, which ChangeExtension
            // replaces, so the path is a random name in the temp folder with the template's
            // extension.
            var emptytemp = System.IO.Path.ChangeExtension(System.IO.Path.GetTempPath() + System.IO.Path.GetRandomFileName(), "qvw");
            try
            {
                var asmLoc = System.Reflection.Assembly.GetExecutingAssembly();
                // The embedded resource is resolved relative to the namespace of ICacheDoc; the
                // inner using closes the written file before OpenDocEx opens it.
                using (var blank = asmLoc.GetManifestResourceStream(typeof(ICacheDoc), "empty.qvw"))
                {
                    using (var dest = File.OpenWrite(emptytemp))
                    {
                        blank.CopyTo(dest);
                    }
                }
                // docLoc is the document every later step writes into, even though its properties
                // are named as sources below.
                var docLoc = GarvovexCacheDocument.OpenDocEx(emptytemp, 0, false, null, null, null, false, false);
                var autotaggedTables = new string[] { };
                // Produces one entry per field and source table, with the field name wrapped in
                // double quotes and inner quotes doubled (a"b becomes "a""b"), and each tag in
                // single quotes with inner single quotes doubled. The sample value is 'text' for
                // numeric fields and 0 for the rest. A field with null source tables produces no
                // entry.
                var createTableFieldsStmt = IxroRaDocument.GetFieldInfos()
                .SelectMany((fi) =>
                {
                    string[] scrTables = fi.SrcTables;
                    var _tags = fi.Tags;
                    // A hidden field whose name does not start with $ and that has no source
                    // tables is placed under the empty table name, so it still appears in the
                    // script as an unnamed inline load.
                    if (_tags.Contains("$hidden") && !fi.Name.StartsWith("$"))
                    {
                        scrTables = ((scrTables == null) || (scrTables.Length == 0)) ? new string[] { "" } : scrTables;
                    }

                    return (scrTables ?? new string[] { }).Select((t) => new { Table = t, Field = "\"" + (fi.Name.Replace("\"", "\"\""))
                            + "\"", Value = (fi.IsNumeric ? "'text'" : "0"), Tags = _tags.Select(tg => "'" + tg.Replace("'", "''") + "'").ToArray() });

                })
                .GroupBy((c) => c.Table)
                .ToArray();

                // Appends one block per table group to a single StringBuilder: an optional table
                // label, an inline load with one header row and one value row, then untag and tag
                // statements for each field in the group.
                var createTableWithFields = createTableFieldsStmt
                .Aggregate(new StringBuilder(), (sb, g) =>
                {
                    // An empty group key means no label, so the load gets no table name.
                    sb.Append(string.IsNullOrEmpty(g.Key) ? "" : "\"" + g.Key.Replace("\"", "\"\"") + "\":\n");
                    sb.AppendLine("Load * Inline [");
                    // GroupBy never yields an empty group, so the first entry exists and starts
                    // both rows. For fields A and B, numeric and not numeric, the rows are "A",
                    // "B" and 'text', 0.
                    var add = g.Take(1).FirstOrDefault();
                    g.Select(n => n.Field).Skip(1).Aggregate(sb.Append(add.Field), (isb, f) => isb.Append(", ").Append(f));
                    sb.AppendLine();
                    g.Select(n => n.Value).Skip(1).Aggregate(sb.Append(add.Value), (isb, v) => isb.Append(", ").Append(v));
                    sb.AppendLine("\n];");

                    // Untags come before tags, so a tag in both autotags and the source's list
                    // ends up set, because the later tag statement wins.
                    g.SelectMany((n) => autotags.Select(tg => new { n.Field, tg })).Aggregate(sb, (isb, tgi) => isb.AppendFormat("untag field {0} with '{1}';\n", tgi.Field, tgi.tg));
                    sb.AppendLine();
                    g.SelectMany((n) => n.Tags.Select(tg => new { n.Field, tg })).Aggregate(sb, (isb, tgi) => isb.AppendFormat("tag field {0} with {1};\n", tgi.Field, tgi.tg));
                    return sb.AppendLine("\n");

                });

                var unusedTables = autotaggedTables.Except(createTableFieldsStmt.Select(twf => twf.Key)).Aggregate(createTableWithFields, (sb, lt) => sb.AppendFormat("\n\n{0}:\nLoad * Inline [];", lt));

                var script = unusedTables.ToString().Trim();

                // The script is placed in the template copy's properties and reloaded, so docLoc
                // gets the source's field names, grouped in the same tables, with their tags.
                var docprops = docLoc.GetProperties();
                docprops.Script = script;
                docLoc.SetProperties(docprops);
                docLoc.ReloadEx(2, 1);

                // Field properties go from the source document into docLoc by name; a source field
                // with no match in docLoc is skipped.
                var dstFields = IxroRaDocument.GetFieldDescriptions();
                for (int i = dstFields.Count, f = 0; f < i; ++f)
                {
                    string fieldName = dstFields[f].Name;
                    var dstProps = IxroRaDocument.GetField(fieldName).GetProperties(); // we need to get the props to avoid the below call to fail
                    var srcOrEmptyField = docLoc.GetField(fieldName);
                    if (srcOrEmptyField != null)
                    {
                        srcOrEmptyField.SetProperties(dstProps);
                    }
                }
                // Each group is recreated in docLoc under the source group's name, then given all
                // of its properties.
                var groups = ((object[])IxroRaDocument.GetGroups()).OfType<Group>();
                foreach (var dstG in groups)
                {
                    var dstProps = dstG.GetProperties();
                    var newGrp = docLoc.CreateGroup(dstProps.Name);
                    newGrp.SetProperties(dstProps);
                }
                // Every variable in the template copy is removed first, so the copy ends up
                // holding only the source's variables.
                var srcVars = docLoc.GetVariableDescriptions();
                for (int i = srcVars.Count, v = 0; v < i; ++v)
                {
                    docLoc.RemoveVariable(srcVars[v].Name);
                }

                var dstVars = IxroRaDocument.GetVariableDescriptions();
                for (int i = dstVars.Count, v = 0; v < i; ++v)
                {
                    string varName = dstVars[v].Name;

                    var dstVar = IxroRaDocument.GetVariable(varName);
                    var srcVar = docLoc.GetVariable(varName);
                    // A variable missing in docLoc is created and fetched again, so SetProperties
                    // always has a target.
                    if (srcVar == null)
                    {
                        docLoc.CreateVariable(varName);
                        srcVar = docLoc.GetVariable(varName);
                    }
                    srcVar.SetProperties(dstVar.GetProperties());
                }

                // supportSheetsToDst keeps, per source sheet id, the first sheet and properties
                // seen; supportSheetsToContainers maps a container's object id to the source
                // container and its placeholder in docLoc.
                var supportSheetsToDst = new Dictionary<string, Tuple<Sheet, ISheetProperties>>();
                var supportSheetsToContainers = new Dictionary<string, Tuple<Container, Container>>();

                var sheetObjects = IxroRaDocument.GetSheetObjectInfos().ToArray();

                // The number of holding sheets is the object count divided by 100, rounded up; if
                // that gives 1 (1 to 100 objects) it is the count divided by 10, rounded up. 250
                // objects give 3, 45 give 5, 100 give 10, and 0 give 0, in which case the object
                // loop never runs.
                var PARALLEL_SHEETS = sheetObjects.Length / 100 + (sheetObjects.Length % 100 == 0 ? 0 : 1);

                if (PARALLEL_SHEETS == 1)
                {
                    PARALLEL_SHEETS = sheetObjects.Length / 10 + (sheetObjects.Length % 10 == 0 ? 0 : 1);
                }

                // Errors from ActiveSheet are swallowed; if no active sheet is obtained, a new one
                // is created instead.
                Sheet srcSheet = null;
                try
                {
                    srcSheet = docLoc.ActiveSheet();
                }
                catch { }

                srcSheet = srcSheet ?? docLoc.CreateSheet();

                // The sheet gets a fresh id so it can be removed by that id after the saved copy
                // is reopened.
                var activeSheetId = "Document\\SH" + Guid.NewGuid();


                var activeProps = srcSheet.GetProperties();
                activeProps.SheetId = activeSheetId;
                srcSheet.SetProperties(activeProps);


                // Each holding sheet gets its own generated id, kept with it so it can be removed
                // by id later.
                var parallelSheets = new Tuple<string, Sheet>[PARALLEL_SHEETS];

                for (int p = 0; p < PARALLEL_SHEETS; ++p)
                {
                    var extSheet = docLoc.CreateSheet();

                    var sheetId = "Document\\SH" + Guid.NewGuid();
                    var sheetProp = extSheet.GetProperties();
                    sheetProp.SheetId = sheetId;
                    extSheet.SetProperties(sheetProp);

                    parallelSheets[p] = Tuple.Create(sheetId, extSheet);
                }

                srcSheet.Activate();

                var si = 0;
                foreach (var sheet_child in sheetObjects)
                {
                    // Objects are spread over the holding sheets in turn: with 3 sheets, objects 0
                    // to 4 go to sheets 0, 1, 2, 0, 1.
                    var srcSheetDest = parallelSheets[si % parallelSheets.Length].Item2;
                    si++;

                    var clonedSheet = sheet_child.SheetInfo.Sheet;
                    var sheetProps = clonedSheet.GetProperties();
                    var sheetId = sheetProps.SheetId;

                    // Each source sheet is recorded once, with the properties read on its first
                    // object.
                    if (!supportSheetsToDst.ContainsKey(sheetId))
                    {
                        supportSheetsToDst.Add(sheetId, Tuple.Create(clonedSheet, sheetProps));
                    }

                    var obj = sheet_child.SheetObject;
                    var type = obj.GetObjectType();
                    // Any non-container object is copied at once and the returned copy is not
                    // kept.
                    if (type != 36)
                    {
                        CreateSheetObjectCopy(obj, srcSheetDest);
                        continue;
                    }
                    //object nesting from now;
                    var dstContainer = srcSheetDest.CreateContainer();
                    var reqp = dstContainer.GetProperties();
                    var id = obj.GetObjectId();
                    reqp.Frame.ObjectId = id;
                    dstContainer.SetProperties(reqp);
                    supportSheetsToContainers[id] = new Tuple<Container, Container>(obj as Container, dstContainer);
                }
                // The source container's properties are applied to each placeholder in a second
                // pass.
                foreach (var kvp in supportSheetsToContainers)
                {
                    var dstProps = kvp.Value.Item1.GetProperties();
                    kvp.Value.Item2.SetProperties(dstProps);
                }
                // Each recorded source sheet takes the next holding sheet, or a new sheet once the
                // queue is empty, and gets the source sheet's properties. Sheets left in the queue
                // are removed after reopening. Results are then sorted by source position, and
                // positions and activation are applied one at a time in that order.
                var supportSheetsToFinalSheet = new Queue<Tuple<string, Sheet>>(parallelSheets);
                Garvovex.Linq.LinqExtensions.ForEach(supportSheetsToDst.Select(kv => new { id = kv.Key, sheet = kv.Value.Item1, sheetProps = kv.Value.Item2, position = kv.Value.Item1.GetPosition(), existingSheet = supportSheetsToFinalSheet.Count == 0 ? docLoc.CreateSheet() : supportSheetsToFinalSheet.Dequeue().Item2 }).AsParallel().Select(shInfo =>
                {
                    shInfo.existingSheet.SetProperties(shInfo.sheetProps);
                    return new { id = shInfo.id, position = shInfo.position, isActive = shInfo.sheet.IsActive(), newSheet = shInfo.existingSheet };
                }).OrderBy(newSheetInfo => newSheetInfo.position).AsSequential(), (newSheetInfo) =>
                {
                    // A negative position is not applied, so that sheet keeps its place.
                    if (newSheetInfo.position >= 0)
                    {
                        newSheetInfo.newSheet.SetPosition(newSheetInfo.position);
                    }
                    if (newSheetInfo.isActive)
                    {
                        // The sheet is activated by the id carried in the copied source
                        // properties.
                        docLoc.ActivateSheetById(newSheetInfo.id);
                    }
                });

                // Document-level properties are copied after the sheets have been built.
                docLoc.SetProperties(IxroRaDocument.GetProperties());
                var srcReports = IxroRaDocument.GetDocReports();
                // Each report is recreated as an empty report with one page that keeps only the
                // source report's Id and Name.
                for (int i = srcReports.Count, r = 0; r < i; ++r)
                {
                    var emptyRpt = GarvovexCacheDocument.CreateEmptyReport();
                    emptyRpt.Pages.Add();
                    var dstRpt = srcReports[r];
                    emptyRpt.Id = dstRpt.Id;
                    emptyRpt.Name = dstRpt.Name;
                    docLoc.AddDocReport(emptyRpt);
                }

                // A second random temporary path receives the saved copy; it is deleted in the
                // inner finally.
                var destTemp = System.IO.Path.ChangeExtension(System.IO.Path.GetTempPath() + System.IO.Path.GetRandomFileName(), "qvw");

                try
                {
                    docLoc.SaveAs(destTemp, 0);
                    docLoc.SetModified(false);
                    docLoc.CloseDoc();
                    // After saving, the copy is closed and opened again from the saved file; later
                    // removals and bookmark creation act on the reopened document.
                    docLoc = GarvovexCacheDocument.OpenDocEx(destTemp, 0, false, null, null, null, false, false);
                    // Only holding sheets never turned into copies remain in the queue; these and
                    // the renamed template sheet are removed by their generated ids.
                    foreach (var st in supportSheetsToFinalSheet)
                    {
                        docLoc.RemoveSheetById(st.Item1);
                    }
                    docLoc.RemoveSheetById(activeSheetId);

                    // NP checks the bookmark count (docLoc.CountDocBookmarks()) and if different to the original, it says the bookmarks need updating.
                    // We recreate each bookmark of the original document in the layout document.
                    var srcBookmarks = ((object[])IxroRaDocument.GetDocBookmarkNames()).Select(bk => bk.ToString()).ToArray();
                    foreach (var n in srcBookmarks)
                    {
                        docLoc.CreateDocBookmark(false, n, null /*no selfield name*/, 0, false, false /*no other user*/, false, false, null /*no filter name*/, false /*not a doc variable*/);
                    }

                    // The layout of the pruned copy is written to the target file, and the copy is
                    // then marked unmodified and closed.
                    docLoc.ExportLayoutFile(_FileName, null, null);
                    docLoc.SetModified(false);
                    docLoc.CloseDoc();
                }
                finally
                {
                    System.IO.File.Delete(destTemp);
                }

            }
            finally
            {
                System.IO.File.Delete(emptytemp);
            }

        }

        /// <summary>
        /// Changes cache in place and returns nothing. Fields and variables are matched by name
        /// with inner joins, so entries found on only one side are left alone. Sheet objects are
        /// walked by internal number until the lookup returns null. Table info and evaluated
        /// captions are added only where the cache does not have them yet.
        /// </summary>
        public void UpdateLayoutFile(DocLayout cache, Document IxroRaDocument)
        {
            var fields =
            from f in GetFields(IxroRaDocument)
            select new { FieldDescription = f, Name = f.Name }
            into fd
            join fp in cache.AllProperties.FieldProperties on fd.Name equals fp.Name
            select new { fd.FieldDescription, Properties = fp };

            foreach (var fp in fields)
            {
                // Copies the system flag from the live field onto every cached field property with
                // the same name.
                fp.Properties.IsSystem = fp.FieldDescription.IsSystem;
            }

            // New: update variable attributes
            var vars =
            from v in GetVariables(IxroRaDocument)
            select new { VariableDescription = v, Name = v.Name }
            into vr
            join vp in cache.AllProperties.VariableProperties on vr.Name equals vp.Name
            select new { FieldDescription = vr.VariableDescription, Properties = vp };

            foreach (var vp in vars)
            {
                // Copies the config and reserved flags from the live variable onto every cached
                // variable property with the same name.
                vp.Properties.IsConfig = vp.FieldDescription.IsConfig;
                vp.Properties.IsReserved = vp.FieldDescription.IsReserved;
            }

            // Created before the object loop so evaluated captions always have a place to be
            // stored.
            if (cache.JaldaRexReserved == null)
            {
                cache.JaldaRexReserved = new DocLayoutJaldaRexReserved();
            }

            // New: update object dbgettableinfo and object caption values type via Evaluate
            var doclayoutObjectsProperties = cache.AllProperties.DocInternals.ObjectPool.AllSheetObjectProperties;
            for (var soi = 0; ; soi++)
            {
                var qvSheetObject = IxroRaDocument.GetSheetObjectByInternalCtlNo(soi);

                if (qvSheetObject == null) break; // if previous GetSheetObjectByInternalCtlNo call returns null it means the list of objects has ended

                // The id is converted with DeNormalizeID before comparing with cached frame ids;
                // the first cached object with an equal id is used.
                var objid = qvSheetObject.GetObjectId().DeNormalizeID();

                var docLayoutSheetObj = doclayoutObjectsProperties.FirstOrDefault(gp => gp.GetFrame().ObjectId.Equals(objid));

                if (docLayoutSheetObj != null)
                {
                    // Only table boxes, straight tables and charts ask the object whether it is a
                    // table; every other kind is stored as not a table.
                    switch (qvSheetObject.GetEntityType())
                    {
                        case IxroRaEntityType.etTableBox:
                        case IxroRaEntityType.etStraightTableBox:
                        case IxroRaEntityType.etChart:
                            docLayoutSheetObj.DbIsTable = qvSheetObject.DbIsTable();
                            break;
                        default:
                            docLayoutSheetObj.DbIsTable = false;
                            break;
                    }

                    // Table info is fetched only for table objects that have none cached yet. Any
                    // exception from DbGetTableInfo is swallowed and leaves it null, so the object
                    // is tried again on the next update.
                    if (docLayoutSheetObj.DbIsTable && docLayoutSheetObj.DbGetTableInfo == null)
                    {
                        IReturn1 dbGetTableInfo = null;
                        try
                        {
                            dbGetTableInfo = qvSheetObject.DbGetTableInfo();
                        }
                        catch
                        {

                        }

                        if (dbGetTableInfo != null)
                        {
                            // Column names keep only string elements, and one column attribute is
                            // built for each index from 0 to Count-1, keeping only its Type.
                            var columnAttrs = dbGetTableInfo.ColumnAttrs;
                            docLayoutSheetObj.DbGetTableInfo = new DocLayoutSheetObjectPropertiesDbGetTableInfo { ColumnNames = ((object[])dbGetTableInfo.ColumnNames).OfType<string>().ToArray(),
                                ColumnAttrs = Enumerable.Range(0, columnAttrs.Count).Select((int v) => new DocLayoutSheetObjectPropertiesDbGetTableInfoColumnAttr { Type = columnAttrs[v].Type }).ToArray() };
                        }
                    }
                }

                // Captions are read even for objects with no cached match; only pivot tables,
                // straight tables and Graph charts give one, so every other kind keeps the empty
                // caption and is never evaluated.
                var sheetObjectType = qvSheetObject.GetObjectType();
                string caption = "";
                switch (sheetObjectType)
                {
                    case 10: // ixroRaObjectPivotTable
                        PivotTableBox ptb = qvSheetObject as PivotTableBox;
                        caption = ptb.GetProperties().GraphLayout.WindowTitle.v;
                        break;
                    case 11: // ixroRaObjectStraightTable
                        StraightTableBox stb = qvSheetObject as StraightTableBox;
                        caption = stb.GetProperties().GraphLayout.WindowTitle.v;
                        break;
                    case 0: // ixroRaObjectChart
                    case 12: // ixroRaObjectMapChart
                    case 13: // ixroRaObjectGrid3DBarChart
                    case 14: // ixroRaObject3DBarChart
                    case 15: // ixroRaObjectScatterChart3D
                    case 16: // ixroRaObjectPieChart3D
                    case 20: // ixroRaObjectLineChart
                    case 21: // ixroRaObjectRadarChart                            
                    case 22: // ixroRaObjectGaugeChart
                    case 23: // ixroRaObjectBulletChart                            
                    case 27: // ixroRaObjectOrgChart
                    case 28: // ixroRaObjectTreemap
                    case 37: // ixroRaObjectKPI
                        if (qvSheetObject is Graph)
                            caption = (qvSheetObject as Graph).GetProperties().GraphLayout.WindowTitle.v;
                        break;
                    case 17: // ixroRaObjectExtension
                        break;
                    default:
                        break;
                }

                // Only captions starting with "=" are evaluated, and only once per distinct
                // expression text. A result equal to the expression is not stored, so that caption
                // is evaluated again on the next update. "=Sum(X)" returning "42" is appended as
                // that pair.
                if (caption.StartsWith("="))
                {
                    if (cache.JaldaRexReserved.EvaluatedExpressions == null || !cache.JaldaRexReserved.EvaluatedExpressions.Any(v => v.Expression.Equals(caption)))
                    {
                        var result = IxroRaDocument.Evaluate(caption);
                        if (!caption.Equals(result))
                        {
                            var newValue = new DocLayoutJaldaRexReservedEvaluatedExpression[] { new DocLayoutJaldaRexReservedEvaluatedExpression { Expression = caption, Result = result } };
                            // A new array is built each time, keeping earlier entries first and
                            // appending the new pair last.
                            cache.JaldaRexReserved.EvaluatedExpressions = cache.JaldaRexReserved.EvaluatedExpressions != null ? cache.JaldaRexReserved.EvaluatedExpressions.Concat(newValue).ToArray() : newValue;
                        }
                    }
                }
            }
        }
    }
}
