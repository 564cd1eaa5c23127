using Garvovex.Printing.Filters;
using Newtonsoft.Json;

namespace Garvovex.Printing
{
    /// <summary>
    /// Answer for a node whose request was valid but whose filters selected nothing;
    /// AppliedFilters holds the filters of the request.
    /// </summary>
    public partial class EmptyContentNodeResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected EmptyContentNodeResponse()
        {
        }

        public EmptyContentNodeResponse(IContentNodeRequest request)
            : base(request)
        {
            AppliedFilters = request.Filter;
        }

        public FilterSequence AppliedFilters { get; set; }
    }
}
