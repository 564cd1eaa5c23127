/*
 * Response for a dataset node that merges dataset columns with columns from optional dataset field
 * node objects. Each ObjectMap pairs one of those object ids with the field id it supplies.
 * OptionalFieldValues holds one row per dataset row, with one value per map in map order. GetRows
 * flattens the maps to field ids, builds the merged column list and shapes the rows through fast,
 * dataset-only, optional-only and mixed paths. Null optional values become default values.
 */
using System;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Requests;
using System.Linq;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class DatasetNodeResponse : CycleNodeResponse
    {
        /// <summary>
        /// Links an optional dataset field node object id to the field id whose values it supplies;
        /// it cannot be changed once built.
        /// </summary>
        public class ObjectMap
        {
            private readonly string _objectId;
            private readonly string _fieldId;

            public ObjectMap(string objectId, string fieldId)
            {
                this._objectId = objectId;
                this._fieldId = fieldId;
            }

            public string ObjectId
            {
                get { return this._objectId; }
            }

            public string FieldId
            {
                get { return this._fieldId; }
            }
        }

        private ObjectMap[] _optionalDatasetFieldNodeObjects;
        private DescriptiveFilterFieldValue[][] _optionalFieldValues;

        [JsonConstructor]
        protected DatasetNodeResponse()
        { }

        public DatasetNodeResponse(DatasetNodeRequest request)
            : base(request)
        { }

        public ObjectMap[] OptionalDatasetFieldNodeObjects
        {
            get { return this._optionalDatasetFieldNodeObjects ?? new ObjectMap[0]; }
            set { this.ResetFields(); this._optionalDatasetFieldNodeObjects = value; }
        }

        public DescriptiveFilterFieldValue[][] OptionalFieldValues
        {
            get { return this._optionalFieldValues ?? new DescriptiveFilterFieldValue[0][]; }
            set { this.ResetFields(); this._optionalFieldValues = value; }
        }

        protected override FilterFieldValue[][] GetRows(out string[] fieldIds)
        {
            // Row counts must agree whenever both sources are present, because the mixed path zips
            // rows by position.
            if (this.DatasetFieldIds.Length > 0 && this.OptionalDatasetFieldNodeObjects.Length > 0 && this.DatasetFieldValues.Length != this.OptionalFieldValues.Length)
            {
                throw ExceptionManager.InvalidDatasetNodeResponseDatasetAndOptionalFieldValuesSameLength(this.DatasetFieldValues, this.OptionalFieldValues);
            }
            string[] optionalFieldIds = this.OptionalDatasetFieldNodeObjects.Select(odfno => odfno.FieldId).ToArray();
            // Null field ids are dropped, so a map without a field id adds no column. The counts
            // then differ, which also stops the optional-only fast path below from matching.
            fieldIds = this.DatasetFieldIds.Union(optionalFieldIds).Where(id => id != null).ToArray();

            // No merge needed in common cases
            if (this.OptionalDatasetFieldNodeObjects.Length == 0 && this.DatasetFieldIds.Length == fieldIds.Length)
            {
                return this.DatasetFieldValues;
            }
            if (this.DatasetFieldIds.Length == 0 && this.OptionalDatasetFieldNodeObjects.Length == fieldIds.Length)
            {
                // Null descriptive values become default(FilterFieldValue) instead of being
                // wrapped.
                return this.OptionalFieldValues.Select(row => row.Select(dffv => dffv != null ? new FilterFieldValue(dffv) : default(FilterFieldValue)).ToArray()).ToArray();
            }

            // Only dataset used...
            int[] datasetIndexes = fieldIds.Select(id => System.Array.IndexOf(this.DatasetFieldIds, id)).Where(idx => idx >= 0).ToArray();
            if (datasetIndexes.Length == fieldIds.Length)
            {
                return this.DatasetFieldValues.Select(row => datasetIndexes.Select(idx => row[idx]).ToArray()).ToArray();
            }// Only descriptive filter fields
            // The indexes point into the flattened field id list, so two maps naming the same
            // field share the first map's column. For example, maps (o1,X) and (o2,X) with no
            // dataset ids give field ids [X] and index [0].
            int[] optionalIndexes = fieldIds.Except(this.DatasetFieldIds).Select(id => System.Array.IndexOf(optionalFieldIds, id)).Where(idx => idx >= 0).ToArray();
            if (optionalIndexes.Length == fieldIds.Length)
            {
                return this.OptionalFieldValues.Select(row => optionalIndexes.Select(idx => row[idx] != null ? new FilterFieldValue(row[idx]) : default(FilterFieldValue)).ToArray()).ToArray();
            }
            
            // Mixed
            var datasetValues = this.DatasetFieldValues.Select(row => datasetIndexes.Select(idx => row[idx]));
            var optionalValues = this.OptionalFieldValues.Select(row => optionalIndexes.Select(idx => row[idx] != null ? new FilterFieldValue(row[idx]) : default(FilterFieldValue)));
            return datasetValues.Zip(optionalValues, (datasetRow, optionalRow) => datasetRow.Concat(optionalRow).ToArray()).ToArray();
        }
    }
}
