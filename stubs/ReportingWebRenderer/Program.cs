// Stands in for the out-of-process web renderer (a browser that snapshots BI objects, reached over
// gRPC as reporting_web_renderer.ScreenShooter). No browser can run here, so each snapshot is a
// PNG of the requested size that names the requested app, object type and object id.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using ReportingWebRenderer;

namespace ReportingWebRenderer.StandIn
{
    public static class Program
    {
        // ReportingWebRenderer [--host 127.0.0.1] [--port 50051]: serves until stopped.
        public static void Main(string[] args)
        {
            string Arg(string name, string fallback)
            {
                var i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            }

            var server = Start(Arg("--host", "127.0.0.1"), int.Parse(Arg("--port", "50051")));
            Console.WriteLine("ScreenShooter listening on " + string.Join(", ", server.Ports.Select(p => p.Host + ":" + p.BoundPort)));
            new ManualResetEvent(false).WaitOne();
        }

        public static Server Start(string host, int port)
        {
            var server = new Server
            {
                Services = { ScreenShooter.BindService(new ScreenShooterService()) },
                Ports = { new ServerPort(host, port, ServerCredentials.Insecure) },
            };
            server.Start();
            return server;
        }
    }

    internal class ScreenShooterService : ScreenShooter.ScreenShooterBase
    {
        private readonly ConcurrentDictionary<string, CreateWorkerPoolRequest> _pools = new ConcurrentDictionary<string, CreateWorkerPoolRequest>();

        public override Task<CreateWorkerPoolReply> CreateWorkerPool(CreateWorkerPoolRequest request, ServerCallContext context)
        {
            var id = Guid.NewGuid().ToString();
            _pools[id] = request;
            return Task.FromResult(new CreateWorkerPoolReply { WorkerPoolGuid = id, OperationResult = OperationResult.SuccessResult });
        }

        public override Task<ShutdownWorkerPoolReply> ShutdownWorkerPool(ShutdownWorkerPoolRequest request, ServerCallContext context)
        {
            var removed = _pools.TryRemove(request.WorkerPoolGuid, out _);
            return Task.FromResult(new ShutdownWorkerPoolReply
            {
                WorkerPoolGuid = request.WorkerPoolGuid,
                OperationResult = removed ? OperationResult.SuccessResult : OperationResult.RequestNofoundResult,
            });
        }

        public override async Task SnapshotChat(IAsyncStreamReader<SnapshotRequest> requestStream, IServerStreamWriter<SnapshotReply> responseStream, ServerCallContext context)
        {
            while (await requestStream.MoveNext())
            {
                var request = requestStream.Current;
                var reply = new SnapshotReply { WorkerPoolGuid = request.WorkerPoolGuid, RequestId = request.RequestId, Format = "png" };
                if (!_pools.ContainsKey(request.WorkerPoolGuid) || request.Width < 1 || request.Height < 1)
                {
                    reply.OperationResult = OperationResult.ErrorGenericResult;
                }
                else
                {
                    reply.Content = ByteString.CopyFrom(Snapshot(request));
                    reply.OperationResult = OperationResult.SuccessResult;
                }
                await responseStream.WriteAsync(reply);
            }
        }

        /// <summary>
        /// A snapshot is answered as soon as its request is read, so no request is ever pending
        /// here, and both of these calls report not found for every id.
        /// </summary>
        public override Task<OperationResultReply> CancelSnapshotRequest(RequestId request, ServerCallContext context)
            => Task.FromResult(new OperationResultReply { Result = OperationResult.RequestNofoundResult });

        public override Task<OperationResultReply> GetSnapshotRequestStatus(RequestId request, ServerCallContext context)
            => Task.FromResult(new OperationResultReply { Result = OperationResult.RequestNofoundResult });

        private static byte[] Snapshot(SnapshotRequest request)
        {
            var target = request.StrategyParam?.SenseOnlineData;
            using (var bitmap = new Bitmap(request.Width, request.Height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            using (var stream = new MemoryStream())
            {
                if (request.Dpi > 0) bitmap.SetResolution(request.Dpi, request.Dpi);
                graphics.Clear(Color.White);
                graphics.DrawRectangle(Pens.Black, 0, 0, request.Width - 1, request.Height - 1);
                graphics.DrawString($"{target?.AppId}\n{target?.TypeId} {target?.ObjectId}", font, Brushes.Black, 4, 4);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
