/*
 * Returns one page of a chart object's table, up to 128 rows, as row-major filter values together
 * with the list of field ids. Resolve fetches the page for each column, builds column-major arrays
 * through the Get methods, then turns them into rows through the ResizedAndRotate methods. The Get
 * methods call HandleLimitedDimension, which records in _totalIndexesToRemove the rows that hold a
 * dimension's other label. The rotate methods then drop those rows from each column they process,
 * so the Get calls must come first. When the request names optional columns, those come back apart
 * from the rest as descriptive values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine.Navigator.SelneTro.SDK.Extensions;
using Garvovex.Engine;
using Garvovex.Linq;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    class SheetObjectDatasetNodeRequestResolver : SheetObjectRequestResolver<DatasetNodeRequest>
    {
        /// <summary>
        /// Rows per page; the page number times this gives the row offset.
        /// </summary>
        private const int PageSize = 128;
        /// <summary>
        /// Row indexes of other-label rows, written by HandleLimitedDimension and read by both
        /// rotate methods, so the same rows leave both value arrays.
        /// </summary>
        private readonly List<int> _totalIndexesToRemove = new List<int>();
        public override IContentResponse Resolve(SenseApp doc, DatasetNodeRequest request, GenericObject genericObject)
        {
            var columnsID = genericObject.GetColumnIDs(true);
            // Without optional ids, every column counts as an ordinary dataset column.
            var ignoredColumnIDs = columnsID;
            string[] optionalColumnIDs = null;
            if (request.OptionalDatasetFieldNodeObjectIds.Any())
            {
                // Ordinary columns become those not named as optional, while the optional ids keep
                // the request's order.
                ignoredColumnIDs = columnsID.Except(request.OptionalDatasetFieldNodeObjectIds).ToList();
                optionalColumnIDs = request.OptionalDatasetFieldNodeObjectIds;
            }
            // A table with no columns gets an empty response and no page count.
            if (!columnsID.Any())
            {
                return new DatasetNodeResponse(request)
                {
                    DatasetFieldIds = new string[0],
                    DatasetFieldValues = new FilterFieldValue[0][],
                    TotalPages = null
                };
            }
            var totalCount = genericObject.GetChartMaxColumnSize();
            // Fetches ordinary and optional columns together; for page 2 that is 128 rows starting
            // at row 256.
            var paginatedData = genericObject.ExtractDataFromCharts(optionalColumnIDs == null ? ignoredColumnIDs : ignoredColumnIDs.Union(optionalColumnIDs),
                PageSize,
                PageSize * request.Page,
                true);
            // The page count is a ceiling division sent only for page 0: 300 rows give 2 full
            // pages plus 44 rows, so 3, while 256 rows give exactly 2. Other pages get null.
            int? totalPages = request.Page == 0 ? (int?)(totalCount % PageSize == 0 ? totalCount / PageSize : totalCount / PageSize + 1) : null;
            if (optionalColumnIDs != null && optionalColumnIDs.Any())
            {
                // Both arrays are built before either is rotated, so rows marked from either set
                // are removed from both and the two stay row-aligned.
                var optionalValues = GetDescriptiveFilterFieldValues(paginatedData, optionalColumnIDs, genericObject, doc);
                var objectValues = GetFilterFieldValues(paginatedData, ignoredColumnIDs, genericObject, doc);
                // Any on the outer array only checks that there is at least one column; with none,
                // a zero-row array is used.
                optionalValues = optionalValues.Any(_ => true)
                    ? ResizedAndRotateDescriptiveFilterFieldValuesArray(optionalValues, optionalColumnIDs.Length)
                    : new DescriptiveFilterFieldValue[0][];
                objectValues = objectValues.Any(_ => true)
                    ? ResizedAndRotateFilterFieldValuesArray(objectValues, ignoredColumnIDs.Count)
                    : new FilterFieldValue[0][];
                // Optional values and ids go in their own properties, and each optional id is
                // paired with the field id ConvertMasterItemIDToFieldID gives for it.
                return new DatasetNodeResponse(request)
                {
                    OptionalFieldValues = optionalValues,
                    OptionalDatasetFieldNodeObjects =
                        optionalColumnIDs.Select(fID => new DatasetNodeResponse.ObjectMap(fID, fID.ConvertMasterItemIDToFieldID(doc.App))).ToArray(),
                    DatasetFieldIds = ignoredColumnIDs.Select(id => id.ConvertMasterItemIDToFieldID(doc.App)).ToArray(),
                    DatasetFieldValues = objectValues,
                    TotalPages = totalPages
                };
            }
            // Without optional ids, all columns are ordinary and reported under their converted
            // field ids, in the same order as the values.
            var columnIds = columnsID.Select(id => id.ConvertMasterItemIDToFieldID(doc.App)).ToArray();
            var values = GetFilterFieldValues(paginatedData, columnsID.ToArray(), genericObject, doc);
            // Turns the per-column arrays into per-row arrays with the marked rows removed.
            values = values.Any(_ => true)
                ? ResizedAndRotateFilterFieldValuesArray(values, columnsID.Count)
                : new FilterFieldValue[0][];
            return new DatasetNodeResponse(request)
            {
                DatasetFieldIds = columnIds.ToArray(),
                DatasetFieldValues = values,
                TotalPages = totalPages
            };
        }

        #region Filter Values

        /// <summary>
        /// Builds one array per column from the page cells, in the order of filterableColumnIDs;
        /// each id must be a key in paginatedData or the lookup throws.
        /// </summary>
        private FilterFieldValue[][] GetFilterFieldValues(
               Dictionary<string, IEnumerable<NxDataPage>> paginatedData,
               IEnumerable<string> filterableColumnIDs,
               IGenericObject genericObject,
               ISenseApp senseApp)
        {
            var resultValues = new FilterFieldValue[filterableColumnIDs.Count()][];
            var rowIndexCol = 0;
            foreach (var columnID in filterableColumnIDs)
            {
                var colValues = new List<FilterFieldValue>();
                paginatedData[columnID].ForEachCell(cell => colValues.Add(cell.ToFilterFieldValue()));
                resultValues[rowIndexCol] = new FilterFieldValue[colValues.Count];
                colValues.CopyTo(resultValues[rowIndexCol]);
                rowIndexCol++;
            }
            // Afterwards marks the rows that hold an other label; nothing is removed at this
            // point.
            if (filterableColumnIDs.Any() && resultValues.Any()) HandleLimitedDimension(filterableColumnIDs, genericObject, senseApp, resultValues);
            return resultValues;
        }

        /// <summary>
        /// Same column-major build as GetFilterFieldValues, but producing descriptive values.
        /// </summary>
        private DescriptiveFilterFieldValue[][] GetDescriptiveFilterFieldValues(
            Dictionary<string, IEnumerable<NxDataPage>> paginatedData,
            IEnumerable<string> filterableColumnIDs,
            IGenericObject genericObject,
            ISenseApp senseApp)
        {
            var resultValues = new DescriptiveFilterFieldValue[filterableColumnIDs.Count()][];
            var rowIndexCol = 0;
            foreach (var columnID in filterableColumnIDs)
            {
                var colValues = new List<DescriptiveFilterFieldValue>();
                paginatedData[columnID].ForEachCell(cell => colValues.Add(cell.ToDescriptiveFilterFieldValue()));
                resultValues[rowIndexCol] = new DescriptiveFilterFieldValue[colValues.Count];
                colValues.CopyTo(resultValues[rowIndexCol]);
                rowIndexCol++;
            }
            // The descriptive arrays reach HandleLimitedDimension through array covariance, so the
            // same row marking applies to them.
            if (filterableColumnIDs.Any() && resultValues.Any()) HandleLimitedDimension(filterableColumnIDs, genericObject, senseApp, resultValues);
            return resultValues;
        }

        /// <summary>
        ///     Handles the limited dimension, that means that is a top rows limited hidden with an other field
        ///     We need to mark the field in the table to ease up its removal at the end because has no filterable values
        ///     And therefore if the end user doesn't accept any filter would show a dimension entire without content
        ///
        ///     Limited Dimension also could be called "Other Counter Dimension" because actually is what it is
        /// </summary>
        private void HandleLimitedDimension(IEnumerable<string> columnsID, IGenericObject genericObject, ISenseApp senseApp, FilterFieldValue[][] fvals)
        {
            var hyperCube = genericObject.GetHyperCubeDef();
            var dimensions = hyperCube.Dimensions;

            // Starting at -1 and incrementing first keeps index equal to the column's position
            // even when a column is skipped.
            var index = -1;

            foreach (var col in columnsID)
            {
                index++;
                // A column that maps to no dimension id is not checked.
                var dimensionIDToMatch = MiscExtensionMethods.ColumnIDToDimensionID(col);

                if (dimensionIDToMatch == null) continue;
                // A dimension matches either by library id or by its first field definition.
                var find = dimensions.ToList().FindIndex(dimension => dimension.LibraryId == dimensionIDToMatch ||
                                                                      (dimension.Def != null &&
                                                                       dimension.Def.FieldDefs.Any() &&
                                                                       dimension.Def.FieldDefs.First() == dimensionIDToMatch));

                //Here means has his own dimensions, this works in SelneTro Desktop
                if (find < 0)
                {
                    continue;
                }

                var dmn = dimensions.ElementAt(find);

                // Only dimensions with an other bucket go past the next check.
                var otherMode = dmn.OtherTotalSpec.OtherMode;

                //If dimension has not the other element is skipped because it has no end target to be compared with 
                if (otherMode == OtherMode.OTHER_OFF) continue;

                //Here means dimension IS the other counter, this works in JaldaRex because every field dimension is a sub/other counter dimension
                if (find >= 0 && otherMode != OtherMode.OTHER_OFF)
                {
                    var otherLabel = (dimensions).ElementAt(find).OtherLabel.v;

                    if (otherLabel != null)
                    {
                        // Collects the row positions in this column whose value equals the label
                        // literally, or equals the label evaluated as an expression in the app;
                        // that evaluation runs for each non-null value that does not match
                        // literally.
                        var filtered = fvals[index].Select((fv, i) => new { field = fv, index = i })
                            .Where(f =>
                                    f.field != null && f.field.Value != null && (otherLabel.Equals(f.field.Value) ||
                                    (senseApp.EvaluateEx(otherLabel).Value).ToString().Equals(f.field.Value.ToString())))
                            .Select(f => f.index).ToList();
                        // Indexes from several columns can repeat; the rotate methods drop the
                        // duplicates.
                        _totalIndexesToRemove.AddRange(filtered);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the marked rows from the first numberOfColumns columns, then transposes the
        /// columns into rows.
        /// </summary>
        private FilterFieldValue[][] ResizedAndRotateFilterFieldValuesArray(FilterFieldValue[][] fvals, int numberOfColumns)
        {
            var nFvals = fvals;
            if (fvals != null && fvals.Any())
            {
                if (_totalIndexesToRemove != null && _totalIndexesToRemove.Any())
                {
                    var resized = new List<FilterFieldValue[]>();
                    for (var i = 0; i < numberOfColumns; i++)
                    {
                        var newList = fvals[i].ToList();

                        // Removing from the highest index down keeps the lower indexes valid:
                        // marking {2, 5} in a 7-value column removes 5, then 2, leaving 5 values.
                        _totalIndexesToRemove.OrderByDescending(v => v).Distinct().ForEach(index => newList.RemoveAt(index));
                        resized.Add(newList.ToArray());
                    }
                    nFvals = resized.ToArray();
                }
            }
            // The row count comes from the first column, so all columns must have the same length;
            // 3 columns of 4 values become 4 rows of 3.
            var rotatedRows = new FilterFieldValue[nFvals[0].Length][];
            for (var i = 0; i < rotatedRows.Length; i++)
            {
                rotatedRows[i] = new FilterFieldValue[nFvals.Length];
                for (var j = 0; j < nFvals.Length; j++)
                {
                    rotatedRows[i][j] = nFvals[j][i];
                }
            }
            return rotatedRows;
        }

        /// <summary>
        /// Same removal and transpose as ResizedAndRotateFilterFieldValuesArray, applied to
        /// descriptive values.
        /// </summary>
        private DescriptiveFilterFieldValue[][] ResizedAndRotateDescriptiveFilterFieldValuesArray(DescriptiveFilterFieldValue[][] fvals, int numberOfColumns)
        {
            var nFvals = fvals;
            if (fvals != null && fvals.Any())
            {
                if (_totalIndexesToRemove != null && _totalIndexesToRemove.Any())
                {
                    var resized = new List<DescriptiveFilterFieldValue[]>();
                    for (var i = 0; i < numberOfColumns; i++)
                    {
                        var newList = fvals[i].ToList();

                        _totalIndexesToRemove.OrderByDescending(v => v).Distinct().ForEach(index => newList.RemoveAt(index));
                        resized.Add(newList.ToArray());
                    }
                    nFvals = resized.ToArray();
                }
            }
            var rotatedRows = new DescriptiveFilterFieldValue[nFvals[0].Length][];
            for (var i = 0; i < rotatedRows.Length; i++)
            {
                rotatedRows[i] = new DescriptiveFilterFieldValue[nFvals.Length];
                for (var j = 0; j < nFvals.Length; j++)
                {
                    rotatedRows[i][j] = nFvals[j][i];
                }
            }
            return rotatedRows;
        }

        #endregion
    }
}
