/*
 * Base for paged responses that exposes rows through FieldIds and FieldValues. The subclass's
 * GetRows builds these lazily, and they are cached together as one pair. Setting the dataset ids
 * or values clears that cache, so the next read rebuilds it. TotalPages and the dataset arrays are
 * serialized, while the derived pair is ignored by Json.NET.
 */
using Newtonsoft.Json;
using Garvovex.Printing;
using Garvovex.Printing.Filters;

namespace Garvovex.Reporting.Engine.Messages.Responses {
    public abstract class CycleNodeResponse : BaseContentNodeResponse {
        #region Constructors

        [JsonConstructor]
        protected CycleNodeResponse() {
        }

        protected CycleNodeResponse(IContentNodeRequest request) : base(request) {
        }

        #endregion

        #region Fields

        protected class Fields {
            public string[] Ids;
            public FilterFieldValue[][] Values;
        }

        private Fields _fields;

        protected void ResetFields() {
            _fields = null;
        }

        protected abstract FilterFieldValue[][] GetRows(out string[] fieldIds);

        [JsonIgnore]
        public string[] FieldIds {
            get {
                if (_fields != null) return _fields.Ids;
                var fields = new Fields();
                fields.Values = GetRows(out fields.Ids);
                // CompareExchange stores the new pair only if none exists yet. When two threads
                // race, both return the first stored pair, and the losing pair is dropped, so ids
                // and values read from one pair come from a single GetRows call.
                return (System.Threading.Interlocked.CompareExchange(ref _fields, fields, null) ?? fields).Ids;
            }
        }

        [JsonIgnore]
        public FilterFieldValue[][] FieldValues {
            get {
                if (_fields != null) return _fields.Values;
                var fields = new Fields();
                fields.Values = GetRows(out fields.Ids);
                return (System.Threading.Interlocked.CompareExchange(ref _fields, fields, null) ?? fields).Values;
            }
        }

        #endregion

        public int? TotalPages { get; set; }

        private string[] _datasetFieldIds;

        public string[] DatasetFieldIds {
            // A null array is read as a new empty array, so this getter never returns null.
            get { return _datasetFieldIds ?? new string[0]; }
            set {
                ResetFields();
                _datasetFieldIds = value;
            }
        }

        private FilterFieldValue[][] _datasetFieldValues;

        public FilterFieldValue[][] DatasetFieldValues {
            get { return _datasetFieldValues ?? new FilterFieldValue[0][]; }
            set {
                ResetFields();
                _datasetFieldValues = value;
            }
        }
    }
}
