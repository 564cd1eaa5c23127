using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Garvovex.JaldaRex.WebEngine.Tests
{
    /// <summary>
    /// Jobs behind the licence filter, called as the signed-in administrator; each checks the answer
    /// and the rows written.
    /// </summary>
    public class BehindTheGateTests : IClassFixture<EngineFixture>
    {
        readonly EngineFixture engine;
        readonly string adminId;

        public BehindTheGateTests(EngineFixture engine)
        {
            this.engine = engine;
            adminId = engine.Client.PostAsync("login", Json(new JObject { ["username"] = EngineFixture.AdminEmail, ["password"] = EngineFixture.AdminPassword }))
                .Result.Headers.GetValues("X-USERID").Single();
        }

        static StringContent Json(JToken body) => new StringContent(body.ToString(), Encoding.UTF8, "application/json");

        HttpResponseMessage Send(HttpMethod method, string path, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, path) { Content = content };
            request.Headers.Add("X-USERID", adminId);
            return engine.BehindTheGate.SendAsync(request).Result;
        }

        JToken Call(HttpMethod method, string path, JToken body = null, HttpStatusCode expected = HttpStatusCode.OK)
        {
            var response = Send(method, path, body == null ? null : Json(body));
            var text = response.Content.ReadAsStringAsync().Result;
            Assert.True(expected == response.StatusCode, $"{method} {path}: {(int)response.StatusCode} {text}");
            return JToken.Parse(text);
        }

        Guid Id(JToken answer) => Guid.Parse((string)answer["result"]["id"]);

        Guid NewApp(string name) => Id(Call(HttpMethod.Post, "npe/apps", new JObject { ["name"] = name, ["enabled"] = true }));

        Guid NewReport(Guid appId, string title, string type, Guid? templateFileId = null)
            => Id(Call(HttpMethod.Post, "npe/reports", new JObject
            {
                ["title"] = title, ["appId"] = appId, ["reportTypeId"] = type, ["enabled"] = true, ["onDemandEnabled"] = true,
                ["templateFileId"] = templateFileId ?? Guid.Empty,
            }));

        JObject Upload(string fileName, byte[] bytes)
        {
            var form = new MultipartFormDataContent { { new ByteArrayContent(bytes), "file", fileName } };
            var response = Send(HttpMethod.Post, "npe/files", form);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return (JObject)JObject.Parse(response.Content.ReadAsStringAsync().Result)["result"];
        }

        [Fact]
        public void ReportFormats_OfEachReportingAppsType_AreTheFormatsThatAppRegisters()
        {
            var appId = NewApp("Formats");
            var excel = NewReport(appId, "Sales", "Excel");
            var word = NewReport(appId, "Letter", "Word");

            var reports = Call(HttpMethod.Get, "npe/reports/reportformats")["result"]["list"];

            Assert.Equal(new[] { "HTML", "PDF", "TIFF", "XLS", "XLSX" }, reports.Single(r => (Guid)r["id"] == excel)["availableFormats"].Values<string>());
            Assert.Equal(new[] { "DOC", "DOCX", "HTML", "PDF" }, reports.Single(r => (Guid)r["id"] == word)["availableFormats"].Values<string>());
            Assert.Equal(2L, engine.Scalar("SELECT count(*) FROM report WHERE app_id = @p0", appId));
        }

        [Fact]
        public void AbsentDates_OfANewGroupAndOfListFilters_AreTakenAsAbsent()
        {
            foreach (var name in new[] { "Sales team", "Board" })
                Call(HttpMethod.Post, "npe/groups", new JObject { ["name"] = name, ["enabled"] = true });
            var appId = NewApp("Dates");
            NewReport(appId, "North", "Excel");
            NewReport(appId, "South", "Excel");

            var reports = Call(HttpMethod.Get, $"api/v1/reports?appId={appId:N}")["result"]["items"];

            Assert.Equal(new[] { "North", "South" }, reports.Select(r => (string)r["title"]).OrderBy(t => t));
            Assert.Equal(2L, engine.Scalar("SELECT count(*) FROM user_group g JOIN recipient r ON r.id = g.recipient_id WHERE r.name IN ('Sales team', 'Board')"));
        }

        [Fact]
        public void ReportWithTemplateFile_TakesACopyOfTheUploadedTemplate()
        {
            var appId = NewApp("Templates");
            foreach (var title in new[] { "Page one", "Page two" })
            {
                var html = Encoding.UTF8.GetBytes($"<html><body>{title}</body></html>");
                var upload = Upload("page.html", html);
                var reportId = NewReport(appId, title, "Html", Guid.Parse((string)upload["id"]));

                var templateId = (Guid)engine.Scalar("SELECT template_file_id FROM report WHERE id = @p0", reportId);
                Assert.NotEqual(Guid.Parse((string)upload["id"]), templateId);
                Assert.Equal((long)html.Length, engine.Scalar("SELECT file_size FROM file WHERE id = @p0", templateId));
            }
        }

        [Fact]
        public void Upload_ThenImport_RoundTripsAReportAndImportsAnApp()
        {
            var appId = NewApp("Round trip");
            var reportId = NewReport(appId, "Exported", "Excel");
            var exported = Send(HttpMethod.Post, $"npe/reports/{reportId}/export", Json(new JObject { ["password"] = "" }));
            Assert.Equal(HttpStatusCode.OK, exported.StatusCode);

            var upload = Upload("exported.zip", exported.Content.ReadAsByteArrayAsync().Result);
            var import = Call(HttpMethod.Post, "npe/reports/import", new JObject { ["fileId"] = upload["id"], ["appId"] = appId, ["password"] = "" })["result"];
            var imported = Id(Call(HttpMethod.Post, "npe/reports/import/confirm", import));

            Assert.NotEqual(reportId, imported);
            Assert.Equal(2L, engine.Scalar("SELECT count(*) FROM report WHERE app_id = @p0 AND title = 'Exported'", appId));

            var nsq = new MemoryStream();
            var head = Encoding.ASCII.GetBytes("NSQFILE0000000000");
            nsq.Write(head, 0, head.Length);
            var xml = Encoding.UTF8.GetBytes(
                "<root><properties><property name=\"OfficeReports\">" +
                string.Concat(new[] { "Imported one", "Imported two" }.Select(t =>
                    $"<class classname=\"TNSCOfficeReport\"><properties><property name=\"ID\">{Guid.NewGuid():B}</property>" +
                    $"<property name=\"Label_\">{t}</property><property name=\"ReportType\">xlsx</property><property name=\"Entities\"><class/></property></properties></class>")) +
                "</property></properties></root>");
            nsq.Write(xml, 0, xml.Length);
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var entry = archive.CreateEntry("app.nsq").Open())
                entry.Write(nsq.ToArray(), 0, (int)nsq.Length);

            var appFile = Upload("app.zip", zip.ToArray());
            var result = Call(HttpMethod.Post, "npe/import/app", new JObject { ["fileId"] = appFile["id"], ["name"] = "Imported app" })["result"];

            Assert.Equal(2, (int)result["stats"]["importedReports"]);
            Assert.Equal(new[] { "Imported one", "Imported two" }, Enumerable.Range(0, 2).Select(i => (string)engine.Scalar(
                "SELECT r.title FROM report r JOIN app a ON a.id = r.app_id WHERE a.name = 'Imported app' ORDER BY r.title OFFSET @p0 LIMIT 1", i)));
            Assert.Equal(0L, engine.Scalar("SELECT count(*) FROM file WHERE id = @p0 AND NOT deleted", Guid.Parse((string)appFile["id"])));
        }

        [Fact]
        public void OnDemandRequests_MadeThroughTheApi_AreListedBySourceType()
        {
            var appId = NewApp("On demand");
            var reportId = NewReport(appId, "Requested", "Word");

            foreach (var format in new[] { "PDF", "DOCX" })
                Call(HttpMethod.Post, "api/v1/ondemand/requests",
                    new JObject { ["type"] = "report", ["config"] = new JObject { ["reportId"] = reportId, ["outputFormat"] = format } }, HttpStatusCode.Accepted);
            Assert.Equal(2L, engine.Scalar("SELECT count(*) FROM on_demand_request WHERE report_id = @p0 AND request_source_type = 'API'", reportId));
            var requests = Call(HttpMethod.Get, $"api/v1/ondemand/requests?reportId={reportId:N}")["result"];

            Assert.True(2 == requests["items"].Count(), requests.ToString());
        }

        [Fact]
        public void Folders_WithAOneVariableSequence_AreCreated()
        {
            var appId = NewApp("Folders");
            foreach (var name in new[] { "Daily", "Monthly" })
                Call(HttpMethod.Post, "npe/folders", new JObject
                {
                    ["name"] = name, ["appId"] = appId,
                    ["variableSequence"] = new JObject { ["variables"] = new JArray(new JObject { ["variable"] = new JObject { ["name"] = "Today", ["variableType"] = "date", ["format"] = "yyyyMMdd" } }) },
                });

            Assert.Equal(2L, engine.Scalar("SELECT count(*) FROM ordered_variable ov JOIN app_folder f ON f.variable_sequence_id = ov.variable_sequence_id WHERE f.app_id = @p0", appId));
        }

        [Fact]
        public void Subscriptions_WithTheirDates_AreCreatedWithTheirTrigger()
        {
            var appId = NewApp("Subscriptions");
            var reportId = NewReport(appId, "Weekly", "Excel");
            foreach (var name in new[] { "Mine", "Also mine" })
                Call(HttpMethod.Post, "npe/subscriptions", new JObject
                {
                    ["task"] = new JObject { ["name"] = name, ["enabled"] = true },
                    ["taskTrigger"] = new JObject
                    {
                        ["enabled"] = true, ["timeZone"] = "Europe/Berlin", ["start"] = "2030-01-01T08:00:00",
                        ["triggerSchedule"] = new JObject { ["triggerScheduleType"] = "DailyCardinalDay", ["dailyPeriod"] = 1 },
                        ["triggerDailyFrequency"] = new JObject { ["triggerDailyFrequencyType"] = "Once", ["time"] = "08:00:00" },
                        ["end"] = new JObject { ["dateActive"] = true, ["date"] = "2030-12-31T08:00:00" },
                    },
                    ["taskReport"] = new JObject { ["report"] = new JObject { ["id"] = reportId }, ["outputFormat"] = "PDF" },
                });

            Assert.Equal(2L, engine.Scalar("SELECT count(*) FROM time_based_trigger tt JOIN trigger t ON t.id = tt.trigger_id JOIN app_task a ON a.task_id = t.task_id WHERE a.app_id = @p0 AND tt.next_run IS NOT NULL", appId));
        }

        [Fact]
        public void SelneTroConnection_WithoutIdentity_IsRefusedWithTheIdentityCode()
        {
            var appId = NewApp("SelneTro");
            JObject Connection(string name, string identity) => new JObject
            {
                ["name"] = name, ["app"] = new JObject { ["id"] = appId }, ["navigator"] = "selnetro",
                ["selNeTroConnection"] = new JObject { ["navigator"] = "selnetro", ["proxyUrl"] = "https://hub.example.org/", ["appId"] = Guid.NewGuid(), ["identity"] = identity },
            };

            Call(HttpMethod.Post, "npe/connections", Connection("Hub", "DOMAIN\\reporter"));
            var refused = Call(HttpMethod.Post, "npe/connections", Connection("No identity", ""), HttpStatusCode.MethodNotAllowed);

            Assert.Equal("Invalid Identity", (string)refused["message"]);
            Assert.Equal(1L, engine.Scalar("SELECT count(*) FROM data_connection WHERE app_id = @p0", appId));
        }
    }
}
