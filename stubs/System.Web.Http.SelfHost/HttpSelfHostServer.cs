// Stands in for System.Web.Http.SelfHost: HttpSelfHostConfiguration and HttpSelfHostServer, serving a
// Web API configuration on an HttpListener.
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace System.Web.Http.SelfHost
{
    public partial class HttpSelfHostConfiguration : HttpConfiguration
    {
        public HttpSelfHostConfiguration(string baseAddress)
            : this(new Uri(baseAddress, UriKind.Absolute))
        {
        }

        public HttpSelfHostConfiguration(Uri baseAddress)
        {
            BaseAddress = baseAddress;
        }

        public Uri BaseAddress { get; }
    }

    public partial class HttpSelfHostServer : HttpServer
    {
        private readonly HttpSelfHostConfiguration _configuration;
        private HttpListener _listener;
        private HttpMessageInvoker _invoker;

        public HttpSelfHostServer(HttpSelfHostConfiguration configuration)
            : base(configuration)
        {
            _configuration = configuration;
        }

        public Task OpenAsync()
        {
            return Task.Run(() =>
            {
                var prefix = _configuration.BaseAddress.AbsoluteUri;
                _listener = new HttpListener();
                _listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
                _listener.Start();
                _invoker = new HttpMessageInvoker(this, false);
                var listener = _listener;
                Task.Run(() => Listen(listener));
            });
        }

        public Task CloseAsync()
        {
            return Task.Run(() =>
            {
                var listener = Interlocked.Exchange(ref _listener, null);
                listener?.Stop();
                listener?.Close();
            });
        }

        private async Task Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                var _ = Task.Run(() => Serve(context));
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
                if (context.Request.HasEntityBody)
                {
                    var body = new MemoryStream();
                    await context.Request.InputStream.CopyToAsync(body).ConfigureAwait(false);
                    body.Position = 0;
                    request.Content = new StreamContent(body);
                }
                foreach (var name in context.Request.Headers.AllKeys)
                {
                    var values = context.Request.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values) && request.Content != null)
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                }

                // The whole response body is read into memory before any of it is written, so a
                // client gets nothing until the content ends; the real self-host server can stream
                // when set to TransferMode.Streamed, which this configuration does not offer.
                using (var response = await _invoker.SendAsync(request, CancellationToken.None).ConfigureAwait(false))
                {
                    context.Response.StatusCode = (int)response.StatusCode;
                    foreach (var header in response.Headers)
                        context.Response.Headers[header.Key] = string.Join(",", header.Value);
                    if (response.Content != null)
                    {
                        foreach (var header in response.Content.Headers.Where(h => h.Key != "Content-Length"))
                            context.Response.Headers[header.Key] = string.Join(",", header.Value);
                        var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        context.Response.ContentLength64 = bytes.Length;
                        await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                CloseAsync().Wait();
            base.Dispose(disposing);
        }
    }
}
