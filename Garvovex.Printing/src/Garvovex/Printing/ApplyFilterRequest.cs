using Garvovex.Printing.Filters;

namespace Garvovex.Printing
{
    /// <summary>
    /// Select the values of Filter.
    /// </summary>
    public partial class ApplyFilterRequest : IFilterRequest
    {
        public Filter Filter { get; set; }
    }
}
