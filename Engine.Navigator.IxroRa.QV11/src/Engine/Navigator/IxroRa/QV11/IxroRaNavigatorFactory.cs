/*
 * Creates navigators over documents in the host application, reusing a document picked up from an
 * already-running host when one matches the requested connection string and otherwise opening a
 * new one from the host path. The constructor asks the base class for the host path and the
 * running hosts' globals. It wraps each global as a document and caches it by connection string.
 * GetIxroRa takes a cached document out of the cache, so each cached document is handed out at
 * most once. It then pairs the document with the resolver factories in a new navigator.
 */
using Autofac.Features.Indexed;
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV11.Resolvers.Contents;
using Engine.Navigator.IxroRa.QV11.Resolvers.Filters;
using Engine.Navigator.IxroRa.Services;
using Garvovex.IxroRa11;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Engine.Navigator.IxroRa.QV11
{
    internal class IxroRaNavigatorFactory : IxroRaBaseFactory, IIxroRaNavigatorFactory
    {
        private readonly string _qvPath;
        /// <summary>
        /// Documents found at construction. Entries are removed on first use, so a later request
        /// for the same connection string opens a fresh document.
        /// </summary>
        private readonly ConcurrentDictionary<IxroRaConnectionString, IxroRaDocument> _initialDocuments;
        private readonly IIndex<Type, Func<IFilterRequestResolver>> _filterRequestResolverFactories;
        private readonly IIndex<Tuple<Type, Type>, Func<IContentRequestResolver>> _contentRequestResolverFactories;
        private readonly Func<IxroRaConnectionString.LocalAndServerBuilder> _getLocalAndServerBuilder;
        private readonly IIxroRaArtifactsCachePool _artifactsCachePool;
        private readonly IIxroRaWindowMonitor _windowMonitor;

        /// <summary>
        /// Finds the host executable and the hosts already running. Each running host that has
        /// exactly one document open is wrapped now and kept for the first request on that
        /// document's connection string.
        /// </summary>
        public IxroRaNavigatorFactory(
            IEnumerable<Lazy<Func<IIxroRaNavigatorFactory>, IxroRaNavigatorMetadata>> ixroRaNavigatorFactories,
            IIndex<Type, Func<IFilterRequestResolver>> filterRequestResolverFactories,
            IIndex<Tuple<Type, Type>, Func<IContentRequestResolver>> contentRequestResolverFactories,
            Func<IxroRaConnectionString.LocalAndServerBuilder> getLocalAndServerBuilder,
            IIxroRaArtifactsCachePool artifactsCachePool,
            IIxroRaWindowMonitor windowMonitor)
            : base(ixroRaNavigatorFactories)
        {
            _filterRequestResolverFactories = filterRequestResolverFactories;
            _contentRequestResolverFactories = contentRequestResolverFactories;
            _getLocalAndServerBuilder = getLocalAndServerBuilder;
            _artifactsCachePool = artifactsCachePool;
            _windowMonitor = windowMonitor;
            _initialDocuments = new ConcurrentDictionary<IxroRaConnectionString, IxroRaDocument>();

            // On failure the dictionary stays empty, so every later request opens a new document
            // using whatever path was written to _qvPath.
            if (!FindIxroRasStartupInfo(out _qvPath, out var ixroRaGlobals, out _)) return;

            // A null globals list is treated as empty, and entries that are not Global are
            // skipped.
            foreach (var global in (ixroRaGlobals ?? new object[0]).OfType<Global>())
            {
                var document = new IxroRaDocument(global, getLocalAndServerBuilder, artifactsCachePool, windowMonitor);
                // Invalid documents are closed instead of cached. A later document with an already
                // cached connection string fails TryAdd and is closed too, so the first one found
                // wins.
                if (!document.IsValid() || !_initialDocuments.TryAdd(document.ConnectionString, document))
                {
                    document.Close();
                }
            }
        }

        public IIxroRaNavigator GetIxroRa(IxroRaConnectionString connectionString, System.Threading.CancellationToken cancellationToken)
        {
            // TryRemove is atomic, so when two callers race on one connection string only one of
            // them gets the cached document and the other opens a new one.
            if (!_initialDocuments.TryRemove(connectionString, out IxroRaDocument document))
                document = new IxroRaDocument(_qvPath, connectionString, cancellationToken, _getLocalAndServerBuilder, _artifactsCachePool, _windowMonitor);

            return new IxroRaNavigator(document, _filterRequestResolverFactories, _contentRequestResolverFactories);
        }

        public IIxroRaConnectionStringDiagnoser GetDiagnoser()
        {
            return new IxroRaConnectionStringDiagnoser(_getLocalAndServerBuilder);
        }
    }
}
