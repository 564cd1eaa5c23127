/*
 * Client stub, server base class and call descriptors for the gRPC service
 * reporting_web_renderer.ScreenShooter, which has four unary calls and one bidirectional streaming
 * call, SnapshotChat. Each message type gets a marshaller that writes protobuf bytes and parses
 * with that type's static Parser, and each Method descriptor pairs a call name and kind with those
 * marshallers. A server subclasses ScreenShooterBase, overrides the calls it supports and
 * registers the instance through BindService. A client uses ScreenShooterClient, whose convenience
 * overloads build CallOptions and forward to overloads that hand the descriptor to the
 * CallInvoker.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using grpc = global::Grpc.Core;
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace ReportingWebRenderer {
  /// <summary>
  /// Holds no per-call state, so its descriptors and marshallers are shared by every client and
  /// server in the process.
  /// </summary>
  public static class ScreenShooter
  {
    /// <summary>
    /// Forms the first part of each call's path, /reporting_web_renderer.ScreenShooter/MethodName,
    /// so it must match the name the server registers.
    /// </summary>
    static readonly string __ServiceName = "reporting_web_renderer.ScreenShooter";

    /// <summary>
    /// Static fields initialise in textual order, so these marshallers must stay above the Method
    /// fields that read them, or those fields would capture null. Writing uses
    /// __Helper_SerializeMessage; reading uses each message type's static Parser.
    /// </summary>
    static readonly grpc::Marshaller<global::ReportingWebRenderer.CreateWorkerPoolRequest> __Marshaller_CreateWorkerPoolRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.CreateWorkerPoolRequest.Parser.ParseFrom);
    static readonly grpc::Marshaller<global::ReportingWebRenderer.CreateWorkerPoolReply> __Marshaller_CreateWorkerPoolReply = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.CreateWorkerPoolReply.Parser.ParseFrom);
    static readonly grpc::Marshaller<global::ReportingWebRenderer.ShutdownWorkerPoolRequest> __Marshaller_ShutdownWorkerPoolRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.ShutdownWorkerPoolRequest.Parser.ParseFrom);
    static readonly grpc::Marshaller<global::ReportingWebRenderer.ShutdownWorkerPoolReply> __Marshaller_ShutdownWorkerPoolReply = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.ShutdownWorkerPoolReply.Parser.ParseFrom);
    static readonly grpc::Marshaller<global::ReportingWebRenderer.SnapshotRequest> __Marshaller_SnapshotRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.SnapshotRequest.Parser.ParseFrom);
    static readonly grpc::Marshaller<global::ReportingWebRenderer.SnapshotReply> __Marshaller_SnapshotReply = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.SnapshotReply.Parser.ParseFrom);
    /// <summary>
    /// The RequestId and OperationResultReply marshallers are each shared by two calls,
    /// CancelSnapshotRequest and GetSnapshotRequestStatus.
    /// </summary>
    static readonly grpc::Marshaller<global::ReportingWebRenderer.RequestId> __Marshaller_RequestId = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.RequestId.Parser.ParseFrom);
    static readonly grpc::Marshaller<global::ReportingWebRenderer.OperationResultReply> __Marshaller_OperationResultReply = grpc::Marshallers.Create(__Helper_SerializeMessage, global::ReportingWebRenderer.OperationResultReply.Parser.ParseFrom);

    /// <summary>
    /// Unary: one request, one reply. The string is the method name on the wire and must match the
    /// server's.
    /// </summary>
    static readonly grpc::Method<global::ReportingWebRenderer.CreateWorkerPoolRequest, global::ReportingWebRenderer.CreateWorkerPoolReply> __Method_CreateWorkerPool = new grpc::Method<global::ReportingWebRenderer.CreateWorkerPoolRequest, global::ReportingWebRenderer.CreateWorkerPoolReply>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateWorkerPool",
        __Marshaller_CreateWorkerPoolRequest,
        __Marshaller_CreateWorkerPoolReply);

    /// <summary>
    /// Same unary pattern, with its own request and reply types.
    /// </summary>
    static readonly grpc::Method<global::ReportingWebRenderer.ShutdownWorkerPoolRequest, global::ReportingWebRenderer.ShutdownWorkerPoolReply> __Method_ShutdownWorkerPool = new grpc::Method<global::ReportingWebRenderer.ShutdownWorkerPoolRequest, global::ReportingWebRenderer.ShutdownWorkerPoolReply>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ShutdownWorkerPool",
        __Marshaller_ShutdownWorkerPoolRequest,
        __Marshaller_ShutdownWorkerPoolReply);

    /// <summary>
    /// DuplexStreaming: each side sends any number of messages over one call, SnapshotRequest from
    /// the client and SnapshotReply from the server, independently of each other.
    /// </summary>
    static readonly grpc::Method<global::ReportingWebRenderer.SnapshotRequest, global::ReportingWebRenderer.SnapshotReply> __Method_SnapshotChat = new grpc::Method<global::ReportingWebRenderer.SnapshotRequest, global::ReportingWebRenderer.SnapshotReply>(
        grpc::MethodType.DuplexStreaming,
        __ServiceName,
        "SnapshotChat",
        __Marshaller_SnapshotRequest,
        __Marshaller_SnapshotReply);

    /// <summary>
    /// Shares request and reply types with GetSnapshotRequestStatus below, so only the method name
    /// tells the two apart on the wire.
    /// </summary>
    static readonly grpc::Method<global::ReportingWebRenderer.RequestId, global::ReportingWebRenderer.OperationResultReply> __Method_CancelSnapshotRequest = new grpc::Method<global::ReportingWebRenderer.RequestId, global::ReportingWebRenderer.OperationResultReply>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CancelSnapshotRequest",
        __Marshaller_RequestId,
        __Marshaller_OperationResultReply);

    static readonly grpc::Method<global::ReportingWebRenderer.RequestId, global::ReportingWebRenderer.OperationResultReply> __Method_GetSnapshotRequestStatus = new grpc::Method<global::ReportingWebRenderer.RequestId, global::ReportingWebRenderer.OperationResultReply>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetSnapshotRequestStatus",
        __Marshaller_RequestId,
        __Marshaller_OperationResultReply);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      // Index 0 picks the first service declared in the ReportingWebRendererReflection file
      // descriptor.
      get { return global::ReportingWebRenderer.ReportingWebRendererReflection.Descriptor.Services[0]; }
    }

    /// <summary>Base class for server-side implementations of ScreenShooter</summary>
    public abstract class ScreenShooterBase
    {
      /// <summary>
      /// Default bodies throw RpcException with StatusCode.Unimplemented, so any call a subclass
      /// does not override fails at the client with that status.
      /// </summary>
      public virtual global::System.Threading.Tasks.Task<global::ReportingWebRenderer.CreateWorkerPoolReply> CreateWorkerPool(global::ReportingWebRenderer.CreateWorkerPoolRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      public virtual global::System.Threading.Tasks.Task<global::ReportingWebRenderer.ShutdownWorkerPoolReply> ShutdownWorkerPool(global::ReportingWebRenderer.ShutdownWorkerPoolRequest request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      /// <summary>
      /// An override reads requests from requestStream and writes replies to responseStream; the
      /// call ends for the client when the returned Task completes.
      /// </summary>
      public virtual global::System.Threading.Tasks.Task SnapshotChat(grpc::IAsyncStreamReader<global::ReportingWebRenderer.SnapshotRequest> requestStream, grpc::IServerStreamWriter<global::ReportingWebRenderer.SnapshotReply> responseStream, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      public virtual global::System.Threading.Tasks.Task<global::ReportingWebRenderer.OperationResultReply> CancelSnapshotRequest(global::ReportingWebRenderer.RequestId request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

      public virtual global::System.Threading.Tasks.Task<global::ReportingWebRenderer.OperationResultReply> GetSnapshotRequestStatus(global::ReportingWebRenderer.RequestId request, grpc::ServerCallContext context)
      {
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

    }

    /// <summary>Client for ScreenShooter</summary>
    public class ScreenShooterClient : grpc::ClientBase<ScreenShooterClient>
    {
      /// <summary>Creates a new client for ScreenShooter</summary>
      public ScreenShooterClient(grpc::Channel channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for ScreenShooter that uses a custom <c>CallInvoker</c>.</summary>
      public ScreenShooterClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      protected ScreenShooterClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      protected ScreenShooterClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      /// <summary>
      /// Packs headers, deadline and cancellation token into CallOptions; a null deadline sets no
      /// deadline and the default token never cancels.
      /// </summary>
      public virtual global::ReportingWebRenderer.CreateWorkerPoolReply CreateWorkerPool(global::ReportingWebRenderer.CreateWorkerPoolRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CreateWorkerPool(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// The other CreateWorkerPool forms funnel into this overload or its Async partner; all are
      /// virtual, so a test double built with the protected constructor can override just these.
      /// </summary>
      public virtual global::ReportingWebRenderer.CreateWorkerPoolReply CreateWorkerPool(global::ReportingWebRenderer.CreateWorkerPoolRequest request, grpc::CallOptions options)
      {
        // Blocks the calling thread until the reply arrives; a failed call surfaces as
        // RpcException. A null host uses the channel's target.
        return CallInvoker.BlockingUnaryCall(__Method_CreateWorkerPool, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.CreateWorkerPoolReply> CreateWorkerPoolAsync(global::ReportingWebRenderer.CreateWorkerPoolRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CreateWorkerPoolAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.CreateWorkerPoolReply> CreateWorkerPoolAsync(global::ReportingWebRenderer.CreateWorkerPoolRequest request, grpc::CallOptions options)
      {
        // Returns at once; the reply arrives through the returned call's ResponseAsync, and the
        // call object can be awaited directly.
        return CallInvoker.AsyncUnaryCall(__Method_CreateWorkerPool, null, options, request);
      }
      public virtual global::ReportingWebRenderer.ShutdownWorkerPoolReply ShutdownWorkerPool(global::ReportingWebRenderer.ShutdownWorkerPoolRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ShutdownWorkerPool(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ReportingWebRenderer.ShutdownWorkerPoolReply ShutdownWorkerPool(global::ReportingWebRenderer.ShutdownWorkerPoolRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_ShutdownWorkerPool, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.ShutdownWorkerPoolReply> ShutdownWorkerPoolAsync(global::ReportingWebRenderer.ShutdownWorkerPoolRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ShutdownWorkerPoolAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.ShutdownWorkerPoolReply> ShutdownWorkerPoolAsync(global::ReportingWebRenderer.ShutdownWorkerPoolRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ShutdownWorkerPool, null, options, request);
      }
      /// <summary>
      /// Only an asynchronous form exists, and there is no request argument because messages go
      /// through the returned call's RequestStream.
      /// </summary>
      public virtual grpc::AsyncDuplexStreamingCall<global::ReportingWebRenderer.SnapshotRequest, global::ReportingWebRenderer.SnapshotReply> SnapshotChat(grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return SnapshotChat(new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncDuplexStreamingCall<global::ReportingWebRenderer.SnapshotRequest, global::ReportingWebRenderer.SnapshotReply> SnapshotChat(grpc::CallOptions options)
      {
        // The caller writes to RequestStream, calls CompleteAsync on it when done sending, and
        // reads ResponseStream until it ends.
        return CallInvoker.AsyncDuplexStreamingCall(__Method_SnapshotChat, null, options);
      }
      public virtual global::ReportingWebRenderer.OperationResultReply CancelSnapshotRequest(global::ReportingWebRenderer.RequestId request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CancelSnapshotRequest(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ReportingWebRenderer.OperationResultReply CancelSnapshotRequest(global::ReportingWebRenderer.RequestId request, grpc::CallOptions options)
      {
        // Cancel and status queries both take a RequestId and return an OperationResultReply,
        // differing only in the descriptor passed here.
        return CallInvoker.BlockingUnaryCall(__Method_CancelSnapshotRequest, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.OperationResultReply> CancelSnapshotRequestAsync(global::ReportingWebRenderer.RequestId request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CancelSnapshotRequestAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.OperationResultReply> CancelSnapshotRequestAsync(global::ReportingWebRenderer.RequestId request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CancelSnapshotRequest, null, options, request);
      }
      public virtual global::ReportingWebRenderer.OperationResultReply GetSnapshotRequestStatus(global::ReportingWebRenderer.RequestId request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSnapshotRequestStatus(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::ReportingWebRenderer.OperationResultReply GetSnapshotRequestStatus(global::ReportingWebRenderer.RequestId request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetSnapshotRequestStatus, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.OperationResultReply> GetSnapshotRequestStatusAsync(global::ReportingWebRenderer.RequestId request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSnapshotRequestStatusAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::ReportingWebRenderer.OperationResultReply> GetSnapshotRequestStatusAsync(global::ReportingWebRenderer.RequestId request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetSnapshotRequestStatus, null, options, request);
      }
      /// <summary>
      /// ClientBase calls this to build a copy with new configuration, for example from WithHost,
      /// so the copy keeps this client type.
      /// </summary>
      protected override ScreenShooterClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new ScreenShooterClient(configuration);
      }
    }

    /// <summary>Creates service definition that can be registered with a server</summary>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    public static grpc::ServerServiceDefinition BindService(ScreenShooterBase serviceImpl)
    {
      // Pairs each descriptor with the matching virtual method of serviceImpl, so the server
      // dispatches all five calls to that one instance; calls not overridden reach the
      // Unimplemented defaults.
      return grpc::ServerServiceDefinition.CreateBuilder()
          .AddMethod(__Method_CreateWorkerPool, serviceImpl.CreateWorkerPool)
          .AddMethod(__Method_ShutdownWorkerPool, serviceImpl.ShutdownWorkerPool)
          .AddMethod(__Method_SnapshotChat, serviceImpl.SnapshotChat)
          .AddMethod(__Method_CancelSnapshotRequest, serviceImpl.CancelSnapshotRequest)
          .AddMethod(__Method_GetSnapshotRequestStatus, serviceImpl.GetSnapshotRequestStatus).Build();
    }

    /// <summary>
    /// Serialiser shared by every marshaller above: writes the message's protobuf wire form to a
    /// new byte array.
    /// </summary>
    static byte[] __Helper_SerializeMessage(global::Google.Protobuf.IMessage message)
    {
      return pb::MessageExtensions.ToByteArray(message);
    }
  }
}

#endregion
