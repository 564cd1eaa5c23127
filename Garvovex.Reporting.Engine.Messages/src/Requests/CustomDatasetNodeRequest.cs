/*
 * Paged request for a dataset built from a list of field ids, plus optional dataset field objects
 * and formulas. Null optional inputs become empty arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.Reporting.Engine.Messages.Requests {
    public class CustomDatasetNodeRequest : CycleNodeRequest {
        public CustomDatasetNodeRequest(Guid connectionId, string connectionString, int page, string[] fieldIds,
            IEnumerable<string> optionalDatasetFieldNodeObjectIds,
            IEnumerable<string> optionalFormulaNodeFormulas, Guid executionId)
            : base(connectionId, connectionString, page, executionId) {
            // The caller's array is stored as is, not copied.
            FieldIds = fieldIds;
            _optionalDatasetFieldNodeObjectIds = (optionalDatasetFieldNodeObjectIds ?? Enumerable.Empty<string>()).ToArray();
            _optionalFormulaNodeFormulas = (optionalFormulaNodeFormulas ?? Enumerable.Empty<string>()).ToArray();
            // Joins the runtime type name and the field ids with dots. For ids A and B the result
            // ends ".CustomDatasetNodeRequest.A.B", and an empty list gives the type name followed
            // by a trailing dot.
            StatsCorrelationId = GetType().FullName + "." + fieldIds.DefaultIfEmpty("").Aggregate((a, b) => a + "." + b);
        }

        public string[] FieldIds { get; private set; }

        private readonly string[] _optionalDatasetFieldNodeObjectIds;

        public string[] OptionalDatasetFieldNodeObjectIds {
            get { return _optionalDatasetFieldNodeObjectIds; }
        }

        private readonly string[] _optionalFormulaNodeFormulas;

        public string[] OptionalFormulaNodeFormulas {
            get { return _optionalFormulaNodeFormulas; }
        }
    }
}
