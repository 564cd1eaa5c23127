/*
 * Request for a report in a named output format at a given DPI, with optional property values;
 * object and connection addressing go to the base ReportingObjectNodeRequest.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.Reporting.Engine.Messages.Requests
{
    public class SomethingReportNodeRequest : ReportingObjectNodeRequest
    {
        public SomethingReportNodeRequest(string objectId, Guid connectionId, string outputFormat, 
            int dpi, Dictionary<string, object> propertyValues,
            string connectionString, Guid executionId
          )
            : base(objectId, connectionId, connectionString, executionId)
        {
            if (outputFormat == null) throw new ArgumentNullException(nameof(outputFormat));
            OutputFormat = outputFormat;
            Dpi = dpi;
            // A null map is replaced by an empty one, so the constructor never leaves
            // PropertyValues null.
            PropertyValues = propertyValues ?? new Dictionary<string, object>();
        }

        public string OutputFormat { get; private set; }
        public int Dpi { get; private set; }
    }
}
