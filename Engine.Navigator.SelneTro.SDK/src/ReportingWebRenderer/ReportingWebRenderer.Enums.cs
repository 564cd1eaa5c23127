#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace ReportingWebRenderer {

  #region Enums
  /// <summary>
  /// Zero is the proto3 default, so an unset strategy field reads as StrategyUnknown.
  /// </summary>
  public enum WorkerPoolStrategy {
    [pbr::OriginalName("STRATEGY_UNKNOWN")] StrategyUnknown = 0,
    [pbr::OriginalName("SENSE_ONLINE_STRATEGY")] SenseOnlineStrategy = 1,
    [pbr::OriginalName("SENSE_OFFLINE_STRATEGY")] SenseOfflineStrategy = 2,
  }

  /// <summary>
  /// UnknownResult sits at zero, so a result field that was never set decodes to it.
  /// </summary>
  public enum OperationResult {
    [pbr::OriginalName("UNKNOWN_RESULT")] UnknownResult = 0,
    [pbr::OriginalName("SUCCESS_RESULT")] SuccessResult = 1,
    [pbr::OriginalName("ERROR_TIMEOUT_RESULT")] ErrorTimeoutResult = 2,
    [pbr::OriginalName("ERROR_JS_TIMEOUT_RESULT")] ErrorJsTimeoutResult = 3,
    [pbr::OriginalName("ERROR_GENERIC_RESULT")] ErrorGenericResult = 4,
    [pbr::OriginalName("REQUEST_ENQUEUED_RESULT")] RequestEnqueuedResult = 5,
    [pbr::OriginalName("REQUEST_RUNNING_RESULT")] RequestRunningResult = 6,
    [pbr::OriginalName("REQUEST_NOFOUND_RESULT")] RequestNofoundResult = 7,
  }

  #endregion

}

#endregion Designer generated code
