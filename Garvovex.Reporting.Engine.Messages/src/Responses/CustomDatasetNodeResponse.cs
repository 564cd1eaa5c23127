/*
 * Response for a custom dataset node that joins dataset columns with optional descriptive filter
 * field columns into one row table. Both optional arrays are read through getters that turn null
 * into empty, and each setter calls ResetFields before storing. GetRows builds the merged column
 * list and then picks the cheapest way to shape the rows.
 */
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Requests;
using System.Linq;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class CustomDatasetNodeResponse : CycleNodeResponse
    {
        private string[] _optionalFieldIds;
        private DescriptiveFilterFieldValue[][] _optionalFieldValues;

        [JsonConstructor]
        protected CustomDatasetNodeResponse()
        { }

        public CustomDatasetNodeResponse(CustomDatasetNodeRequest request)
            : base(request)
        { }

        public string[] OptionalFieldIds
        {
            get { return this._optionalFieldIds ?? new string[0]; }
            set
            {
                this.ResetFields();
                this._optionalFieldIds = value;
            }
        }

        public DescriptiveFilterFieldValue[][] OptionalFieldValues
        {
            get { return this._optionalFieldValues ?? new DescriptiveFilterFieldValue[0][]; }
            set
            {
                this.ResetFields();
                this._optionalFieldValues = value;
            }
        }

        protected override FilterFieldValue[][] GetRows(out string[] fieldIds)
        {
            // When both sources have columns their row counts must match, because the mixed path
            // pairs rows by position.
            if (this.DatasetFieldIds.Length > 0 && this.OptionalFieldIds.Length > 0 && this.DatasetFieldValues.Length != this.OptionalFieldValues.Length)
            {
                throw ExceptionManager.InvalidCustomDatasetNodeResponseDatasetAndOptionalFieldValuesSameLength(this.DatasetFieldValues, this.OptionalFieldValues);
            }
            // Union keeps first-seen order and drops duplicates, so dataset ids come first and an
            // id found in both sources is served from the dataset.
            fieldIds = this.DatasetFieldIds.Union(this.OptionalFieldIds).ToArray();

            // No merge needed in common cases
            if (this.OptionalFieldIds.Length == 0 && this.DatasetFieldIds.Length == fieldIds.Length)
            {
                return this.DatasetFieldValues;
            }
            // This path is reached when there are no dataset ids and no repeated optional ids.
            // Each descriptive value is wrapped in a FilterFieldValue.
            if (this.DatasetFieldIds.Length == 0 && this.OptionalFieldIds.Length == fieldIds.Length)
            {
                return this.OptionalFieldValues.Select(row => row.Select(dffv => new FilterFieldValue(dffv)).ToArray()).ToArray();
            }

            // Only dataset used...
            int[] datasetIndexes = fieldIds.Select(id => System.Array.IndexOf(this.DatasetFieldIds, id)).Where(idx => idx >= 0).ToArray();
            if (datasetIndexes.Length == fieldIds.Length)
            {
                return this.DatasetFieldValues.Select(row => datasetIndexes.Select(idx => row[idx]).ToArray()).ToArray();
            }
            
            // Only descriptive filter fields
            int[] optionalIndexes = fieldIds.Except(this.DatasetFieldIds).Select(id => System.Array.IndexOf(this.OptionalFieldIds, id)).Where(idx => idx >= 0).ToArray();
            if (optionalIndexes.Length == fieldIds.Length)
            {
                return this.OptionalFieldValues.Select(row => optionalIndexes.Select(idx => new FilterFieldValue(row[idx])).ToArray()).ToArray();                
            }            

            // Mixed
            var datasetValues = this.DatasetFieldValues.Select(row => datasetIndexes.Select(idx => row[idx]));
            var optionalValues = this.OptionalFieldValues.Select(row => optionalIndexes.Select(idx => new FilterFieldValue(row[idx])));
            return datasetValues.Zip(optionalValues, (datasetRow, optionalRow) => datasetRow.Concat(optionalRow).ToArray()).ToArray();
        }
    }
}
