/*
 * Defines four Protocol Buffers message classes, built on Google.Protobuf, together with their
 * wire encoding. SnapshotRequest holds two strings, a repeated list of Cookie messages, five int32
 * values and an optional nested StrategyParam. SnapshotReply holds three strings, a byte payload
 * and an OperationResult enum; RequestId holds two strings, and OperationResultReply holds one
 * enum. Every class follows the same cycle: its static Parser builds an empty instance and fills
 * it through MergeFrom(CodedInputStream), while serialization calls CalculateSize and WriteTo,
 * which must skip and encode exactly the same fields. Each class takes its descriptor from the
 * shared ReportingWebRendererReflection descriptor by position, so those indices must follow the
 * declaration order in the schema.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace ReportingWebRenderer {

  /// <summary>
  ///  The request message
  /// </summary>
  public sealed class SnapshotRequest : pb::IMessage<SnapshotRequest> {
    /// <summary>
    /// The parser calls this factory to get a fresh, empty SnapshotRequest for every parse, and
    /// then merges the decoded fields into it; parsed messages therefore share no state.
    /// </summary>
    private static readonly pb::MessageParser<SnapshotRequest> _parser = new pb::MessageParser<SnapshotRequest>(() => new SnapshotRequest());
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pb::MessageParser<SnapshotRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pbr::MessageDescriptor Descriptor {
      // Index 6 selects this message's entry in the file descriptor's message list, which follows
      // declaration order in the schema; reordering the schema without updating this index would
      // attach the wrong descriptor, which reflection and JSON formatting depend on.
      get { return global::ReportingWebRenderer.ReportingWebRendererReflection.Descriptor.MessageTypes[6]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public SnapshotRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public SnapshotRequest(SnapshotRequest other) : this() {
      // Strings are immutable, so copying the reference is enough; the mutable members below are
      // cloned instead so that the copy and the original can be changed independently.
      workerPoolGuid_ = other.workerPoolGuid_;
      requestId_ = other.requestId_;
      // RepeatedField.Clone produces a new list and deep-clones each Cookie message, so editing a
      // cookie in the clone leaves the source unchanged.
      cookies_ = other.cookies_.Clone();
      width_ = other.width_;
      height_ = other.height_;
      dpi_ = other.dpi_;
      timeoutMsec_ = other.timeoutMsec_;
      timeoutJsMsec_ = other.timeoutJsMsec_;
      // A missing nested message stays null, so the copy keeps the difference between "absent" and
      // "present but empty" that WriteTo and Equals rely on.
      StrategyParam = other.strategyParam_ != null ? other.StrategyParam.Clone() : null;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public SnapshotRequest Clone() {
      return new SnapshotRequest(this);
    }

    /// <summary>Field number for the "worker_pool_guid" field.</summary>
    public const int WorkerPoolGuidFieldNumber = 1;

    /// <summary>
    /// Starts as an empty string rather than null, and the setter rejects null, so the Length
    /// checks elsewhere cannot hit a null reference.
    /// </summary>
    private string workerPoolGuid_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    public string WorkerPoolGuid {
      get { return workerPoolGuid_; }
      set {
        // CheckNotNull throws ArgumentNullException for null; clear the field by assigning an
        // empty string, which is then treated as unset and is not serialized.
        workerPoolGuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "request_id" field.</summary>
    public const int RequestIdFieldNumber = 2;

    private string requestId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    public string RequestId {
      get { return requestId_; }
      set {
        requestId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "cookies" field.</summary>
    public const int CookiesFieldNumber = 3;

    /// <summary>
    /// Tag 26 is (field 3 &lt;&lt; 3) | wire type 2, a length-delimited field; WriteTo,
    /// CalculateSize and MergeFrom all use this single codec, so the three cannot disagree about
    /// how a cookie is framed.
    /// </summary>
    private static readonly pb::FieldCodec<global::ReportingWebRenderer.Cookie> _repeated_cookies_codec
        = pb::FieldCodec.ForMessage(26, global::ReportingWebRenderer.Cookie.Parser);
    /// <summary>
    /// The list is readonly and has no setter; callers add or remove cookies on the existing
    /// instance, which is also what the clone and merge code expect.
    /// </summary>
    private readonly pbc::RepeatedField<global::ReportingWebRenderer.Cookie> cookies_ = new pbc::RepeatedField<global::ReportingWebRenderer.Cookie>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    public pbc::RepeatedField<global::ReportingWebRenderer.Cookie> Cookies {
      get { return cookies_; }
    }

    /// <summary>Field number for the "width" field.</summary>
    public const int WidthFieldNumber = 4;

    /// <summary>
    /// Zero is the proto3 default: a zero width is neither written, hashed nor merged, so on the
    /// receiving side an explicit 0 cannot be told apart from an unset value.
    /// </summary>
    private int width_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    public int Width {
      get { return width_; }
      set {
        width_ = value;
      }
    }

    /// <summary>Field number for the "height" field.</summary>
    public const int HeightFieldNumber = 5;

    private int height_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    public int Height {
      get { return height_; }
      set {
        height_ = value;
      }
    }

    /// <summary>Field number for the "dpi" field.</summary>
    public const int DpiFieldNumber = 6;

    private int dpi_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    public int Dpi {
      get { return dpi_; }
      set {
        dpi_ = value;
      }
    }

    /// <summary>Field number for the "timeout_msec" field.</summary>
    public const int TimeoutMsecFieldNumber = 7;

    private int timeoutMsec_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    public int TimeoutMsec {
      get { return timeoutMsec_; }
      set {
        timeoutMsec_ = value;
      }
    }

    /// <summary>Field number for the "timeout_js_msec" field.</summary>
    public const int TimeoutJsMsecFieldNumber = 8;

    private int timeoutJsMsec_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    public int TimeoutJsMsec {
      get { return timeoutJsMsec_; }
      set {
        timeoutJsMsec_ = value;
      }
    }

    /// <summary>Field number for the "strategyParam" field.</summary>
    public const int StrategyParamFieldNumber = 9;

    /// <summary>
    /// Unlike the scalar fields, the nested message has real presence: null means absent, and any
    /// non-null instance is written even when all of its own fields are default.
    /// </summary>
    private global::ReportingWebRenderer.StrategyParam strategyParam_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    public global::ReportingWebRenderer.StrategyParam StrategyParam {
      get { return strategyParam_; }
      set {
        strategyParam_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override bool Equals(object other) {
      // The "as" cast yields null for any object that is not a SnapshotRequest, which the typed
      // overload turns into false.
      return Equals(other as SnapshotRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool Equals(SnapshotRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (WorkerPoolGuid != other.WorkerPoolGuid) return false;
      if (RequestId != other.RequestId) return false;
      // RepeatedField equality compares the lists element by element in order, so the same cookies
      // in a different order make the messages unequal.
      if(!cookies_.Equals(other.cookies_)) return false;
      if (Width != other.Width) return false;
      if (Height != other.Height) return false;
      if (Dpi != other.Dpi) return false;
      if (TimeoutMsec != other.TimeoutMsec) return false;
      if (TimeoutJsMsec != other.TimeoutJsMsec) return false;
      // object.Equals treats two nulls as equal and a single null as unequal before it calls the
      // nested message's own Equals.
      if (!object.Equals(StrategyParam, other.StrategyParam)) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only non-default fields, which keeps the hash consistent with
      // Equals; a SnapshotRequest with every scalar at its default and no StrategyParam gets only
      // the cookie list's hash mixed in.
      int hash = 1;
      if (WorkerPoolGuid.Length != 0) hash ^= WorkerPoolGuid.GetHashCode();
      if (RequestId.Length != 0) hash ^= RequestId.GetHashCode();
      hash ^= cookies_.GetHashCode();
      if (Width != 0) hash ^= Width.GetHashCode();
      if (Height != 0) hash ^= Height.GetHashCode();
      if (Dpi != 0) hash ^= Dpi.GetHashCode();
      if (TimeoutMsec != 0) hash ^= TimeoutMsec.GetHashCode();
      if (TimeoutJsMsec != 0) hash ^= TimeoutJsMsec.GetHashCode();
      if (strategyParam_ != null) hash ^= StrategyParam.GetHashCode();
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override string ToString() {
      // Renders the message as JSON for logging and debugging, using the descriptor above to find
      // field names.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void WriteTo(pb::CodedOutputStream output) {
      // Tag 10 is (field 1 << 3) | wire type 2; fields are written in ascending field-number order
      // and empty strings are omitted, following proto3.
      if (WorkerPoolGuid.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(WorkerPoolGuid);
      }
      if (RequestId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(RequestId);
      }
      // The codec writes one tagged entry per cookie, each framed with tag 26 and its own length;
      // an empty list writes nothing.
      cookies_.WriteTo(output, _repeated_cookies_codec);
      if (Width != 0) {
        // Tag 32 is (field 4 << 3) | wire type 0, a varint; the following int fields use 40, 48,
        // 56 and 64 for fields 5 to 8.
        output.WriteRawTag(32);
        output.WriteInt32(Width);
      }
      if (Height != 0) {
        output.WriteRawTag(40);
        output.WriteInt32(Height);
      }
      if (Dpi != 0) {
        output.WriteRawTag(48);
        output.WriteInt32(Dpi);
      }
      if (TimeoutMsec != 0) {
        output.WriteRawTag(56);
        output.WriteInt32(TimeoutMsec);
      }
      if (TimeoutJsMsec != 0) {
        output.WriteRawTag(64);
        output.WriteInt32(TimeoutJsMsec);
      }
      if (strategyParam_ != null) {
        // Tag 74 is (field 9 << 3) | wire type 2; WriteMessage writes the nested message's size
        // first and then its fields.
        output.WriteRawTag(74);
        output.WriteMessage(StrategyParam);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public int CalculateSize() {
      // Must count exactly the fields WriteTo emits under the same conditions; the library sizes
      // output buffers and length prefixes from this value, so a mismatch would produce corrupt
      // output.
      int size = 0;
      if (WorkerPoolGuid.Length != 0) {
        // The leading 1 is the tag byte, since every field number here is below 16;
        // ComputeStringSize adds the length prefix, so "abc" counts as 1 + 1 + 3 = 5 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(WorkerPoolGuid);
      }
      if (RequestId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RequestId);
      }
      size += cookies_.CalculateSize(_repeated_cookies_codec);
      if (Width != 0) {
        // Int32 values are varints: a width of 1920 needs two bytes and counts 1 + 2 = 3, while
        // any negative value is sign-extended to ten bytes and counts 11.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Width);
      }
      if (Height != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Height);
      }
      if (Dpi != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Dpi);
      }
      if (TimeoutMsec != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(TimeoutMsec);
      }
      if (TimeoutJsMsec != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(TimeoutJsMsec);
      }
      if (strategyParam_ != null) {
        // ComputeMessageSize includes both the nested message's length prefix and its body.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(StrategyParam);
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(SnapshotRequest other) {
      // Merging null does nothing, so callers may pass an optional message without checking it
      // first.
      if (other == null) {
        return;
      }
      // Only non-empty values overwrite, so merging cannot reset a field to its default; to clear
      // one, assign it directly.
      if (other.WorkerPoolGuid.Length != 0) {
        WorkerPoolGuid = other.WorkerPoolGuid;
      }
      if (other.RequestId.Length != 0) {
        RequestId = other.RequestId;
      }
      // Cookies are appended and not replaced, so merging the same source twice leaves each of its
      // cookies in the list twice.
      cookies_.Add(other.cookies_);
      if (other.Width != 0) {
        Width = other.Width;
      }
      if (other.Height != 0) {
        Height = other.Height;
      }
      if (other.Dpi != 0) {
        Dpi = other.Dpi;
      }
      if (other.TimeoutMsec != 0) {
        TimeoutMsec = other.TimeoutMsec;
      }
      if (other.TimeoutJsMsec != 0) {
        TimeoutJsMsec = other.TimeoutJsMsec;
      }
      if (other.strategyParam_ != null) {
        // The nested message is created lazily and then merged field by field, so fields set here
        // that are default in the source survive the merge.
        if (strategyParam_ == null) {
          strategyParam_ = new global::ReportingWebRenderer.StrategyParam();
        }
        StrategyParam.MergeFrom(other.StrategyParam);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop; when a field appears more than once, the last value wins for scalars.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Tags that this class does not recognize, including those of known fields sent with
            // an unexpected wire type, are skipped and discarded rather than kept in the message.
            input.SkipLastField();
            break;
          case 10: {
            WorkerPoolGuid = input.ReadString();
            break;
          }
          case 18: {
            RequestId = input.ReadString();
            break;
          }
          case 26: {
            // Each tagged entry in the stream is appended, so cookies arriving in several separate
            // runs all end up in the list in arrival order.
            cookies_.AddEntriesFrom(input, _repeated_cookies_codec);
            break;
          }
          case 32: {
            Width = input.ReadInt32();
            break;
          }
          case 40: {
            Height = input.ReadInt32();
            break;
          }
          case 48: {
            Dpi = input.ReadInt32();
            break;
          }
          case 56: {
            TimeoutMsec = input.ReadInt32();
            break;
          }
          case 64: {
            TimeoutJsMsec = input.ReadInt32();
            break;
          }
          case 74: {
            // A second occurrence of field 9 is merged into the instance already created, not
            // replaced by a new one, matching the standard rule for embedded messages.
            if (strategyParam_ == null) {
              strategyParam_ = new global::ReportingWebRenderer.StrategyParam();
            }
            input.ReadMessage(strategyParam_);
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// A reply with two identifying strings, a format string, a raw byte payload and an
  /// OperationResult status; it has no repeated or nested fields, so copying it is a shallow field
  /// copy.
  /// </summary>
  public sealed class SnapshotReply : pb::IMessage<SnapshotReply> {
    private static readonly pb::MessageParser<SnapshotReply> _parser = new pb::MessageParser<SnapshotReply>(() => new SnapshotReply());
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pb::MessageParser<SnapshotReply> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::ReportingWebRenderer.ReportingWebRendererReflection.Descriptor.MessageTypes[7]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public SnapshotReply() {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public SnapshotReply(SnapshotReply other) : this() {
      // ByteString is immutable, so sharing content_ between the copy and the original is enough
      // for an independent copy.
      workerPoolGuid_ = other.workerPoolGuid_;
      requestId_ = other.requestId_;
      format_ = other.format_;
      content_ = other.content_;
      operationResult_ = other.operationResult_;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public SnapshotReply Clone() {
      return new SnapshotReply(this);
    }

    /// <summary>Field number for the "worker_pool_guid" field.</summary>
    public const int WorkerPoolGuidFieldNumber = 1;

    private string workerPoolGuid_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    public string WorkerPoolGuid {
      get { return workerPoolGuid_; }
      set {
        workerPoolGuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "request_id" field.</summary>
    public const int RequestIdFieldNumber = 2;

    private string requestId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    public string RequestId {
      get { return requestId_; }
      set {
        requestId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "format" field.</summary>
    public const int FormatFieldNumber = 3;

    private string format_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    public string Format {
      get { return format_; }
      set {
        format_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "content" field.</summary>
    public const int ContentFieldNumber = 4;

    /// <summary>
    /// Starts as ByteString.Empty, a zero-length value; an empty payload is therefore omitted from
    /// the wire and skipped in hashing and merging.
    /// </summary>
    private pb::ByteString content_ = pb::ByteString.Empty;
    [global::System.Diagnostics.DebuggerNonUserCode]
    public pb::ByteString Content {
      get { return content_; }
      set {
        content_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "operation_result" field.</summary>
    public const int OperationResultFieldNumber = 5;

    /// <summary>
    /// UnknownResult serves as the unset value: WriteTo, GetHashCode and MergeFrom all skip it, so
    /// a reply with this status sends no field 5 at all.
    /// </summary>
    private global::ReportingWebRenderer.OperationResult operationResult_ = global::ReportingWebRenderer.OperationResult.UnknownResult;
    [global::System.Diagnostics.DebuggerNonUserCode]
    public global::ReportingWebRenderer.OperationResult OperationResult {
      get { return operationResult_; }
      set {
        operationResult_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override bool Equals(object other) {
      return Equals(other as SnapshotReply);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool Equals(SnapshotReply other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (WorkerPoolGuid != other.WorkerPoolGuid) return false;
      if (RequestId != other.RequestId) return false;
      if (Format != other.Format) return false;
      // ByteString equality compares the contents byte for byte, not the references.
      if (Content != other.Content) return false;
      if (OperationResult != other.OperationResult) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override int GetHashCode() {
      int hash = 1;
      if (WorkerPoolGuid.Length != 0) hash ^= WorkerPoolGuid.GetHashCode();
      if (RequestId.Length != 0) hash ^= RequestId.GetHashCode();
      if (Format.Length != 0) hash ^= Format.GetHashCode();
      if (Content.Length != 0) hash ^= Content.GetHashCode();
      // Enum values are hashed only when they differ from UnknownResult, which keeps a default
      // reply's hash at 1.
      if (OperationResult != global::ReportingWebRenderer.OperationResult.UnknownResult) hash ^= OperationResult.GetHashCode();
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void WriteTo(pb::CodedOutputStream output) {
      if (WorkerPoolGuid.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(WorkerPoolGuid);
      }
      if (RequestId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(RequestId);
      }
      if (Format.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(Format);
      }
      if (Content.Length != 0) {
        // Tag 34 is (field 4 << 3) | wire type 2; the payload bytes follow a varint length prefix.
        output.WriteRawTag(34);
        output.WriteBytes(Content);
      }
      if (OperationResult != global::ReportingWebRenderer.OperationResult.UnknownResult) {
        // Tag 40 is (field 5 << 3) | wire type 0; the enum is sent as its underlying integer
        // varint.
        output.WriteRawTag(40);
        output.WriteEnum((int) OperationResult);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public int CalculateSize() {
      int size = 0;
      if (WorkerPoolGuid.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(WorkerPoolGuid);
      }
      if (RequestId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RequestId);
      }
      if (Format.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Format);
      }
      if (Content.Length != 0) {
        // ComputeBytesSize counts the length prefix plus the payload, so a 200-byte payload counts
        // as 1 + 2 + 200 = 203.
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(Content);
      }
      if (OperationResult != global::ReportingWebRenderer.OperationResult.UnknownResult) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) OperationResult);
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(SnapshotReply other) {
      if (other == null) {
        return;
      }
      if (other.WorkerPoolGuid.Length != 0) {
        WorkerPoolGuid = other.WorkerPoolGuid;
      }
      if (other.RequestId.Length != 0) {
        RequestId = other.RequestId;
      }
      if (other.Format.Length != 0) {
        Format = other.Format;
      }
      if (other.Content.Length != 0) {
        Content = other.Content;
      }
      // As with the strings, a source still at UnknownResult leaves the current status unchanged.
      if (other.OperationResult != global::ReportingWebRenderer.OperationResult.UnknownResult) {
        OperationResult = other.OperationResult;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            input.SkipLastField();
            break;
          case 10: {
            WorkerPoolGuid = input.ReadString();
            break;
          }
          case 18: {
            RequestId = input.ReadString();
            break;
          }
          case 26: {
            Format = input.ReadString();
            break;
          }
          case 34: {
            // ReadBytes copies the length-delimited payload into a new ByteString.
            Content = input.ReadBytes();
            break;
          }
          case 40: {
            // The raw integer is cast without checking it against the declared members, so a
            // number this build does not define is kept as an unnamed enum value and is written
            // back unchanged.
            operationResult_ = (global::ReportingWebRenderer.OperationResult) input.ReadEnum();
            break;
          }
        }
      }
    }
  }

  /// <summary>
  ///  Request id
  /// </summary>
  public sealed class RequestId : pb::IMessage<RequestId> {
    /// <summary>
    /// Parser for the two-string identifier message; it works like the other parsers in this file.
    /// </summary>
    private static readonly pb::MessageParser<RequestId> _parser = new pb::MessageParser<RequestId>(() => new RequestId());
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pb::MessageParser<RequestId> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pbr::MessageDescriptor Descriptor {
      // Index 8 places this message after the request and reply in the descriptor's
      // declaration-ordered list.
      get { return global::ReportingWebRenderer.ReportingWebRendererReflection.Descriptor.MessageTypes[8]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public RequestId() {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public RequestId(RequestId other) : this() {
      // Both fields are immutable strings, so copying the references gives an independent copy.
      workerPoolGuid_ = other.workerPoolGuid_;
      requestId_ = other.requestId_;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public RequestId Clone() {
      return new RequestId(this);
    }

    /// <summary>Field number for the "worker_pool_guid" field.</summary>
    public const int WorkerPoolGuidFieldNumber = 1;

    private string workerPoolGuid_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    public string WorkerPoolGuid {
      get { return workerPoolGuid_; }
      set {
        workerPoolGuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "request_id" field.</summary>
    public const int RequestId_FieldNumber = 2;

    /// <summary>
    /// The property is named RequestId_ because C# does not allow a member with the same name as
    /// its enclosing class, RequestId; the field number constant follows the same naming.
    /// </summary>
    private string requestId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    public string RequestId_ {
      get { return requestId_; }
      set {
        requestId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override bool Equals(object other) {
      return Equals(other as RequestId);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool Equals(RequestId other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (WorkerPoolGuid != other.WorkerPoolGuid) return false;
      // Plain string inequality compares values, so two distinct instances with equal text are
      // equal.
      if (RequestId_ != other.RequestId_) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override int GetHashCode() {
      int hash = 1;
      if (WorkerPoolGuid.Length != 0) hash ^= WorkerPoolGuid.GetHashCode();
      // Empty strings are skipped, so a message with both fields empty hashes to 1.
      if (RequestId_.Length != 0) hash ^= RequestId_.GetHashCode();
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void WriteTo(pb::CodedOutputStream output) {
      if (WorkerPoolGuid.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(WorkerPoolGuid);
      }
      if (RequestId_.Length != 0) {
        output.WriteRawTag(18);
        // Field 2 uses tag 18, (2 << 3) | 2, the same layout the request_id field has in both
        // snapshot messages.
        output.WriteString(RequestId_);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public int CalculateSize() {
      int size = 0;
      if (WorkerPoolGuid.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(WorkerPoolGuid);
      }
      if (RequestId_.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RequestId_);
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(RequestId other) {
      if (other == null) {
        return;
      }
      if (other.WorkerPoolGuid.Length != 0) {
        WorkerPoolGuid = other.WorkerPoolGuid;
      }
      if (other.RequestId_.Length != 0) {
        // An empty identifier in the source does not clear a value already set here.
        RequestId_ = other.RequestId_;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            input.SkipLastField();
            break;
          case 10: {
            WorkerPoolGuid = input.ReadString();
            break;
          }
          case 18: {
            // Goes through the property setter, so the null check applies here as well.
            RequestId_ = input.ReadString();
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Wraps a single OperationResult value; with the status at UnknownResult it serializes to zero
  /// bytes.
  /// </summary>
  public sealed class OperationResultReply : pb::IMessage<OperationResultReply> {
    private static readonly pb::MessageParser<OperationResultReply> _parser = new pb::MessageParser<OperationResultReply>(() => new OperationResultReply());
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pb::MessageParser<OperationResultReply> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pbr::MessageDescriptor Descriptor {
      // Index 9 is the last of the four entries this file reads from the shared descriptor.
      get { return global::ReportingWebRenderer.ReportingWebRendererReflection.Descriptor.MessageTypes[9]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public OperationResultReply() {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public OperationResultReply(OperationResultReply other) : this() {
      // Enums are value types, so plain assignment copies the status.
      result_ = other.result_;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public OperationResultReply Clone() {
      return new OperationResultReply(this);
    }

    /// <summary>Field number for the "result" field.</summary>
    public const int ResultFieldNumber = 1;

    /// <summary>
    /// The field starts at UnknownResult, so a freshly parsed empty message reports that status.
    /// </summary>
    private global::ReportingWebRenderer.OperationResult result_ = global::ReportingWebRenderer.OperationResult.UnknownResult;
    [global::System.Diagnostics.DebuggerNonUserCode]
    public global::ReportingWebRenderer.OperationResult Result {
      get { return result_; }
      set {
        result_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override bool Equals(object other) {
      return Equals(other as OperationResultReply);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool Equals(OperationResultReply other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Result != other.Result) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override int GetHashCode() {
      int hash = 1;
      // Only a status other than UnknownResult contributes to the hash, in line with Equals
      // treating all fields alike.
      if (Result != global::ReportingWebRenderer.OperationResult.UnknownResult) hash ^= Result.GetHashCode();
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void WriteTo(pb::CodedOutputStream output) {
      if (Result != global::ReportingWebRenderer.OperationResult.UnknownResult) {
        // Tag 8 is (field 1 << 3) | wire type 0, the varint form used for enums.
        output.WriteRawTag(8);
        output.WriteEnum((int) Result);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public int CalculateSize() {
      int size = 0;
      if (Result != global::ReportingWebRenderer.OperationResult.UnknownResult) {
        // A status whose integer value is between 0 and 127 costs one varint byte, giving a total
        // of 2 bytes with the tag.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Result);
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(OperationResultReply other) {
      if (other == null) {
        return;
      }
      // Merging a reply whose status is UnknownResult leaves this reply's status as it was.
      if (other.Result != global::ReportingWebRenderer.OperationResult.UnknownResult) {
        Result = other.Result;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            input.SkipLastField();
            break;
          case 8: {
            // Assigns the backing field directly with an unchecked cast, so unrecognized numeric
            // values survive a parse and re-serialization round trip.
            result_ = (global::ReportingWebRenderer.OperationResult) input.ReadEnum();
            break;
          }
        }
      }
    }
  }

}

#endregion
