/*
 * Protocol Buffers enum definitions for OpenTelemetry log records, generated from the logs proto.
 * LogRecordFlags gives the bit masks for a log record's flags field, and SeverityNumber gives the
 * numeric severity scale. Each OriginalName attribute keeps the proto enum name, which
 * Google.Protobuf reflection uses to map a C# member back to its wire name.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace OpenTelemetry.Proto.Logs.V1 {

  #region Enums
  /// <summary>
  /// Masks for the LogRecord flags field.
  /// </summary>
  public enum LogRecordFlags {
    /// <summary>
    /// Zero is the proto3 default and is not meant to be used as a flag.
    /// </summary>
    [pbr::OriginalName("LOG_RECORD_FLAGS_DO_NOT_USE")] DoNotUse = 0,
    /// <summary>
    /// 255 masks the low eight bits, which carry the W3C trace flags, as in flags &amp; 255.
    /// </summary>
    [pbr::OriginalName("LOG_RECORD_FLAGS_TRACE_FLAGS_MASK")] TraceFlagsMask = 255,
  }

  /// <summary>
  /// Possible values for LogRecord.SeverityNumber.
  /// </summary>
  public enum SeverityNumber {
    /// <summary>
    /// Zero means no severity was set, which is the proto3 default.
    /// </summary>
    [pbr::OriginalName("SEVERITY_NUMBER_UNSPECIFIED")] Unspecified = 0,
    /// <summary>
    /// Each level spans four steps, with higher numbers more severe: Trace 1 to 4, Debug 5 to 8,
    /// Info 9 to 12, Warn 13 to 16, Error 17 to 20, Fatal 21 to 24; Warn3 is 13 + 2 = 15.
    /// </summary>
    [pbr::OriginalName("SEVERITY_NUMBER_TRACE")] Trace = 1,
    [pbr::OriginalName("SEVERITY_NUMBER_TRACE2")] Trace2 = 2,
    [pbr::OriginalName("SEVERITY_NUMBER_TRACE3")] Trace3 = 3,
    [pbr::OriginalName("SEVERITY_NUMBER_TRACE4")] Trace4 = 4,
    [pbr::OriginalName("SEVERITY_NUMBER_DEBUG")] Debug = 5,
    [pbr::OriginalName("SEVERITY_NUMBER_DEBUG2")] Debug2 = 6,
    [pbr::OriginalName("SEVERITY_NUMBER_DEBUG3")] Debug3 = 7,
    [pbr::OriginalName("SEVERITY_NUMBER_DEBUG4")] Debug4 = 8,
    [pbr::OriginalName("SEVERITY_NUMBER_INFO")] Info = 9,
    [pbr::OriginalName("SEVERITY_NUMBER_INFO2")] Info2 = 10,
    [pbr::OriginalName("SEVERITY_NUMBER_INFO3")] Info3 = 11,
    [pbr::OriginalName("SEVERITY_NUMBER_INFO4")] Info4 = 12,
    [pbr::OriginalName("SEVERITY_NUMBER_WARN")] Warn = 13,
    [pbr::OriginalName("SEVERITY_NUMBER_WARN2")] Warn2 = 14,
    [pbr::OriginalName("SEVERITY_NUMBER_WARN3")] Warn3 = 15,
    [pbr::OriginalName("SEVERITY_NUMBER_WARN4")] Warn4 = 16,
    [pbr::OriginalName("SEVERITY_NUMBER_ERROR")] Error = 17,
    [pbr::OriginalName("SEVERITY_NUMBER_ERROR2")] Error2 = 18,
    [pbr::OriginalName("SEVERITY_NUMBER_ERROR3")] Error3 = 19,
    [pbr::OriginalName("SEVERITY_NUMBER_ERROR4")] Error4 = 20,
    [pbr::OriginalName("SEVERITY_NUMBER_FATAL")] Fatal = 21,
    [pbr::OriginalName("SEVERITY_NUMBER_FATAL2")] Fatal2 = 22,
    [pbr::OriginalName("SEVERITY_NUMBER_FATAL3")] Fatal3 = 23,
    [pbr::OriginalName("SEVERITY_NUMBER_FATAL4")] Fatal4 = 24,
  }

  #endregion
}

#endregion Designer generated code
