namespace Garvovex.Printing
{
    /// <summary>
    /// Time an engine spent on a request, in milliseconds, grouped by the request's correlation id.
    /// </summary>
    public partial class RequestPerformance
    {
        public int ProcessingTime { get; set; }

        public string StatsCorrelationId { get; set; }
    }
}
