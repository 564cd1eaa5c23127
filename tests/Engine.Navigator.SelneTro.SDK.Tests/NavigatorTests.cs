/*
 * Runs the SelneTro navigator against the host fixture's engine and proxy. The tests cover opening
 * an app, content requests, filters, datasets, conditions, metadata import, exports, rendering, a
 * web-socket round trip and diagnosis. Each test opens a navigator through WithNavigator, which
 * builds a fresh container, resolves the string-and-token navigator factory and closes the
 * navigator afterwards. Requests go in through Process and come back one response per request,
 * while Filter changes the selection that later requests are answered in. The fixture, its folder
 * and its AllowHttp switch are shared by every test in the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Autofac;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Diagnostics;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Engine.Navigator.SelneTro.SDK.Tests
{
    public class NavigatorTests : IClassFixture<SelneTroHost>
    {
        private readonly SelneTroHost _host;

        public NavigatorTests(SelneTroHost host)
        {
            _host = host;
            // xUnit builds a new class instance for each test while the fixture is shared, so
            // resetting AllowHttp here undoes the test that turns it off before the next test
            // runs.
            _host.Services.AllowHttp = true;
        }

        /// <summary>
        /// Each call builds a container holding only the SelneTro module. The finally block closes
        /// the navigator even when an assertion throws, and the container is disposed after that.
        /// Tests that need another app pass a connection string with the app id replaced.
        /// </summary>
        private static void WithNavigator(Action<IContentNavigator> test, string connectionString = SelneTroHost.ConnectionString)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new Engine.Navigator.SelneTro.Module());
            using (var container = builder.Build())
            {
                var navigator = container.Resolve<Func<string, CancellationToken, IContentNavigator>>()(connectionString, CancellationToken.None);
                try { test(navigator); }
                finally { navigator.Close(); }
            }
        }

        /// <summary>
        /// Sends a single request and asserts exactly one response of the expected type, returning
        /// it typed.
        /// </summary>
        private static T Process<T>(IContentNavigator navigator, IContentRequest request) => Assert.IsType<T>(navigator.Process(new[] { request }).Single());

        /// <summary>
        /// Every call gets fresh ids, so several formulas in one batch stay distinct.
        /// </summary>
        private static FormulaNodeRequest Formula(string formula) => new FormulaNodeRequest(Guid.NewGuid(), SelneTroHost.ConnectionString, Guid.NewGuid()) { Formula = formula };

        [Fact]
        public void Plug_in_is_found_by_the_navigator_scan_and_opens_the_app_on_an_engine_the_repository_names()
        {
            WithNavigator(navigator =>
            {
                // The content navigator wraps a Sense navigator, which exposes the engine session,
                // the engine URI and the chart ids.
                var sense = Assert.IsAssignableFrom<ISenseNavigator>(Assert.IsType<SelneTroContentNavigator>(navigator).SenseNavigator);
                Assert.StartsWith("np17-", sense.GetSessionToken());
                Assert.Equal(new Uri("https://127.0.0.1:4747/"), sense.GetEngineUri());
                Assert.Equal(new[] { "ch1", "tb1" }, sense.GetAllChartIDs());
                // The reload timestamp is compared as a UTC date, so the local time zone cannot
                // shift it.
                Assert.Equal(new DateTime(2020, 1, 2), navigator.OpenDocumentReloadTimestamp().ToUniversalTime().Date);
            });
        }

        [Fact]
        public void Content_requests_are_resolved_and_answered_in_request_order()
        {
            WithNavigator(navigator =>
            {
                var cs = SelneTroHost.ConnectionString;
                var requests = new IContentRequest[]
                {
                    Formula("Sum(Amount)"),
                    new SingleValueNodeRequest(@"V\vTotal", Guid.NewGuid(), cs, Guid.NewGuid()),
                    new SingleValueNodeRequest(@"V\vLabel", Guid.NewGuid(), cs, Guid.NewGuid()),
                    new TitleNodeRequest(@"O\tb1", Guid.NewGuid(), cs, Guid.NewGuid()),
                    new DatasetFieldNodeRequest(@"F\Region", Guid.NewGuid(), cs, Guid.NewGuid()),
                };

                // The batch mixes formula, variable, title and field requests, and the responses
                // must come back in the same order, matched by RequestId.
                var responses = navigator.Process(requests).ToArray();

                Assert.Equal(requests.Select(r => r.RequestId), responses.Select(r => r.RequestId));
                // vTotal evaluates to the same 35 as Sum(Amount) over the whole app. vLabel's text
                // is read from DisplayValue, and tb1's title and Region's first value come back as
                // text.
                Assert.Equal(35.0, Assert.IsType<FormulaNodeResponse>(responses[0]).Value);
                Assert.Equal(35.0, Assert.IsType<SingleValueNodeResponse>(responses[1]).Value);
                Assert.Equal("Budget", Assert.IsType<SingleValueNodeResponse>(responses[2]).DisplayValue);
                Assert.Equal("Rows: 3", (string)Assert.IsType<TitleNodeResponse>(responses[3]).DisplayValue);
                Assert.Equal("North", Assert.IsType<DatasetFieldNodeResponse>(responses[4]).Value.Value);
            });
        }

        [Fact]
        public void Filters_change_the_selection_the_content_is_resolved_in()
        {
            WithNavigator(navigator =>
            {
                // Selections carry over within the session: the sum is 35 with none, 20 under bm1,
                // 15 after the Region filter to North, and 35 again once everything is cleared.
                Assert.IsType<AppliedFilterResponse>(navigator.Filter(new ApplyBookmarkRequest("bm1")));
                Assert.Equal(20.0, Process<FormulaNodeResponse>(navigator, Formula("Sum(Amount)")).Value);

                var filter = new Filter(new[] { new FilterField("Region", Guid.Empty, true, new[] { new FilterFieldValue("North", FilterFieldValueType.Text) }) });
                Assert.IsType<AppliedFilterResponse>(navigator.Filter(new ApplyFilterRequest { Filter = filter }));
                Assert.Equal(15.0, Process<FormulaNodeResponse>(navigator, Formula("Sum(Amount)")).Value);

                Assert.IsType<AppliedFilterResponse>(navigator.Filter(new ClearAllSelectionsRequest()));
                Assert.Equal(35.0, Process<FormulaNodeResponse>(navigator, Formula("Sum(Amount)")).Value);
            });
        }

        [Fact]
        public void Filter_formulas_are_materialized_into_values_of_the_current_selection()
        {
            WithNavigator(navigator =>
            {
                navigator.Filter(new ApplyBookmarkRequest("bm1"));
                // One value is a formula and one is plain text. Under bm1, Only(Product) evaluates
                // to B, so materialization yields B then A in the given order and leaves no value
                // as a formula.
                var filter = new Filter(new[] { new FilterField("Product", Guid.Empty, false, new[] { new FilterFieldValue("Only(Product)", FilterFieldValueType.Formula), new FilterFieldValue("A", FilterFieldValueType.Text) }) });

                var response = Process<FilterMaterializationResponse>(navigator, new FilterMaterializationRequest(Guid.NewGuid(), SelneTroHost.ConnectionString, new FilterSequence(new[] { filter }, null), Guid.NewGuid()));

                var values = response.FilterSequenceMaterialized.Filters.Single().Fields.Single().Values;
                Assert.Equal(new[] { "B", "A" }, values.Select(v => v.StringValue));
                Assert.DoesNotContain(values, v => v.IsEvaluateType);
            });
        }

        [Fact]
        public void Filters_that_cannot_apply_are_reported_unapplied()
        {
            WithNavigator(navigator =>
            {
                var absentValue = new Filter(new[] { new FilterField("Region", Guid.Empty, true, new[] { new FilterFieldValue("West", FilterFieldValueType.Text) }) });
                var absentField = new Filter(new[] { new FilterField("Country", Guid.Empty, true, new[] { new FilterFieldValue("X", FilterFieldValueType.Text) }) });

                // Four refused cases: a bookmark the app lacks, a value Region lacks, a field the
                // app lacks, and a field given no values. None of them throws; each one returns
                // UnappliedFilterResponse.
                Assert.IsType<UnappliedFilterResponse>(navigator.Filter(new ApplyBookmarkRequest("none")));
                Assert.IsType<UnappliedFilterResponse>(navigator.Filter(new ApplyFilterRequest { Filter = absentValue }));
                Assert.IsType<UnappliedFilterResponse>(navigator.Filter(new ApplyFilterRequest { Filter = absentField }));
                Assert.IsType<UnappliedFilterResponse>(navigator.Filter(new ApplyFilterRequest { Filter = new Filter(new[] { new FilterField("Region", Guid.Empty, true) }) }));
            });
        }

        [Fact]
        public void Field_and_object_datasets_are_paged_from_the_current_selection()
        {
            WithNavigator(navigator =>
            {
                var cs = SelneTroHost.ConnectionString;
                navigator.Filter(new ApplyBookmarkRequest("bm1"));

                // Page 0 of the Product field holds only B under bm1, all on one page. The ch1
                // dataset exposes only its Region dimension, and under bm1 that dimension holds
                // South alone.
                var field = Process<CustomDatasetNodeResponse>(navigator, new CustomDatasetNodeRequest(Guid.NewGuid(), cs, 0, new[] { @"F\Product" }, null, null, Guid.NewGuid()));
                var chart = Process<DatasetNodeResponse>(navigator, new DatasetNodeRequest(Guid.NewGuid(), cs, @"O\ch1", 0, null, Guid.NewGuid()));

                Assert.Equal(new[] { "B" }, field.DatasetFieldValues.Select(row => row.Single().StringValue));
                Assert.Equal(1, field.TotalPages);
                Assert.Equal(new[] { @"F\Region" }, chart.DatasetFieldIds);
                Assert.Equal(new[] { "South" }, chart.DatasetFieldValues.SelectMany(row => row).Select(v => v.StringValue));
            });
        }

        [Fact]
        public void Others_row_of_a_limited_dimension_is_left_out_of_the_object_dataset()
        {
            // The stand-in engine applies no dimension limit, so the "others" row is a row of the data.
            File.WriteAllText(Path.Combine(_host.Folder, "limited.json"), @"{ id: '5d1c7e2a-8b3f-4e6a-9c0d-1a2b3c4d5e6f', name: 'Limited',
              rows: [ { Region: 'North', Amount: 10 }, { Region: 'Rest', Amount: 5 } ],
              objects: [ { qInfo: { qId: 'ch2', qType: 'barchart' }, qHyperCubeDef: { qMode: 'DATA_MODE_STRAIGHT', qMeasures: [ { qDef: { qDef: 'Sum(Amount)' } } ],
                qDimensions: [ { qDef: { qFieldDefs: [ 'Region' ], othersLabel: '=\'Rest\'' }, qOtherTotalSpec: { qOtherMode: 'OTHER_COUNTED' } } ] } } ] }");
            // The new app is reached by swapping the fixture's app id for the name Limited given
            // in the JSON written above.
            var cs = SelneTroHost.ConnectionString.Replace(SelneTroHost.AppId, "Limited");
            WithNavigator(navigator =>
            {
                var chart = Process<DatasetNodeResponse>(navigator, new DatasetNodeRequest(Guid.NewGuid(), cs, @"O\ch2", 0, null, Guid.NewGuid()));

                // The dimension's othersLabel evaluates to Rest, so the row whose Region is Rest
                // counts as the others row and is left out, leaving North alone.
                Assert.Equal(new[] { "North" }, chart.DatasetFieldValues.SelectMany(row => row).Select(v => v.StringValue));
            }, cs);
        }

        [Fact]
        public void Field_values_matching_a_search_are_listed()
        {
            WithNavigator(navigator =>
            {
                // FilterText takes wildcards: *orth* matches North but not South.
                var response = Process<FieldFiltredValuesResponse>(navigator, new FieldFiltredValuesRequest(Guid.NewGuid(), @"F\Region", SelneTroHost.ConnectionString, Guid.NewGuid()) { FilterText = "*orth*" });

                Assert.Equal(new[] { "North" }, response.Values.Select(v => v.DisplayValue));
            });
        }

        [Fact]
        public void Conditions_combine_chart_rules_and_expression_rules()
        {
            WithNavigator(navigator =>
            {
                // met needs ch1 to have values, vTotal (35) to be above 30, and vLabel to equal
                // Budget; all three hold.
                var met = new ConditionRequest(Guid.NewGuid(), Guid.NewGuid(), new ConditionRuleRequest[]
                {
                    new ConditionChartRuleRequest { ChartId = @"O\ch1", HasValues = ChartRuleItemHasValuesOptions.HasValues },
                    new ConditionExpressionRuleRequest { LeftVariableId = @"V\vTotal", Operator = ConditionRulesOperatorRequest.GreaterThan, RightConstant = "30" },
                    new ConditionExpressionRuleRequest { LeftVariableId = @"V\vLabel", Operator = ConditionRulesOperatorRequest.Equal, RightConstant = "Budget" },
                });
                // This rule compares two variables. vTotal at or below vLimit is false here, so
                // vLimit is below 35.
                var notMet = new ConditionRequest(Guid.NewGuid(), Guid.NewGuid(), new ConditionRuleRequest[]
                {
                    new ConditionExpressionRuleRequest { LeftVariableId = @"V\vTotal", Operator = ConditionRulesOperatorRequest.LessOrEqual, RightVariableId = @"V\vLimit" },
                });
                // ch1 has values, so a rule asking for none fails.
                var emptyChart = new ConditionRequest(Guid.NewGuid(), Guid.NewGuid(), new ConditionRuleRequest[]
                {
                    new ConditionChartRuleRequest { ChartId = @"O\ch1", HasValues = ChartRuleItemHasValuesOptions.HasNoValues },
                });

                var response = Process<ConditionPlanNodeResponse>(navigator, new ConditionPlanNodeRequest(Guid.NewGuid(), new List<ConditionRequest> { met, notMet, emptyChart }, SelneTroHost.ConnectionString, Guid.NewGuid()));

                // ValueMap is keyed by condition id, so the results are read back in the order the
                // conditions were built.
                Assert.Equal(new[] { true, false, false }, new[] { met, notMet, emptyChart }.Select(c => response.ValueMap[c.Id]));
            });
        }

        [Fact]
        public void Metadata_import_lists_variables_sheets_objects_and_fields_with_their_values()
        {
            WithNavigator(navigator =>
            {
                // At most 10 values per field are prefetched. Region has two, so both are listed
                // along with the full count of 2.
                var response = Process<IxroRaDocumentMetadataResponse>(navigator, new IxroRaDocumentMetadataRequest(Guid.NewGuid(), SelneTroHost.ConnectionString, Guid.NewGuid()) { MaxPerFieldPrefetchedValues = 10 });

                var metadata = response.Metadata;
                Assert.Equal(new[] { @"V\vTotal", @"V\vLabel", @"V\vLimit" }, metadata.Variables.Select(v => v.Id));
                // Objects list the sheet first, then ch1 and tb1. tb1's name is its title text,
                // the same "Rows: 3" that the title request returns.
                Assert.Equal(new[] { @"S\sh1:Overview:sheet", @"O\ch1:By region:barChart", @"O\tb1:Rows: 3:table" }, metadata.Objects.Select(o => $"{o.Id}:{o.Name}:{o.Type}"));
                var region = metadata.Fields.Single(f => f.Name == "Region");
                Assert.Equal(2, region.ValuesCount);
                Assert.Equal(new[] { "North", "South" }, region.Values.Select(v => v.DisplayValue));
                Assert.True(metadata.Fields.Single(f => f.Name == "Amount").IsNumeric);
                // The cache only needs to be non-empty.
                Assert.NotEmpty(response.Cache);
            });
        }

        [Fact]
        public void Bookmarks_made_in_the_session_outlive_the_reconnect_of_a_metadata_request()
        {
            WithNavigator(navigator =>
            {
                // The bookmark is created in the session before the metadata request swaps the
                // app. Deleting it afterwards succeeds only if it survived the swap.
                Assert.IsType<AppliedFilterResponse>(navigator.Filter(new CreateBookmarkRequest("start")));
                Process<IxroRaDocumentMetadataResponse>(navigator, new IxroRaDocumentMetadataRequest(Guid.NewGuid(), SelneTroHost.ConnectionString, Guid.NewGuid()));

                Assert.IsType<AppliedFilterResponse>(navigator.Filter(new DeleteBookmarkRequest("start")));
            });
        }

        [Fact]
        public void The_app_a_metadata_request_replaces_stays_open_until_the_navigator_closes()
        {
            Garvovex.Engine.IApp replaced = null;
            WithNavigator(navigator =>
            {
                // The SenseApp object stays the same while the metadata request swaps its App
                // property.
                var app = (SenseApp)((SelneTroContentNavigator)navigator).SenseNavigator.GetSenseApp();
                replaced = app.App;
                Process<IxroRaDocumentMetadataResponse>(navigator, new IxroRaDocumentMetadataRequest(Guid.NewGuid(), SelneTroHost.ConnectionString, Guid.NewGuid()));

                Assert.NotSame(replaced, app.App);
                // The replaced app still answers while the navigator is open. After WithNavigator
                // closes the navigator, the same call throws ObjectDisposedException.
                Assert.Equal(35.0, replaced.EvaluateEx("Sum(Amount)").Number);
            });

            Assert.Throws<ObjectDisposedException>(() => replaced.EvaluateEx("Sum(Amount)"));
        }

        [Fact]
        public void A_web_socket_client_reaches_the_app_of_a_navigator_opened_by_name_through_the_proxy()
        {
            WithNavigator(navigator =>
            {
                // The engine session token goes into the proxy path, together with the app name
                // Sales that the connection string asks for.
                var token = ((ISenseNavigator)((SelneTroContentNavigator)navigator).SenseNavigator).GetSessionToken();
                using (var tcp = new TcpClient("localhost", 2727) { ReceiveTimeout = 10000 })
                using (var tls = new SslStream(tcp.GetStream(), false, (sender, certificate, chain, errors) => true))
                {
                    tls.AuthenticateAsClient("localhost");
                    // A plain HTTP/1.1 upgrade request sent over TLS. The proxy must answer 101
                    // before any frames flow.
                    var handshake = Encoding.ASCII.GetBytes($"GET /app/Sales/identity/{token}?reloadUri=https://localhost/ HTTP/1.1\r\nHost: localhost:2727\r\nUpgrade: websocket\r\n" +
                        "Connection: Upgrade\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\nOrigin: https://localhost/\r\n\r\n");
                    tls.Write(handshake, 0, handshake.Length);
                    // The header is read one byte at a time up to the blank line, so no frame
                    // bytes are consumed with it.
                    var header = new StringBuilder();
                    while (!header.ToString().EndsWith("\r\n\r\n")) header.Append((char)tls.ReadByte());
                    Assert.StartsWith("HTTP/1.1 101", header.ToString());

                    // One masked text frame (a zero mask) with a JSON-RPC call on the app's handle.
                    var call = Encoding.UTF8.GetBytes("{\"jsonrpc\":\"2.0\",\"id\":7,\"handle\":1,\"method\":\"Evaluate\",\"params\":[\"Sum(Amount)\"]}");
                    // 0x81 marks a final text frame. 0x80 sets the mask bit beside the 7-bit
                    // length, which is enough because the call is under 126 bytes. The four zero
                    // bytes are the mask, which leaves the payload unchanged.
                    var frame = new byte[] { 0x81, (byte)(0x80 | call.Length), 0, 0, 0, 0 }.Concat(call).ToArray();
                    tls.Write(frame, 0, frame.Length);
                    // Server frames are unmasked. The low 7 bits of the second header byte give
                    // the length, and the value 126 means a 16-bit big-endian length follows.
                    var length = Read(tls, 2)[1] & 0x7F;
                    if (length == 126) { var extended = Read(tls, 2); length = (extended[0] << 8) | extended[1]; }

                    var response = JObject.Parse(Encoding.UTF8.GetString(Read(tls, length)));
                    // The reply echoes call id 7 and carries the 35 of Sum(Amount).
                    Assert.Equal(7, (int)response["id"]);
                    Assert.Equal(35.0, (double)response["result"]["qValue"]["Number"]);
                }
            }, SelneTroHost.ConnectionString.Replace(SelneTroHost.AppId, "Sales"));
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked for. A zero-byte read means
        /// the stream ended early and throws EndOfStreamException.
        /// </summary>
        private static byte[] Read(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0) throw new EndOfStreamException();
            return buffer;
        }

        [Fact]
        public void Metadata_import_over_http_is_refused_when_the_proxy_allows_only_https()
        {
            // With http refused by the proxy, the metadata request yields a failure response
            // rather than an exception out of Process.
            _host.Services.AllowHttp = false;
            WithNavigator(navigator =>
                Process<FailureContentResponse>(navigator, new IxroRaDocumentMetadataRequest(Guid.NewGuid(), SelneTroHost.ConnectionString, Guid.NewGuid())));
        }

        [Fact]
        public void Table_is_exported_by_the_engine_and_downloaded_as_a_workbook()
        {
            WithNavigator(navigator =>
            {
                // The engine's export comes back as raw workbook bytes. Row 1 holds the headers,
                // and cell (3,2) is the second column of the second data row, 25.
                var response = Process<TableNodeResponse>(navigator, new TableNodeRequest(@"O\tb1", Guid.NewGuid(), SelneTroHost.ConnectionString, Guid.NewGuid()));

                using (var workbook = new ClosedXML.Excel.XLWorkbook(new MemoryStream(response.RawBytes)))
                {
                    var sheet = workbook.Worksheets.First();
                    Assert.Equal("Product", sheet.Cell(1, 1).GetString());
                    Assert.Equal(25.0, sheet.Cell(3, 2).GetDouble());
                }
            });
        }

        [Fact]
        public void Object_image_is_rendered_by_the_web_renderer_at_its_size_on_the_sheet()
        {
            WithNavigator(navigator =>
            {
                // The decoded image must measure 960 by 540 pixels.
                var response = Process<ImageNodeResponse>(navigator, new ImageNodeRequest(@"O\ch1", Guid.NewGuid(), SelneTroHost.ConnectionString, Guid.NewGuid()));

                using (var image = System.Drawing.Image.FromStream(new MemoryStream(response.RawBytes)))
                    Assert.Equal(new System.Drawing.Size(960, 540), image.Size);
            });
        }

        [Fact]
        public void Requests_on_missing_objects_or_of_unknown_kind_fail_without_stopping_the_others()
        {
            WithNavigator(navigator =>
            {
                var cs = SelneTroHost.ConnectionString;
                // A missing object, a missing field and a formula with an unbalanced parenthesis
                // each yield a failure response in their own slot. The last request is still
                // answered: Count(Product) is 3.
                var responses = navigator.Process(new IContentRequest[]
                {
                    new TitleNodeRequest(@"O\missing", Guid.NewGuid(), cs, Guid.NewGuid()),
                    new DatasetFieldNodeRequest(@"F\Missing", Guid.NewGuid(), cs, Guid.NewGuid()),
                    Formula("Sum(Amount"),
                    Formula("Count(Product)"),
                }).ToArray();

                Assert.IsType<FailureContentNodeResponse>(responses[0]);
                Assert.IsType<FailureContentNodeResponse>(responses[1]);
                Assert.IsType<FailureContentNodeResponse>(responses[2]);
                Assert.Equal(3.0, Assert.IsType<FormulaNodeResponse>(responses[3]).Value);
            });
        }

        [Fact]
        public void Diagnosis_reports_every_step_and_names_the_unreachable_engine()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new Engine.Navigator.SelneTro.Module());
            using (var container = builder.Build())
            {
                var diagnoser = container.ResolveNamed<Engine.Navigator.IConnectionStringDiagnoser>("selnetro");
                var log = new DiagnoseResponseMessage.EngineLog();
                var sent = 0;

                // Each diagnosis step reports through the callback, and 13 calls are counted. Only
                // the engine reachability step fails, and its message names the host and the port.
                diagnoser.PerformDiagnosis(new SelneTroConnectionString(SelneTroHost.ConnectionString), new DiagnoseRequestMessage(Guid.NewGuid(), SelneTroHost.ConnectionString), log, l => sent++);

                Assert.Equal(13, sent);
                var failed = log.Where(entry => !entry.Value.Success).Select(entry => entry.Key).ToArray();
                Assert.Equal(new[] { DiagnoseStep.SenseEnginesAreReachable }, failed);
                Assert.Contains("127.0.0.1 is not reachable on port 4747", log[DiagnoseStep.SenseEnginesAreReachable].ErrorMessage);
            }
        }

        [Fact]
        public void An_app_the_engine_does_not_hold_cannot_be_opened()
        {
            // Opening fails while the navigator factory runs, so the innermost exception carries
            // the message about the unknown app name.
            var error = Record.Exception(() => WithNavigator(n => { }, SelneTroHost.ConnectionString.Replace(SelneTroHost.AppId, "Unknown")));

            Assert.Contains("cannot find a Sense app with name Unknown", error.GetBaseException().Message);
        }
    }
}
