using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Garvovex.JaldaRex.WebEngine.Tests
{
    /// <summary>
    /// Jobs behind the licence gate, called as the signed-in administrator; rows are checked in the
    /// engine's database after each write.
    /// </summary>
    public class BehindTheGateTests : IClassFixture<GateFixture>
    {
        readonly GateFixture gate;

        public BehindTheGateTests(GateFixture gate) => this.gate = gate;

        /// <summary>
        /// On failure the message carries the status and the response body.
        /// </summary>
        static void AssertStatus(HttpStatusCode expected, HttpResponseMessage response)
            => Assert.True(expected == response.StatusCode, response.StatusCode + " " + response.Content?.ReadAsStringAsync().Result);

        JObject Call(HttpMethod method, string path, JToken body = null, HttpStatusCode expected = HttpStatusCode.OK)
        {
            var response = gate.Send(method, path, body);
            AssertStatus(expected, response);
            return GateFixture.Body(response);
        }

        static Guid Id(JToken answer) => (Guid)answer["result"]["id"];

        void Exec(string sql, params (string, object)[] parameters) => gate.Scalar(sql, parameters);

        /// <summary>
        /// Convert.ToInt64 takes whatever numeric type the scalar comes back as.
        /// </summary>
        long Count(string sql, params (string, object)[] parameters) => Convert.ToInt64(gate.Scalar(sql, parameters));

        /// <summary>
        /// A new name on each call. Tests scope their counts by the new app's id because the class
        /// fixture is shared by all its tests.
        /// </summary>
        Guid NewApp() => Id(Call(HttpMethod.Post, "npe/apps", new JObject { ["name"] = "app " + Guid.NewGuid(), ["enabled"] = true }));

        Guid NewReport(Guid appId, string title, string type, Guid? templateFileId = null)
            => Id(Call(HttpMethod.Post, "npe/reports", new JObject
            {
                ["title"] = title, ["appId"] = appId, ["reportTypeId"] = type, ["enabled"] = true, ["onDemandEnabled"] = true,
                ["templateFileId"] = templateFileId ?? Guid.Empty,
            }));

        Guid Upload(string fileName, byte[] bytes)
        {
            // Multipart content cannot go through gate.Send, which takes a JSON body, so the
            // administrator's X-USERID header is added by hand.
            var request = new HttpRequestMessage(HttpMethod.Post, "npe/files") { Content = new MultipartFormDataContent { { new ByteArrayContent(bytes), "file", fileName } } };
            request.Headers.Add("X-USERID", gate.AdminId);
            var response = gate.Client.SendAsync(request).Result;
            AssertStatus(HttpStatusCode.OK, response);
            return Id(GateFixture.Body(response));
        }

        /// <summary>A connection whose field cache is generated, holding one field with the given values.</summary>
        (Guid connection, Guid field) NewConnection(Guid app, string fieldName, params string[] values)
        {
            Guid connection = Guid.NewGuid(), field = Guid.NewGuid(), cacheTask = Guid.NewGuid(), cacheFile = Guid.NewGuid();
            Exec("INSERT INTO task (id, version, task_type, name, enabled) VALUES (@id, 1, 'Garvovex.JaldaRex.Task.GenerateConnectionCacheEngineTask', 'cache', true)", ("id", cacheTask));
            Exec("INSERT INTO app_task (task_id, app_id) VALUES (@t, @a)", ("t", cacheTask), ("a", app));
            // The disk file name is the file's id as text.
            Exec("INSERT INTO file (id, version, file_name, folder, disk_file_name, file_size, digest, deleted) VALUES (@id, 1, 'cache', 'connections', @id::text, 0, '', false)", ("id", cacheFile));
            Exec("INSERT INTO data_connection (id, version, name, app_id, connection_string, apply_user_session_access, connection_status, cache_file_id) " +
                 "VALUES (@id, 1, @name, @app, 'Navigator=SelneTro;ProxyUrl=http://localhost:1/;AppId=a1;Identity=LAB\\u1', false, 'Ok', @file)",
                ("id", connection), ("name", "connection " + connection), ("app", app), ("file", cacheFile));
            Exec("INSERT INTO generate_connection_cache_task (app_task_id, connection_id) VALUES (@t, @c)", ("t", cacheTask), ("c", connection));
            // The connection and its cache task refer to each other. The back-link can only be set
            // once both rows exist, so the rows are inserted in dependency order and this update
            // comes last.
            Exec("UPDATE data_connection SET cache_task_id = @t WHERE id = @c", ("t", cacheTask), ("c", connection));
            // The field is marked fully cached, and its values are inserted below as cache rows.
            Exec("INSERT INTO data_connection_field (id, qv_id, qv_name, is_system, is_fully_cached, data_connection_id) VALUES (@id, @name, @name, false, true, @c)",
                ("id", field), ("name", fieldName), ("c", connection));
            foreach (var v in values)
                Exec("INSERT INTO data_connection_field_value (id, data_connection_field_id, display_value) VALUES (@id, @f, @v)", ("id", Guid.NewGuid()), ("f", field), ("v", v));
            return (connection, field);
        }

        [Fact]
        public void ReportFormats_OfEachReportingAppsType_AreTheFormatsThatAppRegisters()
        {
            var appId = NewApp();
            var excel = NewReport(appId, "Sales", "Excel");
            var word = NewReport(appId, "Letter", "Word");

            var reports = Call(HttpMethod.Get, "npe/reports/reportformats")["result"]["list"];

            // Assert.Equal compares order as well, so the formats must come back in this order.
            Assert.Equal(new[] { "HTML", "PDF", "TIFF", "XLS", "XLSX" }, reports.Single(r => (Guid)r["id"] == excel)["availableFormats"].Values<string>());
            Assert.Equal(new[] { "DOC", "DOCX", "HTML", "PDF" }, reports.Single(r => (Guid)r["id"] == word)["availableFormats"].Values<string>());
            Assert.Equal(2L, Count("SELECT count(*) FROM report WHERE app_id = @a", ("a", appId)));
        }

        [Fact]
        public void AbsentDates_OfANewGroupAndOfListFilters_AreTakenAsAbsent()
        {
            foreach (var name in new[] { "Sales team", "Board" })
                Call(HttpMethod.Post, "npe/groups", new JObject { ["name"] = name, ["enabled"] = true });
            var appId = NewApp();
            NewReport(appId, "North", "Excel");
            NewReport(appId, "South", "Excel");

            var reports = Call(HttpMethod.Get, $"api/v1/reports?appId={appId:N}")["result"]["items"];

            // Titles are sorted here because the API's order is not what is being tested.
            Assert.Equal(new[] { "North", "South" }, reports.Select(r => (string)r["title"]).OrderBy(t => t));
            Assert.Equal(2L, Count("SELECT count(*) FROM user_group g JOIN recipient r ON r.id = g.recipient_id WHERE r.name IN ('Sales team', 'Board')"));
        }

        [Fact]
        public void ReportWithTemplateFile_TakesACopyOfTheUploadedTemplate()
        {
            var appId = NewApp();
            foreach (var title in new[] { "Page one", "Page two" })
            {
                var html = Encoding.UTF8.GetBytes($"<html><body>{title}</body></html>");
                var upload = Upload("page.html", html);
                var reportId = NewReport(appId, title, "Html", upload);

                var templateId = (Guid)gate.Scalar("SELECT template_file_id FROM report WHERE id = @r", ("r", reportId));
                // The report refers to a copy of the upload, with a new file id and the same size.
                Assert.NotEqual(upload, templateId);
                Assert.Equal((long)html.Length, gate.Scalar("SELECT file_size FROM file WHERE id = @f", ("f", templateId)));
            }
        }

        [Fact]
        public void Upload_ThenImport_RoundTripsAReportAndImportsAnApp()
        {
            var appId = NewApp();
            var reportId = NewReport(appId, "Exported", "Excel");
            var exported = gate.Send(HttpMethod.Post, $"npe/reports/{reportId}/export", new JObject { ["password"] = "" });
            AssertStatus(HttpStatusCode.OK, exported);

            var upload = Upload("exported.zip", exported.Content.ReadAsByteArrayAsync().Result);
            var import = Call(HttpMethod.Post, "npe/reports/import", new JObject { ["fileId"] = upload, ["appId"] = appId, ["password"] = "" })["result"];
            // The answer from the import step is posted back unchanged to confirm it.
            var imported = Id(Call(HttpMethod.Post, "npe/reports/import/confirm", import));

            // Importing into the app the report came from adds a second report with the same
            // title; the original is not replaced.
            Assert.NotEqual(reportId, imported);
            Assert.Equal(2L, Count("SELECT count(*) FROM report WHERE app_id = @a AND title = 'Exported'", ("a", appId)));

            // An app archive as zip tools make it: app.nsq, and a templates folder holding each template as {ID}.<type>.
            byte[] AppZip(params (string title, string type, byte[] template)[] reports)
            {
                var zip = new MemoryStream();
                // leaveOpen keeps the stream usable after the archive is disposed. Disposing
                // writes the zip's central directory, which has to happen before ToArray.
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    // The folder entry is added only when some report has a template. The "Bare
                    // app" import depends on it being absent.
                    if (reports.Any(r => r.template != null))
                        archive.CreateEntry("templates/");
                    var nsq = new MemoryStream();
                    var head = Encoding.ASCII.GetBytes("NSQFILE0000000000");
                    nsq.Write(head, 0, head.Length);
                    var xml = Encoding.UTF8.GetBytes("<root><properties><property name=\"OfficeReports\">" + string.Concat(reports.Select(r =>
                    {
                        // The "B" format gives a braced GUID. The same text serves as the report's
                        // ID property and as the template's entry name, which is how a template is
                        // matched to its report.
                        var id = Guid.NewGuid().ToString("B").ToUpperInvariant();
                        if (r.template != null)
                            using (var entry = archive.CreateEntry($"templates/{id}.{r.type}").Open())
                                entry.Write(r.template, 0, r.template.Length);
                        return $"<class classname=\"TNSCOfficeReport\"><properties><property name=\"ID\">{id}</property>" +
                            $"<property name=\"Label_\">{r.title}</property><property name=\"ReportType\">{r.type}</property><property name=\"Entities\"><class/></property></properties></class>";
                    })) + "</property></properties></root>");
                    // The XML goes into the same stream, right after the fixed ASCII header.
                    nsq.Write(xml, 0, xml.Length);
                    using (var entry = archive.CreateEntry("app.nsq").Open())
                        entry.Write(nsq.ToArray(), 0, (int)nsq.Length);
                }
                return zip.ToArray();
            }
            // ImportApp overwrites this with the id of each archive it uploads, so the check below
            // looks at the most recent upload.
            var appFile = Guid.Empty;
            JToken ImportApp(string name, byte[] zip)
                => Call(HttpMethod.Post, "npe/import/app", new JObject { ["fileId"] = appFile = Upload("app.zip", zip), ["name"] = name })["result"];

            var template = Encoding.UTF8.GetBytes("the Word template of Imported two");
            var result = ImportApp("Imported app", AppZip(("Imported one", "xlsx", null), ("Imported two", "docx", template)));

            Assert.Equal(2, (int)result["stats"]["importedReports"]);
            Assert.Equal(new[] { "Imported one", "Imported two" }, Enumerable.Range(0, 2).Select(i => (string)gate.Scalar(
                "SELECT r.title FROM report r WHERE r.app_id = @a ORDER BY r.title OFFSET @i LIMIT 1", ("a", (Guid)result["appId"]), ("i", i))));
            Assert.Equal((long)template.Length, gate.Scalar("SELECT f.file_size FROM report r JOIN app a ON a.id = r.app_id JOIN file f ON f.id = r.template_file_id " +
                "WHERE a.name = 'Imported app' AND r.title = 'Imported two'"));
            // After an import the uploaded archive no longer exists as an undeleted file.
            Assert.Equal(0L, Count("SELECT count(*) FROM file WHERE id = @f AND NOT deleted", ("f", appFile)));

            // Without a templates folder a Word report is imported with the default template and a warning.
            var bare = ImportApp("Bare app", AppZip(("Untemplated", "docx", null)))["stats"];
            Assert.Equal(new[] { 1, 1 }, new[] { (int)bare["importedReports"], (int)bare["warnings"] });
        }

        [Fact]
        public void AppImport_WithAPercentInAVariableAndASystemIniWithoutOptions_IsImported()
        {
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                void Entry(string name, string text)
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    using (var entry = archive.CreateEntry(name).Open())
                        entry.Write(bytes, 0, bytes.Length);
                }
                // An ini file with no options section.
                Entry("system.ini", "[Other]\r\nKey=1\r\n");
                // The variable's value contains a percent-escaped space.
                Entry("app.nsq", "NSQFILE0000000000<root><properties><property name=\"EnvironmentVariables\"><class classname=\"TNSCUserEnvironmentVariable\"><properties>" +
                    "<property name=\"Label_\">Share</property><property name=\"Value\">http://files/sales%20reports</property></properties></class></property></properties></root>");
            }
            var result = Call(HttpMethod.Post, "npe/import/app", new JObject { ["fileId"] = Upload("app.zip", zip.ToArray()), ["name"] = "Percent app" })["result"];

            Assert.Equal(1L, Count("SELECT count(*) FROM app WHERE id = @a AND name = 'Percent app'", ("a", (Guid)result["appId"])));
        }

        [Fact]
        public void OnDemandRequests_MadeThroughTheApi_AreListedBySourceType()
        {
            var reportId = NewReport(NewApp(), "Requested", "Word");

            foreach (var format in new[] { "PDF", "DOCX" })
                Call(HttpMethod.Post, "api/v1/ondemand/requests",
                    new JObject { ["type"] = "report", ["config"] = new JObject { ["reportId"] = reportId, ["outputFormat"] = format } }, HttpStatusCode.Accepted);
            Assert.Equal(2L, Count("SELECT count(*) FROM on_demand_request WHERE report_id = @r AND request_source_type = 'API'", ("r", reportId)));
            var requests = Call(HttpMethod.Get, $"api/v1/ondemand/requests?reportId={reportId:N}")["result"];

            Assert.True(2 == requests["items"].Count(), requests.ToString());
        }

        [Fact]
        public void Folders_WithAOneVariableSequence_AreCreated()
        {
            var appId = NewApp();
            foreach (var name in new[] { "Daily", "Monthly" })
                Call(HttpMethod.Post, "npe/folders", new JObject
                {
                    ["name"] = name, ["appId"] = appId,
                    ["variableSequence"] = new JObject { ["variables"] = new JArray(new JObject { ["variable"] = new JObject { ["name"] = "Today", ["variableType"] = "date", ["format"] = "yyyyMMdd" } }) },
                });

            // Each folder's sequence holds one variable, so two folders give two rows.
            Assert.Equal(2L, Count("SELECT count(*) FROM ordered_variable ov JOIN app_folder f ON f.variable_sequence_id = ov.variable_sequence_id WHERE f.app_id = @a", ("a", appId)));
        }

        [Fact]
        public void Subscriptions_WithTheirDates_AreCreatedWithTheirTrigger()
        {
            var appId = NewApp();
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

            Assert.Equal(2L, Count("SELECT count(*) FROM time_based_trigger tt JOIN trigger t ON t.id = tt.trigger_id JOIN app_task a ON a.task_id = t.task_id WHERE a.app_id = @a AND tt.next_run IS NOT NULL", ("a", appId)));
        }

        [Fact]
        public void SelneTroConnection_WithoutIdentity_IsRefusedWithTheIdentityCode()
        {
            var appId = NewApp();
            JObject Connection(string name, string identity) => new JObject
            {
                ["name"] = name, ["app"] = new JObject { ["id"] = appId }, ["navigator"] = "selnetro",
                ["selNeTroConnection"] = new JObject { ["navigator"] = "selnetro", ["proxyUrl"] = "https://hub.example.org/", ["appId"] = Guid.NewGuid(), ["identity"] = identity },
            };

            Call(HttpMethod.Post, "npe/connections", Connection("Hub", "DOMAIN\\reporter"));
            // An empty identity is refused with 405 and no row is stored, so the app keeps only
            // the first connection.
            var refused = Call(HttpMethod.Post, "npe/connections", Connection("No identity", ""), HttpStatusCode.MethodNotAllowed);

            Assert.Equal("Invalid Identity", (string)refused["message"]);
            Assert.Equal(1L, Count("SELECT count(*) FROM data_connection WHERE app_id = @a", ("a", appId)));
        }

        [Fact]
        public void ApiFilters_CreateAndUpdate_LinkTheAppAndEachFieldsConnection()
        {
            var app = NewApp();
            var (connection, _) = NewConnection(app, "Region", "North");
            JObject Request(string name, params string[] values) => new JObject
            {
                ["appId"] = app, ["name"] = name, ["enabled"] = true,
                ["fields"] = new JArray(new JObject
                {
                    ["connectionId"] = connection, ["name"] = "Region", ["overrideValues"] = false,
                    ["values"] = new JArray(values.Select(v => new JObject { ["value"] = v, ["type"] = "text" })),
                }),
            };

            // On this route the result is the filter id itself, not an object holding it.
            var ids = new[] { "east", "west" }.Select(name => (Guid)Call(HttpMethod.Post, "api/v1/filters", Request(name, "North"))["result"]).ToList();
            Assert.Equal(2L, Count("SELECT count(*) FROM filter_field ff JOIN filter f ON f.id = ff.filter_id WHERE f.app_id = @a AND ff.data_connection_id = @c", ("a", app), ("c", connection)));

            Call(HttpMethod.Put, "api/v1/filters/" + ids[1], Request("west 2", "North", "South"));
            // Updating with two values still leaves one filter_field for the connection.
            Assert.Equal(1L, Count("SELECT count(*) FROM filter_field WHERE filter_id = @f AND data_connection_id = @c", ("f", ids[1]), ("c", connection)));
            Assert.Equal("west 2", gate.Scalar("SELECT name FROM filter WHERE id = @f", ("f", ids[1])));
        }

        [Fact]
        public void NpeFilters_CreateAndUpdate_WithoutDates()
        {
            var app = NewApp();
            var ids = new[] { "one", "two" }.Select(name => Id(Call(HttpMethod.Post, "npe/filters", new JObject { ["name"] = name, ["enabled"] = true, ["app"] = new JObject { ["id"] = app } }))).ToList();
            Assert.Equal(2L, Count("SELECT count(*) FROM filter WHERE app_id = @a", ("a", app)));

            // An update carries the stored lastUpdate, as read back, or is refused as stale.
            var update = (JObject)Call(HttpMethod.Get, "npe/filters/" + ids[0])["result"];
            update["name"] = "one 2";
            Call(HttpMethod.Put, "npe/filters/" + ids[0], update);
            Assert.Equal("one 2", gate.Scalar("SELECT name FROM filter WHERE id = @f", ("f", ids[0])));
        }

        [Fact]
        public void ValuesCache_SortedByDisplayValue_BothWays()
        {
            var (connection, field) = NewConnection(NewApp(), "City", "Oslo", "Bergen", "Tromsø");
            string[] Values(string orderBy) => Call(HttpMethod.Get, $"npe/connections/{connection}/fields/{field}/valuescache?page=1&count=10&orderBy={orderBy}")
                ["result"]["list"].Select(v => (string)v["displayValue"]).ToArray();

            Assert.Equal(new[] { "Bergen", "Oslo", "Tromsø" }, Values("displayValue"));
            // A leading '-' on orderBy reverses the order.
            Assert.Equal(new[] { "Tromsø", "Oslo", "Bergen" }, Values("-displayValue"));
        }

        [Fact]
        public void ConditionRule_WithAChartAndAnExpressionItem_IsSavedAndAnsweredWithBoth()
        {
            var app = NewApp();
            var (connection, _) = NewConnection(app, "Region");
            Guid condition = Guid.NewGuid(), chart = Guid.NewGuid(), variable = Guid.NewGuid();
            Exec("INSERT INTO condition (id, last_update, name, enabled, app_id) VALUES (@id, now(), 'stock', true, @a)", ("id", condition), ("a", app));
            Exec("INSERT INTO ixro_ra_entity (id, version, name, qv_id, object_type, deleted_from_document, data_connection_id) VALUES (@id, 1, 'Sales', 'CH01', 'Chart', false, @c)", ("id", chart), ("c", connection));
            Exec("INSERT INTO variable (id, variabletype, version, name, created, last_update, is_system, data_connection_id, deleted_from_document) VALUES (@id, 'IxroRa', 1, 'vStock', now(), now(), false, @c, false)", ("id", variable), ("c", connection));

            var items = Call(HttpMethod.Post, $"npe/conditions/{condition}/rules", new JObject
            {
                ["name"] = "low stock", ["conditionId"] = condition, ["dataConnection"] = new JObject { ["id"] = connection },
                ["ruleItems"] = new JArray(
                    new JObject { ["ruleItemType"] = "Chart", ["chart"] = new JObject { ["id"] = chart, ["qvId"] = "CH01" }, ["hasValues"] = "HasValues" },
                    new JObject { ["ruleItemType"] = "Expression", ["leftOperand"] = new JObject { ["id"] = variable }, ["operator"] = "LessThan", ["rightConstant"] = "10" }),
            })["result"]["ruleItems"];

            Assert.Equal("CH01", (string)items.Single(i => (string)i["ruleItemType"] == "Chart")["chart"]["qvId"]);
            Assert.Equal("LessThan", (string)items.Single(i => (string)i["ruleItemType"] == "Expression")["operator"]);
            Assert.Equal(2L, Count("SELECT count(*) FROM condition_rule_item i JOIN condition_rule r ON r.id = i.rule_id WHERE r.condition_id = @c", ("c", condition)));
        }

        [Fact]
        public void Kill_ThroughTheMonitorAndThePublishTaskRoutes_AnswersTheResult()
        {
            var app = NewApp();
            var task = Guid.NewGuid();
            Exec("INSERT INTO task (id, version, task_type, name, enabled) VALUES (@id, 1, 'Garvovex.JaldaRex.Task.PublishReportsEngineTask', 'publish', true)", ("id", task));
            Exec("INSERT INTO app_task (task_id, app_id) VALUES (@t, @a)", ("t", task), ("a", app));
            Exec("INSERT INTO publish_report_task (app_task_id) VALUES (@t)", ("t", task));
            Guid Execution(string status)
            {
                var id = Guid.NewGuid();
                Exec("INSERT INTO task_execution (id, version, task_type, task_id, status, priority) VALUES (@id, 1, 'Garvovex.JaldaRex.Task.PublishReportsEngineTask', @t, @s, 0)",
                    ("id", id), ("t", task), ("s", status));
                return id;
            }
            // The two Running executions and the Late one all belong to the same publish task.
            Guid running = Execution("Running"), late = Execution("Late"), other = Execution("Running");

            // The monitor route answers false for a Running execution and true for a Late one.
            Assert.False((bool)Call(HttpMethod.Get, "npe/monitor/kill/" + running)["result"]);
            Assert.True((bool)Call(HttpMethod.Get, "npe/monitor/kill/" + late)["result"]);
            // The publish task route answers with the id of the execution it was asked to kill.
            Assert.Equal(other, Id(Call(HttpMethod.Post, $"npe/tasks/publish/{task}/executions/{other}/kill")));
        }

        [Fact]
        public void ImportReportTasks_Create_StoresTheProjectPathOfEach()
        {
            var app = NewApp();
            foreach (var n in new[] { 1, 2 })
            {
                var task = Id(Call(HttpMethod.Post, "npe/tasks/import-reports", new JObject
                {
                    ["name"] = "import " + n, ["enabled"] = true, ["appId"] = app, ["importCreated"] = true,
                    ["app"] = new JObject { ["id"] = app, ["npProjectPath"] = $"/srv/projects/p{n}.nsq" },
                }));
                Assert.Equal($"/srv/projects/p{n}.nsq", gate.Scalar("SELECT np_project_path FROM import_report_task WHERE app_task_id = @t", ("t", task)));
            }
            Assert.Equal(2L, Count("SELECT count(*) FROM import_report_task i JOIN app_task a ON a.task_id = i.app_task_id WHERE a.app_id = @a", ("a", app)));
        }

        /// <summary>A self-signed RSA key pair made by openssl: the certificate, and its key.</summary>
        static (X509Certificate2 certificate, RSA key) KeyPair()
        {
            var dir = Path.Combine(Path.GetTempPath(), "jaldarex-keys-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            void OpenSsl(string args)
            {
                // Standard error is redirected and read to the end before WaitForExit. Otherwise a
                // full pipe could block openssl and the wait would never return.
                using (var p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }))
                {
                    p.StandardError.ReadToEnd();
                    p.WaitForExit();
                }
            }
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=idp.example.org");
            // The PKCS#12 file is written with SHA-1/3DES protection instead of openssl's default,
            // in a form the X509Certificate2 constructor below can load.
            OpenSsl("pkcs12 -export -inkey key.pem -in cert.pem -out key.pfx -passout pass:p -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            var withKey = new X509Certificate2(Path.Combine(dir, "key.pfx"), "p", X509KeyStorageFlags.Exportable);
            // This certificate holds only the public part and is what goes into the metadata and
            // JWT settings. The private key is kept separately for signing.
            var certificate = new X509Certificate2(withKey.Export(X509ContentType.Cert));
            var key = withKey.GetRSAPrivateKey();
            // The key and certificate are already loaded in memory, so the temporary files can be
            // removed.
            Directory.Delete(dir, true);
            return (certificate, key);
        }

        [Fact]
        public void SamlLogin_WithTheIdpMetadataLinked_SignsInASignedResponseAndRefusesATamperedOne()
        {
            var (certificate, key) = KeyPair();
            var metadata = $@"<md:EntityDescriptor xmlns:md=""urn:oasis:names:tc:SAML:2.0:metadata"" entityID=""https://idp.example.org"">
  <md:IDPSSODescriptor protocolSupportEnumeration=""urn:oasis:names:tc:SAML:2.0:protocol"">
    <md:KeyDescriptor use=""signing""><ds:KeyInfo xmlns:ds=""http://www.w3.org/2000/09/xmldsig#""><ds:X509Data><ds:X509Certificate>{Convert.ToBase64String(certificate.RawData)}</ds:X509Certificate></ds:X509Data></ds:KeyInfo></md:KeyDescriptor>
    <md:SingleSignOnService Binding=""urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect"" Location=""https://idp.example.org/sso""/>
  </md:IDPSSODescriptor>
</md:EntityDescriptor>";
            var metadataId = Upload("idp.xml", Encoding.UTF8.GetBytes(metadata));

            foreach (var entity in new[] { "urn:sp:one", "urn:sp:two" })
            {
                Call(HttpMethod.Post, "npe/saml/configurations", new JObject
                {
                    ["name"] = entity, ["entityId"] = entity, ["portal"] = "WebConsole", ["serviceProviderUri"] = "https://sp.example.org/",
                    ["strategy"] = "Email", ["emailAttribute"] = "mail", ["signingAlgorithm"] = "SHA-256",
                    ["identityProviderMetadata"] = new JObject { ["id"] = metadataId },
                });
                // Both configurations link the same uploaded metadata file.
                Assert.Equal(metadataId, gate.Scalar("SELECT identity_provider_metadata_id FROM saml_configuration WHERE entity_id = @e", ("e", entity)));
            }

            // Whitespace is preserved so the document is serialized exactly as it was signed.
            // Reformatting would change the digest.
            var response = new XmlDocument { PreserveWhitespace = true };
            response.LoadXml($@"<samlp:Response xmlns:samlp=""urn:oasis:names:tc:SAML:2.0:protocol"" xmlns:saml=""urn:oasis:names:tc:SAML:2.0:assertion"" ID=""_r1"" Version=""2.0""><saml:Assertion ID=""_a1"" Version=""2.0""><saml:AttributeStatement><saml:Attribute Name=""mail""><saml:AttributeValue>{EngineFixture.AdminEmail}</saml:AttributeValue></saml:Attribute></saml:AttributeStatement></saml:Assertion></samlp:Response>");
            var signer = new SignedXml(response) { SigningKey = key };
            // The empty URI signs the whole document. The enveloped transform leaves the signature
            // element itself out of the digest.
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signer.AddReference(reference);
            signer.ComputeSignature();
            // The signature is appended to the Response root only after it has been computed over
            // the unsigned document.
            response.DocumentElement.AppendChild(response.ImportNode(signer.GetXml(), true));
            // Posts to the second configuration; both link the same metadata file.
            HttpResponseMessage Post(string xml) => gate.Client.PostAsync("login/saml/urn:sp:two", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["SAMLResponse"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)),
            })).Result;

            var signedIn = Post(response.OuterXml);
            AssertStatus(HttpStatusCode.Found, signedIn);
            // A signed-in SAML login answers 302 and names the administrator in X-USERID.
            Assert.Equal(gate.AdminId, signedIn.Headers.GetValues("X-USERID").Single());
            // Changing the signed email breaks the digest, so no user is signed in.
            var tampered = Post(response.OuterXml.Replace(EngineFixture.AdminEmail, "other@example.org"));
            Assert.False(tampered.Headers.Contains("X-USERID"));
        }

        [Fact]
        public void JwtSignIn_WithAValidRs256Token_SignsInAndRefusesATamperedOne()
        {
            var (certificate, key) = KeyPair();
            Call(HttpMethod.Put, "npe/settings/authentication", new JObject
            {
                ["auth"] = new JObject { ["web-auth-jaldarex-enabled"] = true, ["web-auth-jwt-enabled"] = true },
                ["jwt"] = new JObject
                {
                    ["certificate"] = "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(certificate.RawData) + "\n-----END CERTIFICATE-----",
                    ["strategy"] = "Email", ["emailAttribute"] = "email",
                },
            });
            Assert.Equal(1L, Count("SELECT count(*) FROM jwt_configuration"));

            // This is base64url without padding, as JWT segments use: '+' becomes '-', '/' becomes
            // '_', and trailing '=' is dropped.
            string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            string Token(string email)
            {
                // The email claim name matches the emailAttribute configured above.
                var unsigned = B64(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\",\"typ\":\"JWT\"}")) + "." + B64(Encoding.UTF8.GetBytes(new JObject { ["email"] = email }.ToString()));
                // PKCS#1 v1.5 padding with SHA-256 is the RS256 the header declares. The signature
                // covers the ASCII "header.payload" text.
                return unsigned + "." + B64(key.SignData(Encoding.ASCII.GetBytes(unsigned), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
            HttpResponseMessage Current(string token)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "npe/users/current");
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                return gate.Client.SendAsync(request).Result;
            }

            var valid = Current(Token(EngineFixture.AdminEmail));
            AssertStatus(HttpStatusCode.OK, valid);
            Assert.Equal(EngineFixture.AdminEmail, (string)GateFixture.Body(valid)["result"]["email"]);
            var parts = Token(EngineFixture.AdminEmail).Split('.');
            // The original signature is kept on a changed payload, so verification fails and the
            // request is refused with 401.
            var tampered = parts[0] + "." + B64(Encoding.UTF8.GetBytes(new JObject { ["email"] = "other@example.org" }.ToString())) + "." + parts[2];
            Assert.Equal(HttpStatusCode.Unauthorized, Current(tampered).StatusCode);
        }
    }
}
