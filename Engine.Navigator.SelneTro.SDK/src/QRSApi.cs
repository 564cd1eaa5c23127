/*
 * Wraps the repository service and the proxy's ticket API in static calls that each make one or
 * more HTTP round trips and parse the JSON reply with Newtonsoft. Every call except
 * DownloadTempContent goes through Send, which builds the request from the connection string. The
 * host comes from the proxy and the scheme from the proxy URL, a fresh key goes into both the
 * query string and a header, and the user header and client certificates from two stores are
 * added. Repository paths sit under /qrs/ on port 4242, while the ticket call first looks up the
 * proxy's ticket port. Web request failures reach the caller, except in IsPortOpened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Garvovex.JaldaRex.Common.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Engine.Navigator.SelneTro.SDK
{
    /// <summary>
    /// Client of the SelneTro repository service (QRS, port 4242) and of the proxy's ticket API
    /// (QPS). Requests go to the proxy host with the proxy URL's scheme, carry a random cross-site
    /// key both in the query string and in a header, name the connection's user in a header and
    /// present the client certificates found for the connection.
    /// </summary>
    public static class QRSApi
    {
        public const string QRSPort = "4242";
        private const string XrfKeyHeader = "X-Garvovex-Xrfkey";
        private const string UserHeader = "X-Garvovex-User";
        private const string ClientCertificateSubject = "CN=client";
        private static readonly NPLog Log = NPLogManager.GetLogger(typeof(QRSApi));
        /// <summary>
        /// DateParseHandling.None keeps the reader from turning date-like strings into DateTime, so
        /// lastReloadTime arrives exactly as the server wrote it.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public class AppInfo
        {
            public string id { get; set; }
            public string name { get; set; }
            public string lastReloadTime { get; set; }
        }

        /// <summary>
        /// Gives a header value such as "UserDirectory=CORP; UserId=jdoe", built from the
        /// connection string's user parts.
        /// </summary>
        private static string User(SelneTroConnectionString connectionString)
            => $"UserDirectory={connectionString.UserDirectory()}; UserId={connectionString.UserId()}";

        private static Uri QrsUri(SelneTroConnectionString connectionString, string path)
            => new Uri($"{connectionString.ProxyUrl.Scheme}://{connectionString.ProxyHost()}:{QRSPort}/qrs/{path}");

        private static string Send(SelneTroConnectionString connectionString, Uri uri, string method, string body = null)
        {
            var xrfKey = NewXrfKey();
            var builder = new UriBuilder(uri);
            // UriBuilder.Query returns its leading '?', so it is trimmed before "&xrfkey=" is
            // appended: "?filter=a" becomes "filter=a&xrfkey=K", and an empty query becomes
            // "xrfkey=K".
            builder.Query = (string.IsNullOrEmpty(builder.Query) ? "" : builder.Query.TrimStart('?') + "&") + "xrfkey=" + xrfKey;

            var request = (HttpWebRequest)WebRequest.Create(builder.Uri);
            request.Method = method;
            request.Accept = "application/json";
            // The header carries the same key as the query string built above.
            request.Headers[XrfKeyHeader] = xrfKey;
            request.Headers[UserHeader] = User(connectionString);
            request.Timeout = 60000;
            // May be an empty collection when no matching certificate is readable; the request is
            // still sent.
            request.ClientCertificates = GetWorkingCertificatesForConnection(connectionString.AppId);
            // The callback is set on this request only and accepts the server certificate only
            // when the platform reports no policy errors.
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;

            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                request.ContentType = "application/json";
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            else if (method == "POST")
            {
                // A POST with no body is sent with an explicit zero length instead of an unset
                // one.
                request.ContentLength = 0;
            }

            // GetResponse throws WebException for a failed status, so callers see only successful
            // reply text, read whole as UTF-8.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Builds a 16-character key from the 62 letters and digits, such as "aZ3kQ9..."; a new
        /// Random is seeded from a fresh Guid's hash on every call, so keys made in quick
        /// succession do not share a time-based seed.
        /// </summary>
        private static string NewXrfKey()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var random = new Random(Guid.NewGuid().GetHashCode());
            return new string(Enumerable.Range(0, 16).Select(i => chars[random.Next(chars.Length)]).ToArray());
        }

        /// <summary>
        /// The client certificates (with their private keys) of the current user and of the
        /// machine.
        /// </summary>
        public static X509Certificate2Collection GetWorkingCertificatesForConnection(string appId)
        {
            var result = new X509Certificate2Collection();
            // Searches the current user's personal store first and then the machine's, so a
            // certificate present in both is added twice.
            foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                var store = new X509Store(StoreName.My, location);
                try
                {
                    store.Open(OpenFlags.ReadOnly);
                    // Only an exact subject of "CN=client" with a private key qualifies; a
                    // certificate with extra subject parts does not match.
                    result.AddRange(store.Certificates.Cast<X509Certificate2>()
                        .Where(c => c.Subject == ClientCertificateSubject && c.HasPrivateKey).ToArray());
                }
                catch (Exception e)
                {
                    // A store that cannot be opened is logged and skipped, and the other store is
                    // still searched.
                    Log.WarnFormat("Cannot read the {0} certificate store: {1}", location, e.Message);
                }
                finally
                {
                    store.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// The engines that may open the app, as "host:port".
        /// </summary>
        public static IEnumerable<string> GetValidEngines(SelneTroConnectionString connectionString)
        {
            // The proxy id comes from a separate proxyservice/local request, so this method makes
            // two repository calls.
            var body = JsonConvert.SerializeObject(new { proxyId = GetProxyID(connectionString), appId = connectionString.AppId, loadBalancingPurpose = 0 });
            var engines = JArray.Parse(Send(connectionString, QrsUri(connectionString, "loadbalancing/validengines"), "POST", body));
            return engines.Select(e => (string)e)
                .Select(e => e.Contains("://") ? new Uri(e).Authority : e.Trim('/'))
                .ToList();
        }

        public static AppInfo GetAppInfo(SelneTroConnectionString connectionString, string appId)
            => JsonConvert.DeserializeObject<AppInfo>(Send(connectionString, QrsUri(connectionString, "app/" + Uri.EscapeDataString(appId)), "GET"), JsonSettings);

        public static void ReloadApp(SelneTroConnectionString connectionString, string appId)
            => Send(connectionString, QrsUri(connectionString, "app/" + Uri.EscapeDataString(appId) + "/reload"), "POST");

        /// <summary>
        /// https is always allowed; http only when the proxy serving the connection allows it.
        /// </summary>
        public static bool IsProxyUrlSchemeAllowed(SelneTroConnectionString connectionString)
        {
            // An https proxy URL answers without any request; an http one costs a
            // proxyservice/full call, and a missing settings or allowHttp value counts as not
            // allowed.
            if (connectionString.ProxyUrl.Scheme == Uri.UriSchemeHttps)
                return true;
            return (bool?)GetProxyService(connectionString)["settings"]?["allowHttp"] ?? false;
        }

        private static JObject GetProxyService(SelneTroConnectionString connectionString)
        {
            var services = JArray.Parse(Send(connectionString, QrsUri(connectionString, "proxyservice/full"), "GET")).Cast<JObject>().ToList();
            // Matches the service whose host name equals the proxy host, ignoring case; otherwise
            // takes the first service, and throws only when the list is empty.
            return services.FirstOrDefault(s => string.Equals((string)s["serverNodeConfiguration"]?["hostName"], connectionString.ProxyHost(), StringComparison.OrdinalIgnoreCase))
                   ?? services.FirstOrDefault()
                   ?? throw new Exception("No proxy service found on " + connectionString.ProxyHost());
        }

        public static string GetSenseVersion(SelneTroConnectionString connectionString)
            => (string)JObject.Parse(Send(connectionString, QrsUri(connectionString, "about"), "GET"))["buildVersion"];

        public static bool IsDomainUser(string identity)
        {
            // A null identity becomes "", a single part, and so false. "CORP\jdoe" is true, while
            // "jdoe", "\jdoe" and "a\b\c" are false.
            var parts = (identity ?? "").Split('\\');
            return parts.Length == 2 && parts.All(p => p.Trim().Length > 0);
        }

        public static string GetProxyID(SelneTroConnectionString connectionString)
            => (string)JObject.Parse(Send(connectionString, QrsUri(connectionString, "proxyservice/local"), "GET"))["id"];

        public static IEnumerable<AppInfo> GetAllAppsList(SelneTroConnectionString connectionString)
            => JsonConvert.DeserializeObject<List<AppInfo>>(Send(connectionString, QrsUri(connectionString, "app/full"), "GET"), JsonSettings);

        /// <summary>
        /// The port is read from the same proxy service record that IsProxyUrlSchemeAllowed uses,
        /// and a missing value throws.
        /// </summary>
        public static string LookupQpsRestPort(SelneTroConnectionString connectionString)
            => (string)GetProxyService(connectionString)["settings"]?["restListenPort"]
               ?? throw new Exception("The proxy service gives no ticket API port");

        /// <summary>
        /// Asks the proxy's ticket API for a one-time ticket for the connection's user.
        /// </summary>
        public static string GetGarvovexTicket(SelneTroConnectionString connectionString)
        {
            // An empty prefix gives /qps/ticket and a prefix of "sales" gives /qps/sales/ticket;
            // the port lookup adds a repository round trip first.
            var prefix = connectionString.ProxyPrefix();
            var uri = new Uri($"{connectionString.ProxyUrl.Scheme}://{connectionString.ProxyHost()}:{LookupQpsRestPort(connectionString)}/qps/{(prefix == "" ? "" : prefix + "/")}ticket");
            var body = JsonConvert.SerializeObject(new { UserDirectory = connectionString.UserDirectory(), UserId = connectionString.UserId(), Attributes = new object[0] });
            var ticket = (string)JObject.Parse(Send(connectionString, uri, "POST", body))["Ticket"];
            // A reply without a Ticket value throws, so callers never receive null or "".
            if (string.IsNullOrEmpty(ticket))
                throw new Exception("The proxy returned no ticket");
            return ticket;
        }

        /// <summary>
        /// Downloads an export the engine left on the server (its URL relative to the proxy) into
        /// the given file.
        /// </summary>
        public static void DownloadTempContent(string engineHost, SelneTroConnectionString connectionString, string file, string url)
        {
            var proxy = connectionString.ProxyUrl.AbsoluteUri.TrimEnd('/');
            var uri = new Uri(url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? url : proxy + "/" + url.TrimStart('/'));
            var request = (HttpWebRequest)WebRequest.Create(uri);
            // Unlike Send, this request carries no cross-site key, only the user header and client
            // certificates.
            request.Headers[UserHeader] = User(connectionString);
            request.ClientCertificates = GetWorkingCertificatesForConnection(connectionString.AppId);
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;
            // File.Create replaces an existing file, and the target is written only once a
            // response has arrived.
            using (var response = request.GetResponse())
            using (var source = response.GetResponseStream())
            using (var target = File.Create(file))
                source.CopyTo(target);
        }

        public static bool IsPortOpened(string host, int port, TimeSpan timeout)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.ConnectAsync(host, port);
                    // False on timeout, on a refused connection (the exception from Wait is
                    // caught) or on a bad host; disposing the client ends a connect still pending
                    // after the timeout.
                    return connect.Wait(timeout) && client.Connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
