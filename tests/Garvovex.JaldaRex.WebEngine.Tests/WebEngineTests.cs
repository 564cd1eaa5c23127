using System;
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
        readonly HttpClient client;

        public WebEngineTests(EngineFixture engine) => client = engine.Client;

        HttpResponseMessage Login(string username, string password)
            => client.PostAsync("login", new StringContent(
                new JObject { ["username"] = username, ["password"] = password }.ToString(), Encoding.UTF8, "application/json")).Result;

        HttpResponseMessage Get(string path, string userId = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (userId != null)
                request.Headers.Add("X-USERID", userId);
            return client.SendAsync(request).Result;
        }

        static JObject Body(HttpResponseMessage response) => JObject.Parse(response.Content.ReadAsStringAsync().Result);

        string AdminId => Login(EngineFixture.AdminEmail, EngineFixture.AdminPassword).Headers.GetValues("X-USERID").Single();

        [Fact]
        public void Login_WithAdminCredentials_AnswersTheUserIdInHeaderAndBody()
        {
            var response = Login(EngineFixture.AdminEmail, EngineFixture.AdminPassword);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var body = Body(response);
            Assert.Equal(0, (int)body["code"]);
            Assert.Equal(Guid.Parse((string)body["result"]).ToString("N"), response.Headers.GetValues("X-USERID").Single());
        }

        [Fact]
        public void Login_WithUnknownUser_Answers401WithoutUserId()
        {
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
            Assert.Contains("Administrator", user["roles"].Values<string>());
        }

        [Fact]
        public void AuthorizedRoute_WithoutOrWithAnUnknownUserId_Answers401()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, Get("npe/users/current").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Get("npe/users/current", Guid.NewGuid().ToString("N")).StatusCode);
        }

        [Fact]
        public void Permissions_ForTheAdministrator_GrantEverySection()
        {
            var response = Get("npe/authorization/permissions", AdminId);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var sections = ((JObject)Body(response)["result"]).Properties().ToList();
            Assert.NotEmpty(sections);
            Assert.All(sections, s => Assert.All(((JObject)s.Value).Properties(), p => Assert.True((bool)p.Value, s.Name + "." + p.Name)));
        }

        [Fact]
        public void LicenceFilter_WithoutALicence_RefusesOtherRoutesWith403()
        {
            var response = Get("npe/apps?page=0&count=10&orderBy=name", AdminId);

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Equal("This instance of Garvovex Reporting is not licensed", (string)Body(response)["message"]);
        }

        [Fact]
        public void LicenceRoute_StaysOpenAndReportsNoLicence_ButOnlyUnderItsExactCasing()
        {
            var open = Get("npe/license", AdminId);
            Assert.Equal(HttpStatusCode.OK, open.StatusCode);
            Assert.False((bool)Body(open)["result"]["isLicensed"]);

            // Routing ignores case; the licence filter's exclusions do not.
            Assert.Equal(HttpStatusCode.Forbidden, Get("NPE/LICENSE", AdminId).StatusCode);
        }

        [Fact]
        public void ApiRoute_WithoutAUser_Answers403WithErrorBodyBeforeTheLicenceCheck()
        {
            var response = Get("api/v1/apps");

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Equal(403, (int)Body(response)["code"]);
        }
    }
}
