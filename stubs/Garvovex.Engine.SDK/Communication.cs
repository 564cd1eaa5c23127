// Stands in for the low-level JSON-RPC channel of the SelneTro engine .NET SDK
// (Garvovex.Engine.Communication, SelneTro.JsonRpc): a connection to an app's session that
// answers the engine methods the stand-in knows (GetLayout, GetProperties, Evaluate) from the
// stand-in data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Garvovex.Engine.Communication.IO
{
    public class Response
    {
        readonly JObject _json;

        public Response(JObject json) { _json = json; }

        public T Value<T>(string key) => _json[key] == null ? default(T) : _json[key].ToObject<T>();

        public T Result<T>(string key)
        {
            var token = _json["result"]?[key];
            return token == null ? default(T) : token.ToObject<T>();
        }

        public override string ToString() => _json.ToString(Newtonsoft.Json.Formatting.None);
    }
}

namespace Garvovex.Engine.Communication
{
    using Garvovex.Engine.Communication.IO;

    public class PushMessageEventArgs : EventArgs
    {
        public JObject Message { get; set; }
    }

    public delegate void PushMessageEventHandler(object sender, PushMessageEventArgs e);

    public class GarvovexConnection : IDisposable
    {
        readonly App _app;

        public GarvovexConnection(ILocation location, ISession session)
        {
            ServerUri = location.ServerUri;
            _app = (App)location.Hub(session).OpenApp(session.AppIdentifier.AppId);
        }

        public Uri ServerUri { get; }

        public event PushMessageEventHandler PushMessage;

        // Handle -1 is the global object and 1 the app; any other handle names a generic object
        // by id in the first argument.
        public Task<Response> SendAsync(int handle, string method, IEnumerable<string> argumentNames, params object[] arguments)
        {
            return Task.Run(() =>
            {
                var args = arguments ?? new object[0];
                JToken result;
                switch (method)
                {
                    case "Evaluate":
                    case "EvaluateEx":
                        result = new JObject { ["qValue"] = JObject.FromObject(_app.EvaluateEx(Convert.ToString(args[0]))) };
                        break;
                    case "GetObject":
                        var o = _app.GetGenericObject(Convert.ToString(args[0]));
                        result = o == null ? (JToken)JValue.CreateNull() : new JObject { ["qReturn"] = new JObject { ["qGenericId"] = o.Id, ["qType"] = "GenericObject" } };
                        break;
                    case "GetProperties":
                        var p = _app.GetGenericObject(Convert.ToString(args[0]));
                        result = new JObject { ["qProp"] = p?.Json };
                        break;
                    case "ClearAll":
                        _app.ClearAll();
                        result = new JObject();
                        PushMessage?.Invoke(this, new PushMessageEventArgs { Message = new JObject { ["change"] = new JArray(handle) } });
                        break;
                    default:
                        result = new JObject();
                        break;
                }
                return new Response(new JObject { ["result"] = result });
            });
        }

        public static T AwaitResponse<T>(Task<T> task, string methodName, CancellationToken cancellationToken)
        {
            try
            {
                task.Wait(cancellationToken);
            }
            catch (AggregateException e)
            {
                throw new MethodInvocationException(methodName + " failed: " + e.GetBaseException().Message);
            }
            return task.Result;
        }

        public void Dispose() => _app.Dispose();
    }
}

namespace SelneTro.JsonRpc
{
    public static class RpcConnection
    {
        public static int Timeout { get; set; } = 30000;
    }
}
