using System.Linq;
using Newtonsoft.Json;

namespace Garvovex.Printing.Filters
{
    public partial class Filter
    {
        /// <summary>
        /// True when any field of the filter has a value to evaluate, so its selection depends on
        /// the document state.
        /// </summary>
        [JsonIgnore]
        public bool HasEvaluates
        {
            get { return _fields.Any(f => f.HasEvaluateValues); }
        }
    }
}
