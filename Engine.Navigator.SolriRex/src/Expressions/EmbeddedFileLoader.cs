// ReSharper disable once CheckNamespace
namespace Engine.Navigator.SolriRex.Expressions
{
    /// <summary>
    /// Expression context: system field access and formula delegates.
    /// </summary>
    public partial class GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper> : GarvovexExpressions,
        IGarvovexExpressions<TGarvovexExpressionContext>
        where TGarvovexExpressionContext : GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
        where TGarvovexSetAnalysis : class, IGarvovexSetAnalysis<TGarvovexSetAnalysis>
        where TGarvovexDocument : class, IGarvovexDocument<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
        where TGarvovexField : class, IGarvovexField<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
        where TGarvovexVariable : class, IGarvovexVariable
        where TGarvovexHelper : GarvovexHelper<TGarvovexHelper>, new()
    {
        public interface ISystemFields
        {
            Field Field { get; }
            Field Fields { get; }
        }

        /// <summary>
        /// Covariant in T through the out modifier, so a formula that produces a subclass can be
        /// used wherever one producing its base class is expected; T must be a reference type.
        /// </summary>
        public delegate T IxroRaFormula<out T>(IContext context)
            where T : class;

        /// <summary>
        /// Same input as the formula above, but the result comes wrapped in DualJson&lt;T&gt;; T
        /// has no out modifier here, so this delegate is not covariant.
        /// </summary>
        public delegate DualJson<T> IxroRaJsonFormula<T>(IContext context)
            where T : class;

        /// <summary>
        /// Non-generic form that returns a Dual directly, with no type parameter or class
        /// constraint.
        /// </summary>
        public delegate Dual IxroRaFormula(IContext context);
    }
}

namespace Engine.Navigator.SolriRex.Resolvers.Contents
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    using Garvovex.Printing.Filters;
    using Garvovex.Reporting.Engine.Messages.Responses;
    using Garvovex.Reporting.Engine.Messages.Exceptions;
    using Garvovex.Reporting.Engine.Messages.Requests;

    /// <summary>
    /// Filter helpers.
    /// </summary>
    public class FilterMaterializationHelpers
    {
        /// <summary>
        /// Materialize this filter request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="materializeFilter">The materialize filter.</param>
        /// <returns>The <see cref="FilterMaterializationResponse"/>.</returns>
        /// <exception cref="FailureFilterMaterializationException">
        /// Failure to set the evaluated values.
        /// </exception>
        public static FilterMaterializationResponse MaterializeFilter(FilterMaterializationRequest request, Func<Filter, Filter> materializeFilter)
        {
            var materializedFilters = new List<Filter>();

            // Filters are processed in the order the request lists them, so the materialized
            // sequence keeps that order.
            foreach (var filter in request.FilterSequenceToMaterialize.Filters)
            {
                // The caller-supplied function decides how each filter is evaluated; a null return
                // means failure, not a filter to skip.
                var materializedFilter = materializeFilter(filter);
                if (materializedFilter != null)
                {
                    materializedFilters.Add(materializedFilter);
                }
                else
                {
                    // Only fields flagged HasEvaluateValues are named in the error; for example,
                    // flagged fields A and B give the text "A, B".
                    var failedFields = filter.Fields.Where(f => f.HasEvaluateValues).Select(f => f.Name).ToArray();

                    // The first failing filter aborts the whole call, and the filters already
                    // materialized are discarded.
                    throw new FailureFilterMaterializationException(request.FilterSequenceToMaterialize, string.Join(", ", failedFields));
                }
            }

            FilterSequence filterSequence = null;
            // An empty input leaves FilterSequenceMaterialized null rather than holding an empty
            // sequence.
            if (materializedFilters.Count > 0)
            {
                // The source sequence's initial bookmark id is carried over to the new sequence.
                filterSequence = new FilterSequence(materializedFilters, request.FilterSequenceToMaterialize.InitialBookmarkId);
            }

            var filterMaterializationResponse = new FilterMaterializationResponse(request)
            {
                FilterSequenceMaterialized = filterSequence
            };

            return filterMaterializationResponse;
        }
    }
}
