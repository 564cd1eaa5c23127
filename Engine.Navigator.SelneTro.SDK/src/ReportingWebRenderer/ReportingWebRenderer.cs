/*
 * Defines the protobuf wire contract of a snapshot-rendering service. A static holder rebuilds the
 * file descriptor from embedded bytes and ties it to the CLR message and enum types. The
 * CreateWorkerPoolRequest message carries a URL, cookies, a strategy, worker limits, a pending
 * limit and a sliding timeout. Parsing goes through Parser, which makes an empty instance and
 * fills it with MergeFrom on a CodedInputStream. Serializing goes through CalculateSize and
 * WriteTo, which must skip and size the same fields. Every message Descriptor reaches the shared
 * file descriptor, so the holder's static constructor runs before any descriptor lookup.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace ReportingWebRenderer {

  /// <summary>Holder for reflection information generated from reporting_web_renderer.proto</summary>
  public static class ReportingWebRendererReflection {
    #region Descriptor
    /// <summary>
    /// Returns the descriptor built once by the static constructor; the message classes and the
    /// ScreenShooter service read its MessageTypes and Services lists by position.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only in the static constructor, so it is set by the time any code reads Descriptor.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once, on first use of the class, and decodes the embedded Base64 text into serialized
    /// descriptor bytes. If this initializer throws, the runtime reports a type initialization
    /// failure on every later access to the class.
    /// </summary>
    static ReportingWebRendererReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChxyZXBvcnRpbmdfd2ViX3JlbmRlcmVyLnByb3RvEhZyZXBvcnRpbmdfd2Vi",
            "X3JlbmRlcmVyIoUCChdDcmVhdGVXb3JrZXJQb29sUmVxdWVzdBILCgN1cmwY",
            "ASABKAkSLwoHY29va2llcxgCIAMoCzIeLnJlcG9ydGluZ193ZWJfcmVuZGVy",
            "ZXIuQ29va2llEjwKCHN0cmF0ZWd5GAMgASgOMioucmVwb3J0aW5nX3dlYl9y",
            "ZW5kZXJlci5Xb3JrZXJQb29sU3RyYXRlZ3kSGQoRbWluX3dvcmtlcl9udW1i",
            "ZXIYBCABKA0SGQoRbWF4X3dvcmtlcl9udW1iZXIYBSABKA0SGwoTbWF4X3Bl",
            "bmRpbmdfcmVxdWVzdBgGIAEoBRIbChNzbGlkaW5nX3RpbWVvdXRfc2VjGAcg",
            "ASgFInQKFUNyZWF0ZVdvcmtlclBvb2xSZXBseRIYChB3b3JrZXJfcG9vbF9n",
            "dWlkGAEgASgJEkEKEG9wZXJhdGlvbl9yZXN1bHQYAiABKA4yJy5yZXBvcnRp",
            "bmdfd2ViX3JlbmRlcmVyLk9wZXJhdGlvblJlc3VsdCJsChlTaHV0ZG93bldv",
            "cmtlclBvb2xSZXF1ZXN0EhgKEHdvcmtlcl9wb29sX2d1aWQYASABKAkSIAoY",
            "d2FpdF9mb3JfcGVuZGluZ19yZXF1ZXN0GAIgASgIEhMKC3RpbWVvdXRfc2Vj",
            "GAMgASgFInYKF1NodXRkb3duV29ya2VyUG9vbFJlcGx5EhgKEHdvcmtlcl9w",
            "b29sX2d1aWQYASABKAkSQQoQb3BlcmF0aW9uX3Jlc3VsdBgCIAEoDjInLnJl",
            "cG9ydGluZ193ZWJfcmVuZGVyZXIuT3BlcmF0aW9uUmVzdWx0IlgKEFNlbnNl",
            "T25saW5lUGFyYW0SDgoGYXBwX2lkGAEgASgJEhAKCGlkZW50aXR5GAIgASgJ",
            "Eg8KB3R5cGVfaWQYAyABKAkSEQoJb2JqZWN0X2lkGAQgASgJIn0KDVN0cmF0",
            "ZWd5UGFyYW0SRQoRc2Vuc2Vfb25saW5lX2RhdGEYASABKAsyKC5yZXBvcnRp",
            "bmdfd2ViX3JlbmRlcmVyLlNlbnNlT25saW5lUGFyYW1IABIcChJzZW5zZV9v",
            "ZmZsaW5lX2RhdGEYAiABKAlIAEIHCgVwYXJhbSKKAgoPU25hcHNob3RSZXF1",
            "ZXN0EhgKEHdvcmtlcl9wb29sX2d1aWQYASABKAkSEgoKcmVxdWVzdF9pZBgC",
            "IAEoCRIvCgdjb29raWVzGAMgAygLMh4ucmVwb3J0aW5nX3dlYl9yZW5kZXJl",
            "ci5Db29raWUSDQoFd2lkdGgYBCABKAUSDgoGaGVpZ2h0GAUgASgFEgsKA2Rw",
            "aRgGIAEoBRIUCgx0aW1lb3V0X21zZWMYByABKAUSFwoPdGltZW91dF9qc19t",
            "c2VjGAggASgFEj0KDnN0cmF0ZWd5X3BhcmFtGAkgASgLMiUucmVwb3J0aW5n",
            "X3dlYl9yZW5kZXJlci5TdHJhdGVneVBhcmFtIqABCg1TbmFwc2hvdFJlcGx5",
            "EhgKEHdvcmtlcl9wb29sX2d1aWQYASABKAkSEQoJcmVxdWVzdElkGAIgASgJ",
            "Eg4KBmZvcm1hdBgDIAEoCRIPCgdjb250ZW50GAQgASgMEkEKEG9wZXJhdGlv",
            "bl9yZXN1bHQYBSABKA4yJy5yZXBvcnRpbmdfd2ViX3JlbmRlcmVyLk9wZXJh",
            "dGlvblJlc3VsdCI4CglSZXF1ZXN0SWQSGAoQd29ya2VyX3Bvb2xfZ3VpZBgB",
            "IAEoCRIRCglyZXF1ZXN0SWQYAiABKAkiTwoUT3BlcmF0aW9uUmVzdWx0UmVw",
            "bHkSNwoGcmVzdWx0GAEgASgOMicucmVwb3J0aW5nX3dlYl9yZW5kZXJlci5P",
            "cGVyYXRpb25SZXN1bHQilgEKCVRpbWVzdGFtcBIMCgR5ZWFyGAEgASgFEg0K",
            "BW1vbnRoGAIgASgFEhMKC2RheV9vZl93ZWVrGAMgASgFEhQKDGRheV9vZl9t",
            "b250aBgEIAEoBRIMCgRob3VyGAUgASgFEg4KBm1pbnV0ZRgGIAEoBRIOCgZz",
            "ZWNvbmQYByABKAUSEwoLbWlsbGlzZWNvbmQYCCABKAUioAIKBkNvb2tpZRIz",
            "CghjcmVhdGlvbhgBIAEoCzIhLnJlcG9ydGluZ193ZWJfcmVuZGVyZXIuVGlt",
            "ZXN0YW1wEg4KBmRvbWFpbhgCIAEoCRIyCgdleHBpcmVzGAMgASgLMiEucmVw",
            "b3J0aW5nX3dlYl9yZW5kZXJlci5UaW1lc3RhbXASGAoQdGhlcmVfaXNfZXhw",
            "aXJlcxgEIAEoCBIQCghodHRwb25seRgFIAEoCBI2CgtsYXN0X2FjY2VzcxgG",
            "IAEoCzIhLnJlcG9ydGluZ193ZWJfcmVuZGVyZXIuVGltZXN0YW1wEgwKBG5h",
            "bWUYByABKAkSDAoEcGF0aBgIIAEoCRIOCgZzZWN1cmUYCSABKAgSDQoFdmFs",
            "dWUYCiABKAkqYQoSV29ya2VyUG9vbFN0cmF0ZWd5EhQKEFNUUkFURUdZX1VO",
            "S05PV04QABIZChVTRU5TRV9PTkxJTkVfU1RSQVRFR1kQARIaChZTRU5TRV9P",
            "RkZMSU5FX1NUUkFURUdZEAIq3wEKD09wZXJhdGlvblJlc3VsdBISCg5VTktO",
            "T1dOX1JFU1VMVBAAEhIKDlNVQ0NFU1NfUkVTVUxUEAESGAoURVJST1JfVElN",
            "RU9VVF9SRVNVTFQQAhIbChdFUlJPUl9KU19USU1FT1VUX1JFU1VMVBADEhgK",
            "FEVSUk9SX0dFTkVSSUNfUkVTVUxUEAQSGwoXUkVRVUVTVF9FTlFVRVVFRF9S",
            "RVNVTFQQBRIaChZSRVFVRVNUX1JVTk5JTkdfUkVTVUxUEAYSGgoWUkVRVUVT",
            "VF9OT0ZPVU5EX1JFU1VMVBAHMsIECg1TY3JlZW5TaG9vdGVyEnQKEENyZWF0",
            "ZVdvcmtlclBvb2wSLy5yZXBvcnRpbmdfd2ViX3JlbmRlcmVyLkNyZWF0ZVdv",
            "cmtlclBvb2xSZXF1ZXN0Gi0ucmVwb3J0aW5nX3dlYl9yZW5kZXJlci5DcmVh",
            "dGVXb3JrZXJQb29sUmVwbHkiABJ6ChJTaHV0ZG93bldvcmtlclBvb2wSMS5y",
            "ZXBvcnRpbmdfd2ViX3JlbmRlcmVyLlNodXRkb3duV29ya2VyUG9vbFJlcXVl",
            "c3QaLy5yZXBvcnRpbmdfd2ViX3JlbmRlcmVyLlNodXRkb3duV29ya2VyUG9v",
            "bFJlcGx5IgASZAoMU25hcHNob3RDaGF0EicucmVwb3J0aW5nX3dlYl9yZW5k",
            "ZXJlci5TbmFwc2hvdFJlcXVlc3QaJS5yZXBvcnRpbmdfd2ViX3JlbmRlcmVy",
            "LlNuYXBzaG90UmVwbHkiACgBMAESagoVQ2FuY2VsU25hcHNob3RSZXF1ZXN0",
            "EiEucmVwb3J0aW5nX3dlYl9yZW5kZXJlci5SZXF1ZXN0SWQaLC5yZXBvcnRp",
            "bmdfd2ViX3JlbmRlcmVyLk9wZXJhdGlvblJlc3VsdFJlcGx5IgASbQoYR2V0",
            "U25hcHNob3RSZXF1ZXN0U3RhdHVzEiEucmVwb3J0aW5nX3dlYl9yZW5kZXJl",
            "ci5SZXF1ZXN0SWQaLC5yZXBvcnRpbmdfd2ViX3JlbmRlcmVyLk9wZXJhdGlv",
            "blJlc3VsdFJlcGx5IgBCLAoUaW8uZ3JwYy5xbGlrLmNlZnNob3RCDENlZnNo",
            "b3RQcm90b1ABogIDSExXYgZwcm90bzM="));
      // Builds the descriptor with no dependency files and binds two enum types and twelve message
      // types. Each message entry pairs the CLR type with its parser and the C# property names of
      // its fields. List positions line up with the descriptor's message indexes, which is why
      // CreateWorkerPoolRequest, first here, reads MessageTypes[0]. StrategyParam also names its
      // oneof, "Param". RequestId's property is "RequestId_" because C# forbids a member with the
      // same name as its enclosing type.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::ReportingWebRenderer.WorkerPoolStrategy), typeof(global::ReportingWebRenderer.OperationResult), }, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::ReportingWebRenderer.CreateWorkerPoolRequest), global::ReportingWebRenderer.CreateWorkerPoolRequest.Parser, new[]{ "Url", "Cookies", "Strategy", "MinWorkerNumber", "MaxWorkerNumber", "MaxPendingRequest", "SlidingTimeoutSec" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ReportingWebRenderer.CreateWorkerPoolReply), global::ReportingWebRenderer.CreateWorkerPoolReply.Parser, new[]{ "WorkerPoolGuid", "OperationResult" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ReportingWebRenderer.ShutdownWorkerPoolRequest), global::ReportingWebRenderer.ShutdownWorkerPoolRequest.Parser, new[]{ "WorkerPoolGuid", "WaitForPendingRequest", "TimeoutSec" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ReportingWebRenderer.ShutdownWorkerPoolReply), global::ReportingWebRenderer.ShutdownWorkerPoolReply.Parser, new[]{ "WorkerPoolGuid", "OperationResult" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ReportingWebRenderer.SenseOnlineParam), global::ReportingWebRenderer.SenseOnlineParam.Parser, new[]{ "AppId", "Identity", "TypeId", "ObjectId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ReportingWebRenderer.StrategyParam), global::ReportingWebRenderer.StrategyParam.Parser, new[]{ "SenseOnlineData", "SenseOfflineData" }, new[]{ "Param" }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ReportingWebRenderer.SnapshotRequest), global::ReportingWebRenderer.SnapshotRequest.Parser, new[]{ "WorkerPoolGuid", "RequestId", "Cookies", "Width", "Height", "Dpi", "TimeoutMsec", "TimeoutJsMsec", "StrategyParam" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ReportingWebRenderer.SnapshotReply), global::ReportingWebRenderer.SnapshotReply.Parser, new[]{ "WorkerPoolGuid", "RequestId", "Format", "Content", "OperationResult" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ReportingWebRenderer.RequestId), global::ReportingWebRenderer.RequestId.Parser, new[]{ "WorkerPoolGuid", "RequestId_" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ReportingWebRenderer.OperationResultReply), global::ReportingWebRenderer.OperationResultReply.Parser, new[]{ "Result" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ReportingWebRenderer.Timestamp), global::ReportingWebRenderer.Timestamp.Parser, new[]{ "Year", "Month", "DayOfWeek", "DayOfMonth", "Hour", "Minute", "Second", "Millisecond" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::ReportingWebRenderer.Cookie), global::ReportingWebRenderer.Cookie.Parser, new[]{ "Creation", "Domain", "Expires", "ThereIsExpires", "Httponly", "LastAccess", "Name", "Path", "Secure", "Value" }, null, null, null)
          }));
    }
    #endregion

  }
  #region Messages
  /// <summary>
  /// A mutable message whose scalar fields count as unset at their default: an empty string, zero,
  /// or StrategyUnknown. Unset fields are left out of the wire form, the hash and merges, so after
  /// a round trip a zero value cannot be told apart from an absent one.
  /// </summary>
  public sealed class CreateWorkerPoolRequest : pb::IMessage<CreateWorkerPoolRequest> {
    /// <summary>
    /// The backing fields for fields 4 to 7 sit here, apart from their properties. Each starts at
    /// zero, the unset value that WriteTo skips.
    /// </summary>
    private uint minWorkerNumber_;

    private uint maxWorkerNumber_;

    private int maxPendingRequest_;

    private int slidingTimeoutSec_;

    /// <summary>
    /// The factory gives the parser a fresh empty instance, which it then fills through
    /// MergeFrom(CodedInputStream).
    /// </summary>
    private static readonly pb::MessageParser<CreateWorkerPoolRequest> _parser = new pb::MessageParser<CreateWorkerPoolRequest>(() => new CreateWorkerPoolRequest());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<CreateWorkerPoolRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Position 0 matches this type's place, first, in the type list given to FromGeneratedCode.
      get { return global::ReportingWebRenderer.ReportingWebRendererReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public CreateWorkerPoolRequest() {
    }

    /// <summary>
    /// The scalars and the immutable Url string are copied directly. cookies_ gets a cloned list,
    /// so adding or removing cookies on the copy leaves the source's list unchanged.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public CreateWorkerPoolRequest(CreateWorkerPoolRequest other) : this() {
      url_ = other.url_;
      cookies_ = other.cookies_.Clone();
      strategy_ = other.strategy_;
      minWorkerNumber_ = other.minWorkerNumber_;
      maxWorkerNumber_ = other.maxWorkerNumber_;
      maxPendingRequest_ = other.maxPendingRequest_;
      slidingTimeoutSec_ = other.slidingTimeoutSec_;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public CreateWorkerPoolRequest Clone() {
      // Delegates to the copy constructor, so Clone and new CreateWorkerPoolRequest(other) give
      // the same result.
      return new CreateWorkerPoolRequest(this);
    }

    public const int UrlFieldNumber = 1;
    /// <summary>
    /// Starts as an empty string, not null, so the Url.Length checks in hashing, writing and
    /// merging never meet null.
    /// </summary>
    private string url_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Url {
      get { return url_; }
      set {
        // A null value throws ArgumentNullException; assigning an empty string is how the field is
        // cleared.
        url_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int CookiesFieldNumber = 2;
    /// <summary>
    /// Codec for field 2 with tag 18, which is field number 2 shifted left by 3 plus wire type 2
    /// (length-delimited). Each cookie is written as its own tagged, length-prefixed entry.
    /// </summary>
    private static readonly pb::FieldCodec<global::ReportingWebRenderer.Cookie> _repeated_cookies_codec
        = pb::FieldCodec.ForMessage(18, global::ReportingWebRenderer.Cookie.Parser);
    /// <summary>
    /// Exposed through a getter-only property, so callers can change the list's contents but cannot
    /// replace the list itself.
    /// </summary>
    private readonly pbc::RepeatedField<global::ReportingWebRenderer.Cookie> cookies_ = new pbc::RepeatedField<global::ReportingWebRenderer.Cookie>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::ReportingWebRenderer.Cookie> Cookies {
      get { return cookies_; }
    }

    public const int StrategyFieldNumber = 3;
    /// <summary>
    /// StrategyUnknown is the value this class treats as unset: it is not written, hashed or
    /// merged.
    /// </summary>
    private global::ReportingWebRenderer.WorkerPoolStrategy strategy_ = global::ReportingWebRenderer.WorkerPoolStrategy.StrategyUnknown;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::ReportingWebRenderer.WorkerPoolStrategy Strategy {
      get { return strategy_; }
      set {
        // Any WorkerPoolStrategy value, including integers outside the named members, is stored as
        // given.
        strategy_ = value;
      }
    }

    /// <summary>
    /// MinWorkerNumber and MaxWorkerNumber are unsigned and encoded as plain varints. Both are
    /// stored as given, with no ordering enforced between them.
    /// </summary>
    public const int MinWorkerNumberFieldNumber = 4;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public uint MinWorkerNumber {
      get { return minWorkerNumber_; }
      set {
        minWorkerNumber_ = value;
      }
    }

    public const int MaxWorkerNumberFieldNumber = 5;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public uint MaxWorkerNumber {
      get { return maxWorkerNumber_; }
      set {
        maxWorkerNumber_ = value;
      }
    }

    /// <summary>
    /// MaxPendingRequest and SlidingTimeoutSec are signed int32. A negative value takes ten bytes
    /// on the wire, because int32 varints sign-extend to 64 bits.
    /// </summary>
    public const int MaxPendingRequestFieldNumber = 6;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int MaxPendingRequest {
      get { return maxPendingRequest_; }
      set {
        maxPendingRequest_ = value;
      }
    }

    public const int SlidingTimeoutSecFieldNumber = 7;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int SlidingTimeoutSec {
      get { return slidingTimeoutSec_; }
      set {
        slidingTimeoutSec_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // A null, or an object of another type, becomes null through the as cast, so the typed
      // overload returns false.
      return Equals(other as CreateWorkerPoolRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(CreateWorkerPoolRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares field by field. The string comparison is ordinal and case-sensitive.
      if (Url != other.Url) return false;
      // The cookie lists must hold equal messages in the same order; the same cookies in a
      // different order make two requests unequal.
      if(!cookies_.Equals(other.cookies_)) return false;
      if (Strategy != other.Strategy) return false;
      if (MinWorkerNumber != other.MinWorkerNumber) return false;
      if (MaxWorkerNumber != other.MaxWorkerNumber) return false;
      if (MaxPendingRequest != other.MaxPendingRequest) return false;
      if (SlidingTimeoutSec != other.SlidingTimeoutSec) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of the cookie list and of each scalar that differs from
      // its default. Fields skipped here are at their default in both of two equal instances, so
      // equal requests get equal hashes.
      int hash = 1;
      // String hashes in .NET can differ between processes, so this value is not suited to storing
      // or sending.
      if (Url.Length != 0) hash ^= Url.GetHashCode();
      hash ^= cookies_.GetHashCode();
      if (Strategy != global::ReportingWebRenderer.WorkerPoolStrategy.StrategyUnknown) hash ^= Strategy.GetHashCode();
      if (MinWorkerNumber != 0) hash ^= MinWorkerNumber.GetHashCode();
      if (MaxWorkerNumber != 0) hash ^= MaxWorkerNumber.GetHashCode();
      if (MaxPendingRequest != 0) hash ^= MaxPendingRequest.GetHashCode();
      if (SlidingTimeoutSec != 0) hash ^= SlidingTimeoutSec.GetHashCode();
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Renders the message as JSON text for diagnostics and logging.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    /// <summary>
    /// Writes fields in ascending field number, each as a one-byte tag followed by its value. A
    /// field at its default writes nothing, so a request with every field at its default serializes
    /// to zero bytes.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      if (Url.Length != 0) {
        // Tag 10 is field 1 with wire type 2, (1 << 3) | 2. The string goes out as a length prefix
        // followed by its UTF-8 bytes.
        output.WriteRawTag(10);
        output.WriteString(Url);
      }
      cookies_.WriteTo(output, _repeated_cookies_codec);
      if (Strategy != global::ReportingWebRenderer.WorkerPoolStrategy.StrategyUnknown) {
        // Tags 24, 32, 40, 48 and 56 are fields 3 to 7 with wire type 0, that is, the field number
        // times 8. The enum is written as its integer value.
        output.WriteRawTag(24);
        output.WriteEnum((int) Strategy);
      }
      if (MinWorkerNumber != 0) {
        output.WriteRawTag(32);
        output.WriteUInt32(MinWorkerNumber);
      }
      if (MaxWorkerNumber != 0) {
        output.WriteRawTag(40);
        output.WriteUInt32(MaxWorkerNumber);
      }
      if (MaxPendingRequest != 0) {
        output.WriteRawTag(48);
        output.WriteInt32(MaxPendingRequest);
      }
      if (SlidingTimeoutSec != 0) {
        output.WriteRawTag(56);
        output.WriteInt32(SlidingTimeoutSec);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Must mirror WriteTo exactly, counting 1 byte per tag because every field number here is
      // below 16. For example, Url "abc" adds 1 + 1 + 3 = 5 bytes, and MinWorkerNumber 300 adds 1
      // + 2 = 3, since 300 needs two 7-bit varint groups.
      int size = 0;
      if (Url.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Url);
      }
      // Counts a tag, a length prefix and the body for every cookie; an empty list adds 0.
      size += cookies_.CalculateSize(_repeated_cookies_codec);
      if (Strategy != global::ReportingWebRenderer.WorkerPoolStrategy.StrategyUnknown) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Strategy);
      }
      if (MinWorkerNumber != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(MinWorkerNumber);
      }
      if (MaxWorkerNumber != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(MaxWorkerNumber);
      }
      if (MaxPendingRequest != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(MaxPendingRequest);
      }
      if (SlidingTimeoutSec != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(SlidingTimeoutSec);
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(CreateWorkerPoolRequest other) {
      // Merging null changes nothing.
      if (other == null) {
        return;
      }
      // Only fields that are set in other overwrite this one, so a merge cannot reset a value to
      // its default. Merging a source whose MinWorkerNumber is 0 into a request holding 4 leaves
      // 4.
      if (other.Url.Length != 0) {
        Url = other.Url;
      }
      // Cookies are appended, not replaced: merging a request with 2 cookies into one with 3
      // leaves 5.
      cookies_.Add(other.cookies_);
      if (other.Strategy != global::ReportingWebRenderer.WorkerPoolStrategy.StrategyUnknown) {
        Strategy = other.Strategy;
      }
      if (other.MinWorkerNumber != 0) {
        MinWorkerNumber = other.MinWorkerNumber;
      }
      if (other.MaxWorkerNumber != 0) {
        MaxWorkerNumber = other.MaxWorkerNumber;
      }
      if (other.MaxPendingRequest != 0) {
        MaxPendingRequest = other.MaxPendingRequest;
      }
      if (other.SlidingTimeoutSec != 0) {
        SlidingTimeoutSec = other.SlidingTimeoutSec;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // Reads tags until ReadTag returns 0, which marks the end of input. If a scalar tag appears
      // more than once, each occurrence overwrites the last, so the final value wins.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Unknown tags are skipped so the rest of the input still parses. This includes a
            // known field number arriving with a different wire type, since the switch matches the
            // full tag.
            input.SkipLastField();
            break;
          case 10: {
            Url = input.ReadString();
            break;
          }
          case 18: {
            // Each tag-18 entry adds cookies, so entries spread through the input accumulate in
            // the order they arrive.
            cookies_.AddEntriesFrom(input, _repeated_cookies_codec);
            break;
          }
          case 24: {
            // Writes the backing field directly and casts whatever integer was read, so values
            // outside the named WorkerPoolStrategy members are kept as they arrived.
            strategy_ = (global::ReportingWebRenderer.WorkerPoolStrategy) input.ReadEnum();
            break;
          }
          case 32: {
            MinWorkerNumber = input.ReadUInt32();
            break;
          }
          case 40: {
            MaxWorkerNumber = input.ReadUInt32();
            break;
          }
          case 48: {
            // ReadInt32 accepts the ten-byte form of a negative number, so values written by
            // WriteInt32 round-trip.
            MaxPendingRequest = input.ReadInt32();
            break;
          }
          case 56: {
            SlidingTimeoutSec = input.ReadInt32();
            break;
          }
        }
      }
    }
  }
  #endregion
}
#endregion Designer generated code
