/*
 * Matches rows of a mixed-type column to the column's field values, and merges paged groupings of
 * those rows. Rows arrive grouped by an int key and then by a (display string, optional number)
 * key. GetStringsForMixedColumns pairs them by display text and falls back to parsing dates, while
 * GetDoubleForMixedColumns pairs them by number. MergeTwoGroupsOfKeyTypes folds groupings that
 * share keys, and GetMixedColumnDataPageIterator applies it lazily to each batch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Engine.Navigator.SolriRex;
using Engine.Navigator.SolriRex.SetAnalysis;
using Engine.Navigator.IxroRa.Exceptions;
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV11.Expressions;
using Engine.Navigator.IxroRa.QV11.InternalModel;
using Engine.Navigator.IxroRa.Extensions;
using NodaTime;
using NPLogging;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.IxroRa11;
using Garvovex.Reporting.Common;
using Garvovex.Reporting.Printers;

namespace Engine.Navigator.IxroRa.QV11
{
    internal abstract partial class IxroRaSheetObject : IxroRaGraphicalObject<INPSheetObjectProperties>, ISheetObject,
        IIxroRaSheetObject
    {
        #region QV Object Methods

        #region Get Strings

        private IEnumerable<IxroRaFieldValueAndRow> GetStringsForMixedColumns(
            IGrouping<int, IGrouping<Tuple<string, double?>, TupleAndRow>> groupedValues, IxroRaColumn column,
            int cellPageStart, bool hasNumbers)
        {
            var strings = groupedValues.Select(vr => vr.Key.Item1).Distinct().ToArray();

            // The predicate ignores its argument, so every value the search returns is taken. It
            // is materialised because several joins below enumerate it.
            var columnValues = column.SearchFor(field => Document.SetAnalysis.One).ToArray();
            // GroupJoin keeps every row group, including those with no field value whose
            // DisplayValue equals the group's string; such groups get an empty array.
            var matchingValues = groupedValues
                .GroupJoin(
                    columnValues,
                    rowValues => rowValues.Key.Item1,
                    fieldValue => fieldValue.DisplayValue,
                    (rowValues, fieldValues) => new {rowValues, fieldValues = fieldValues.ToArray()}
                )
                .ToArray();
            // Without numbers, groups lacking a text match are kept and later fall back to a value
            // built from their string.
            if (hasNumbers)
            {
                var numberValues = matchingValues
                    .Where(mv => mv.fieldValues.Length > 0)
                    .ToArray();

                var restMatchingValues = groupedValues.Except(numberValues.Select(mv => mv.rowValues))
                    .ToArray();

                if (restMatchingValues.Length > 0)
                {
                    // I still have to figure out which are dates and which not
                    var listOfTupleAndRowPossiblyDates = Array.ConvertAll(restMatchingValues, rowValues =>
                        DateTime.TryParse(
                            rowValues.Key.Item1,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.RoundtripKind,
                            out var parsedValue
                        )
                            ? new {rowValues, date = (double?) parsedValue.ToIxroRaDateTimeDouble()}
                            : new {rowValues, date = default(double?)}
                    );

                    // Remove used field values
                    var restFieldValues = columnValues
                        .Except(
                            matchingValues
                                .Where(mv => mv.fieldValues.Length > 0)
                                .SelectMany(mv => mv.fieldValues)
                        );

                    // These are the groups whose string did not parse as a date; they end up with
                    // no field value.
                    var groupedDates = listOfTupleAndRowPossiblyDates
                        .Where(rowDates => !rowDates.date.HasValue)
                        .ToArray();

                    // Parsed groups are joined, by boxed double, against the
                    // FilterFieldValue.Value of field values not matched by text. Object keys
                    // compare with Equals, so a match needs the same runtime type and value; a
                    // parsed group with no match keeps an empty array.
                    var groupedDateValues = listOfTupleAndRowPossiblyDates
                        .Except(groupedDates)
                        .GroupJoin(
                            restFieldValues,
                            rowDates => (object) rowDates.date.Value,
                            (fieldValue) => (object) ((FilterFieldValue) fieldValue).Value,
                            (rowDates, fieldValues) => new {rowDates.rowValues, fieldValues = fieldValues.ToArray()}
                        );

                    // The rebuilt order is text matches, then unparsed strings, then date-joined
                    // groups, so the output order can differ from the input.
                    matchingValues = numberValues.Concat(
                        groupedDates
                            .Select(id => new {id.rowValues, fieldValues = new IxroRaColumnValue[0]})
                    ).Concat(
                        groupedDateValues
                    ).ToArray();
                }
            }

            // Each row gets the first matched field value, or a new IxroRaFieldValue built from
            // the group's string when nothing matched.
            return matchingValues.SelectMany(mv => mv.rowValues.Select(tv => new IxroRaFieldValueAndRow
            {
                Value = mv.fieldValues.FirstOrDefault() ?? new IxroRaFieldValue(mv.rowValues.Key.Item1),
                Row = tv.Row
            }));
        }

        /// <summary>
        /// Every group key must carry a number, since .Value throws on null.
        /// </summary>
        private IEnumerable<IxroRaFieldValueAndRow> GetDoubleForMixedColumns(
            IGrouping<int, IGrouping<Tuple<string, double?>, TupleAndRow>> groupedValues, IxroRaColumn column,
            int cellPageStart)
        {
            var doubles = groupedValues.Select(rowValues => rowValues.Key.Item2.Value);

            var columnValues = column.SearchFor(field => Document.SetAnalysis.One);
            var matchingValues = groupedValues
                .GroupJoin(
                    columnValues,
                    rowValues => (object) rowValues.Key.Item2.Value,
                    fieldValue => ((FilterFieldValue) fieldValue).Value,
                    (rowValues, fieldValues) => new {rowValues, fieldValues = fieldValues.ToArray()}
                );

            // A group with no match yields no rows, and a group with two matching field values
            // yields each row twice.
            return matchingValues
                .SelectMany(mv =>
                    mv.fieldValues.SelectMany(fv =>
                        mv.rowValues.Select(tv => new IxroRaFieldValueAndRow { Value = fv, Row = tv.Row })));
        }

        private static IEnumerable<IGrouping<int, IGrouping<Tuple<string, double?>, TupleAndRow>>>
            MergeTwoGroupsOfKeyTypes(
                IEnumerable<IGrouping<int, IGrouping<Tuple<string, double?>, TupleAndRow>>> firstGroup,
                IEnumerable<IGrouping<int, IGrouping<Tuple<string, double?>, TupleAndRow>>> secondGroup)
        {
            // Union drops only groupings the default comparer treats as equal. Groupings sharing
            // an int key are then flattened, and their inner groups are regrouped by tuple key,
            // which compares structurally. For example, two int-3 groups, each holding ("a", 1.0)
            // with rows r1 and r2, become one int-3 group holding a single ("a", 1.0) group with
            // r1 and r2.
            return firstGroup.Union(secondGroup).GroupBy(
                g => g.Key,
                g => g,
                (key, gs) =>
                    gs.SelectMany(g => g)
                        .GroupBy(
                            ge => ge.Key,
                            ge => ge,
                            (tuple, ges) => ges.SelectMany(ge => ge).GroupBy(_ => tuple).First())
                        .GroupBy(ge => key)
                        .First()
            );
        }

        private static IEnumerable<IGrouping<int, IGrouping<Tuple<string, double?>, TupleAndRow>>>
            GetMixedColumnDataPageIterator(
                IEnumerable<IEnumerable<IGrouping<int, IGrouping<Tuple<string, double?>, TupleAndRow>>>>
                    enumerableOfGroupsOfKeys)
        {
            foreach (var groupsWithSameKey in enumerableOfGroupsOfKeys)
            {
                // Merging with an empty sequence combines same-key groupings within one batch but
                // never across batches.
                foreach (var group in MergeTwoGroupsOfKeyTypes(groupsWithSameKey,
                             Enumerable.Empty<IGrouping<int, IGrouping<Tuple<string, double?>, TupleAndRow>>>()))
                {
                    yield return group;
                }
            }
        }

        #endregion


        #endregion
    }
}
