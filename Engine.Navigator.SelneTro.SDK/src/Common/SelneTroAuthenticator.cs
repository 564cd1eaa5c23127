/*
 * Keeps a signed-in cookie session with the proxy named in the connection string.
 * AuthenticateAndStartPinging signs in first and throws on failure, then starts a timer whose Ping
 * requests reuse the signed-in cookies. A later sign-in swaps in a new cookie container, which the
 * next Ping picks up. The container and the timer are shared by the caller and timer threads, and
 * are read or replaced only under _lock.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Engine.Navigator.SelneTro.SDK;
using Garvovex.JaldaRex.Common.Utils;

namespace Engine.Navigator.SelneTro.Common
{
    /// <summary>
    /// Signs the connection's user in at the proxy: a ticket from the proxy's ticket API is
    /// exchanged at the hub for session cookies, which a timer then keeps alive.
    /// </summary>
    public class SelneTroAuthenticator : IDisposable
    {
        private const string TicketParameter = "garvovexTicket";
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(SelneTroAuthenticator));
        private readonly SelneTroConnectionString _connectionString;
        private readonly int _pingIntervalMsec;
        private readonly object _lock = new object();
        /// <summary>
        /// Replaced whole on each successful sign-in and never cleared, so Dispose leaves the
        /// cookies in place.
        /// </summary>
        private CookieContainer _cookies = new CookieContainer();
        private Timer _pingTimer;

        public SelneTroAuthenticator(SelneTroConnectionString connectionString, int pingIntervalMsec)
        {
            _connectionString = connectionString;
            _pingIntervalMsec = pingIntervalMsec;
        }

        /// <summary>
        /// The proxy address the user is signed in at, ending with "/".
        /// </summary>
        public string GetServerHost()
        {
            var url = _connectionString.ProxyUrl.AbsoluteUri;
            return url.EndsWith("/") ? url : url + "/";
        }

        public CookieCollection GetCookieCollection()
        {
            lock (_lock)
                return _cookies.GetCookies(new Uri(GetServerHost()));
        }

        public void AuthenticateAndStartPinging()
        {
            // On failure no timer is started or replaced.
            if (!TryGetAuthenticationCookiesAndConsumeGarvovexTicket(out _, out var exception))
                throw exception;

            lock (_lock)
            {
                // Disposing the previous timer keeps repeated calls from stacking timers; the
                // first Ping fires one interval after this call.
                _pingTimer?.Dispose();
                _pingTimer = new Timer(_ => Ping(), null, _pingIntervalMsec, _pingIntervalMsec);
            }
        }

        public bool TryGetAuthenticationCookiesAndConsumeGarvovexTicket(out CookieCollection cookieCollection, out Exception exception)
        {
            try
            {
                var ticket = QRSApi.GetGarvovexTicket(_connectionString);
                var cookies = new CookieContainer();
                // The hub's cookies go into a fresh container that replaces _cookies only after
                // the request succeeds, so a failed sign-in keeps the previous cookies.
                Get(new Uri(GetServerHost() + "hub/?" + TicketParameter + "=" + Uri.EscapeDataString(ticket)), cookies);
                lock (_lock)
                    _cookies = cookies;
                cookieCollection = GetCookieCollection();
                exception = null;
                return true;
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Sign-in at {0} failed: {1}", GetServerHost(), e.Message);
                cookieCollection = null;
                exception = e;
                return false;
            }
        }

        private void Ping()
        {
            try
            {
                CookieContainer cookies;
                lock (_lock)
                    cookies = _cookies;
                Get(new Uri(GetServerHost() + "hub/"), cookies);
            }
            catch (Exception e)
            {
                // Swallowed, because an exception escaping a timer callback would be unhandled on
                // a thread-pool thread and end the process.
                _log.WarnFormat("Keep-alive request to {0} failed: {1}", GetServerHost(), e.Message);
            }
        }

        private static void Get(Uri uri, CookieContainer cookies)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.CookieContainer = cookies;
            // Accepts the server certificate only when there are no SSL policy errors.
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;
            // The body is read to the end and discarded; only the cookies the response sets are
            // used.
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
                stream.CopyTo(Stream.Null);
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Only stops the timer; a Ping already running may still finish.
                _pingTimer?.Dispose();
                _pingTimer = null;
            }
        }
    }
}
