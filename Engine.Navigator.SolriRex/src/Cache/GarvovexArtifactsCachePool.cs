/*
 * Hands out per-connection artifact caches whose views are keyed by filter sequence and data
 * update instant. The pool's GetOrAdd creates a new Cache on each call. A Cache's GetOrAdd returns
 * a View that pairs a filter-independent SimpleView with a filter-specific one, and it reuses
 * SimpleViews through weak references while any View still holds them. Release at either level
 * clears the caller's reference, and releasing a View also nulls its SimpleViews.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using NodaTime;

using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Printing.Filters;

namespace Engine.Navigator.SolriRex.Cache
{
  public abstract partial class GarvovexArtifactsCachePool : IGarvovexArtifactsCachePool
  {
    #region Fields

    private readonly NPLog _log;

    #endregion

    #region Nested Types

    private class Cache : IGarvovexArtifactsCache
    {
      #region Fields

      private readonly ConnectionString _connectionString;
      private readonly NPLog _log;

      /// <summary>
      /// Weak references let a SimpleView and its artifacts be collected once no View holds it. A
      /// collected entry is overwritten the next time its key is requested.
      /// </summary>
      private readonly ConcurrentDictionary<Tuple<FilterSequence, Instant>, WeakReference<SimpleView>> _views = new ConcurrentDictionary<Tuple<FilterSequence, Instant>, WeakReference<SimpleView>>();

      #endregion

      #region Constructors

      public Cache(ConnectionString connectionString)
      {
        _connectionString = connectionString;
        _log = NPLogManager.GetLogger(GetType());
      }

      #endregion

      #region IGarvovexArtifactsCache

      public ConnectionString ConnectionString => _connectionString;

      private SimpleView InnerGetOrAdd(FilterSequence filterSequence, Instant lastDataUpdateInstant)
      {
        var key = Tuple.Create(filterSequence, lastDataUpdateInstant);

        if (_views.TryGetValue(key, out var cacheViewRef) && cacheViewRef.TryGetTarget(out var data))
        {
          _log.DebugFormat("Get Cache View for {0} with filter {1} and data at {2}", _connectionString, filterSequence, lastDataUpdateInstant);

          return data;
        }

        // The first lookup above is lock-free. Repeating it under the lock means racing threads
        // that both missed end up sharing one new SimpleView instead of each making their own.
        lock (_views)
        {
          if (_views.TryGetValue(key, out cacheViewRef) && cacheViewRef.TryGetTarget(out data))
          {
            _log.DebugFormat("Get Cache View for {0} with filter {1} and data at {2}", _connectionString, filterSequence, lastDataUpdateInstant);

            return data;
          }

          _log.DebugFormat("Create Cache View for {0} with filter {1} and data at {2}", _connectionString, filterSequence, lastDataUpdateInstant);

          data = new SimpleView(this, filterSequence, lastDataUpdateInstant);

          _views[key] = new WeakReference<SimpleView>(data);

          return data;
        }
      }

      public IGarvovexArtifactsView GetOrAdd(FilterSequence filterSequence, Instant lastDataUpdateInstant)
      {
        // Null is rejected because null is the key of the filter-independent view fetched on the
        // next line.
        if (filterSequence == null) throw new ArgumentNullException(nameof(filterSequence));

        var cacheFilterSequenceIndependantView = InnerGetOrAdd(null, lastDataUpdateInstant);

        var cacheFilterSequenceDependantView = InnerGetOrAdd(filterSequence, lastDataUpdateInstant);

        return new View(this, cacheFilterSequenceIndependantView, cacheFilterSequenceDependantView);
      }

      public void Release(ref IGarvovexArtifactsView view)
      {
        // Interlocked.Exchange clears the caller's variable atomically, so a second Release
        // through the same variable, or a value that is not a View, returns here.
        if (!(Interlocked.Exchange(ref view, null) is View disposableView)) return;
        // Logged before disposableView.Release, because that call nulls the SimpleViews these
        // lines read.
        _log.DebugFormat("Release Cache View for {0} with filter {1} and data at {2}", disposableView.Cache.ConnectionString, disposableView.FilterSequenceDependantView.FilterSequence, disposableView.FilterSequenceDependantView.LastDataUpdateInstant);
        _log.DebugFormat("Release Cache View for {0} with filter {1} and data at {2}", disposableView.Cache.ConnectionString, disposableView.FilterSequenceIndependantView.FilterSequence, disposableView.FilterSequenceIndependantView.LastDataUpdateInstant);
        disposableView.Release();
      }

      #endregion
    }

    #endregion

    #region Constructors

    protected GarvovexArtifactsCachePool()
    {
      _log = NPLogManager.GetLogger(GetType());
    }

    #endregion

    #region IGarvovexArtifactsCachePool

    public IGarvovexArtifactsCache GetOrAdd(ConnectionString connectionString)
    {
      _log.DebugFormat("Get Cache Manager for {0}", connectionString);

      // A new Cache is made on every call, so two calls with the same connection string share no
      // views or artifacts.
      return new Cache(connectionString);
    }

    public void Release(ref IGarvovexArtifactsCache cache)
    {
      var disposableCache = cache as Cache;
      // Clears the caller's reference; apart from logging, nothing else is released.
      cache = null;
      if (disposableCache == null) return;

      _log.DebugFormat("Release Cache Manager for {0}", disposableCache.ConnectionString);
    }

    #endregion
  }
}
