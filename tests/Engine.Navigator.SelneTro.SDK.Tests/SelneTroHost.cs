using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Engine.Navigator.SelneTro.SDK.Tests
{
    // One app for the stand-in engine (written to SELNETRO_ENGINE_DATA) and a repository/proxy
    // service on 127.0.0.1:4242 answering the QRS calls the navigator makes.
    public sealed class SelneTroHost : IDisposable
    {
        public const string AppId = "0b0e9d5c-1f0a-4c6b-9d3e-2f5a7c9e1b11";
        public const string ConnectionString = @"Navigator=SelneTro;ProxyUrl=http://127.0.0.1:4242/;AppId=" + AppId + @";Identity=DOM\user";

        private readonly HttpListener _listener = new HttpListener();
        private readonly Grpc.Core.Server _renderer;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "selnetro-" + Guid.NewGuid().ToString("N"));
        public bool AllowHttp = true;

        public SelneTroHost()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "sales.json"), App.ToString());
            Environment.SetEnvironmentVariable("SELNETRO_ENGINE_DATA", Folder);
            _listener.Prefixes.Add("http://127.0.0.1:4242/");
            _listener.Prefixes.Add("http://127.0.0.1:4243/");
            _renderer = ReportingWebRenderer.StandIn.Program.Start("127.0.0.1", 50051);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        static readonly JObject App = JObject.Parse(@"{
          id: '" + AppId + @"', name: 'Sales',
          rows: [ { Region: 'North', Product: 'A', Amount: 10 }, { Region: 'South', Product: 'B', Amount: 20 }, { Region: 'North', Product: 'B', Amount: 5 } ],
          variables: [ { name: 'vTotal', definition: '=Sum(Amount)' }, { name: 'vLabel', definition: 'Budget' }, { name: 'vLimit', definition: '30' } ],
          sheets: [ { id: 'sh1', title: 'Overview', columns: 24, rows: 12, cells: [ { name: 'ch1', col: 0, row: 0, colspan: 12, rowspan: 6 }, { name: 'tb1', col: 12, row: 0, colspan: 12, rowspan: 6 } ] } ],
          objects: [
            { qInfo: { qId: 'ch1', qType: 'barchart' }, title: 'By region',
              qHyperCubeDef: { qDimensions: [ { qDef: { qFieldDefs: [ 'Region' ], qFieldLabels: [ 'Region' ] } } ], qMeasures: [ { qDef: { qDef: 'Sum(Amount)', qLabel: 'Total' } } ], qMode: 'DATA_MODE_STRAIGHT' } },
            { qInfo: { qId: 'tb1', qType: 'table' }, title: { qStringExpression: { qExpr: '=\'Rows: \' & Count(Amount)' } },
              qHyperCubeDef: { qDimensions: [ { qDef: { qFieldDefs: [ 'Product' ], qFieldLabels: [ 'Product' ] } } ], qMeasures: [ { qDef: { qDef: 'Sum(Amount)', qLabel: 'Total' } } ], qMode: 'DATA_MODE_STRAIGHT' } } ],
          bookmarks: { bm1: { Region: [ 'South' ] } }
        }");

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                var path = context.Request.Url.AbsolutePath;
                string body = null;
                byte[] bytes = null;
                if (path == "/qrs/proxyservice/local") body = "{\"id\":\"p1\"}";
                else if (path == "/qrs/loadbalancing/validengines") body = "[\"wss://127.0.0.1:4747/\"]";
                else if (path == "/qrs/app/" + AppId) body = "{\"id\":\"" + AppId + "\",\"name\":\"Sales\",\"lastReloadTime\":\"2020-01-02T00:00:00.000Z\"}";
                else if (path == "/qps/ticket" && context.Request.Url.Port == 4243) body = "{\"Ticket\":\"t1\"}";
                else if (path == "/hub/" && context.Request.QueryString["garvovexTicket"] == "t1")
                {
                    context.Response.Headers.Add("Set-Cookie", "X-Session=s1; Path=/");
                    bytes = new byte[0];
                }
                else if (path == "/qrs/about") body = "{\"buildVersion\":\"13.1\"}";
                else if (path == "/qrs/app/full") body = "[{\"id\":\"" + AppId + "\",\"name\":\"Sales\"}]";
                else if (path == "/qrs/proxyservice/full") body = "[{\"settings\":{\"allowHttp\":" + (AllowHttp ? "true" : "false") + ",\"restListenPort\":\"4243\"},\"serverNodeConfiguration\":{\"hostName\":\"127.0.0.1\"}}]";
                else if (path.StartsWith("/tempcontent/") && File.Exists(Path.Combine(Folder, path.TrimStart('/'))))
                    bytes = File.ReadAllBytes(Path.Combine(Folder, path.TrimStart('/')));
                // Repository calls without the user header are refused.
                if (path.StartsWith("/qrs/") && context.Request.Headers["X-Garvovex-User"] != @"UserDirectory=DOM; UserId=user") body = null;
                bytes = bytes ?? (body == null ? null : Encoding.UTF8.GetBytes(body));
                context.Response.StatusCode = bytes == null ? 404 : 200;
                if (bytes != null) context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _renderer.ShutdownAsync().Wait();
            _listener.Stop();
            _listener.Close();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
