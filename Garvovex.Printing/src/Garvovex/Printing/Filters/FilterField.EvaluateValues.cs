using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Garvovex.Printing.Filters
{
    public partial class FilterField
    {
        /// <summary>
        /// The values that are formulas, to evaluate in the document before they are selected.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<FilterFieldValue> EvaluateValues
        {
            get { return _values.Where(v => v.IsEvaluateType); }
        }

        /// <summary>
        /// The values that are selected as they are.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<FilterFieldValue> NonEvaluateValues
        {
            get { return _values.Where(v => !v.IsEvaluateType); }
        }
    }
}
