// Stands in for the services of the SelneTro BI server that the navigator plug-in (033 QRSApi,
// SelneTroAuthenticator) calls over HTTP: the repository service (QRS), the proxy's ticket API
// (QPS), the hub sign-in and the proxy's temporary content. The server can't be had, so this plain
// program answers just those calls, from the app files in the folder named by SELNETRO_ENGINE_DATA
// (the ones the engine SDK stand-in opens; an app's "lastReloadTime" is read when given, else the
// file's time).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelneTroServices.StandIn
{
    public static class Program
    {
        // SelneTroServices [--host 127.0.0.1] [--port 4242] [--qps-port 4243] [--engine <host>:4747]
        // [--allow-http true]: serves until stopped. The repository and the proxy answer on --port
        // (the navigator asks the repository on port 4242 of the connection's ProxyUrl host), the
        // ticket API on --qps-port; --engine is the engine address the repository hands out.
        public static void Main(string[] args)
        {
            string Arg(string name, string fallback)
            {
                var i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            }

            var host = Arg("--host", "127.0.0.1");
            var services = Start(host, int.Parse(Arg("--port", "4242")), int.Parse(Arg("--qps-port", "4243")),
                Arg("--engine", host + ":4747"), bool.Parse(Arg("--allow-http", "true")));
            Console.WriteLine("SelneTro services listening on " + string.Join(", ", services.Prefixes) + ", apps from " + Services.Folder);
            new ManualResetEvent(false).WaitOne();
        }

        public static Services Start(string host, int port, int qpsPort, string engine, bool allowHttp)
            => new Services(host, port, qpsPort, engine) { AllowHttp = allowHttp };
    }

    public sealed class Services : IDisposable
    {
        private const string XrfKeyHeader = "X-Garvovex-Xrfkey";
        private const string UserHeader = "X-Garvovex-User";
        private const string TicketParameter = "garvovexTicket";
        private const string SessionCookie = "X-Garvovex-Session";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _host, _engine;
        private readonly int _qpsPort;
        private readonly string _proxyId = Guid.NewGuid().ToString();
        private readonly ConcurrentDictionary<string, string> _tickets = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> _sessions = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, DateTime> _reloads = new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        public bool AllowHttp { get; set; }

        public static string Folder
            => Environment.GetEnvironmentVariable("SELNETRO_ENGINE_DATA") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "selnetro-engine");

        public IEnumerable<string> Prefixes => _listener.Prefixes;

        public Services(string host, int port, int qpsPort, string engine)
        {
            _host = host;
            _qpsPort = qpsPort;
            _engine = engine;
            _listener.Prefixes.Add($"http://{host}:{port}/");
            _listener.Prefixes.Add($"http://{host}:{qpsPort}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "SelneTroServices" }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var status = Answer(context.Request, response, out var body);
                response.StatusCode = status;
                var bytes = body as byte[] ?? (body == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
                if (body != null && !(body is byte[])) response.ContentType = "application/json";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(context.Request.Url + ": " + e.Message);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private int Answer(HttpListenerRequest request, HttpListenerResponse response, out object body)
        {
            body = null;
            var path = request.Url.AbsolutePath;
            var post = request.HttpMethod == "POST";
            var input = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();

            if (request.Url.Port == _qpsPort)
            {
                // The ticket API does not check the proxy part of the path. Any POST to
                // /qps/.../ticket whose two cross-site keys match gets a ticket for whichever user
                // directory and id the body names.
                if (!post || !path.StartsWith("/qps/") || !path.EndsWith("/ticket") || !XrfKeyMatches(request)) return 404;
                var user = JObject.Parse(input);
                var ticket = Guid.NewGuid().ToString("N");
                _tickets[ticket] = $"UserDirectory={user["UserDirectory"]}; UserId={user["UserId"]}";
                body = new { UserDirectory = (string)user["UserDirectory"], UserId = (string)user["UserId"], Ticket = ticket };
                return 201;
            }

            if (path.StartsWith("/qrs/"))
            {
                // The repository answers only requests that name their user and carry the same
                // cross-site key in the query and in the header.
                if (string.IsNullOrEmpty(request.Headers[UserHeader]) || !XrfKeyMatches(request)) return 403;
                var parts = path.Substring("/qrs/".Length).TrimEnd('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                var apps = Apps();
                JObject App(string id) => apps.FirstOrDefault(a => string.Equals((string)a["id"], id, StringComparison.OrdinalIgnoreCase));

                // The about call answers a fixed build version. Only the repository paths in this
                // chain are known, and any other path gives 404.
                if (parts[0] == "about") body = new { buildVersion = "stand-in" };
                else if (parts[0] == "proxyservice" && parts.Length == 2 && parts[1] == "local") body = new { id = _proxyId };
                else if (parts[0] == "proxyservice" && parts.Length == 2 && parts[1] == "full")
                    body = new[] { new { id = _proxyId, settings = new { allowHttp = AllowHttp, restListenPort = _qpsPort.ToString() }, serverNodeConfiguration = new { hostName = _host } } };
                else if (parts[0] == "loadbalancing" && parts.Length == 2 && parts[1] == "validengines" && post) body = new[] { _engine };
                else if (parts[0] == "app" && parts.Length == 2 && parts[1] == "full") body = apps;
                else if (parts[0] == "app" && parts.Length == 2) body = App(parts[1]);
                else if (parts[0] == "app" && parts.Length == 3 && parts[2] == "reload" && post && App(parts[1]) != null)
                {
                    // A reload only records the current time as the app's last reload time, and no
                    // app is reloaded. The record is kept in memory only, so it is lost when the
                    // process stops and the file's own time or value shows again.
                    _reloads[parts[1]] = DateTime.UtcNow;
                    return 204;
                }
                return body == null ? 404 : 200;
            }

            if (path.EndsWith("/hub/") || path.EndsWith("/hub"))
            {
                // A ticket is good for one sign-in; the session cookie it gives keeps the session.
                var ticket = request.QueryString[TicketParameter];
                if (ticket != null)
                {
                    if (!_tickets.TryRemove(ticket, out var user)) return 401;
                    var session = Guid.NewGuid().ToString("N");
                    _sessions[session] = user;
                    response.Headers.Add("Set-Cookie", $"{SessionCookie}={session}; Path=/; HttpOnly");
                    return 200;
                }
                var cookie = request.Cookies[SessionCookie];
                return cookie != null && _sessions.ContainsKey(cookie.Value) ? 200 : 401;
            }

            var temp = path.IndexOf("/tempcontent/", StringComparison.Ordinal);
            if (temp >= 0)
            {
                var file = Path.Combine(Folder, "tempcontent", Path.GetFileName(Uri.UnescapeDataString(path.Substring(temp + "/tempcontent/".Length))));
                if (!File.Exists(file)) return 404;
                body = File.ReadAllBytes(file);
                return 200;
            }
            return 404;
        }

        private static bool XrfKeyMatches(HttpListenerRequest request)
        {
            var key = request.QueryString["xrfkey"];
            return !string.IsNullOrEmpty(key) && key == request.Headers[XrfKeyHeader];
        }

        // The repository's view of the apps: id, name and the time of the last reload.
        private List<JObject> Apps()
        {
            if (!Directory.Exists(Folder)) return new List<JObject>();
            return Directory.GetFiles(Folder, "*.json").OrderBy(f => f).Select(file =>
            {
                var json = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(file), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                var id = (string)json["id"];
                var reload = _reloads.TryGetValue(id, out var time) ? time.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)
                    : json["lastReloadTime"]?.Type == JTokenType.String ? (string)json["lastReloadTime"]
                    : File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
                return new JObject { ["id"] = id, ["name"] = json["name"], ["lastReloadTime"] = reload };
            }).ToList();
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
