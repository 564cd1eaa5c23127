using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Garvovex.JaldaRex.Engine.Consumer;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Xunit;

namespace Garvovex.JaldaRex.Engine.Tests
{
    /// <summary>
    /// A SelneTro connection resolved as an Engine resolves it, with the Engine's shipped settings
    /// (its App.config is this project's): the Engine's navigator module, the resolver's Start
    /// bookmark, then each request through ContentRequestExecutor, against an app made in
    /// SELNETRO_ENGINE_DATA and the stand-ins of the SelneTro services and of the web renderer.
    /// </summary>
    [Collection("engine")]
    public class SelneTroContentTests
    {
        private const string AppId = "5d1c2b7e-4a3f-4e8b-9c1d-7f6e5a4b3c2d";
        private const string ConnectionString = @"Navigator=SelneTro;ProxyUrl=http://127.0.0.1:4242/;AppId=" + AppId + @";Identity=DOM\user";

        private const string App = @"{ ""id"": """ + AppId + @""", ""name"": ""Orders"",
          ""rows"": [ { ""Region"": ""North"", ""Amount"": 10 }, { ""Region"": ""South"", ""Amount"": 20 } ],
          ""variables"": [ { ""name"": ""vTotal"", ""definition"": ""=Sum(Amount)"" } ],
          ""sheets"": [ { ""id"": ""sh1"", ""title"": ""Orders"", ""columns"": 24, ""rows"": 12, ""cells"": [ { ""name"": ""tb1"", ""col"": 0, ""row"": 0, ""colspan"": 12, ""rowspan"": 6 } ] } ],
          ""objects"": [ { ""qInfo"": { ""qId"": ""tb1"", ""qType"": ""table"" }, ""title"": ""By region"", ""qHyperCubeDef"": { ""qMode"": ""DATA_MODE_STRAIGHT"",
            ""qDimensions"": [ { ""qDef"": { ""qFieldDefs"": [ ""Region"" ], ""qFieldLabels"": [ ""Region"" ] } } ], ""qMeasures"": [ { ""qDef"": { ""qDef"": ""Sum(Amount)"", ""qLabel"": ""Total"" } } ] } } ] }";

        [Fact]
        public void Resolves_a_table_a_value_and_an_image_after_a_field_value_search_and_keeps_the_start_bookmark_across_a_metadata_request()
        {
            var folder = Path.Combine(Path.GetTempPath(), "selnetro-engine-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "orders.json"), App);
            Environment.SetEnvironmentVariable("SELNETRO_ENGINE_DATA", folder);
            var renderer = ReportingWebRenderer.StandIn.Program.Start("127.0.0.1", 50051);
            var builder = new ContainerBuilder();
            builder.RegisterModule(new global::Engine.Navigator.SelneTro.Module());
            try
            {
                using (var services = SelneTroServices.StandIn.Program.Start("127.0.0.1", 4242, 4243, "127.0.0.1:4747", true))
                using (var container = builder.Build())
                {
                    var navigator = container.Resolve<Func<string, CancellationToken, IContentNavigator>>()(ConnectionString, CancellationToken.None);
                    var executor = new ContentRequestExecutor(navigator);
                    IContentResponse Resolve(IContentRequest request)
                    {
                        executor.Process(request);
                        return executor.Responses.Single();
                    }

                    navigator.Filter(new ClearAllSelectionsRequest());
                    navigator.Filter(new CreateBookmarkRequest("start"));

                    Assert.IsType<IxroRaDocumentMetadataResponse>(Resolve(new IxroRaDocumentMetadataRequest(Guid.NewGuid(), ConnectionString, Guid.NewGuid())));
                    // The search selects what it finds; the content after it is still computed on no selections.
                    var found = Assert.IsType<FieldFiltredValuesResponse>(Resolve(new FieldFiltredValuesRequest(Guid.NewGuid(), @"F\Region", ConnectionString, Guid.NewGuid()) { FilterText = "S" }));
                    Assert.Equal("South", Assert.Single(found.Values).DisplayValue);
                    var table = Assert.IsType<TableNodeResponse>(Resolve(new TableNodeRequest(@"O\tb1", Guid.NewGuid(), ConnectionString, Guid.NewGuid())));
                    var value = Assert.IsType<SingleValueNodeResponse>(Resolve(new SingleValueNodeRequest(@"V\vTotal", Guid.NewGuid(), ConnectionString, Guid.NewGuid())));
                    var image = Assert.IsType<ImageNodeResponse>(Resolve(new ImageNodeRequest(@"O\tb1", Guid.NewGuid(), ConnectionString, Guid.NewGuid())));

                    Assert.Equal(new byte[] { 0x50, 0x4B }, table.RawBytes.Take(2));
                    Assert.Equal(30.0, value.Value);
                    Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, image.RawBytes.Take(4));
                    Assert.IsType<AppliedFilterResponse>(navigator.Filter(new DeleteBookmarkRequest("start")));
                    navigator.Close();
                }
            }
            finally
            {
                renderer.ShutdownAsync().Wait();
                Directory.Delete(folder, true);
            }
        }
    }
}
