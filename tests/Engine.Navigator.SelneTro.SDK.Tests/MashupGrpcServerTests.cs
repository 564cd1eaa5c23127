using System;
using System.Threading;
using System.Threading.Tasks;
using Engine.Navigator.SelneTro.SDK.Rendering;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Grpc.Core;
using ReportingWebRenderer;
using Xunit;

namespace Engine.Navigator.SelneTro.SDK.Tests
{
    // The gRPC web renderer client, driven as the rendering manager makes it for a CefGrpc renderer.
    public class MashupGrpcServerTests : IClassFixture<SelneTroHost>
    {
        /// <summary>
        /// Every test instance sets AllowHttp on the shared host's services before anything is
        /// rendered.
        /// </summary>
        public MashupGrpcServerTests(SelneTroHost host)
        {
            host.Services.AllowHttp = true;
        }

        private static AbstractMashup Mashup(string connectionString, Channel channel, string exePath = null)
        {
            // SkipProcessStart is true exactly when no exePath is given, so only the last test
            // makes the client launch a process.
            var settings = new WebRendererSettings { Type = WebRendererType.CefGrpc, SkipProcessStart = exePath == null, ExePath = exePath, WsHost = "localhost", SenseKeepAlivePingIntervalMsec = 60000 };
            // If the type name no longer matches, GetType returns null and
            // Activator.CreateInstance throws ArgumentNullException.
            var type = typeof(AbstractMashup).Assembly.GetType("Engine.Navigator.SelneTro.SDK.Rendering.MashupGrpcServer");
            // The argument order has to match the constructor's parameter list, since reflection
            // picks the constructor from these argument types.
            return (AbstractMashup)Activator.CreateInstance(type, new object[] { new SelneTroConnectionString(connectionString), new DriverManager(), new Uri("https://127.0.0.1:4747/"), settings, channel });
        }

        /// <summary>
        /// A 40 × 30 PNG of object ch1 at 96 dpi; both out values are discarded.
        /// </summary>
        private static byte[] Render(AbstractMashup mashup)
            => mashup.Render(SelneTroHost.AppId, @"DOM\user", "barchart", "ch1", 40, 30, 96, ImageType.Png, 1000, out _, out _);

        // A renderer of one test on 127.0.0.1:50052: it hands out worker pools, and its snapshot
        // streams do what the test needs.
        private abstract class Renderer : ScreenShooter.ScreenShooterBase
        {
            /// <summary>
            /// Each call hands out a new pool id, so the client gets its worker pool without a real
            /// renderer.
            /// </summary>
            public override Task<CreateWorkerPoolReply> CreateWorkerPool(CreateWorkerPoolRequest request, ServerCallContext context)
                => Task.FromResult(new CreateWorkerPoolReply { WorkerPoolGuid = Guid.NewGuid().ToString() });
        }

        private static void WithRenderer(Renderer renderer, Action<AbstractMashup> test)
        {
            // Fixed port with insecure credentials; two of these servers running at once would
            // clash on it.
            var server = new Server { Services = { ScreenShooter.BindService(renderer) }, Ports = { new ServerPort("127.0.0.1", 50052, ServerCredentials.Insecure) } };
            server.Start();
            var channel = new Channel("127.0.0.1:50052", ChannelCredentials.Insecure);
            var mashup = Mashup(SelneTroHost.ConnectionString, channel);
            try
            {
                test(mashup);
            }
            finally
            {
                // The client is disposed while its channel is still open; the channel is shut down
                // next and the server last.
                mashup.Dispose();
                channel.ShutdownAsync().Wait();
                server.ShutdownAsync().Wait();
            }
        }

        // Fails its first snapshot stream after reading a request; later streams answer each request.
        private class FailingFirstStream : Renderer
        {
            /// <summary>
            /// Counts the snapshot streams opened on this renderer.
            /// </summary>
            private int _chats;

            public override async Task SnapshotChat(IAsyncStreamReader<SnapshotRequest> requestStream, IServerStreamWriter<SnapshotReply> responseStream, ServerCallContext context)
            {
                // Interlocked gives each stream its own count even when streams open concurrently,
                // so only the first sees 1.
                var first = Interlocked.Increment(ref _chats) == 1;
                while (await requestStream.MoveNext())
                {
                    // It throws only after reading a request, so the client has a render waiting
                    // when the stream fails.
                    if (first)
                        throw new RpcException(new Status(StatusCode.Unavailable, "renderer lost"));
                    // The reply echoes RequestId so the client can match it to the waiting render;
                    // the content is the bytes 1, 2, 3.
                    await responseStream.WriteAsync(new SnapshotReply { RequestId = requestStream.Current.RequestId, Content = Google.Protobuf.ByteString.CopyFrom(1, 2, 3) });
                }
            }
        }

