namespace Engine.Navigator.SolriRex.Cache
{
    using JetBrains.Annotations;
    using Newtonsoft.Json;
    using NodaTime;
    using Garvovex.Printing;
    using Garvovex.Printing.Filters;

    /// <summary>
    /// Provides support for caching ixrora artifacts on multiple different filter sequences independently.
    /// </summary>
    public interface IGarvovexArtifactsCache
    {
        /// <summary>
        /// A view is keyed by both the filter sequence and the data refresh instant, so a data
        /// reload yields a different view even for an unchanged filter sequence.
        /// </summary>
        IGarvovexArtifactsView GetOrAdd(FilterSequence filterSequence, Instant lastDataUpdateInstant);

        /// <summary>
        /// Passed by ref so the caller's reference can be cleared on release; a released view
        /// should not be used again.
        /// </summary>
        void Release([NotNull] ref IGarvovexArtifactsView view);
    }
}
