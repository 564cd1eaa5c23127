/*
 * Extension methods that read field values, chart data, column metadata and rendered images from
 * an engine app and its sheet objects, and turn engine cells into filter and field value types.
 * Most chart paths start by finding the object's single active hypercube pager, which skips pagers
 * under layout or undo exclusion paths, then read or clone the hypercube definition at that
 * pager's path. Column IDs and entities are both built dimensions first, then measures, then put
 * in a table's column order, so their positions and IDs match. Data extraction may create a
 * temporary straight-mode session object and destroys it after paging. Exports write into a
 * caller-supplied temp file, either through a workbook or by downloading a server-side export with
 * retries.
 */
using Engine.Navigator.SolriRex;
using Garvovex.Cells.Wrapper;
using Garvovex.Engine;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Engine.Messages.UnifiedCache;
using SelneTro.Client;
using SelneTro.Client.Visualizations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ValueType = Garvovex.Reporting.Engine.Messages.UnifiedCache.ValueType;

namespace Engine.Navigator.SelneTro.SDK.Extensions
{
    public static partial class SdkExtensionMethods
    {
        /// <summary>
        /// Shared logger; only the image export writes to it, logging render start and end at debug
        /// level and failures before rethrowing.
        /// </summary>
        static NPLog _log = NPLogManager.GetLogger(typeof(SdkExtensionMethods));

        /// <summary>
        /// Reads a field's values in pages of at most 200 rows, or fewer when maxRows is smaller.
        /// Selected values are used when any exist; otherwise the optional (possible) values are
        /// read, unless forceUseOnlySelected keeps it on the selected set even when that set is
        /// empty.
        /// </summary>
        public static async Task<IEnumerable<NxDataPage>> GetPossibleFieldValuesAsync(this IApp app, string fieldName, int maxRows = 0, bool forceUseOnlySelected = false)
        {
            // Field names can arrive with a leading backslash prefix, which is stripped before the
            // lookup.
            fieldName = fieldName.RemovePrefix("\\");
            var field = await app.GetAppFieldAsync(fieldName);
            var useSelections = true;
            var size = await field.GetSelectedSizeAsync();

            // With nothing selected, the size and the later page reads both switch to the optional
            // values, so the paging loop and the fetch call always agree on which set is read.
            if (size.cy == 0 && !forceUseOnlySelected)
            {
                size = await field.GetOptionalSizeAsync();
                useSelections = false;
            }
            var fieldValues = new List<NxDataPage>();
            // A zero row count gives a zero page size, and the guard below then skips fetching and
            // returns an empty list.
            var pageSize = Math.Min(200, size.cy);
            if (maxRows > 0 && maxRows < pageSize) pageSize = maxRows;

            if (pageSize > 0)
            {
                var pages = new List<NxPage>()
                {
                    new NxPage(){Top= 0, Height = pageSize}
                };
                // Loop count is rows / pageSize + 1, one extra pass for the remainder: 450 rows
                // with 200-row pages gives 3 passes at Top 0, 200 and 400.
                for (int pageNumber = 0; pageNumber < size.cy / pageSize + 1; pageNumber++)
                {
                    var fieldValuesPage = (useSelections) ? await field.GetSelectedAsync(pages) : await field.GetOptionalAsync(pages);
                    fieldValues.AddRange(fieldValuesPage);
                    pages.First().Top += pageSize;

                    // With maxRows 250 and 200-row pages, the first pass reads rows 0 to 199, then
                    // Top 200 plus 200 passes 250, so Height shrinks to 50; the second pass reads
                    // 50 rows and Top 400 exceeds 250, so the loop stops.
                    if (maxRows > 0)
                    {
                        if (pages.First().Top > maxRows)
                        {
                            break;
                        }
                        else if (pages.First().Top + pageSize > maxRows)
                        {
                            pages.First().Height = maxRows - pages.First().Top;
                        }
                    }
                }
            }

            return fieldValues;
        }

        /// <summary>
        /// Fetches one page of a field's values at a caller-chosen offset instead of looping,
        /// picking selected or optional values by the same rule as the async version.
        /// </summary>
        public static IEnumerable<NxDataPage> GetPossibleFieldValuesByPage(this IApp app, string fieldName, int pageNumber, int pageSize, int maxRows = 0, bool forceUseOnlySelected = false)
        {
            fieldName = fieldName.RemovePrefix("\\");
            // Field lookup is synchronous here, unlike the async reader, so callers on synchronous
            // paths do not block on a task.
            var field = app.GetAppField(fieldName, false, 20);
            var useSelections = true;
            var size = field.GetSelectedSize();

            if (size.cy == 0 && !forceUseOnlySelected)
            {
                size = field.GetOptionalSize();
                useSelections = false;
            }
            var pageToDo = pageSize;
            var fieldValues = new List<NxDataPage>();
            if (pageToDo > 0)
            {
                // Top is the page number times the page size, so page 2 of 50-row pages starts at
                // row 100; pageNumber is zero-based.
                var pages = new List<NxPage>()
                {
                    new NxPage(){Top = pageSize * pageNumber, Height = pageToDo}
                };
                var fieldValuesPage = (useSelections) ? field.GetSelected(pages) : field.GetOptional(pages);
                fieldValues.AddRange(fieldValuesPage);
            }

            return fieldValues;
        }

        /// <summary>
        /// Returns the row count the readers above would page through: the selected count, or the
        /// optional count when nothing is selected and selection is not forced.
        /// </summary>
        public static int GetFieldSize(this IApp app, string fieldName, bool forceUseOnlySelected = false)
        {
            var field = app.GetAppField(fieldName.RemovePrefix("\\"), false, 20);
            var optionalSize = field.GetOptionalSize().cy;
            var selectedSize = field.GetSelectedSize().cy;

            return (field.GetSelectedSize().cy == 0 && !forceUseOnlySelected) ? field.GetOptionalSize().cy : field.GetSelectedSize().cy;
        }