        [Fact]
        public void A_failed_snapshot_stream_is_restarted_and_the_waiting_render_answered_on_the_new_one()
        {
            WithRenderer(new FailingFirstStream(), mashup =>
            {
                // The render runs on another thread so the test can bound its wait instead of
                // hanging.
                var render = Task.Run(() => Render(mashup));
                Assert.True(render.Wait(TimeSpan.FromSeconds(30)), "the render still waits on the failed stream");
                Assert.Equal(new byte[] { 1, 2, 3 }, render.Result);
            });
        }

        // Answers the first request of each stream and then fails the stream.
        private class FailingAfterAnAnswer : Renderer
        {
            public override async Task SnapshotChat(IAsyncStreamReader<SnapshotRequest> requestStream, IServerStreamWriter<SnapshotReply> responseStream, ServerCallContext context)
            {
                // One request is read and answered, then the stream fails while the client has
                // nothing pending.
                await requestStream.MoveNext();
                await responseStream.WriteAsync(new SnapshotReply { RequestId = requestStream.Current.RequestId, Content = Google.Protobuf.ByteString.CopyFrom(1) });
                throw new RpcException(new Status(StatusCode.Unavailable, "renderer lost"));
            }
        }

        [Fact]
        public void A_render_after_the_stream_failed_while_idle_runs_on_a_new_stream()
        {
            WithRenderer(new FailingAfterAnAnswer(), mashup =>
            {
                Assert.Equal(new byte[] { 1 }, Render(mashup));
                // Gives the client time to see the idle stream fail before the second render is
                // sent.
                Thread.Sleep(1000);
                Assert.Equal(new byte[] { 1 }, Render(mashup));
            });
        }

        // Reads requests and answers none.
        private class Silent : Renderer
        {
            /// <summary>
            /// Set once a request arrives, telling the test that the render is now waiting on the
            /// stream.
            /// </summary>
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();

            public override async Task SnapshotChat(IAsyncStreamReader<SnapshotRequest> requestStream, IServerStreamWriter<SnapshotReply> responseStream, ServerCallContext context)
            {
                // Reads until the client ends the stream and never writes a reply.
                while (await requestStream.MoveNext())
                    Received.Set();
            }
        }

        [Fact]
        public void Renders_waiting_on_a_stream_that_is_closed_fail_at_once()
        {
            var renderer = new Silent();
            WithRenderer(renderer, mashup =>
            {
                var render = Task.Run(() => Render(mashup));
                Assert.True(renderer.Received.Wait(TimeSpan.FromSeconds(30)));
                // Closes the stream under the waiting render; WithRenderer disposes the client
                // again in its finally, so the test relies on a second Dispose being accepted.
                mashup.Dispose();
                // Waits on the handle rather than render.Wait, because Wait would throw the
                // render's fault instead of returning.
                Assert.True(((IAsyncResult)render).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)), "the render still waits on the closed stream");
                Assert.True(render.IsFaulted);
            });
        }

        [Fact]
        public void A_render_after_a_failed_first_start_starts_the_renderer_again()
        {
            // A path where no file exists yet, so the first start of the renderer fails.
            var exePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "renderer-" + Guid.NewGuid().ToString("N"));
            // No server listens here in this test; only the start of the renderer process is
            // exercised.
            var channel = new Channel("127.0.0.1:50051", ChannelCredentials.Insecure);
            var mashup = Mashup(SelneTroHost.ConnectionString, channel, exePath);
            try
            {
                Assert.Throws<CefSharpException>(() => Render(mashup));

                // The copy puts an executable at the path, so the next render starts the renderer
                // again; the test expects a 40 × 30 image back.
                System.IO.File.Copy("/bin/true", exePath);
                using (var image = System.Drawing.Image.FromStream(new System.IO.MemoryStream(Render(mashup))))
                    Assert.Equal(new System.Drawing.Size(40, 30), image.Size);
            }
            finally
            {
                mashup.Dispose();
                channel.ShutdownAsync().Wait();
                // File.Delete does not throw when the file is absent, so cleanup also works if the
                // copy never ran.
                System.IO.File.Delete(exePath);
            }
        }
    }
}
