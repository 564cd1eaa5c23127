/*
 * Holds the storage behind a cache view. SimpleView keeps a concurrent map of lazily built
 * artifacts for one cache, filter sequence and data update instant. View pairs a
 * filter-independent SimpleView, keyed with a null filter sequence, with a filter-dependent one,
 * and routes each request by the FilterSequenceIndependant option. Artifacts wrap a Lazy value, so
 * the create callback runs on first use rather than when the entry is inserted. Artifact<T> runs
 * every callback under its own lock, while ThreadSafeArtifact<T> lets callbacks run concurrently
 * and exposes the value directly. An id must be requested with the same value type and
 * thread-safety choice it was first added with, or GetOrAdd throws.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using NodaTime;

using Garvovex.JaldaRex.Common.Utils;

using IGarvovexArtifactsCache = Engine.Navigator.SolriRex.Cache.IGarvovexArtifactsCache;

namespace Engine.Navigator.SolriRex.Cache
{
  public abstract partial class GarvovexArtifactsCachePool
  {
    #region Nested Types

    private class SimpleView
    {
      #region Fields

      private readonly Cache _cache;
      private readonly FilterSequence _filterSequence;
      private readonly Instant _lastDataUpdateInstant;
      private NPLog _log;

      /// <summary>
      /// Keyed by artifact id; the entry's value type and kind (thread-safe or not) are fixed by
      /// whichever request inserted it first.
      /// </summary>
      private readonly ConcurrentDictionary<GarvovexArtifactId, Artifact> _artifacts = new ConcurrentDictionary<GarvovexArtifactId, Artifact>();

      #endregion

      #region Constructors

      public SimpleView(Cache cache, FilterSequence filterSequence, Instant lastDataUpdateInstant)
      {
        _cache = cache;
        _filterSequence = filterSequence;
        _lastDataUpdateInstant = lastDataUpdateInstant;
        _log = NPLogManager.GetLogger(GetType());
      }

      #endregion

      #region Properties

      public Cache Cache => _cache;

      public FilterSequence FilterSequence => _filterSequence;

      public Instant LastDataUpdateInstant => _lastDataUpdateInstant;

      #endregion

      #region Methods

      /// <summary>
      /// Uses object.Equals, so a null stored sequence matches only a null argument. Both the
      /// sequence and the instant must match for the view to count as valid.
      /// </summary>
      public bool IsValid(FilterSequence currentFilterSequence, Instant lastDataUpdateInstant)
      {
        return Equals(_filterSequence, currentFilterSequence)
               && _lastDataUpdateInstant == lastDataUpdateInstant;
      }

      #endregion

      #region Methods

      public bool TryGetValue<TArtifactType>(GarvovexArtifactId artifactId, out IGarvovexArtifact<TArtifactType> artifact)
      {
        if (!_artifacts.TryGetValue(artifactId, out var innerArtifact))
        {
          _log.DebugFormat("Get Cache Artifact of type {4} with id {3} for {0} with filter {1} and data at {2}: not found", _cache.ConnectionString, _filterSequence, _lastDataUpdateInstant, artifactId, typeof(TArtifactType));

          artifact = null;

          return false;
        }

        // The as cast gives null when the entry was stored under another TArtifactType, so a type
        // mismatch is reported as not found rather than thrown.
        artifact = innerArtifact as IGarvovexArtifact<TArtifactType>;

        _log.DebugFormat("Get Cache Artifact of type {5}  with id {3} for {0} with filter {1} and data at {2}: {4}found", _cache.ConnectionString, _filterSequence, _lastDataUpdateInstant, artifactId, artifact == null ? "not " : "", typeof(TArtifactType));

        return artifact != null;
      }

      public IGarvovexArtifact<TArtifactType> GetOrAdd<TArtifactType>(GarvovexArtifactId artifactId, GarvovexArtifactOptions options, Func<TArtifactType> create)
      {
        // Set only inside the value factory, so it stays null when an existing entry is returned,
        // and comparing it with the result tells whether this call created the entry.
        // ConcurrentDictionary may run the factory on several racing threads but keeps one result;
        // a thread whose instance was discarded therefore logs Get.
        Artifact artifact = null;
        var innerArtifact = (options.HasFlag(GarvovexArtifactOptions.ThreadSafe)
          ? _artifacts.GetOrAdd(artifactId, key => artifact = new ThreadSafeArtifact<TArtifactType>(key, create))
          : _artifacts.GetOrAdd(artifactId, key => artifact = new Artifact<TArtifactType>(key, create))) as IGarvovexArtifact<TArtifactType>;

        // Rejects an id reused with another TArtifactType (the cast gave null) or another
        // thread-safety choice. For example, an entry first added with ThreadSafe and later
        // requested with None gives false ^ true = true, so the call throws.
        if (innerArtifact == null || options.HasFlag(GarvovexArtifactOptions.ThreadSafe) ^ innerArtifact is IGarvovexThreadSafeArtifact<TArtifactType>)
        {
          _log.DebugFormat("Get Cache Artifact of type {4}  with id {3} for {0} with filter {1} and data at {2}: options mismatch", _cache.ConnectionString, _filterSequence, _lastDataUpdateInstant, artifactId, typeof(TArtifactType));

          throw ExceptionManager.DuplicateArtifactWithDifferentOptionsOrType(artifactId);
        }

        _log.DebugFormat("{5} Cache Artifact of type {4}  with id {3} for {0} with filter {1} and data at {2}: {6}", _cache.ConnectionString, _filterSequence, _lastDataUpdateInstant, artifactId, typeof(TArtifactType), Equals(artifact, innerArtifact) ? "Create" : "Get", Equals(artifact, innerArtifact) ? "created" : "found");

        return innerArtifact;
      }

      #endregion
    }

    #endregion

    #region Nested Types

    private class View : IGarvovexArtifactsView
    {
      #region Fields

      private readonly Cache _cache;

      private SimpleView _filterSequenceIndependantView;
      private SimpleView _filterSequenceDependantView;

      #endregion

      #region Constructors

      public View(Cache cache, SimpleView filterSequenceIndependantView, SimpleView filterSequenceDependantView)
      {
        _cache = cache;
        _filterSequenceIndependantView = filterSequenceIndependantView;
        _filterSequenceDependantView = filterSequenceDependantView;
      }

      #endregion

      #region Properties

      public Cache Cache => _cache;

      public SimpleView FilterSequenceIndependantView
      {
        get => _filterSequenceIndependantView;
        set => _filterSequenceIndependantView = value;
      }

      public SimpleView FilterSequenceDependantView
      {
        get => _filterSequenceDependantView;
        set => _filterSequenceDependantView = value;
      }

      #endregion

      #region IGarvovexArtifactsView Members

      /// <summary>
      /// The independent half is checked against null, matching how it was keyed, so it stays valid
      /// when the filter sequence changes. The dependent half needs the exact sequence, and both
      /// halves need the same instant.
      /// </summary>
      public bool IsValid(FilterSequence currentFilterSequence, Instant lastDataUpdateInstant)
      {
        return _filterSequenceIndependantView.IsValid(null, lastDataUpdateInstant)
               && _filterSequenceDependantView.IsValid(currentFilterSequence, lastDataUpdateInstant);
      }

      /// <summary>
      /// Only drops this View's references to both SimpleViews, so any later IsValid, GetOrAdd or
      /// Get on it dereferences null. The SimpleViews stay alive while other Views still reference
      /// them.
      /// </summary>
      public void Release()
      {
        _filterSequenceIndependantView = null;
        _filterSequenceDependantView = null;
      }

      public IGarvovexArtifact<TArtifactType> GetOrAdd<TArtifactType>(GarvovexArtifactId artifactId, GarvovexArtifactOptions options, Func<TArtifactType> create)
      {
        // Only the FilterSequenceIndependant bit picks the target view; the other flags are passed
        // on to SimpleView.GetOrAdd.
        if ((options & GarvovexArtifactOptions.FilterSequenceIndependant) == GarvovexArtifactOptions.FilterSequenceIndependant)
        {
          return _filterSequenceIndependantView.GetOrAdd(artifactId, options, create);
        }

        return _filterSequenceDependantView.GetOrAdd(artifactId, options, create);
      }

      /// <summary>
      /// Never sets FilterSequenceIndependant, so this overload and the next one always use the
      /// filter-dependent view.
      /// </summary>
      public IGarvovexArtifact<TArtifactType> GetOrAdd<TArtifactType>(GarvovexArtifactId artifactId, bool artifactIsThreadSafe, Func<TArtifactType> create)
      {
        return GetOrAdd(artifactId, artifactIsThreadSafe ? GarvovexArtifactOptions.ThreadSafe : GarvovexArtifactOptions.None, create);
      }

      public IGarvovexArtifact<TArtifactType> GetOrAdd<TArtifactType>(GarvovexArtifactId artifactId, Func<TArtifactType> create)
      {
        return GetOrAdd(artifactId, GarvovexArtifactOptions.None, create);
      }

      public IGarvovexThreadSafeArtifact<TArtifactType> GetOrAddThreadSafe<TArtifactType>(GarvovexArtifactId artifactId, bool artifactIsIndependantFromFilterSequence, Func<TArtifactType> create)
      {
        // The cast holds because, with the ThreadSafe flag set, SimpleView.GetOrAdd throws unless
        // the stored entry is a thread-safe artifact.
        return (IGarvovexThreadSafeArtifact<TArtifactType>)GetOrAdd(artifactId, GarvovexArtifactOptions.ThreadSafe | (artifactIsIndependantFromFilterSequence ? GarvovexArtifactOptions.FilterSequenceIndependant : GarvovexArtifactOptions.None), create);
      }

      public IGarvovexThreadSafeArtifact<TArtifactType> GetOrAddThreadSafe<TArtifactType>(GarvovexArtifactId artifactId, Func<TArtifactType> create)
      {
        return (IGarvovexThreadSafeArtifact<TArtifactType>)GetOrAdd(artifactId, GarvovexArtifactOptions.ThreadSafe, create);
      }

      public IGarvovexArtifact<TArtifactType> Get<TArtifactType>(GarvovexArtifactId artifactId, bool fromFilterIdependantCache = false)
      {
        // A miss and a type mismatch both yield null. The flag must name the view the artifact was
        // added to, since the two views are separate maps.
        var result = fromFilterIdependantCache
          ? _filterSequenceIndependantView.TryGetValue(artifactId, out IGarvovexArtifact<TArtifactType> artifact)
          : _filterSequenceDependantView.TryGetValue(artifactId, out artifact);

        return result ? artifact : null;
      }

      public GarvovexObjectArtifactId GetId<TGarvovexDocumentObject>(TGarvovexDocumentObject documentObject) where TGarvovexDocumentObject : IGarvovexDocumentObject
      {
        return new GarvovexObjectArtifactId(documentObject);
      }

      public GarvovexObjectArtifactId GetId<TGarvovexDocumentObject>(TGarvovexDocumentObject documentObject, System.Collections.Generic.IDictionary<string, object> additionalProperties) where TGarvovexDocumentObject : IGarvovexDocumentObject
      {
        return new GarvovexObjectArtifactId(documentObject, additionalProperties);
      }

      public GarvovexMemberArtifactId GetId<TGarvovexDocumentObject>(TGarvovexDocumentObject documentObject, MemberInfo memberInfo) where TGarvovexDocumentObject : IGarvovexDocumentObject
      {
        return new GarvovexMemberArtifactId(documentObject, memberInfo);
      }

      public GarvovexMemberArtifactId GetId<TGarvovexDocumentObject>(TGarvovexDocumentObject documentObject, MemberInfo memberInfo, System.Collections.Generic.IDictionary<string, object> additionalProperties) where TGarvovexDocumentObject : IGarvovexDocumentObject
      {
        return new GarvovexMemberArtifactId(documentObject, memberInfo, additionalProperties);
      }

      /// <summary>
      /// NoInlining keeps this method as a separate frame on the call stack. CallerMemberName fills
      /// memberName with the calling member's name when it is omitted.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public GarvovexMemberArtifactId GetIdForMember<TGarvovexDocumentObject>(TGarvovexDocumentObject documentObject, [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        where TGarvovexDocumentObject : IGarvovexDocumentObject
      {
        if (documentObject == null) throw new ArgumentNullException(nameof(documentObject));
        if (memberName == null) throw new ArgumentNullException(nameof(memberName));

        var memberInfo = GarvovexMemberArtifactId.GetCallingMemberInfo(documentObject.GetType(), 1, memberName);

        return new GarvovexMemberArtifactId(documentObject, memberInfo);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public GarvovexMemberArtifactId GetIdForMember<TGarvovexDocumentObject>(TGarvovexDocumentObject documentObject, System.Collections.Generic.IDictionary<string, object> additionalProperties, string memberName = null) where TGarvovexDocumentObject : IGarvovexDocumentObject
      {
        if (documentObject == null) throw new ArgumentNullException(nameof(documentObject));
        if (additionalProperties == null) throw new ArgumentNullException(nameof(additionalProperties));
        if (memberName == null) throw new ArgumentNullException(nameof(memberName));

        var memberInfo = GarvovexMemberArtifactId.GetCallingMemberInfo(documentObject.GetType(), 1, memberName);

        return new GarvovexMemberArtifactId(documentObject, memberInfo, additionalProperties);
      }

      #endregion
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// The non-generic base lets SimpleView hold artifacts of any value type in one map.
    /// </summary>
    private abstract class Artifact
    {
      #region Fields

      private readonly GarvovexArtifactId _artifactId;

      #endregion

      #region Constructors

      protected Artifact(GarvovexArtifactId artifactId)
      {
        _artifactId = artifactId;
      }

      #endregion

      #region Properties

      public GarvovexArtifactId ArtifactId => _artifactId;

      #endregion
    }

    #endregion

    #region Nested Types

    private class Artifact<TArtifactType> : Artifact, IGarvovexArtifact<TArtifactType>
    {
      #region Fields

      private readonly Lazy<TArtifactType> _artifact;

      private readonly object _sync = new object();

      #endregion

      #region Constructors

      public Artifact(GarvovexArtifactId artifactId, Func<TArtifactType> createArtifact)
        : base(artifactId)
      {
        // With its default thread-safety mode, Lazy runs createArtifact at most once even under
        // concurrent first access. If createArtifact throws, the same exception is rethrown on
        // every later access.
        _artifact = new Lazy<TArtifactType>(createArtifact);
      }

      #endregion

      #region IGarvovexArtifact Members

      /// <summary>
      /// The value is built before the lock is taken. Every callback on this artifact then runs
      /// under _sync, so callers using the same artifact are serialized, and the callback's result
      /// is returned as is.
      /// </summary>
      public T ExecuteOnArtifact<T>(Func<TArtifactType, T> code)
      {
        var artifact = _artifact.Value;

        lock (_sync)
        {
          return code(artifact);
        }
      }

      #endregion
    }

    #endregion

    #region Nested Types

    private class ThreadSafeArtifact<TArtifactType> : Artifact, IGarvovexThreadSafeArtifact<TArtifactType>
    {
      #region Fields

      private readonly Lazy<TArtifactType> _artifact;

      #endregion

      #region Constructors

      public ThreadSafeArtifact(GarvovexArtifactId artifactId, Func<TArtifactType> createArtifact)
        : base(artifactId)
      {
        _artifact = new Lazy<TArtifactType>(createArtifact);
      }

      #endregion

      #region IGarvovexThreadSafeArtifact<TArtifactType> Members

      public T ExecuteOnArtifact<T>(Func<TArtifactType, T> code)
      {
        // No lock is taken, so callbacks on the same artifact may run at the same time and the
        // value must tolerate shared use.
        return code(_artifact.Value);
      }

      /// <summary>
      /// Returns the value directly, building it on first read.
      /// </summary>
      public TArtifactType Value => _artifact.Value;

      #endregion
    }

    #endregion
  }
}
