using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Web.Http;
using Autofac.Integration.WebApi;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.WebEngine.License;
using Newtonsoft.Json.Linq;

namespace Garvovex.JaldaRex.WebEngine.Tests
{
    /// <summary>
    /// Tries that begin behind the licence gate: a second, unopened server made by the Starter's own
    /// CreateServer over the started engine's container, called in memory, with the licence filter
    /// taken out of that copy's configuration only. The listening server keeps its gate.
    /// </summary>
    public sealed class GateFixture : IDisposable
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        readonly EngineFixture engine = new EngineFixture();
        readonly Starter starter;

        public GateFixture()
        {
            starter = (Starter)typeof(EngineFixture).GetField("starter", Private).GetValue(engine);
            var listening = (HttpServer)typeof(Starter).GetField("_server", Private).GetValue(starter);
            var resolver = (AutofacWebApiDependencyResolver)listening.Configuration.DependencyResolver;
            var server = (HttpServer)typeof(Starter).GetMethod("CreateServer", Private)
                .Invoke(starter, new object[] { resolver, starter.GetOptions(), null });
            var gate = server.Configuration.Filters.Single(f => f.Instance is LicenseHandler);
            server.Configuration.Filters.Remove(gate.Instance);
            Client = new HttpClient(server) { BaseAddress = engine.Client.BaseAddress };
            AdminId = Client.PostAsync("login", new StringContent(
                new JObject { ["username"] = EngineFixture.AdminEmail, ["password"] = EngineFixture.AdminPassword }.ToString(), Encoding.UTF8, "application/json"))
                .Result.Headers.GetValues("X-USERID").Single();
        }

        public HttpClient Client { get; }
        public string AdminId { get; }

        /// <summary>Sends a call as the signed-in administrator; a body is sent as JSON.</summary>
        public HttpResponseMessage Send(HttpMethod method, string path, JToken body = null)
        {
            var request = new HttpRequestMessage(method, path);
            request.Headers.Add("X-USERID", AdminId);
            if (body != null)
                request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            return Client.SendAsync(request).Result;
        }

        public static JObject Body(HttpResponseMessage response) => JObject.Parse(response.Content.ReadAsStringAsync().Result);

        /// <summary>Runs a query on the engine's database with the named values, answering the first cell.</summary>
        public object Scalar(string sql, params (string name, object value)[] parameters)
        {
            var o = starter.GetOptions();
            return NHibernateUtils.ExecuteCmd(sql, $"Host={o.PgHost};Port={o.PgPort};Username={o.PgUsername};Password={o.PgPassword};Database={o.PgDatabase}", c =>
            {
                foreach (var p in parameters)
                    c.Parameters.AddWithValue(p.name, p.value);
                return c.ExecuteScalar();
            });
        }

        public void Dispose()
        {
            Client.Dispose();
            engine.Dispose();
        }
    }
}
