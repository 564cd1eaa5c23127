using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Engine.Navigator.SelneTro.SDK.Tests
{
    // One app for the stand-in engine (written to SELNETRO_ENGINE_DATA), with the stand-ins of the
    // SelneTro services (repository on 127.0.0.1:4242, ticket API on 4243) and of the web renderer.
    public sealed class SelneTroHost : IDisposable
    {
        /// <summary>
        /// The same id is placed in the connection string and in the app's "id", so the connection
        /// string refers to the app that the constructor writes.
        /// </summary>
        public const string AppId = "0b0e9d5c-1f0a-4c6b-9d3e-2f5a7c9e1b11";
        public const string ConnectionString = @"Navigator=SelneTro;ProxyUrl=http://127.0.0.1:4242/;AppId=" + AppId + @";Identity=DOM\user";

        private readonly Grpc.Core.Server _renderer;
        public readonly SelneTroServices.StandIn.Services Services;
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each host gets its own folder
        /// name.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "selnetro-" + Guid.NewGuid().ToString("N"));

        public SelneTroHost()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "sales.json"), App.ToString());
            Environment.SetEnvironmentVariable("SELNETRO_ENGINE_DATA", Folder);
            _renderer = ReportingWebRenderer.StandIn.Program.Start("127.0.0.1", 50051);
            Services = SelneTroServices.StandIn.Program.Start("127.0.0.1", 4242, 4243, "127.0.0.1:4747", true);
        }

        /// <summary>
        /// Newtonsoft accepts this relaxed JSON, with unquoted names and single-quoted strings.
        /// From the rows, Sum(Amount) by Region is North 10+5=15 and South 20, by Product it is A
        /// 10 and B 25, and Count(Amount) is 3. Bookmark bm1 selects Region South only.
        /// </summary>
        static readonly JObject App = JObject.Parse(@"{
          id: '" + AppId + @"', name: 'Sales', lastReloadTime: '2020-01-02T00:00:00.000Z',
          rows: [ { Region: 'North', Product: 'A', Amount: 10 }, { Region: 'South', Product: 'B', Amount: 20 }, { Region: 'North', Product: 'B', Amount: 5 } ],
          variables: [ { name: 'vTotal', definition: '=Sum(Amount)' }, { name: 'vLabel', definition: 'Budget' }, { name: 'vLimit', definition: '30' } ],
          sheets: [ { id: 'sh1', title: 'Overview', columns: 24, rows: 12, cells: [ { name: 'ch1', col: 0, row: 0, colspan: 12, rowspan: 6 }, { name: 'tb1', col: 12, row: 0, colspan: 12, rowspan: 6 } ] } ],
          objects: [
            { qInfo: { qId: 'ch1', qType: 'barchart' }, title: 'By region',
              qHyperCubeDef: { qDimensions: [ { qDef: { qFieldDefs: [ 'Region' ], qFieldLabels: [ 'Region' ] } } ], qMeasures: [ { qDef: { qDef: 'Sum(Amount)', qLabel: 'Total' } } ], qMode: 'DATA_MODE_STRAIGHT' } },
            { qInfo: { qId: 'tb1', qType: 'table' }, title: { qStringExpression: { qExpr: '=\'Rows: \' & Count(Amount)' } },
              qHyperCubeDef: { qDimensions: [ { qDef: { qFieldDefs: [ 'Product' ], qFieldLabels: [ 'Product' ] } } ], qMeasures: [ { qDef: { qDef: 'Sum(Amount)', qLabel: 'Total' } } ], qMode: 'DATA_MODE_STRAIGHT' } } ],
          bookmarks: { bm1: { Region: [ 'South' ] } }
        }");

        public void Dispose()
        {
            // The renderer shutdown is waited on before the services are disposed. If the folder
            // is still in use, the IOException is swallowed so teardown does not fail.
            _renderer.ShutdownAsync().Wait();
            Services.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
