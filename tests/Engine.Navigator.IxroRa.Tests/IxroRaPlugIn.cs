/*
 * Supplies an IxroRa navigator version adapter whose navigators do no work. The module registers
 * PlugInNavigatorFactory as IIxroRaNavigatorFactory, with metadata naming ApplicationClass and
 * Global. Each navigator the factory makes keeps its connection string and has no document. It
 * reports every filter as applied, answers every content request with null and gives
 * DateTime.MinValue for every timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autofac;
using Engine.Navigator.IxroRa.QV;
using Garvovex.IxroRa11;
using Garvovex.Printing;

namespace Engine.Navigator.IxroRa.Tests
{
    // This assembly is named Engine.Navigator.IxroRa.Tests.dll and sits beside
    // Engine.Navigator.IxroRa.dll; it holds a IIxroRaNavigator, so the navigator Module's scan
    // takes it for a version adapter and registers this module, as it does for a real adapter.
    public class IxroRaPlugInModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // With no lifetime call, Autofac makes a new factory on each resolve. The metadata
            // sets ApplicationClass as CoClassType and Global as GlobalType.
            builder.RegisterType<PlugInNavigatorFactory>().As<IIxroRaNavigatorFactory>()
                .WithMetadata<IxroRaNavigatorMetadata>(m => m
                    .For(x => x.CoClassType, typeof(ApplicationClass))
                    .For(x => x.GlobalType, typeof(Global)));
        }
    }

    public class PlugInNavigatorFactory : IIxroRaNavigatorFactory
    {
        public IIxroRaNavigator GetIxroRa(IxroRaConnectionString connectionString, CancellationToken cancellationToken) => new PlugInNavigator(connectionString);

        public IIxroRaConnectionStringDiagnoser GetDiagnoser() => null;
    }

    public class PlugInNavigator : IIxroRaNavigator
    {
        public PlugInNavigator(IxroRaConnectionString connectionString) { ConnectionString = connectionString; }

        public IxroRaConnectionString ConnectionString { get; }
        public IIxroRaDocument Document => null;

        public IFilterResponse Filter(IFilterRequest request) => new AppliedFilterResponse();
        /// <summary>
        /// Returns one null response per request. ToList runs the projection once, so the result's
        /// count equals the number of requests.
        /// </summary>
        public IEnumerable<IContentResponse> Process(IEnumerable<IContentRequest> requests) => requests.Select(r => (IContentResponse)null).ToList();
        public DateTime OpenDocumentReloadTimestamp() => DateTime.MinValue;
        public DateTime LastDocumentReloadTimestamp() => DateTime.MinValue;
        public DateTime OpenMetadataReloadTimestamp() => DateTime.MinValue;
        public DateTime LastMetadataReloadTimestamp() => DateTime.MinValue;
        public void Close() { }
        public DateTime StartupTimestamp => DateTime.MinValue;
    }
}
