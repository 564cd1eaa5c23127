using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using JetBrains.Annotations;
using Garvovex.Printing.Filters;

using NodaTime;

namespace Engine.Navigator.SolriRex.Cache
{
    /// <summary>
    /// Represents a view into an <see cref="IGarvovexArtifactsCache"/> ensuring that we don't try to operate on the same artifacts cache
    /// from multiple different threads. Artifacts resolved through this object are locked in read or write mode depending on their
    /// nature.
    /// </summary>
    public interface IGarvovexArtifactsView
    {
        /// <summary>
        /// False when the filter sequence or data refresh instant differs from the ones the view
        /// was made for; filter-dependent artifacts then need recreating.
        /// </summary>
        bool IsValid(FilterSequence currentFilterSequence, Instant lastDataUpdateInstant);

        /// <summary>
        /// Gets or adds an artifact at <paramref name="artifactId"/>.
        /// </summary>
        /// <typeparam name="TArtifactType">The type of artifact to add or get.</typeparam>
        /// <param name="artifactId">The identity of the artifact.</param>
        /// <param name="options">Provides options regarding how the artifact is created/handled with in the cache.</param>
        /// <param name="create">Method for creating the object.</param>
        /// <returns>A <see cref="IGarvovexArtifact{TArtifactType}"/> to use.</returns>
        /// <remarks>
        /// <para>
        /// The default options
        /// <see cref="GarvovexArtifactOptions"/> are a artifact that is not thread safe, and filter sequence dependant. This means
        /// on view changes the artifact is disposed and recreated on the next get call.
        /// </para>
        /// </remarks>
        IGarvovexArtifact<TArtifactType> GetOrAdd<TArtifactType>(GarvovexArtifactId artifactId, GarvovexArtifactOptions options, Func<TArtifactType> create);

        /// <inheritdoc cref="GetOrAdd{TArtifactType}(GarvovexArtifactId,GarvovexArtifactOptions,Func{TArtifactType})" />
        IGarvovexArtifact<TArtifactType> GetOrAdd<TArtifactType>(GarvovexArtifactId artifactId, bool artifactIsThreadSafe, Func<TArtifactType> create);

        /// <inheritdoc cref="GetOrAdd{TArtifactType}(GarvovexArtifactId,GarvovexArtifactOptions,Func{TArtifactType})" />
        IGarvovexArtifact<TArtifactType> GetOrAdd<TArtifactType>(GarvovexArtifactId artifactId, Func<TArtifactType> create);

        /// <summary>
        /// Thread-safe artifacts expose Value directly, without going through a locked callback.
        /// </summary>
        IGarvovexThreadSafeArtifact<TArtifactType> GetOrAddThreadSafe<TArtifactType>(
            GarvovexArtifactId artifactId,
            bool artifactIsIndependantFromFilterSequence,
            Func<TArtifactType> create);

        /// <summary>
        /// Overload without the independence flag.
        /// </summary>
        IGarvovexThreadSafeArtifact<TArtifactType> GetOrAddThreadSafe<TArtifactType>(GarvovexArtifactId artifactId, Func<TArtifactType> create);

        /// <summary>
        /// Gets an artifact from the store.
        /// </summary>
        /// <param name="artifactId">The identity of the artifact.</param>
        /// <param name="fromFilterIdependantCache">Retrieve from the filter sequence independent cache.</param>
        /// <typeparam name="TArtifactType">The type of artifact to get.</typeparam>
        /// <returns>
        /// The artifact at the specified location.
        /// </returns>
        /// <exception cref="KeyNotFoundException">When the artifact is not found in the cache.</exception>
        [JetBrains.Annotations.NotNull]
        IGarvovexArtifact<TArtifactType> Get<TArtifactType>(GarvovexArtifactId artifactId, bool fromFilterIdependantCache = false);

