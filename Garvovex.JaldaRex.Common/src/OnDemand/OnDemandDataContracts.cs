/*
 * Data contract types for on-demand report requests and replies: entity identifiers, filter and
 * recipient settings, request status, report name lists and file payloads. Report settings and
 * task settings share the three filter sets of FilteringSettings, and the ToString overrides on
 * types that hold collections treat null collections as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Garvovex.Printing.Filters;

namespace Garvovex.JaldaRex.Common.OnDemand
{
    [DataContract]
    [Serializable]
    public class EntityId
    {
        /// <summary>
        /// Both members are required, so deserializing a payload that lacks either one fails.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Filename { get; set; }

        [DataMember(IsRequired = true)]
        public string EntityName { get; set; }

        public override string ToString()
        {
            return string.Format("[FileName: {0}, EntityName: {1}]", Filename, EntityName);
        }
    }

    [DataContract]
    [Serializable]
    public class FilteringSettings
    {
        /// <summary>
        /// None of the three sets is initialized, so any of them may be null after construction or
        /// deserialization.
        /// </summary>
        [DataMember]
        public HashSet<Filter> CustomFilters;

        [DataMember]
        public HashSet<FilterField> LinkedFieldFilters;

        [DataMember]
        public HashSet<string> SavedFilters;
    }


    [DataContract]
    [Serializable]
    public class ReportSettings : FilteringSettings
    {
        [DataMember]
        public string OutputFormat;

        [DataMember]
        public string RecipientName;

        public override string ToString()
        {
            // Null collections are shown as empty brackets; for example, a null SavedFilters
            // prints "SavedFilters: []".
            return string.Format("[RecipientName: {0}, OutputFormat: {1}, SavedFilters: [{2}], CustomFilters: [{3}], LinkedFieldFilters: [{4}]]", RecipientName, OutputFormat, string.Join(", ", SavedFilters ?? Enumerable.Empty<string>()), string.Join(", ", CustomFilters ?? Enumerable.Empty<Filter>()), string.Join(", ", LinkedFieldFilters ?? Enumerable.Empty<FilterField>()));
        }
    }

    [DataContract]
    [Serializable]
    public class TaskSettings : FilteringSettings
    {
        [DataMember]
        public HashSet<string> RecipientNames;

        public override string ToString()
        {
            // Same null handling as ReportSettings, with RecipientNames in place of the single
            // recipient and the output format.
            return string.Format("[RecipientNames: [{0}], SavedFilters: [{1}], CustomFilters: [{2}], LinkedFieldFilters: [{3}]]", string.Join(", ", RecipientNames ?? Enumerable.Empty<string>()), string.Join(", ", SavedFilters ?? Enumerable.Empty<string>()), string.Join(", ", CustomFilters ?? Enumerable.Empty<Filter>()), string.Join(", ", LinkedFieldFilters ?? Enumerable.Empty<FilterField>()));
        }
    }

    [DataContract]
    [Serializable]
    public class RequestStatus
    {
        [DataMember(IsRequired = true)]
        public RequestStatusCode Code;

        /// <summary>
        /// ErrorCode and ErrorMessage are optional and stay 0 and null when they are left out.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int ErrorCode;

        [DataMember(IsRequired = false)]
        public string ErrorMessage;
    }

    [DataContract]
    [Serializable]
    public class ReportSummary
    {
        [DataMember(IsRequired = true)]
        public List<string> ReportNames;

        public ReportSummary()
        {
            // Starts empty rather than null; the other constructor stores the caller's list as
            // given, including null.
            ReportNames = new List<string>();
        }

        public ReportSummary(List<string> reportNames)
        {
            this.ReportNames = reportNames;
        }

        public override string ToString()
        {
            return string.Format("ReportNames: [{0}]", string.Join(", ", ReportNames ?? Enumerable.Empty<string>()));
        }
    }

    [DataContract]
    [Serializable]
    public class ODSFault
    {
        public int ErrorCode { get; set; }

        public string Message { get; set; }
    }


    [DataContract]
    [Serializable]
    public class FileResponse
    {
        [DataMember(IsRequired = true)]
        public string ReportName { get; set; }

        [DataMember(IsRequired = true)]
        public byte[] Content { get; set; }

        [DataMember(IsRequired = true)]
        public bool Compressed { get; set; }

        public override string ToString()
        {
            // Reads Content.Length directly, so Content must be set before this is called.
            return string.Format("[ReportName: {0}, Content-Size: {1} Bytes, Compressed: {2}]", ReportName, Content.Length, Compressed);
        }
    }
}
