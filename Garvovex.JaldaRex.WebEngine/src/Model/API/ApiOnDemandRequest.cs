/*
 * Defines the JSON body of an on-demand request: a request type, a config naming the report and
 * its output format, optional bookmark and filter strings, and optional field selections tied to a
 * connection. Swagger attributes document the fields. Newtonsoft's StringEnumConverter makes
 * OutputFormat read and write as the enum's name rather than its number.
 */
using Garvovex.JaldaRex.WebEngine.Swagger;
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Common.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiOnDemandRequest
    {
        [SwaggerProperty("The request type. The \"task\" type is currently not supported.")]
        public OnDemandRequestType Type { get; set; }
        public ApiOnDemandRequestConfig Config { get; set; }
        public ApiOnDemandRequestFilters Filters { get; set; }

        [SwaggerProperty("The Sense selections (filters) to apply on reports with a Sense connection.")]
        public ApiFieldSelection[] Selections { get; set; }

        [SwaggerProperty("The ID of the Sense connection associated with the request. Needed only for selections.")]
        public string ConnectionId { get; set; }
    }

    [SwaggerRequired("ReportId", "OutputFormat")]
    public class ApiOnDemandRequestConfig
    {
        public Guid ReportId { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ReportOutputFormatId OutputFormat { get; set; }
    }

    public class ApiOnDemandRequestFilters
    {
        public string InitialBookmark { get; set; }
        public List<string> AdditionalFilters { get; set; }
    }

    /// <summary>
    /// Nests field entries, each naming a field and listing its values.
    /// </summary>
    public class ApiOnDemandRequestCustomFilters
    {
        public List<ApiOnDemandRequestField> Fields { get; set; }
    }

    public class ApiOnDemandRequestField
    {
        public string Field { get; set; }
        public List<ApiOnDemandRequestFieldValue> Values { get; set; }
    }

    public class ApiOnDemandRequestFieldValue
    {
        public string Value { get; set; }
        /// <summary>
        /// This IsNumeric is a string, unlike the bool of the same name on ApiFieldSelection, so
        /// JSON must supply it as text.
        /// </summary>
        public string IsNumeric { get; set; }
    }

    public class ApiFieldSelection
    {
        public string FieldName { get; set; }

        [SwaggerProperty("The number of values that are selected.")]
        public int? SelectedCount { get; set; }

        [SwaggerProperty("An array of the selected values. Note that selections must be of type string or numeric; evaluated formulas are not supported.")]
        public string[] SelectedValues { get; set; }

        [SwaggerProperty("Indicates whether the selected values are numeric (true) or string (false).")]
        public bool IsNumeric { get; set; }
    }
}
