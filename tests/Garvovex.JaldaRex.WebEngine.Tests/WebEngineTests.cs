/*
 * Exercises the self-hosted engine through the HttpClient of an EngineFixture that xUnit shares
 * across this class. The HTTP tests post JSON logins or send GETs with an optional X-USERID
 * header, then check the status and the JSON body's code, result or message fields. Login answers
 * the user id that later calls put in X-USERID, so AdminId logs in again on every use. The two
 * Program tests start the engine executable under mono as a separate process on the fixed loopback
 * port 4996 and check only whether and when it ends.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Garvovex.JaldaRex.WebEngine.Tests
{
    /// <summary>
    /// Calls through the self-hosted pipeline (authentication handler, authorisation, licence
    /// filter, controllers). The instance holds no licence, so only the routes the licence filter
    /// leaves open get past it.
    /// </summary>
    public class WebEngineTests : IClassFixture<EngineFixture>
    {
        /// <summary>
        /// Kept for its Database name, which the Program tests pass to the child process so it runs
        /// against the fixture's database.
        /// </summary>
        readonly EngineFixture engine;
        readonly HttpClient client;

        /// <summary>
        /// xUnit builds one EngineFixture for the whole class and hands the same instance to every
        /// test instance, so all tests share its admin account and its unlicensed state.
        /// </summary>
        public WebEngineTests(EngineFixture engine)
        {
            this.engine = engine;
            client = engine.Client;
        }

        /// <summary>
        /// The response comes back unread, so callers can inspect the status, the X-USERID header
        /// and the body separately.
        /// </summary>
        HttpResponseMessage Login(string username, string password)
            => client.PostAsync("login", new StringContent(
                new JObject { ["username"] = username, ["password"] = password }.ToString(), Encoding.UTF8, "application/json")).Result;

        /// <summary>
        /// With a null userId no X-USERID header is added at all, which is the case the 401 test
        /// relies on.
        /// </summary>
        HttpResponseMessage Get(string path, string userId = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (userId != null)
                request.Headers.Add("X-USERID", userId);
            return client.SendAsync(request).Result;
        }

        /// <summary>
        /// Blocks on the content read and parses it as a JSON object; a body that is not an object
        /// makes JObject.Parse throw.
        /// </summary>
        static JObject Body(HttpResponseMessage response) => JObject.Parse(response.Content.ReadAsStringAsync().Result);

        /// <summary>
        /// Each read performs a fresh login and takes the single X-USERID value; Single throws if
        /// the header is missing or repeated.
        /// </summary>
        string AdminId => Login(EngineFixture.AdminEmail, EngineFixture.AdminPassword).Headers.GetValues("X-USERID").Single();

        [Fact]
        public void Login_WithAdminCredentials_AnswersTheUserIdInHeaderAndBody()
        {
            var response = Login(EngineFixture.AdminEmail, EngineFixture.AdminPassword);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var body = Body(response);
            Assert.Equal(0, (int)body["code"]);
            // The header value must equal the body's GUID written in "N" format (32 hex digits, no
            // hyphens), so the body string is normalised through Guid.Parse before comparing.
            Assert.Equal(Guid.Parse((string)body["result"]).ToString("N"), response.Headers.GetValues("X-USERID").Single());
        }

        [Fact]
        public void Login_WithUnknownUser_Answers401WithoutUserId()
        {
            // The password is the admin's real one, so the 401 and code 1 come from the unknown
            // user alone, in contrast to the wrong-password case below.
            var response = Login("nobody@example.org", EngineFixture.AdminPassword);

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal(1, (int)Body(response)["code"]);
            Assert.False(response.Headers.Contains("X-USERID"));
        }

        [Fact]
        public void Login_WithWrongPassword_IsThrottledWith429AndTheDelay()
        {
            var response = Login(EngineFixture.AdminEmail, "wrong");

            Assert.Equal((HttpStatusCode)429, response.StatusCode);
            var body = Body(response);
            Assert.Equal(429010, (int)body["code"]);
            // The result holds a positive delay value; its unit is not checked here.
            Assert.True((double)body["result"] > 0);
            Assert.False(response.Headers.Contains("X-USERID"));
        }

        [Fact]
        public void CurrentUser_ForTheSignedInUser_AnswersThatUser()
        {
            var response = Get("npe/users/current", AdminId);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var user = Body(response)["result"];
            Assert.Equal(EngineFixture.AdminEmail, (string)user["email"]);
            // The roles field is a JSON array of role names.
            Assert.Contains("Administrator", user["roles"].Values<string>());
        }

        [Fact]
        public void AuthorizedRoute_WithoutOrWithAnUnknownUserId_Answers401()
        {
            // A missing header and a well-formed but unknown id both give 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Get("npe/users/current").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Get("npe/users/current", Guid.NewGuid().ToString("N")).StatusCode);
        }

        [Fact]
        public void Permissions_ForTheAdministrator_GrantEverySection()
        {
            var response = Get("npe/authorization/permissions", AdminId);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The result is an object whose properties are sections, each itself an object of
            // boolean flags; every flag must be true, and a failure names the flag as
            // section.flag.
            var sections = ((JObject)Body(response)["result"]).Properties().ToList();
            Assert.NotEmpty(sections);
            Assert.All(sections, s => Assert.All(((JObject)s.Value).Properties(), p => Assert.True((bool)p.Value, s.Name + "." + p.Name)));
        }

        [Fact]
        public void LicenceFilter_WithoutALicence_RefusesOtherRoutesWith403()
        {
            // Even the administrator gets 403 here, because this paged apps route is not one of
            // the routes the licence filter leaves open.
            var response = Get("npe/apps?page=0&count=10&orderBy=name", AdminId);

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Equal("This instance of Garvovex Reporting is not licensed", (string)Body(response)["message"]);
        }

        [Fact]
        public void LicenceRoute_StaysOpenAndReportsNoLicence_ButOnlyUnderItsExactCasing()
        {
            var open = Get("npe/license", AdminId);
            Assert.Equal(HttpStatusCode.OK, open.StatusCode);
            // The licence status is read from the nested result object.
            Assert.False((bool)Body(open)["result"]["isLicensed"]);

            // Routing ignores case; the licence filter's exclusions do not.
            Assert.Equal(HttpStatusCode.Forbidden, Get("NPE/LICENSE", AdminId).StatusCode);
        }

        [Fact]
        public void Program_OnceItHoldsABrokerConnection_EndsOnSigterm()
        {
            // The program as README starts it (127.0.0.1:4996), on the fixture's database; the
            // connections controller opens the broker connection of the connection diagnosis.
            var info = new ProcessStartInfo("mono", "Garvovex.JaldaRex.WebEngine.exe -pgDatabase:" + engine.Database)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            // MONO_IOMAP=all makes Mono resolve file paths regardless of case and separator style,
            // as the test suite's layout may need.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var program = Process.Start(info))
            using (var web = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:4996/") })
            {
                // Output and error are read asynchronously and discarded so the child never stalls
                // on a full pipe buffer.
                program.OutputDataReceived += (s, e) => { };
                program.ErrorDataReceived += (s, e) => { };
                program.BeginOutputReadLine();
                program.BeginErrorReadLine();
                try
                {
                    HttpResponseMessage answer = null;
                    // Polls up to 300 times, sleeping 100 ms after each connection failure, so
                    // about 30 seconds; .Result wraps the request failure in an
                    // AggregateException, and any HTTP answer, whatever its status, ends the loop.
                    for (var i = 0; i < 300 && answer == null; i++)
                        try { answer = web.GetAsync("npe/connections").Result; } catch (AggregateException) { System.Threading.Thread.Sleep(100); }
                    Assert.NotNull(answer);

                    // SIGTERM is sent through the kill command, and the program then has 10
                    // seconds to exit.
                    Process.Start("kill", "-TERM " + program.Id).WaitForExit();
                    Assert.True(program.WaitForExit(10000), "The WebEngine did not end on SIGTERM");
                }
                finally
                {
                    // A program still running after a failed assertion is killed so it does not
                    // keep port 4996 for later tests.
                    if (!program.HasExited)
                        program.Kill();
                }
            }
        }

        [Fact]
        public void Program_WhoseStartFails_Ends()
        {
            // The program's port (127.0.0.1:4996) is taken, so its start fails.
            var taken = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 4996);
            // The listener binds the port before the program starts, so the program's own bind on
            // 4996 fails.
            taken.Start();
            var info = new ProcessStartInfo("mono", "Garvovex.JaldaRex.WebEngine.exe -pgDatabase:" + engine.Database)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var program = Process.Start(info))
            {
                program.OutputDataReceived += (s, e) => { };
                program.ErrorDataReceived += (s, e) => { };
                program.BeginOutputReadLine();
                program.BeginErrorReadLine();
                try
                {
                    // The program gets up to 60 seconds to notice the failed start and exit.
                    Assert.True(program.WaitForExit(60000), "The WebEngine kept running after its start failed");
                }
                finally
                {
                    if (!program.HasExited)
                        program.Kill();
                    // The port is freed only after the program has ended or been killed.
                    taken.Stop();
                }
            }
        }

        [Fact]
        public void ApiRoute_WithoutAUser_Answers403WithErrorBodyBeforeTheLicenceCheck()
        {
            // No X-USERID header is sent; unlike the npe routes, which answer 401 without a user,
            // this api route answers 403 and its body's code repeats that status.
            var response = Get("api/v1/apps");

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Equal(403, (int)Body(response)["code"]);
        }
    }
}
