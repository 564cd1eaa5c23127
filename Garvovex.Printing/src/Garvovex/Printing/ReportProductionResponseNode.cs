namespace Garvovex.Printing
{
    /// <summary>
    /// A report production answer is the answer to one node of the execution plan: the scheduler
    /// hands it to the plan executors like any content node response.
    /// </summary>
    public partial interface IReportProductionResponse : IContentNodeResponse
    {
    }
}
