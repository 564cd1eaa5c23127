/*
 * Each resolver turns one filter request into work on a SenseApp's app and answers with an applied
 * or unapplied response. The filter resolver first evaluates formula values in the app's current
 * state. It then clears the fields that override values, selects every field's values, and checks
 * that each field ended up with a selection. Bookmark creation and deletion report what the app
 * call returned. Clearing all selections and the void request always count as applied, while the
 * variable and field-clear requests always throw.
 */
namespace Engine.Navigator.SelneTro.SDK.Resolvers.Filters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Garvovex.Printing;
    using global::Garvovex.Printing.Filters;
    using Extensions;

    internal class ApplyFilterRequestResolver : BaseFilterRequestResolver<ApplyFilterRequest>
    {
        /// <summary>
        /// Selects the filter's values field by field (after clearing the fields that override
        /// their values); the filter counts as applied only when every field ends up with a
        /// selection.
        /// </summary>
        protected override IFilterResponse Resolve(SenseApp doc, ApplyFilterRequest request)
        {
            var filter = request.Filter;
            // A null or void filter answers unapplied without touching the app.
            if (filter == null || filter.IsVoid)
                return new UnappliedFilterResponse();

            // Formulas are evaluated before any field is cleared, so they see the selections that
            // existed before this filter.
            var materialized = MaterializeFilter(doc, filter);
            // Filter field names are mapped to app fields by removing Constants.FieldIdPrefix;
            // ToArray makes each lookup once for both passes below.
            var fields = materialized.Fields
                .Select(filterField => new { FilterField = filterField, Field = doc.App.GetAppField(filterField.Name.RemovePrefix(Constants.FieldIdPrefix)) })
                .ToArray();

            // All overriding fields are cleared before any field is selected.
            foreach (var couple in fields.Where(c => c.FilterField.OverrideValues))
                couple.Field.Clear();

            foreach (var couple in fields)
                couple.Field.SelectValues(couple.FilterField.Values.Select(value => value.ToFieldValue()));

            // If any field has no selection, the answer is unapplied, but the selections already
            // made stay in place.
            if (fields.Any(c => c.Field.GetSelectedSize().cy == 0))
                return new UnappliedFilterResponse();

            return new AppliedFilterResponse();
        }

        /// <summary>
        /// The same filter with every formula value replaced by its value in the app's current
        /// state.
        /// </summary>
        public Filter MaterializeFilter(SenseApp doc, Filter filter)
        {
            // Keeps each field's name, connection id and override flag; only formula values are
            // replaced, by EvaluateEx results.
            return new Filter(filter.Fields.Select(field => new FilterField(
                field.Name,
                field.QvDataConnectionId,
                field.OverrideValues,
                field.Values.Select(value => value.IsEvaluateType ? doc.EvaluateEx(value.StringValue) : value).ToList())));
        }
    }

    internal class ApplyVariableValueRequestResolver : BaseFilterRequestResolver<ApplyVariableValueRequest>
    {
        protected override IFilterResponse Resolve(SenseApp doc, ApplyVariableValueRequest request)
        {
            // Always throws, whatever the request holds.
            throw new NotSupportedException("The variable value request names no variable.");
        }
    }

    internal class ApplyVoidRequestResolver : BaseFilterRequestResolver<ApplyVoidRequest>
    {
        /// <summary>
        /// There is nothing to apply, so the current state stands as applied.
        /// </summary>
        protected override IFilterResponse Resolve(SenseApp doc, ApplyVoidRequest request)
        {
            return new AppliedFilterResponse();
        }
    }

    internal class ClearAllSelectionsRequestResolver : BaseFilterRequestResolver<ClearAllSelectionsRequest>
    {
        protected override IFilterResponse Resolve(SenseApp doc, ClearAllSelectionsRequest request)
        {
            doc.App.ClearAll();
            return new AppliedFilterResponse();
        }
    }

    internal class ClearFieldSelectionRequestResolver : BaseFilterRequestResolver<ClearFieldSelectionRequest>
    {
        protected override IFilterResponse Resolve(SenseApp doc, ClearFieldSelectionRequest request)
        {
            // Always throws, whatever the request holds.
            throw new NotSupportedException("The clear field selection request names no field.");
        }
    }

    internal class CreateBookmarkRequestResolver : BaseFilterRequestResolver<CreateBookmarkRequest>
    {
        protected override IFilterResponse Resolve(SenseApp doc, CreateBookmarkRequest request)
        {
            // The bookmark id is passed through, and the app call's boolean chooses the response.
            return doc.App.CreateBookmark(request.BookmarkId) ? (IFilterResponse)new AppliedFilterResponse() : new UnappliedFilterResponse();
        }
    }

    internal class DeleteBookmarkRequestResolver : BaseFilterRequestResolver<DeleteBookmarkRequest>
    {
        protected override IFilterResponse Resolve(SenseApp doc, DeleteBookmarkRequest request)
        {
            return doc.App.DestroyBookmark(request.BookmarkId) ? (IFilterResponse)new AppliedFilterResponse() : new UnappliedFilterResponse();
        }
    }
}
