using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace JaldaRex.OnDemand.WS {
    /// <summary>
    /// EntityId is a unique identifier for JaldaRex report file and the specific report in the file.<br />
    /// This identifier is used to specify the report request in the RunReport and RunTask calls
    /// </summary>
    [DataContract()]
    [ComVisible(true)]
    public class EntityId {
        /// <summary>
        /// The name of the JaldaRex report definition file (*.ndf)
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Filename { get; set; }

        /// <summary>
        /// The name of the report in the JaldaRex report definition file (*.ndf)
        /// </summary>
        [DataMember(IsRequired = true)]
        public string EntityName { get; set; }

        /// <summary>
        /// Missing names format as empty text, so "[FileName: , EntityName: x]" means Filename was
        /// null or empty.
        /// </summary>
        public override string ToString() {
            return string.Format("[FileName: {0}, EntityName: {1}]", Filename, EntityName);
        }
    }

    /// <summary>
    /// The group of optional filters that can be applied to a report execution request
    /// </summary>
    [DataContract()]
    [ComVisible(true)]
    public class FilteringSettings {
        /// <summary>
        /// Report only. A collection of saved filter selections to apply
        /// </summary>
        [DataMember()]
        public List<string> SavedFilters = null;

        /// <summary>
        /// Custom filter selections. This is a collection of filter selections that specify custom filter criteria to apply to the desired connection/s
        /// </summary>
        [DataMember()]
        public List<CustomFilter> CustomFilters = null;

        /// <summary>
        /// Linked field filter selections. This is a collection of filter selection filter that specify criteria for linked fields to apply to the report/s
        /// </summary>
        [DataMember()]
        public List<FilterSelection> LinkedFieldFilters = null;
    }

    /// <summary>
    /// The group of optional parameters that can be specified when running a report
    /// </summary>
    [DataContract()]
    [ComVisible(true)]
    public class ReportSettings : FilteringSettings {
        /// <summary>
        /// Output format. If no output format is passed as a part of the request, the JaldaRex master default will be used
        /// </summary>
        [DataMember()]
        public string OutputFormat;

        /// <summary>
        /// Report-level distribution settings. If an OutputRecipient is specified, the report settings are ignored (and the the task-level/master default distribution settings are used instead).
        /// If Report Settings are specified, the DistributionMethod must be Report.
        /// </summary>
        [DataMember()]
        public string RecipientName;

        /// <summary>
        /// This is a diagnostic string only; nothing in the contract parses it. Each null list
        /// prints as empty brackets. For example, with OutputFormat "PDF" and no filters the output
        /// ends "SavedFilters: [], CustomFilters: [], LinkedFieldFilters: []]".
        /// </summary>
        public override string ToString() {
            // String.Join<T> calls each element's ToString, so nested filters expand recursively.
            // One CustomFilter with one selection prints as "[ConnectionName: c, Selections:
            // [[FieldName: f, FieldValues: [...]]]]".
            return string.Format("[RecipientName: {0}, OutputFormat: {1}, SavedFilters: [{2}], CustomFilters: [{3}], LinkedFieldFilters: [{4}]]",
                RecipientName, OutputFormat, String.Join(", ", SavedFilters ?? Enumerable.Empty<string>()), String.Join<CustomFilter>(", ", CustomFilters ?? Enumerable.Empty<CustomFilter>()), String.Join<FilterSelection>(", ", LinkedFieldFilters ?? Enumerable.Empty<FilterSelection>()));
        }
    }

    /// <summary>
    /// The group of optional parameters that can be specified when running a task
    /// </summary>
    [DataContract()]
    [ComVisible(true)]
    public class TaskSettings : FilteringSettings {
        /// <summary>
        /// Task-level distribution settings. If a recipient is specified, the distribution method for the task must be Alert
        /// </summary>
        [DataMember()]
        public List<string> RecipientNames;

        /// <summary>
        /// This has the same null-to-empty handling as ReportSettings.ToString. RecipientNames is a
        /// list here, where ReportSettings has a single RecipientName, so it is joined the same way
        /// as the filters.
        /// </summary>
        public override string ToString() {
            // Each of the four lists can be null independently, so each gets its own
            // Enumerable.Empty fallback. Dropping any one of them makes logging throw
            // ArgumentNullException for requests that omit that filter.
            return string.Format("[RecipientNames: [{0}], SavedFilters: [{1}], CustomFilters: [{2}], LinkedFieldFilters: [{3}]]",
                String.Join(", ", RecipientNames ?? Enumerable.Empty<string>()), String.Join(", ", SavedFilters ?? Enumerable.Empty<string>()), String.Join<CustomFilter>(", ", CustomFilters ?? Enumerable.Empty<CustomFilter>()), String.Join<FilterSelection>(", ", LinkedFieldFilters ?? Enumerable.Empty<FilterSelection>()));
        }
    }
    /// <summary>
    /// Instances come from request messages. The DataContractSerializer does not run field
    /// initializers or constructors while deserializing, so any optional list member may arrive as
    /// null.
    /// </summary>
    [DataContract()]
    public class CustomFilter {
        /// <summary>
        /// IsRequired makes deserialization reject a message that omits this element. A null value
        /// sent explicitly still satisfies the requirement, so this alone does not guarantee a
        /// non-null name.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string ConnectionName;
        /// <summary>
        /// This member is optional, so it can be null. ToString treats null the same as an empty
        /// list.
        /// </summary>
        [DataMember()]
        public List<FilterSelection> Selections;

        /// <summary>
        /// A null Selections prints as "Selections: []", so a filter with no selections cannot be
        /// told apart from one with an empty list.
        /// </summary>
        public override string ToString() {
            return string.Format("[ConnectionName: {0}, Selections: [{1}]]",
                ConnectionName, String.Join<FilterSelection>(", ", Selections ?? Enumerable.Empty<FilterSelection>()));
        }
    }
    /// <summary>
    /// FieldName is required in the message. FieldValues may be absent and is then treated as empty
    /// when printed.
    /// </summary>
    [DataContract()]
    public class FilterSelection {
        /// <summary>
        /// Messages that leave out this element are rejected during deserialization, before any
        /// operation runs.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string FieldName;
        [DataMember()]
        public List<FieldValueEntry> FieldValues;

        /// <summary>
        /// A null FieldValues prints as "FieldValues: []".
        /// </summary>
        public override string ToString() {
            return string.Format("[FieldName: {0}, FieldValues: [{1}]]",
                FieldName, String.Join<FieldValueEntry>(", ", FieldValues ?? Enumerable.Empty<FieldValueEntry>()));
        }
    }
    [DataContract()]
    public class FieldValueEntry {
        /// <summary>
        /// A required bool must appear in the message even when it is false. A missing element
        /// fails deserialization instead of defaulting to false.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool IsNumeric;

        /// <summary>
        /// Value is always carried as a string. IsNumeric is the only thing that tells the receiver
        /// how to read it.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Value;

        /// <summary>
        /// The bool prints as True or False. For example, a numeric 5 gives "[Value: 5, IsNumeric:
        /// True]".
        /// </summary>
        public override string ToString() {
            return string.Format("[Value: {0}, IsNumeric: {1}]", Value, IsNumeric);
        }
    }

    /// <summary>
    /// RequestStatusCode is what is returned by GetRequestStatus that indicates the state of a report/task request
    /// </summary>
    [DataContract()]
    public enum RequestStatusCode {
        /// <summary>
        /// The report/task request is still being processed by JaldaRex
        /// </summary>
        [EnumMember()]
        Processing,

        /// <summary>
        /// Processing is complete; the report/task request is ready for consumption
        /// </summary>
        [EnumMember()]
        Done,

        /// <summary>
        /// The request has failed
        /// </summary>
        [EnumMember()]
        Failed,

        /// <summary>
        /// RequestEntry does not exist with the specified request ID
        /// </summary>
        [EnumMember()]
        NotExists,

        /// <summary>
        /// The request was aborted due to time out
        /// </summary>
        [EnumMember()]
        Aborted
            
    }

    /// <summary>
    /// This object contains information specifying the state of a report/task request
    /// </summary>
    [DataContract()]
    public class RequestStatus {
        /// <summary>
        /// Specifies the state of the report/task request
        /// </summary>
        [DataMember(IsRequired = true)]
        public RequestStatusCode Code;

        /// <summary>
        /// Upon failure, this is the error code specifying the cause of the failure
        /// </summary>
        [DataMember(IsRequired = false)]
        public int ErrorCode;

        /// <summary>
        /// Upon failure, this is a human-readable error message specifying the cause of the failure
        /// </summary>
        [DataMember(IsRequired = false)]
        public string ErrorMessage;
    }

    /// <summary>
    /// This object contains information about the contents of a report/task request
    /// </summary>
    [DataContract()]
    public class ReportSummary {
        /// <summary>
        /// A list of report names contained in the request. When requesting report results, the ReportName is used to specify the request
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<string> ReportNames;

        /// <summary>
        /// Constructor
        /// </summary>
        public ReportSummary() {
            // Only callers that construct the object in code get this empty list. An instance
            // produced by deserialization skips this constructor, so its ReportNames is whatever
            // the message carried, including null.
            this.ReportNames = new List<string>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reportNames">A list of the report names that are contained in the request</param>
        public ReportSummary(List<string> reportNames) {
            // This stores the caller's list reference as is, so later changes the caller makes to
            // that list show through here. A null argument is accepted and left null.
            this.ReportNames = reportNames;
        }

        public override string ToString() {
            // The null guard lets a summary with no list, whether it was passed null or
            // deserialized without one, print as "ReportNames: []" instead of throwing.
            return String.Format("ReportNames: [{0}]", String.Join(", ", this.ReportNames ?? Enumerable.Empty<string>()));
        }
    }

    /// <summary>
    /// Operations declare this type as their fault detail, so changing its shape changes what
    /// clients receive in a FaultException&lt;ODSFault&gt;.
    /// </summary>
    [DataContract()]
    public class ODSFault {
        public int ErrorCode { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// This is an object returned in response to a single-report request that specifies the report name, the state of the file content, and whether the content was requested to be in gzip-compressed form
    /// </summary>
    [DataContract()]
    public class FileResponse {
        /// <summary>
        /// The name of the report the file content is associated with
        /// </summary>
        [DataMember(IsRequired = true)]
        public string ReportName { get; set; }

        /// <summary>
        /// The content of the requested file. If compressed is set to true, this will contain the compressed file contents 
        /// </summary>
        [DataMember(IsRequired = true)]
        public byte[] Content { get; set; }

        /// <summary>
        /// Specifies whether the content stored in the File member is compressed file content
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool Compressed { get; set; }

        /// <summary>
        /// Only the byte count is written, never the content, so logging a large response stays
        /// short.
        /// </summary>
        public override string ToString() {
            // A null Content is reported as 0 bytes, the same as an empty array. For example, a
            // 2048-byte PDF that is not compressed gives "Content-Size: 2048 Bytes, Compressed:
            // False".
            return string.Format("[ReportName: {0}, Content-Size: {1} Bytes, Compressed: {2}]", ReportName, Content == null ? 0 : Content.Length, Compressed);
        }
    }

    /// <summary>
    /// This is the ODS Web Service contract specification. Please see the external documentation for complete details.
    /// </summary>
    [ServiceContract(Namespace = "http://www.lannetia.com/jaldarex/2013/06/ODS", Name = "NPOnDemand")]
    public interface IODSService {
        /// <summary>
        /// Calls JaldaRex to initiate the execution of the report specified by reportId
        /// </summary>
        /// <param name="reportId">The unique identifier of the report to execute</param>
        /// <param name="settings">Optional settings are applied to the execution of the report</param>
        /// <returns>The unique request ID for the submitted report request</returns>
        [OperationContract]
        [FaultContract(typeof(ODSFault))]
        string RunReport(EntityId reportId, ReportSettings settings);

        /// <summary>
        /// Calls JaldaRex to initiate the execution of the tasks contained in the file specified by taskId
        /// </summary>
        /// <param name="taskId">The unique identifier of the task(s) to execute</param>
        /// <param name="settings">Optional settings are applied to the execution of the task</param>
        /// <returns>The unique request ID for the submitted task request</returns>
        [OperationContract]
        [FaultContract(typeof(ODSFault))]
        string RunTask(EntityId taskId, TaskSettings settings);


        /// <summary>
        /// Retrieves a summary of the report or task result set, identified by requestId
        /// </summary>
        /// <param name="requestId">The unique request id for the report/task result set</param>
        /// <returns>A list of report names along with information about the result set</returns>
        [OperationContract]
        [FaultContract(typeof(ODSFault))]
        ReportSummary GetReportSummary(string requestId);

        /// <summary>
        /// Retrieves the actual report file content, for the specific report contained in the report/task result set
        /// </summary>
        /// <param name="requestId">The request id for the desired report result set</param>
        /// <param name="entryId">The unique name of the report result file to retrieve contained within the result set requestId</param>
        /// <param name="compressed">Requests that report content be returned as the uncompressed report file</param>
        /// <returns>A FileResponse object, containing the desired file content, compressed if desired</returns>
        [OperationContract()]
        [FaultContract(typeof(ODSFault))]
        FileResponse GetReportEntry(string requestId, string entryId, bool compressed);

        /// <summary>
        /// Retrieves a URL that when requested, will return the actual report file content, for the specific report contained in the report/task result set
        /// </summary>
        /// <param name="requestId">The request id for the desired report result set</param>
        /// <param name="entryId">The unique name of the report result file to retrieve contained within the result set requestId</param>
        /// <param name="compressed">Requests that report content be returned as the uncompressed report file</param>
        /// <returns>A URL that will retrieve the single-file report content</returns>
        [OperationContract()]
        [FaultContract(typeof(ODSFault))]
        string GetReportEntryAsUrl(string requestId, string entryId, bool compressed);

        /// <summary>
        /// Retrieves the final report output contained in the specified report/task result set. If a report set contains multiple files, these files will be compressed in a zip file automatically.
        /// </summary>
        /// <param name="requestId">The report/task result set requrest id</param>
        /// <param name="compressed">Requests that single-report content be returned in the uncompressed report file format</param>
        /// <returns>If a single file exists with the requrest request id, the individual file is returned. If multiple files exist, the file content is returned in a zip file, and the ReportName is set to the requestId</returns>
        [OperationContract()]
        [FaultContract(typeof(ODSFault))]
        FileResponse GetReport(string requestId, bool compressed);

        /// <summary>
        /// Retrieves a URL that when requested, will return the final report output contained in the specified report/task result set. If a report set contains multiple files, these files will be compressed in a zip file automatically.
        /// </summary>
        /// <param name="requestId">The report/task result set requrest id</param>
        /// <param name="compressed">Requests that single-report content be returned in the uncompressed report file format</param>
        /// <returns>A URL that, if a single file exists with the requrest request id, the individual file is returned. If multiple files exist, the file content is returned in a zip file. The returned URL requests content that is compressed.</returns>
        [OperationContract()]
        [FaultContract(typeof(ODSFault))]
        string GetReportAsUrl(string requestId, bool compressed);

        /// <summary>
        /// Retrieves the state of a report/task result set
        /// </summary>
        /// <param name="requestId">The request id for the desired report result set</param>
        /// <returns>A RequestStatus object, indicating the state of the specified report/task result set</returns>
        [OperationContract()]
        [FaultContract(typeof(ODSFault))]
        RequestStatus GetRequestStatus(string requestId);
    }
}