        /// <summary>
        /// Returns only the first value of a field, from the selected set if it has entries, else
        /// from the optional set, as a single one-row page.
        /// </summary>
        public static IEnumerable<NxDataPage> GetFieldValue(this IApp app, string fieldName)
        {
            var field = app.GetAppField(fieldName, false, 20);
            var useSelections = true;
            var size = field.GetSelectedSize();

            if (size.cy == 0)
            {
                size = field.GetOptionalSize();
                useSelections = false;
            }

            var fieldValues = new List<NxDataPage>();
            var pages = new List<NxPage>()
                {
                    new NxPage(){Top= 0, Height = 1}
                };
            var fieldValuesPage = (useSelections) ? field.GetSelected(pages) : field.GetOptional(pages);
            fieldValues.AddRange(fieldValuesPage);
            // An empty first row means the field yielded no value, which is reported as
            // NotSupportedException rather than an empty result.
            if (!fieldValues.First().Matrix.First().Any())
                throw new NotSupportedException();

            return fieldValues;
        }

        /// <summary>
        /// Clears every selection in the app, selects filterText in the field, then reads the
        /// values that remain selected, so the app's selection state is changed as a side effect.
        /// </summary>
        public static List<FieldMetadataValue> GetFiltredValues(this IApp app, string fieldName, string filterText)
        {
            var values = new List<FieldMetadataValue>();
            app.ClearAll();

            var field = app.GetField(fieldName);
            field.Select(filterText);

            // forceUseOnlySelected is true so the result is limited to what the filter selected,
            // and .Result blocks this thread until the async read finishes.
            var dataPages = app.GetPossibleFieldValuesAsync(fieldName, 0, true).Result;
            dataPages.ForEachCell(cell => values.Add(new FieldMetadataValue()
            {
                DisplayValue = cell.Text,
                NumericValue = cell.IsNumeric() ? cell.Num : (double?)null
            }));

            return values;
        }

        /// <summary>
        /// Accepts either a bare object ID or a backslash path and keeps only the text after the
        /// last backslash, so "O\abc\xyz" looks up "xyz".
        /// </summary>
        public static GenericObject ExtGetGenericObject(this IApp app, string objectId)
        {
            if (objectId.Contains("\\"))
                objectId = objectId.Substring(objectId.LastIndexOf("\\") + 1);

            return app.GetGenericObject(objectId);
        }

        /// <summary>
        /// Same last-backslash trimming as the object lookup, applied to variable names.
        /// </summary>
        public static GenericVariable ExtGetVariableByName(this IApp app, string name)
        {
            if (name.Contains("\\"))
                name = name.Substring(name.LastIndexOf("\\") + 1);

            return app.GetVariableByName(name);
        }


        /// <summary>
        /// Unified access to GenericObject.Properties. If the object is a MasterObject
        /// its Properties member actually returns a wrapper around Properties.ExtendsObject.Properties.
        /// This wrapper makes defensive copies of the underlying struct which can result in size overruns
        /// when retrieving data.
        /// This extension method therefore ensures reference-type semantics.
        /// </summary>
        /// <param name="obj">An object whose properties may or may not be inherited from a master object.</param>
        /// <returns>Inheritance-aware properties of the supplied GenericObject.</returns>
        public static GenericObjectProperties GetActiveProperties(this IGenericObject obj)
        {
            var props = obj.Properties;

            return (props.ExtendsObject != null) ? props.ExtendsObject.Properties : props;
        }

        /// <summary>
        /// Returns a clone of the hypercube definition, or null when the object has zero or several
        /// active pagers.
        /// </summary>
        public static HyperCubeDef GetHyperCubeDef(this IGenericObject sheetObject)
        {
            // Indicate failure if we don't find exactly one HyperCubeDef
            var hypercubePagers = sheetObject.GetActiveHyperCubePagers().Take(2).ToArray();
            var hypercubePager = hypercubePagers.Length == 1 ? hypercubePagers[0] : null;

            if (hypercubePager == null)
                return null;

            var propertyStructure = sheetObject.GetActiveProperties();
            var hypercubeDef = propertyStructure.CloneSubstructureAs<HyperCubeDef>(hypercubePager.Path);

            return hypercubeDef;
        }

        /// <summary>
        /// Unlike GetHyperCubeDef, this takes the first active pager even when there are several,
        /// and gives null when there is none.
        /// </summary>
        public static HyperCubePager GetHyperCubePager(this IGenericObject sheetObject)
        {
            return sheetObject.GetActiveHyperCubePagers().FirstOrDefault();
        }

        /// <summary>
        /// Extracts each requested column as its own list of pages, keyed by column ID; IDs must be
        /// distinct, because Dictionary.Add throws on a repeated key.
        /// </summary>
        public static Dictionary<string, IEnumerable<NxDataPage>> ExtractDataFromCharts(this IGenericObject sheetObject, IEnumerable<string> columnIDs, int maxRows = 0, int rowsToSkipFromTop = 0, bool checkLimitedDimension = false)
        {
            if (!sheetObject.CalanvaLixData())
                throw new NotSupportedException(string.Format("Export data of {0} is not supported yet.", sheetObject.Info.Type));

            var returnValue = new Dictionary<String, IEnumerable<NxDataPage>>();
            // The position of each requested ID in this list, which follows the table's column
            // order, becomes the left column of a one-column-wide extraction.
            var columnsIDs = GetColumnIDs(sheetObject).ToList();
            foreach (var c in columnIDs)
            {
                var left = columnsIDs.FindIndex(c.Equals);
                // When asked, the others label is written into the object's properties before the
                // column is read, so the label appears in the extracted data.
                if (checkLimitedDimension)  SetLimitedDimensionDefaultLabel(sheetObject, c);
                returnValue.Add(c, sheetObject.ExtractDataFromCharts(left, 1, maxRows, rowsToSkipFromTop));
            }

            return returnValue;
        }