        /// <summary>
        /// Gets or adds a new id based on data that is unique to this specific document object.
        /// </summary>
        /// <param name="documentObject">The object that represents the query to get data from.</param>
        /// <typeparam name="TGarvovexDocumentObject">The type of query object that this is.</typeparam>
        /// <exception cref="ArgumentNullException">When the <paramref name="documentObject"/> is null.</exception>
        /// <returns>A unique id for this document object.</returns>
        [JetBrains.Annotations.NotNull]
        GarvovexObjectArtifactId GetId<TGarvovexDocumentObject>([JetBrains.Annotations.NotNull] TGarvovexDocumentObject documentObject)
            where TGarvovexDocumentObject : IGarvovexDocumentObject;

        /// <summary>
        /// Extra properties separate ids for the same document object when it is queried with
        /// different parameters.
        /// </summary>
        [PublicAPI]
        [JetBrains.Annotations.NotNull]
        GarvovexObjectArtifactId GetId<TGarvovexDocumentObject>([JetBrains.Annotations.NotNull] TGarvovexDocumentObject documentObject, [JetBrains.Annotations.NotNull] IDictionary<string, object> additionalProperties)
            where TGarvovexDocumentObject : IGarvovexDocumentObject;

        /// <summary>
        /// Gets or adds a new id based on data that is unique to this specific document object.
        /// </summary>
        /// <param name="documentObject">The object that represents the query to get data from.</param>
        /// <param name="memberInfo">The member on this query that is accessing data.</param>
        /// <typeparam name="TGarvovexDocumentObject">The type of query object that this is.</typeparam>
        /// <exception cref="ArgumentNullException">When the <paramref name="documentObject"/> is null.</exception>
        /// <returns>A unique id for this document object.</returns>
        [JetBrains.Annotations.NotNull]
        GarvovexMemberArtifactId GetId<TGarvovexDocumentObject>(
            [JetBrains.Annotations.NotNull] TGarvovexDocumentObject documentObject,
            [JetBrains.Annotations.NotNull] MemberInfo memberInfo)
            where TGarvovexDocumentObject : IGarvovexDocumentObject;

        /// <inheritdoc cref="GetId{TGarvovexDocumentObject}(TGarvovexDocumentObject,MemberInfo)"/>
        [PublicAPI]
        [JetBrains.Annotations.NotNull]
        GarvovexMemberArtifactId GetId<TGarvovexDocumentObject>(
            [JetBrains.Annotations.NotNull] TGarvovexDocumentObject documentObject,
            [JetBrains.Annotations.NotNull] MemberInfo memberInfo,
            [JetBrains.Annotations.NotNull] IDictionary<string, object> additionalProperties)
            where TGarvovexDocumentObject : IGarvovexDocumentObject;

        /// <summary>
        /// Gets or adds a new id based on a member on the document object.
        /// </summary>
        /// <param name="documentObject">The object that represents the query to get data from.</param>
        /// <param name="memberName">The name of the member that is accessing this data. (Defaults to the calling method)</param>
        /// <typeparam name="TGarvovexDocumentObject">The type of query object that this is.</typeparam>
        /// <exception cref="ArgumentNullException">When the <paramref name="documentObject"/> is null.</exception>
        /// <returns>A unique id for this document object.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [JetBrains.Annotations.NotNull]
        GarvovexMemberArtifactId GetIdForMember<TGarvovexDocumentObject>(
            [JetBrains.Annotations.NotNull] TGarvovexDocumentObject documentObject,
            [CallerMemberName] string memberName = null)
            where TGarvovexDocumentObject : IGarvovexDocumentObject;

        /// <inheritdoc cref="GetIdForMember{TGarvovexDocumentObject}(TGarvovexDocumentObject,string)"/>
        [PublicAPI]
        [MethodImpl(MethodImplOptions.NoInlining)]
        [JetBrains.Annotations.NotNull]
        GarvovexMemberArtifactId GetIdForMember<TGarvovexDocumentObject>(
            [JetBrains.Annotations.NotNull] TGarvovexDocumentObject documentObject,
            [JetBrains.Annotations.NotNull] IDictionary<string, object> additionalProperties,
            [CallerMemberName] string memberName = null)
            where TGarvovexDocumentObject : IGarvovexDocumentObject;
    }
}
