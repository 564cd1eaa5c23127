#pragma warning disable 0414, 1591
#region Designer generated code

using grpc = global::Grpc.Core;

namespace ReportingWebRenderer {
  /// <summary>
  /// Создает новый пул воркеров которые умеют делать снепшоты по заданному URL
  /// </summary>
  public static partial class ScreenShooter
  {
    /// <summary>
    /// The full method path sent on the wire is this name plus "/" plus the method name, for
    /// example "reporting_web_renderer.ScreenShooter/SnapshotChat". The server must register the
    /// same string, so renaming it breaks every existing client and server pairing.
    /// </summary>
    static readonly string __ServiceName = "reporting_web_renderer.ScreenShooter";


    /// <summary>
    /// Each marshaller pairs the shared serializer with the parser of one message type. If a
    /// marshaller is wired to the wrong type, the payload is parsed as that other message and
    /// unknown fields are silently skipped, so no error is raised.
    /// </summary>
    static readonly grpc::Marshaller<global::ReportingWebRenderer.CreateWorkerPoolRequest> __Marshaller_reporting_web_renderer_CreateWorkerPoolRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.CreateWorkerPoolRequest.Parser.ParseFrom);
    static readonly grpc::Marshaller<global::ReportingWebRenderer.CreateWorkerPoolReply> __Marshaller_reporting_web_renderer_CreateWorkerPoolReply = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.CreateWorkerPoolReply.Parser.ParseFrom);
    static readonly grpc::Marshaller<global::ReportingWebRenderer.ShutdownWorkerPoolRequest> __Marshaller_reporting_web_renderer_ShutdownWorkerPoolRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.ShutdownWorkerPoolRequest.Parser.ParseFrom);
    static readonly grpc::Marshaller<global::ReportingWebRenderer.ShutdownWorkerPoolReply> __Marshaller_reporting_web_renderer_ShutdownWorkerPoolReply = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.ShutdownWorkerPoolReply.Parser.ParseFrom);
    static readonly grpc::Marshaller<global::ReportingWebRenderer.SnapshotRequest> __Marshaller_reporting_web_renderer_SnapshotRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.SnapshotRequest.Parser.ParseFrom);
    static readonly grpc::Marshaller<global::ReportingWebRenderer.SnapshotReply> __Marshaller_reporting_web_renderer_SnapshotReply = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.SnapshotReply.Parser.ParseFrom);
    static readonly grpc::Marshaller<global::ReportingWebRenderer.RequestId> __Marshaller_reporting_web_renderer_RequestId = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.RequestId.Parser.ParseFrom);
    static readonly grpc::Marshaller<global::ReportingWebRenderer.OperationResultReply> __Marshaller_reporting_web_renderer_OperationResultReply = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.OperationResultReply.Parser.ParseFrom);

    /// <summary>
    /// A unary method sends exactly one request and receives exactly one reply. The method name
    /// string here must match the name registered in BindService and on the server.
    /// </summary>
    static readonly grpc::Method<global::ReportingWebRenderer.CreateWorkerPoolRequest, global::ReportingWebRenderer.CreateWorkerPoolReply> __Method_CreateWorkerPool = new grpc::Method<global::ReportingWebRenderer.CreateWorkerPoolRequest, global::ReportingWebRenderer.CreateWorkerPoolReply>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateWorkerPool",
        __Marshaller_reporting_web_renderer_CreateWorkerPoolRequest,
        __Marshaller_reporting_web_renderer_CreateWorkerPoolReply);

    static readonly grpc::Method<global::ReportingWebRenderer.ShutdownWorkerPoolRequest, global::ReportingWebRenderer.ShutdownWorkerPoolReply> __Method_ShutdownWorkerPool = new grpc::Method<global::ReportingWebRenderer.ShutdownWorkerPoolRequest, global::ReportingWebRenderer.ShutdownWorkerPoolReply>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ShutdownWorkerPool",
        __Marshaller_reporting_web_renderer_ShutdownWorkerPoolRequest,
        __Marshaller_reporting_web_renderer_ShutdownWorkerPoolReply);

    /// <summary>
    /// SnapshotChat is the only duplex method. One call carries many SnapshotRequest messages up
    /// and many SnapshotReply messages down, and neither side has to wait for the other. A reply is
    /// matched to its request by the pool guid and request id it carries, not by its position in
    /// the stream.
    /// </summary>
    static readonly grpc::Method<global::ReportingWebRenderer.SnapshotRequest, global::ReportingWebRenderer.SnapshotReply> __Method_SnapshotChat = new grpc::Method<global::ReportingWebRenderer.SnapshotRequest, global::ReportingWebRenderer.SnapshotReply>(
        grpc::MethodType.DuplexStreaming,
        __ServiceName,
        "SnapshotChat",
        __Marshaller_reporting_web_renderer_SnapshotRequest,
        __Marshaller_reporting_web_renderer_SnapshotReply);

    /// <summary>
    /// CancelSnapshotRequest and GetSnapshotRequestStatus share the same request and reply types
    /// and the same marshallers. Only the method name string tells them apart on the wire.
    /// </summary>
    static readonly grpc::Method<global::ReportingWebRenderer.RequestId, global::ReportingWebRenderer.OperationResultReply> __Method_CancelSnapshotRequest = new grpc::Method<global::ReportingWebRenderer.RequestId, global::ReportingWebRenderer.OperationResultReply>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CancelSnapshotRequest",
        __Marshaller_reporting_web_renderer_RequestId,
        __Marshaller_reporting_web_renderer_OperationResultReply);

    static readonly grpc::Method<global::ReportingWebRenderer.RequestId, global::ReportingWebRenderer.OperationResultReply> __Method_GetSnapshotRequestStatus = new grpc::Method<global::ReportingWebRenderer.RequestId, global::ReportingWebRenderer.OperationResultReply>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetSnapshotRequestStatus",
        __Marshaller_reporting_web_renderer_RequestId,
        __Marshaller_reporting_web_renderer_OperationResultReply);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      // Index 0 holds only while ScreenShooter is the first service in the file descriptor. Adding
      // a service ahead of it would make this return the wrong descriptor.
      get { return global::ReportingWebRenderer.ReportingWebRendererReflection.Descriptor.Services[0]; }
    }

    /// <summary>Base class for server-side implementations of ScreenShooter</summary>
    [grpc::BindServiceMethod(typeof(ScreenShooter), "BindService")]
    public abstract partial class ScreenShooterBase
    {
      /// <summary>
      /// Создать новый пул воркеров
      /// </summary>
      public virtual global::System.Threading.Tasks.Task<global::ReportingWebRenderer.CreateWorkerPoolReply> CreateWorkerPool(global::ReportingWebRenderer.CreateWorkerPoolRequest request, grpc::ServerCallContext context)
      {
        // Any method not overridden by the server implementation answers the client with
        // StatusCode.Unimplemented instead of failing on the server, so a partially implemented
        // service still starts.
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// Удалить новый пул воркеров
      /// </summary>
      public virtual global::System.Threading.Tasks.Task<global::ReportingWebRenderer.ShutdownWorkerPoolReply> ShutdownWorkerPool(global::ReportingWebRenderer.ShutdownWorkerPoolRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// Эта функция является двухсторонним потоком между сервером и клиентом который
      /// позволяет клиенту постоянно получать обновления по текущим запросам, а так же
      /// позволяет начать делать новый снепшот по любому из пулов воркеров
      /// </summary>
      public virtual global::System.Threading.Tasks.Task SnapshotChat(grpc::IAsyncStreamReader<global::ReportingWebRenderer.SnapshotRequest> requestStream, grpc::IServerStreamWriter<global::ReportingWebRenderer.SnapshotReply> responseStream, grpc::ServerCallContext context)
      {
        // An override must keep reading requestStream until the client completes it. Returning
        // from the task ends the call for both directions, and any replies not yet written are
        // lost.
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// Отменить снепшот по его RequestId
      /// </summary>
      public virtual global::System.Threading.Tasks.Task<global::ReportingWebRenderer.OperationResultReply> CancelSnapshotRequest(global::ReportingWebRenderer.RequestId request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// Получить статус по снепшоту его RequestId
      /// </summary>
      public virtual global::System.Threading.Tasks.Task<global::ReportingWebRenderer.OperationResultReply> GetSnapshotRequestStatus(global::ReportingWebRenderer.RequestId request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

    }

    /// <summary>Client for ScreenShooter</summary>
    public partial class ScreenShooterClient : grpc::ClientBase<ScreenShooterClient>
    {
      /// <summary>Creates a new client for ScreenShooter</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      public ScreenShooterClient(grpc::Channel channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for ScreenShooter that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      public ScreenShooterClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      protected ScreenShooterClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      protected ScreenShooterClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      /// <summary>
      /// Создать новый пул воркеров
      /// </summary>
      public virtual global::ReportingWebRenderer.CreateWorkerPoolReply CreateWorkerPool(global::ReportingWebRenderer.CreateWorkerPoolRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        // Headers, deadline and cancellation token are bundled into one CallOptions. A null
        // deadline means the call has no time limit.
        return CreateWorkerPool(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Создать новый пул воркеров
      /// </summary>
      public virtual global::ReportingWebRenderer.CreateWorkerPoolReply CreateWorkerPool(global::ReportingWebRenderer.CreateWorkerPoolRequest request, grpc::CallOptions options)
      {
        // This blocks the calling thread until the reply or an error arrives. A failed call
        // surfaces as an RpcException, not as a reply carrying an error result.
        return CallInvoker.BlockingUnaryCall(__Method_CreateWorkerPool, null, options, request);
      }
      /// <summary>
      /// Создать новый пул воркеров
      /// </summary>
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.CreateWorkerPoolReply> CreateWorkerPoolAsync(global::ReportingWebRenderer.CreateWorkerPoolRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CreateWorkerPoolAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Создать новый пул воркеров
      /// </summary>
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.CreateWorkerPoolReply> CreateWorkerPoolAsync(global::ReportingWebRenderer.CreateWorkerPoolRequest request, grpc::CallOptions options)
      {
        // This returns at once. The reply, response headers and final status are read from the
        // returned AsyncUnaryCall, which should be disposed if it is not awaited to completion.
        return CallInvoker.AsyncUnaryCall(__Method_CreateWorkerPool, null, options, request);
      }
      /// <summary>
      /// Удалить новый пул воркеров
      /// </summary>
      public virtual global::ReportingWebRenderer.ShutdownWorkerPoolReply ShutdownWorkerPool(global::ReportingWebRenderer.ShutdownWorkerPoolRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ShutdownWorkerPool(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Удалить новый пул воркеров
      /// </summary>
      public virtual global::ReportingWebRenderer.ShutdownWorkerPoolReply ShutdownWorkerPool(global::ReportingWebRenderer.ShutdownWorkerPoolRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_ShutdownWorkerPool, null, options, request);
      }
      /// <summary>
      /// Удалить новый пул воркеров
      /// </summary>
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.ShutdownWorkerPoolReply> ShutdownWorkerPoolAsync(global::ReportingWebRenderer.ShutdownWorkerPoolRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ShutdownWorkerPoolAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Удалить новый пул воркеров
      /// </summary>
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.ShutdownWorkerPoolReply> ShutdownWorkerPoolAsync(global::ReportingWebRenderer.ShutdownWorkerPoolRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ShutdownWorkerPool, null, options, request);
      }
      /// <summary>
      /// Эта функция является двухсторонним потоком между сервером и клиентом который
      /// позволяет клиенту постоянно получать обновления по текущим запросам, а так же
      /// позволяет начать делать новый снепшот по любому из пулов воркеров
      /// </summary>
      public virtual grpc::AsyncDuplexStreamingCall<global::ReportingWebRenderer.SnapshotRequest, global::ReportingWebRenderer.SnapshotReply> SnapshotChat(grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SnapshotChat(new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Эта функция является двухсторонним потоком между сервером и клиентом который
      /// позволяет клиенту постоянно получать обновления по текущим запросам, а так же
      /// позволяет начать делать новый снепшот по любому из пулов воркеров
      /// </summary>
      public virtual grpc::AsyncDuplexStreamingCall<global::ReportingWebRenderer.SnapshotRequest, global::ReportingWebRenderer.SnapshotReply> SnapshotChat(grpc::CallOptions options)
      {
        // The caller owns both halves of the stream. It must call CompleteAsync on RequestStream
        // when it has no more requests, or the server may wait for input indefinitely.
        return CallInvoker.AsyncDuplexStreamingCall(__Method_SnapshotChat, null, options);
      }
      /// <summary>
      /// Отменить снепшот по его RequestId
      /// </summary>
      public virtual global::ReportingWebRenderer.OperationResultReply CancelSnapshotRequest(global::ReportingWebRenderer.RequestId request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CancelSnapshotRequest(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Отменить снепшот по его RequestId
      /// </summary>
      public virtual global::ReportingWebRenderer.OperationResultReply CancelSnapshotRequest(global::ReportingWebRenderer.RequestId request, grpc::CallOptions options)
      {
        // Cancelling here is a separate unary call, apart from the SnapshotChat stream. The
        // RequestId must carry the same pool guid and request id that were sent in the snapshot
        // request.
        return CallInvoker.BlockingUnaryCall(__Method_CancelSnapshotRequest, null, options, request);
      }
      /// <summary>
      /// Отменить снепшот по его RequestId
      /// </summary>
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.OperationResultReply> CancelSnapshotRequestAsync(global::ReportingWebRenderer.RequestId request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CancelSnapshotRequestAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Отменить снепшот по его RequestId
      /// </summary>
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.OperationResultReply> CancelSnapshotRequestAsync(global::ReportingWebRenderer.RequestId request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CancelSnapshotRequest, null, options, request);
      }
      /// <summary>
      /// Получить статус по снепшоту его RequestId
      /// </summary>
      public virtual global::ReportingWebRenderer.OperationResultReply GetSnapshotRequestStatus(global::ReportingWebRenderer.RequestId request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSnapshotRequestStatus(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Получить статус по снепшоту его RequestId
      /// </summary>
      public virtual global::ReportingWebRenderer.OperationResultReply GetSnapshotRequestStatus(global::ReportingWebRenderer.RequestId request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetSnapshotRequestStatus, null, options, request);
      }
      /// <summary>
      /// Получить статус по снепшоту его RequestId
      /// </summary>
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.OperationResultReply> GetSnapshotRequestStatusAsync(global::ReportingWebRenderer.RequestId request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSnapshotRequestStatusAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Получить статус по снепшоту его RequestId
      /// </summary>
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.OperationResultReply> GetSnapshotRequestStatusAsync(global::ReportingWebRenderer.RequestId request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetSnapshotRequestStatus, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      protected override ScreenShooterClient NewInstance(ClientBaseConfiguration configuration)
      {
        // ClientBase uses this to build copies with changed settings, for example through
        // WithHost. A subclass that does not override it gets a ScreenShooterClient back, not its
        // own type.
        return new ScreenShooterClient(configuration);
      }
    }

    /// <summary>Creates service definition that can be registered with a server</summary>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    public static grpc::ServerServiceDefinition BindService(ScreenShooterBase serviceImpl)
    {
      // Every method is bound, including those the implementation leaves at the default. The
      // unimplemented ones answer with Unimplemented and do not fail at startup.
      return grpc::ServerServiceDefinition.CreateBuilder()
          .AddMethod(__Method_CreateWorkerPool, serviceImpl.CreateWorkerPool)
          .AddMethod(__Method_ShutdownWorkerPool, serviceImpl.ShutdownWorkerPool)
          .AddMethod(__Method_SnapshotChat, serviceImpl.SnapshotChat)
          .AddMethod(__Method_CancelSnapshotRequest, serviceImpl.CancelSnapshotRequest)
          .AddMethod(__Method_GetSnapshotRequestStatus, serviceImpl.GetSnapshotRequestStatus).Build();
    }

  }
}
#endregion