        /// <summary>
        /// For a dimension that groups small values under an "others" row, copies its othersLabel
        /// into OtherLabel on the object's stored properties.
        /// </summary>
        public static void SetLimitedDimensionDefaultLabel(IGenericObject sheetObject, string columnId)
        {
            var hDef = sheetObject.GetHyperCubeDef();
            var hDims = hDef.Dimensions;
            // Only column IDs that map to a dimension ID are handled; a null result leaves the
            // object untouched.
            var dimensionIDToMatch = columnId.ColumnIDToDimensionID();

            if (dimensionIDToMatch != null)
            {
                // A dimension matches by master library ID or by its first field definition, and
                // its index in the cube's dimension list picks the element changed below.
                var dimIndex =  hDims.ToList().FindIndex(dimension => dimension.LibraryId == dimensionIDToMatch || (dimension.Def != null && dimension.Def.FieldDefs.Any() && dimension.Def.FieldDefs.First() == dimensionIDToMatch));
                if (dimIndex >= 0)
                {

                    var otherMode = hDims.ElementAt(dimIndex).OtherTotalSpec.OtherMode;
                    if (otherMode != OtherMode.OTHER_OFF) // not others modes
                    {
                        // The label is read from the dimension's definition as a loose property
                        // named othersLabel, not from a typed member.
                        var otherLabel = hDims.ElementAt(dimIndex).Def.Get<string>("othersLabel");
                        try
                        {
                            // get the properties
                            var props = sheetObject.GetProperties();
                            // Writes target the master object's properties when the object extends
                            // one, matching how GetActiveProperties reads them.
                            var activeProps = (props.ExtendsObject != null) ? props.ExtendsObject.Properties : props;

                            // get embedded hypercube definition
                            var cubePath = sheetObject.GetActiveHyperCubePagers().First().Path;
                            // The hypercube definition is edited as a clone and then written back
                            // at the same path with SetProperty, and the whole property set is
                            // applied afterwards; without the SetProperty call the clone's change
                            // would be lost.
                            var tdef = activeProps.CloneSubstructureAs<HyperCubeDef>(cubePath);
                                                                                // get the embedding property structure
                            var tDims = tdef.Dimensions;
                            tDims.ElementAt(dimIndex).OtherLabel = otherLabel;
                            SetProperty(activeProps, cubePath, tdef);

                            // apply the properties
                            sheetObject.SetProperties(props);
                        }
                        catch (Exception ex)
                        {
                            // Any failure is rethrown as a plain Exception that keeps only the
                            // inner message, so the original exception type and stack trace are
                            // not preserved.
                            throw new Exception("ERROR in setting limited dimension default label: " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads chart data from the object's single active hypercube, either as fixed-height pages
        /// over all rows or as one page of maxRows rows, starting rowsToSkipFromTop rows down.
        /// </summary>
        public static IEnumerable<NxDataPage> ExtractDataFromCharts(this IGenericObject sheetObject, int left = 0, int width = 0, int maxRows = 0, int rowsToSkipFromTop = 0)
        {
            if (!sheetObject.CalanvaLixData())
                throw new NotSupportedException(string.Format("Export data of {0} is not supported yet.", sheetObject.Info.Type));

            // When the cube is not in straight mode a straight-mode session copy is created and
            // paged instead; when it is already straight, null comes back and the object itself is
            // paged.
            var genericObject = sheetObject.GetDataSourceObject();
            var iObjectWithPager = genericObject ?? sheetObject;
            var pager = iObjectWithPager.GetHyperCubePager();

            var rows = pager.NumberOfRows;
            // Width 0 means all columns of the hypercube.
            if (width == 0)
                width = pager.NumberOfColumns;

            // Page height keeps each page near 10000 cells: 4 columns gives 2500 rows per page,
            // and 6000 rows then needs 6000 / 2500 + 1 = 3 pages.
            var height = width == 0 ? 0 : 10000 / width;
            var dataPagesNum = height == 0 ? 0 : rows / height + 1;
            // A positive maxRows replaces the paging with one page of exactly maxRows rows.
            if (maxRows > 0)
            {
                height = maxRows;
                dataPagesNum = 1;
            }

            var table = sheetObject as ITable;

            // can be null
            if (table != null)
            {
                var columnOrder = table.ColumnOrder;
                if (columnOrder != null)
                {
                    var order = columnOrder.ToArray();
                    // For tables, the logical column index is mapped through ColumnOrder to the
                    // hypercube column that is shown at that position.
                    left = order[left];
                }
            }

            var pages = new List<NxPage>()
            {
                new NxPage{ Width = width, Height = height, Left = left, Top = rowsToSkipFromTop}
            };

            var returnValue = new List<NxDataPage>();
            for (var i = 0; i < dataPagesNum; i++)
            {
                var data = pager.GetData(pages);
                if (data.Any())
                {
                    // Only the first page of each response is kept, since a single page is
                    // requested per call.
                    returnValue.Add(data.First());
                }

                pages.First().Top += height;
            }

            // The temporary session object from GetDataSourceObject is destroyed once its data has
            // been read, so it does not stay in the session.
            if (genericObject != null)
                // ReSharper disable once PossibleNullReferenceException
                ((GenericObject)iObjectWithPager).Session.App.DestroyGenericSessionObject(iObjectWithPager.Id);

            return returnValue;
        }

        /// <summary>
        /// Builds a straight-mode session copy of an object's only hypercube; the caller owns the
        /// returned object and must destroy it. It returns null when the object is not a
        /// GenericObject or its cube is already straight.
        /// </summary>
        private static GenericObject GetDataSourceObject(this IGenericObject originalObject)
        {
            var typedOriginalObject = originalObject as GenericObject;

            if (typedOriginalObject == null)
                return null;

            var pagers = typedOriginalObject.GetActiveHyperCubePagers().ToArray();
            if (pagers.Length != 1)
                throw new ArgumentException("Argument object must contain a single hypercube, but found " + pagers.Length, nameof(originalObject));
            // rip out all but the pertinent pager and heavyweight junk
            // use a clone here we operate on below; we cannot modify the object's properties directly
            var directProps = typedOriginalObject.GetActiveProperties().CloneAs<GenericObjectProperties>();
            var pagerPath = pagers.First().Path;
            var cubeDef = directProps.CloneSubstructureAs<HyperCubeDef>(pagerPath);

            // An already straight cube needs no copy, which tells the caller to read the original
            // object.
            if (cubeDef.Mode == NxHypercubeMode.DATA_MODE_STRAIGHT)
                return null;

            cubeDef.Mode = NxHypercubeMode.DATA_MODE_STRAIGHT;
            // InitialDataFetch is cleared so creating the copy does not also fetch a first data
            // page.
            cubeDef.InitialDataFetch = null;

            // magically convert master measures into ordinary ones.
            if (directProps is MasterObjectProperties)
                directProps.Info.Type = typedOriginalObject.Properties.Info.Type;
            SetProperty(directProps, pagerPath, cubeDef);

            return typedOriginalObject.Session.App.CreateGenericSessionObject(directProps);
        }

        /// <summary>
        /// Sets a value at a slash-separated property path: "a/b/c" sets c on the structure reached
        /// through a then b, and "/qHyperCubeDef" sets qHyperCubeDef directly on props.
        /// </summary>
        private static void SetProperty(AbstractStructure props, string propPath, AbstractStructure value)
        {
            var path = propPath.Split('/');
            // Empty segments from leading or doubled slashes are dropped, and the reversed order
            // puts the final property name first.
            var cleanedpath = path.Where(element => !string.IsNullOrEmpty(element)).ToArray().AsEnumerable().Reverse();
            var propertyName = cleanedpath.First();
            var parentProperty = props;
            var parentPropertyNames = cleanedpath.Skip(1);
            // Skip(1) left the parent names in reverse, so reversing again walks them from the
            // root down.
            foreach (var propertyParentName in parentPropertyNames.Reverse())
            {
                parentProperty = parentProperty.Get<AbstractStructure>(propertyParentName);
            }

            parentProperty.Set(propertyName, value);
        }

        /// <summary>
        /// Returns the row count of the first active pager; the object needs at least one active
        /// pager.
        /// </summary>
        public static int GetChartMaxColumnSize(this IGenericObject sheetObject)
        {
            var pager = sheetObject.GetHyperCubePager();

            return pager.NumberOfRows;
        }

        /// <summary>
        /// Builds column IDs for an object's hypercube, dimensions before measures, in table column
        /// order for tables; an object without a single active hypercube gives an empty list.
        /// </summary>
        public static List<string> GetColumnIDs(this IGenericObject sheetObject, bool onlyFilterable = false)
        {
            var fieldIDs = new List<string>();
            var hCubeDef = sheetObject.GetHyperCubeDef();
            if (hCubeDef != null)
            {
                var dimensionIDs = hCubeDef.Dimensions.Select(dimension => CreateDimensionId(sheetObject.Id, dimension));
                var measureIDs = hCubeDef.Measures.Select(measure => CreateMeasureId(sheetObject.Id, measure));
                fieldIDs.AddRange(dimensionIDs);
                fieldIDs.AddRange(measureIDs);

                var table = sheetObject as ITable;
                if (table != null)
                {
                    fieldIDs = Reorder(fieldIDs, table.Properties.HyperCubeDef.ColumnOrder).ToList();
                }

                // Filtering drops IDs whose text contains a measure chunk, plain or master, and
                // then removes duplicates.
                if (onlyFilterable)
                {
                    var filterableFieldIDs = new List<string>();
                    foreach (var item in fieldIDs)
                    {
                        if (!item.Contains(Constants.MeasureChunk) && !item.Contains(Constants.MeasureMasterItemChunk))
                            filterableFieldIDs.Add(item);
                    }
                    fieldIDs = filterableFieldIDs.Distinct().ToList();
                }
            }

            return fieldIDs;
        }

        /// <summary>
        /// Dimension IDs have the form O\objectId\chunk\key, where key is the master library ID, or
        /// for a plain dimension its field definitions joined by commas, so fields A and B give
        /// "A,B".
        /// </summary>
        private static string CreateDimensionId(string sheetObjectId, INxDimension dimension)
        {
            if (dimension.LibraryId != null)
            {
                return string.Format(@"{0}\{1}\{2}\{3}", 'O', sheetObjectId, Constants.DimensionMasterItemChunk, dimension.LibraryId);
            }
            else
            {
                return string.Format(@"{0}\{1}\{2}\{3}", 'O', sheetObjectId, Constants.FieldChunk, dimension.Def.FieldDefs.Aggregate((a, b) => a + "," + b));
            }
        }

        /// <summary>
        /// Measure IDs follow the dimension ID format, using the master library ID or the measure's
        /// expression as the last part.
        /// </summary>
        private static string CreateMeasureId(string sheetObjectId, INxMeasure measure)
        {
            if (measure.LibraryId != null)
            {
                return string.Format(@"{0}\{1}\{2}\{3}", 'O', sheetObjectId, Constants.MeasureMasterItemChunk, measure.LibraryId);
            }
            else
            {
                return string.Format(@"{0}\{1}\{2}\{3}", 'O', sheetObjectId, Constants.MeasureChunk, measure.Def.Def);
            }
        }

        /// <summary>
        /// Rearranges items by an index list, so set [x, y, z] with order [2, 0, 1] gives [z, x,
        /// y]; a null order returns the set as given, and an order IsValidOrder rejects returns it
        /// unchanged as an array.
        /// </summary>
        public static IEnumerable<T> Reorder<T>(IEnumerable<T> set, IEnumerable<int> order)
        {
            if (order == null)
                return set;

            var setArray = set.ToArray();
            var orderArray = order.ToArray();

            if (!IsValidOrder(setArray.Length, orderArray))
                return setArray;

            return orderArray.Select(t => setArray[t]).ToList();
        }

        /// <summary>
        /// Builds one entity and value type per hypercube column, in the same order as GetColumnIDs
        /// and with the same IDs, because both share the ID builders and reordering.
        /// </summary>
        public static IEnumerable<Tuple<Entity, ValueType>> ToEntities(this IGenericObject sheetObject, SenseApp app, bool onlyFilterable = false)
        {
            var fields = new List<Tuple<Entity, ValueType>>();
            var hCubeDef = sheetObject.GetHyperCubeDef();
            if (hCubeDef != null)
            {
                var dimensionEntities = hCubeDef.Dimensions.Select(dimension => CreateDimensionEntity(sheetObject.Id, app, dimension));
                var measureEntities = hCubeDef.Measures.Select(measure => CreateMeasureEntity(sheetObject.Id, app, measure));

                fields.AddRange(dimensionEntities);
                fields.AddRange(measureEntities);

                var table = sheetObject as ITable;
                if (table != null)
                {
                    fields = Reorder(fields, table.Properties.HyperCubeDef.ColumnOrder).ToList();
                }

                if (onlyFilterable)
                {
                    var filterableFields = new List<Tuple<Entity, ValueType>>();
                    foreach (var item in fields)
                    {
                        // Same measure filter as GetColumnIDs, but without removing duplicates.
                        if (!item.Item1.Id.Contains(Constants.MeasureChunk) && !item.Item1.Id.Contains(Constants.MeasureMasterItemChunk))
                            filterableFields.Add(item);
                    }
                    fields = filterableFields;
                }
            }

            return fields;
        }

        /// <summary>
        /// Describes a dimension as an entity plus its value type. Master dimensions take their
        /// type from the master item's tags and their label from its title, or the first field
        /// label when there is no title; plain dimensions take their type from the first field's
        /// description.
        /// </summary>
        private static Tuple<Entity, ValueType> CreateDimensionEntity(string sheetObjectId, SenseApp app, INxDimension dimension)
        {
            Entity entity;
            ValueType valueType;

            if (dimension.LibraryId != null)
            {
                var dim = app.App.GetDimension(dimension.LibraryId);
                valueType = GetValueTypeForUnifiedCache(dim.Properties.MetaDef.Tags);

                var fieldLabel = dim.Properties.MetaDef.Title ?? dim.Properties.Dim.FieldLabels.First();

                entity = new Entity()
                {
                    Name = fieldLabel,
                    Label = fieldLabel
                };
            }
            else
            {
                try
                {
                    var fieldDescription = app.App.GetFieldDescription(dimension.Def.FieldDefs.First());
                    valueType = fieldDescription.GetFieldValueType();
                }
                catch
                {
                    //this can happen when in QS dimension is exported as a dynamic field, AND the app does not have that field anymore (since it works with a snapshot...)
                    valueType = ValueType.Text;
                }
                finally
                {
                    var fieldLabel = dimension.Def.FieldLabels.First();
                    entity = new Entity()
                    {
                        Name = dimension.Def.FieldDefs.Aggregate((a, b) => a + "," + b),
                        Label = string.IsNullOrEmpty(fieldLabel) ? null : fieldLabel
                    };
                }
            }

            entity.Id = CreateDimensionId(sheetObjectId, dimension);

            return new Tuple<Entity, ValueType>(entity, valueType);
        }

        /// <summary>
        /// Describes a measure as an entity plus its value type, passing isMeasure so that untagged
        /// measures count as numeric rather than text.
        /// </summary>
        private static Tuple<Entity, ValueType> CreateMeasureEntity(string sheetObjectId, SenseApp app, INxMeasure measure)
        {
            Entity entity;
            ValueType valueType;

            if (measure.LibraryId != null)
            {
                var meas = app.App.GetMeasure(measure.LibraryId);
                valueType = GetValueTypeForUnifiedCache(meas.Properties.MetaDef.Tags, true);

                // Master measures are named by library ID and labelled from the master item; plain
                // measures are named by their expression.
                entity = new Entity()
                {
                    Name = measure.LibraryId,
                    Label = meas.Properties.Measure.Label
                };
            }
            else
            {
                valueType = GetValueTypeForUnifiedCache(measure.Def.Tags, true);

                entity = new Entity()
                {
                    Name = measure.Def.Def,
                    Label = measure.Def.Label
                };
            }

            entity.Id = CreateMeasureId(sheetObjectId, measure);

            return new Tuple<Entity, ValueType>(entity, valueType);
        }

        /// <summary>
        /// Lazily yields entities with their column position and value type attached; ToEntities
        /// runs only when the result is first enumerated, and the returned entities are the same
        /// objects that are modified.
        /// </summary>
        public static IEnumerable<Entity> ToEntitiesWithColumnSettings(this IGenericObject sheetObject, SenseApp app, bool onlyFilterable = false)
        {
            var fields = sheetObject.ToEntities(app, false).ToArray();
            for (var j = 0; j < fields.Length; j++)
            {
                var entity = fields[j].Item1;
                entity.ColumnSettings = new ColumnSettings
                {
                    Index = j,
                    ValueType = fields[j].Item2
                };
                yield return fields[j].Item1;
            }
        }

        /// <summary>
        /// Same as the column-settings variant but fills LevelFieldSettings, with the index again
        /// being the position in column order.
        /// </summary>
        public static IEnumerable<Entity> ToEntitiesWithLevelFieldSettings(this IGenericObject sheetObject, SenseApp app, bool onlyFilterable = false)
        {
            var fields = sheetObject.ToEntities(app, false).ToArray();
            for (var j = 0; j < fields.Length; j++)
            {
                var entity = fields[j].Item1;
                entity.LevelFieldSettings = new LevelFieldSettings
                {
                    Index = j,
                    ValueType = fields[j].Item2
                };
                yield return fields[j].Item1;
            }
        }

        /// <summary>
        /// Chooses a value type from tags: a date or timestamp tag wins over a numeric one, so tags
        /// {numeric, date} give DateTime; with neither tag, measures are Numeric and other columns
        /// Text.
        /// </summary>
        public static ValueType GetValueTypeForUnifiedCache(this IEnumerable<string> tags, bool isMeasure = false)
        {
            if (tags.Any(tag => Constants.Tags.Date.Equals(tag) || Constants.Tags.Timestamp.Equals(tag)))
                return ValueType.DateTime;

            if (tags.Any(tag => Constants.Tags.Numeric.Equals(tag)))
            {
                // Unified cache doesn't support integers.
                return ValueType.Numeric;
            }

            return isMeasure ? ValueType.Numeric : ValueType.Text;
        }

        /// <summary>
        /// Field-description version of the same rule, with the numeric check taken from IsNumeric
        /// instead of a tag.
        /// </summary>
        public static ValueType GetFieldValueType(this FieldDescription fieldDescription)
        {
            return fieldDescription.HasTimestampOrDateTag() ? ValueType.DateTime : (fieldDescription.IsNumeric ? ValueType.Numeric : ValueType.Text);
        }

        /// <summary>
        /// Reads only the first row and gives one entry per cell of that row, numeric or string by
        /// that row's values alone.
        /// </summary>
        public static List<ColumnType> GetColumnTypes(this IGenericObject sheetObject)
        {
            var data = sheetObject.ExtractDataFromCharts(0, 0, 1);

            var result = new List<ColumnType>();
            data.ForEachCell(cell => result.Add(cell.IsNumeric() ? ColumnType.Numeric : ColumnType.String));

            return result;
        }

        /// <summary>
        /// Writes the requested columns into the first worksheet of the existing workbook at
        /// tempFile, one column per ID in the given order, then saves it back to the same path.
        /// </summary>
        public static string ExportToBiffUsingAspose(this IGenericObject sheetObject, IEnumerable<string> columnIDs, string tempFile, bool exportZeroRows, out int rowCount)
        {
            var styleRight = new Aspose.Cells.Style { HorizontalAlignment = Aspose.Cells.TextAlignmentType.Right };
            var workbook = new Workbook(tempFile);
            var sheet = workbook.Worksheets[0];

            // columnIDs is enumerated here and again below, so it must give the same IDs in the
            // same order each time.
            var columns = sheetObject.ExtractDataFromCharts(columnIDs);
            rowCount = 0;
            int col = 0;
            foreach (var columnID in columnIDs)
            {
                int row = 0;

                var columnData = columns[columnID];
                columnData.ForEachCell(nXcell =>
                {
                    var cell = sheet.Cells[row, col];
                    if (nXcell.IsNumeric())
                    {
                        cell.PutValue(nXcell.Num);
                        cell.SetStyle(styleRight);
                    }
                    else
                    {
                        cell.PutValue(nXcell.Text);
                    }
                    row++;
                });
                col++;
                // rowCount ends as the number of cells written for the last column.
                rowCount = row;
            }
            workbook.Save(tempFile);
            return tempFile;
        }

        /// <summary>
        /// Asks the engine for an OOXML export of the object's possible data, then downloads the
        /// file into tempFile through the repository service, retrying while the file is not yet
        /// available.
        /// </summary>
        public static void ExportToBiffUsingQRS(this IGenericObject sheetObject, string engineHost, SelneTroConnectionString connectionString, Dictionary<string, object> propertyValues, string tempFile)
        {
            // Attempts grow with data size: 3000 rows gives 20 + 3000 / 500 = 26 attempts.
            var retries = 20;
            if (sheetObject.CalanvaLixData())
                retries += sheetObject.CellRowCount() / 500;

            string fileName;
            if (!sheetObject.CalanvaLixData() || sheetObject.CellRowCount() > 0)
            {
                fileName = sheetObject.ExportDataEx(NxExportFileType.EXPORT_OOXML, null, null, NxExportState.EXPORT_POSSIBLE);
            }
            else
            {
                // With an empty supported cube no export is requested, and an empty file is
                // created at tempFile instead.
                File.Create(tempFile).Dispose();
                return; // if data is not available, don't try to download from the file server...
            }

            for (int i = 0; i < retries; i++)
            {
                try
                {
                    // Every attempt waits 500 ms first and a failed one waits another 500 ms, so
                    // the export has time to appear; only the last failure is thrown.
                    Thread.Sleep(500);
                    QRSApi.DownloadTempContent(engineHost, connectionString, tempFile, fileName);
                    break;
                }
                catch (Exception ex)
                {
                    if (i == retries - 1)
                        throw new Exception("ERROR DOWNLOADING FILE FROM QRS in ExportToBiffUsingQRS :" + ex.Message);
                    else
                        Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Renders an object to PNG through the mashup server and returns the bytes as a stream,
        /// sizing the image from the requested box, the object's size on its sheet, dpi and zoom.
        /// </summary>
        public static Stream ExportToImage(this IGenericObject sheetObject, SenseApp app, Dictionary<string, object> propertyValues, int width, int height, int dpi, double zoom, KeepAspectRatioStrategy keepAspectRatioStrategy, FallbackStrategy fallbackStrategy)
        {
            if (dpi < 1)
                throw new NotSupportedException($"The Dpi parameter has an unsupported value of {dpi}.");

            if (zoom <= 0)
                throw new NotSupportedException($"The Zoom parameter has an unsupported value of {zoom}.");

            // A side can only be kept fixed if the caller gave it a positive size; masking with
            // the requested strategy keeps just those sides.
            KeepAspectRatioStrategy vRatioStrategy = 0;

            if (width > 0)
                vRatioStrategy |= KeepAspectRatioStrategy.Width;

            if (height > 0)
                vRatioStrategy |= KeepAspectRatioStrategy.Height;

            var vratio = vRatioStrategy & keepAspectRatioStrategy;
            switch (vratio & (KeepAspectRatioStrategy.Height | KeepAspectRatioStrategy.Width))
            {
                case KeepAspectRatioStrategy.None:
                case KeepAspectRatioStrategy.Height:
                case KeepAspectRatioStrategy.Width:
                case KeepAspectRatioStrategy.Height | KeepAspectRatioStrategy.Width:
                    break;
                default:
                    throw new NotSupportedException($"The KeepAspectRatioStrategy parameter has an unsupported value of {keepAspectRatioStrategy}.");
            }

            if (fallbackStrategy != FallbackStrategy.ReturnDefaultRenderError && fallbackStrategy != FallbackStrategy.ReturnActualSizeRender)
                throw new NotSupportedException($"The FallbackStrategy parameter has an unsupported value of {fallbackStrategy}.");

            // The object's own size is used when no side is kept and a side is missing, or when
            // the fallback asks for the default render.
            var returnDefaultRendering = ((vratio == KeepAspectRatioStrategy.None && (width == 0 || height == 0)) || fallbackStrategy == FallbackStrategy.ReturnDefaultRenderError);

            // Sizes are scaled from 96 dpi, so 192 dpi doubles the sheet-based width and height.
            var scaleFactor = (float)(dpi / 96.0d);
            var widthAndHeight = sheetObject.GetWidthAndHeight(app.GetSheets());
            var actualWidth = (int)(widthAndHeight[0] * scaleFactor);
            var actualHeight = (int)(widthAndHeight[1] * scaleFactor);

            // With no requested size at all, the object's scaled size is used as is.
            if (returnDefaultRendering || (width == 0 && height == 0))
            {
                width = actualWidth;
                height = actualHeight;
            }
            else
            {
                if (width == 0)
                    width = actualWidth;

                if (height == 0)
                    height = actualHeight;

                // When both sides may be kept, the side that keeps the image inside the requested
                // box wins: 1000 x 500 asked of a 400 x 300 object gives heightForWidth 750, which
                // exceeds 500, so height is kept and width becomes 666.
                var ratio = (float)actualWidth / actualHeight;
                var heightForWidth = (int)(width / ratio);
                var widthForHeight = (int)(height * ratio);

                if (vratio == (KeepAspectRatioStrategy.Height | KeepAspectRatioStrategy.Width))
                {
                    if (heightForWidth > height)
                        vratio = KeepAspectRatioStrategy.Height;
                    else
                        vratio = KeepAspectRatioStrategy.Width;
                }

                switch (vratio)
                {
                    case KeepAspectRatioStrategy.Width:
                        height = heightForWidth;
                        break;
                    case KeepAspectRatioStrategy.Height:
                        width = widthForHeight;
                        break;
                    default:
                        break;
                }
            }

            // Object types other than the known ones are rendered with the generic "object" type.
            var info = sheetObject.Properties.Info;
            var objectType = info.Type.ToLowerInvariant();

            // the default is 'object' for chart, table, filterbox or other object types
            if (!_knownTypes.Contains(objectType, StringComparer.InvariantCultureIgnoreCase))
                objectType = "object";

            try
            {
                _log.Debug($"Starting RENDERING... object type : {objectType} -- object id : {info.Id} --  App Id : {app.GetAppId()} ");
                int actualWidthRendered, actualHeightRendered;
                // Zoom scales only the pixel size sent to the renderer, not the aspect calculation
                // above.
                byte[] imageData = app.MashupServer.Render(
                    app.GetAppId(),
                    app.SessionToken,
                    objectType,
                    info.Id,
                    (int)(width * zoom),
                    (int)(height * zoom),
                    dpi,
                    Garvovex.Printing.ImageType.Png /* Not used, but required...*/,
                    app.RenderRequestOverallTimeoutMSec,
                    out actualWidthRendered,
                    out actualHeightRendered);

                _log.Debug($"COMPLETED RENDERING!  object type : {objectType} -- object id : {info.Id} -- App Id : {app.GetAppId()}");
                return new MemoryStream(imageData);
            }
            catch (Garvovex.Reporting.Engine.Messages.Exceptions.CefSharpException ex)
            {
                _log.Debug(ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                throw;
            }
        }

        public static Stream ExportToPdf(this IGenericObject sheetObject, string sessionToken, SelneTroConnectionString connectionString, Dictionary<string, object> propertyValues)
        {
            throw new NotImplementedException("Export to PDF Not implemented yet.");
        }

        /// <summary>
        /// A pager is active unless any segment of its path is qLayoutExclude or qUndoExclude,
        /// which drops hypercubes kept only for layout or undo.
        /// </summary>
        public static IEnumerable<HyperCubePager> GetActiveHyperCubePagers(this IGenericObject genericObject)
        {
            return genericObject.GetAllHyperCubePagers().Where(
                pager =>
                {
                    var pathElements = pager.Path.Split('/');
                    return pathElements.All(element =>
                        element != "qLayoutExclude"
                        && element != "qUndoExclude");
                });
        }

        /// <summary>
        /// Object types passed to the renderer by name; the check is case-insensitive.
        /// </summary>
        static string[] _knownTypes = new[] { "sheet", "snapshot" };

        /// <summary>
        /// True only when the object has exactly one active hypercube and its mode is straight or
        /// pivot stack; the data and row count readers refuse other objects.
        /// </summary>
        public static bool CalanvaLixData(this IGenericObject sheetObject)
        {
            var pagers = sheetObject.GetActiveHyperCubePagers().ToArray();
            return pagers.Length == 1 && sheetObject.CubeIsOfSupportedMode(pagers[0].Path);
        }

        private static bool CubeIsOfSupportedMode(this IGenericObject sheetObject, string cubePath)
        {
            // no GetCloneSubstructureAs to avoid sending up an entire hypercube just to see its mode
            var cubeMode = sheetObject.GetActiveProperties().CloneSubstructureAs<HyperCubeDef>(cubePath).Mode;
            NxHypercubeMode[] supported = { NxHypercubeMode.DATA_MODE_STRAIGHT, NxHypercubeMode.DATA_MODE_PIVOT_STACK };
            return supported.Contains(cubeMode);
        }

        /// <summary>
        /// True only when the object has at least one dimension and every dimension is filterable;
        /// objects without a single active hypercube give false.
        /// </summary>
        public static bool HasFilterableColumns(this IGenericObject sheetObject, IApp app)
        {
            var hDef = sheetObject.GetHyperCubeDef();

            if (hDef == null)
                return false;

            var dims = hDef.Dimensions.ToArray();

            return dims.Length > 0 && dims.All(dim => IsFilterableColumn(app, dim));
        }

        /// <summary>
        /// A dimension is filterable when it resolves to exactly one field definition that is not
        /// an expression starting with "=".
        /// </summary>
        private static bool IsFilterableColumn(IApp app, INxDimension dim)
        {
            string[] fieldDefs = GetColumnFieldDefs(app, dim).ToArray();
            return fieldDefs.Length == 1 && !IsComputedDimension(fieldDefs.First());
        }

        private static bool IsComputedDimension(string fieldDef)
        {
            return fieldDef.StartsWith("=");
        }

        /// <summary>
        /// Master dimensions are resolved through the app to read their field definitions; plain
        /// ones use their own.
        /// </summary>
        private static IEnumerable<string> GetColumnFieldDefs(IApp app, INxDimension dim)
        {
            if (!string.IsNullOrEmpty(dim.LibraryId))
            {
                var masterDimension = app.GetDimension(dim.LibraryId);
                return masterDimension.Properties.Dim.FieldDefs;
            }
            return dim.Def.FieldDefs;
        }

        /// <summary>
        /// Row count of the first active hypercube, after checking that its data can be read.
        /// </summary>
        public static int CellRowCount(this IGenericObject sheetObject)
        {
            if (!sheetObject.CalanvaLixData())
                throw new NotSupportedException(string.Format("CellRowCount data of {0} is not supported yet.", sheetObject.Info.Type));

            var pager = sheetObject.GetActiveHyperCubePagers().First();


            var size = pager.NumberOfRows;

            return size;
        }

        /// <summary>
        /// Finds the first sheet with a cell named after the object's ID and returns that sheet and
        /// cell, or null for both when none holds it.
        /// </summary>
        public static ISheet GetSheetAndCell(this IGenericObject sheetObject, IEnumerable<ISheet> sheets, out SheetCell containingCell)
        {
            foreach (var sheet in sheets)
            {
                foreach (var cell in sheet.Properties.Cells.Where(cell => cell.Name == sheetObject.Id))
                {
                    containingCell = cell;
                    return sheet;
                }
            }
            containingCell = null;
            return null;
        }

        /// <summary>
        /// Estimates the object's pixel size from its grid span: with a 1920 x 1080 screen, 24
        /// columns and 12 rows, a 6 x 4 cell gives 80 * 6 = 480 by 90 * 4 = 360. The object must
        /// sit on one of the given sheets.
        /// </summary>
        public static int[] GetWidthAndHeight(this IGenericObject sheetObject, IEnumerable<ISheet> sheets, int screenWidth = 1920, int screenHeight = 1080)
        {
            SheetCell cell;
            var sheet = sheetObject.GetSheetAndCell(sheets, out cell);

            return new[]
            {
                (screenWidth / sheet.Properties.Columns) * cell.Colspan,
                (screenHeight / sheet.Properties.Rows) * cell.Rowspan
            };
        }

        /// <summary>
        /// Reads a single row and counts the object as empty when there is no page, no row or no
        /// cell in that row.
        /// </summary>
        public static bool IsEmpty(this IGenericObject sheetObject)
        {
            var gridModel = sheetObject.ExtractDataFromCharts(0, 0, 1);
            return !gridModel.Any() || !gridModel.First().Matrix.Any() || !gridModel.First().Matrix.First().Any();
        }

        /// <summary>
        /// Counts rows assuming every page but the last has as many rows as the first: pages of
        /// 2500, 2500 and 1000 rows give 2500 * 2 + 1000 = 6000.
        /// </summary>
        public static int CellRowCount(this IEnumerable<NxDataPage> data)
        {
            if (data == null || data.Count() == 0) return 0;

            var result = data.First().Matrix.Count() * (data.Count() - 1);
            result += data.Last().Matrix.Count();
            return result == -1 ? 0 : result;
        }

        /// <summary>
        /// Visits cells page by page, row by row, then left to right, the order the writers above
        /// rely on.
        /// </summary>
        public static void ForEachCell(this IEnumerable<NxDataPage> data, Action<NxCell> action)
        {
            foreach (var page in data)
            {
                foreach (var row in page.Matrix)
                {
                    foreach (var cell in row)
                    {
                        action(cell);
                    }
                }
            }
        }

        /// <summary>
        /// Null cells give null; cells whose number is NaN become text filters with null text
        /// turned into "", and others become numeric filters.
        /// </summary>
        public static FilterFieldValue ToFilterFieldValue(this NxCell cell)
        {
            return cell.IsNull ? null : double.IsNaN(cell.Num) ? new FilterFieldValue(cell.Text ?? "", FilterFieldValueType.Text) : new FilterFieldValue(cell.Num);
        }

        public static FilterFieldValue ToFilterFieldValue(this FieldValue fval)
        {
            return fval.IsNumeric ? new FilterFieldValue(fval.Number) : new FilterFieldValue(fval.Text, FilterFieldValueType.Text);
        }

        /// <summary>
        /// Numeric values keep both their text and number; text values keep only the text.
        /// </summary>
        public static IxroRaFieldValue ToIxroRaFieldValue(this FieldValue fval)
        {
            return fval.IsNumeric ? new IxroRaFieldValue(fval.Text, fval.Number) : new IxroRaFieldValue(fval.Text);
        }

        /// <summary>
        /// Numeric cells keep their text as the description, or the number in invariant culture, so
        /// 3.5 gives "3.5"; NaN cells become text values and null cells give null.
        /// </summary>
        public static DescriptiveFilterFieldValue ToDescriptiveFilterFieldValue(this NxCell cell)
            => !cell.IsNull ? !double.IsNaN(cell.Num) ? new DescriptiveFilterFieldValue(cell.Num, cell.Text ?? cell.Num.ToString(CultureInfo.InvariantCulture))
                : new DescriptiveFilterFieldValue(cell.Text ?? "")
            : null;

        /// <summary>
        /// Numeric filter values are unboxed as double; any other type is stored as the text of its
        /// value.
        /// </summary>
        public static FieldValue ToFieldValue(this FilterFieldValue ffvalue)
        {
            return ffvalue.Type == FilterFieldValueType.Numeric ? new FieldValue { IsNumeric = true, Number = (double)ffvalue.Value } : new FieldValue { IsNumeric = false, Text = ffvalue.Value.ToString() };
        }

        public static bool HasTimestampOrDateTag(this FieldDescription appField)
        {
            return appField.Tags.Any(tag => Constants.Tags.Date.Equals(tag) || Constants.Tags.Timestamp.Equals(tag));
        }

        /// <summary>
        /// A variable counts as system when it is a config or reserved variable.
        /// </summary>
        public static bool IsSystem(this VariableObjectViewListContainer variable)
        {
            Lazy<bool> _isSystem =
                new Lazy<bool>(() =>
                    variable.IsConfig || variable.IsReserved,
                    LazyThreadSafetyMode.ExecutionAndPublication);
            return _isSystem.Value;
        }
    }
}
