/*
 * Applies a filter to a document by turning each filter field into selections on the matching
 * document field, and reports whether the filter took effect. The private Resolve does the work:
 * it pairs filter fields with document fields and takes a bookmark. It then gathers evaluated and
 * literal values and builds a set-analysis expression to test them. Finally it either rolls back
 * to the bookmark, or selects the values and appends the filter to the document's filter sequence.
 * MaterializeFilter runs the same path and returns the resulting filter, or null when nothing was
 * applied; on success the selections stay on the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Engine.Navigator.SolriRex;
using Engine.Navigator.IxroRa.QV11.Expressions;


namespace Engine.Navigator.IxroRa.QV11.Resolvers.Filters
{
    internal class ApplyFilterRequestResolver : BaseFilterRequestResolver<ApplyFilterRequest>
    {
        #region Protected Methods

        /// <summary>
        /// The materialized filter from the private overload is discarded here; only the response
        /// is returned.
        /// </summary>
        protected override IFilterResponse Resolve(IxroRaDocument doc, ApplyFilterRequest request)
        {
            Filter filterMaterialized;

            return Resolve(doc, request.Filter, out filterMaterialized);
        }

        #endregion Protected Methods

        #region Private Methods

        private IFilterResponse Resolve(IxroRaDocument doc, Filter filter, out Filter filterMaterialized)
        {
            // Assigned first so the out value is an empty filter on every early return, including
            // the void case.
            filterMaterialized = new Filter((IEnumerable<FilterField>)null);

            if (filter.IsVoid)
            {
                return new UnappliedFilterResponse();
            }

            var fieldCouples = filter.Fields
                                     .Select(field => new { FilterField = field, Field = doc.GetField(field.Name) })
                                     .Select(fc => new FieldCouple(fc.FilterField, fc.Field, new List<FilterFieldValue>()))
                                     .ToArray();

            var missingFC = fieldCouples.FirstOrDefault(fc => fc.Field == null);

            // A filter field naming a field the document lacks aborts here, before the bookmark
            // exists, so no selection has changed yet.
            if (missingFC != null)
            {
                throw new System.MissingFieldException(missingFC.FilterField.Name);
            }

            // Snapshot of the current state. It is applied only to roll back, when a field would
            // go out of view or an exception is thrown, and is deleted in finally on every exit.
            var storedState = doc.CreateBookmark(Guid.NewGuid().ToString("N"), true);

            try
            {
                var overriders = fieldCouples.Where(fc => fc.FilterField.OverrideValues);

                // Overriding fields lose their selections before any expression is evaluated, so
                // the evaluation loop below runs against the cleared state.
                foreach (var fv in overriders)
                {
                    fv.Field.ClearSelections();
                }

                foreach (var fc in fieldCouples)
                {
                    var fieldValues = fc.FieldValues;

                    var evaluateValues = fc.FilterField.EvaluateValues;

                    // Expression values are evaluated by the document from their string form and
                    // are added ahead of each field's literal values.
                    fieldValues.AddRange(
                        evaluateValues.Select(v => doc.Evaluate(v.Value.ToString())));
                }

                foreach (var fc in fieldCouples)
                {
                    fc.FieldValues.AddRange(
                        fc.FilterField.NonEvaluateValues
                                .Select(v => v.ToIxroRaFieldValue()));
                }

                // Folds one set-analysis expression starting from doc.SetAnalysis.Dollar. A field
                // with no values is left unchanged if not overriding, or set to null if
                // overriding. A non-overriding field with values combines its current modifier
                // with the values through the * operator, while an overriding one is replaced by
                // the values.
                var setAnalysis = fieldCouples
                                .Aggregate(doc.SetAnalysis.Dollar, (partialSetAnalysis, fcv) =>
                                {
                                    if (fcv.FieldValues.Count == 0)
                                    {
                                        if (!fcv.FilterField.OverrideValues)
                                        {
                                            return partialSetAnalysis;
                                        }

                                        return (partialSetAnalysis[h => h[fcv.Field] = null]);
                                    }

                                    var values = fcv.FieldValues.Select(v => v.Value);

                                    if (!fcv.FilterField.OverrideValues)
                                    {
                                        return
                                               (partialSetAnalysis
                                                    [h => h[fcv.Field] = (IxroRaSetAnalysis.FieldModifierOperand)h[fcv.Field] * (IxroRaSetAnalysis.FieldModifierOperand)h[values]]);
                                    }
                                    else
                                    {
                                        return partialSetAnalysis[h => h[fcv.Field] = h[values]];
                                    }
                                });

                // Overriding fields with no values are skipped because they were cleared and have
                // nothing to test; the rest read their AllSelected and Selected values under the
                // folded expression.
                var selectedValuesCouples = fieldCouples
                    .Where(fcv => !(fcv.FilterField.OverrideValues) || fcv.FieldValues.Count > 0)
                    .Select(
                        fcv => new
                        {
                            fcv,
                            allSelectedValues = fcv.Field.GetValues(IxroRaFieldValueState.AllSelected, setAnalysis),
                            selectedValues = fcv.Field.GetValues(IxroRaFieldValueState.Selected, setAnalysis),
                            valueCount = fcv.FieldValues.Count
                        })
                    .ToArray();

                var somethingWentOutOfView =
                        selectedValuesCouples.AsParallel().Any(s => s.selectedValues.Count == 0);
                // One field with no Selected value is enough to restore the bookmark and report
                // the whole filter unapplied.
                if (somethingWentOutOfView)
                {
                    storedState.Apply();

                    return new UnappliedFilterResponse();
                }

                // Lazy query, run during the GroupJoin below. For example, a field with existing
                // selections, 3 requested values and only 2 AllSelected values is picked for
                // narrowing.
                var somethingNeedsReselection =
                        selectedValuesCouples
                        .AsParallel()
                        .Where(s =>
                                s.fcv.Field.GetHasSelections() && s.allSelectedValues.Count < s.valueCount);

                // FieldCouple does not override equality, so the join matches by reference and
                // each couple has at most one match. Aggregate either returns the couple unchanged
                // or one new couple whose values are intersected with allSelectedValues, keeping
                // the original field order.
                var selectionsToBeApplied = fieldCouples
                                                .GroupJoin(somethingNeedsReselection,
                                                            fcv => fcv, ss => ss.fcv, (fcv, sss) => sss.Aggregate(fcv,
                                                                (a, ss) => new FieldCouple(a.FilterField, a.Field,
                                                                            a.FieldValues
                                                                                .Intersect(ss.allSelectedValues)
                                                                                .ToList())))
                                                .ToArray();

                foreach (var fc in selectionsToBeApplied)
                {
                    // Every couple is selected here, including those whose value list is empty.
                    fc.Field.SelectValues(fc.FieldValues);
                }

                #region Apply Filter

                var tempFilter = new Filter(selectionsToBeApplied.Select(MakeFilterField));

                filterMaterialized = tempFilter;

                // Reached only after all selections are made, so the sequence gets the filter
                // built from the narrowed couples.
                doc.UpdateCurrentFilterSequence(current => current.AddFilters(tempFilter));

                return new AppliedFilterResponse();

                #endregion Apply Filter
            }
            catch
            {
                // Restore the saved state before rethrowing so a failure part way through leaves
                // no partial selections.
                storedState.Apply();

                throw;
            }
            finally
            {
                // Runs on applied, unapplied and failed paths alike, so the bookmark never
                // outlives the call.
                doc.DeleteBookmark(storedState);
            }
        }

        /// <summary>
        /// A couple whose filter field has expression values is rebuilt with the resolved values in
        /// place of the expressions, keeping name, connection id and override flag. Any other
        /// couple returns its original FilterField.
        /// </summary>
        private static FilterField MakeFilterField(FieldCouple fieldCouple)
        {
            if (fieldCouple.FilterField.HasEvaluateValues)
            {
                return new FilterField(fieldCouple.FilterField.Name,
                                       fieldCouple.FilterField.QvDataConnectionId,
                                       fieldCouple.FilterField.OverrideValues,
                                       fieldCouple.FieldValues.Select(v =>
                                       {
                                           var ixroRaFieldValue = v as IxroRaFieldValue;
                                           // IxroRaFieldValue instances are turned back into
                                           // FilterFieldValue; any other value is passed through
                                           // as is.
                                           if (ixroRaFieldValue == null)
                                           {
                                               return v;
                                           }

                                           return ixroRaFieldValue.ToFilterFieldValue();
                                       }));
            }

            return fieldCouple.FilterField;
        }

        private bool TryApplyFilter(IxroRaDocument doc, Filter filter, out Filter filterMaterialized)
        {
            // True only for AppliedFilterResponse, so both the void and the out-of-view cases
            // yield false.
            return Resolve(doc, filter, out filterMaterialized) is AppliedFilterResponse;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Applies the filter to the document as a side effect, exactly as a request would, and
        /// returns null whenever it was not applied.
        /// </summary>
        public Filter MaterializeFilter(IxroRaDocument doc, Filter filter)
        {
            Filter filterMaterialized;

            if (!TryApplyFilter(doc, filter, out filterMaterialized))
            {
                return null;
            }
            else
            {
                return filterMaterialized;
            }
        }

        #endregion Public Methods

        #region Private Types

        /// <summary>
        /// Joins a filter field with its document field and the values to select for it.
        /// </summary>
        private class FieldCouple
        {
            #region Public Fields

            public readonly FilterField FilterField;
            public readonly IxroRaField Field;
            public readonly List<FilterFieldValue> FieldValues;

            #endregion Public Fields

            #region Public Constructors

            public FieldCouple(FilterField filterField, IxroRaField field, IEnumerable<FilterFieldValue> fieldValues)
            {
                FilterField = filterField;

                Field = field;

                // Copies the given sequence into a new list, which Resolve then fills in place
                // through AddRange.
                FieldValues = fieldValues.ToList();
            }

            #endregion Public Constructors
        }

        #endregion Private Types
    }
}
