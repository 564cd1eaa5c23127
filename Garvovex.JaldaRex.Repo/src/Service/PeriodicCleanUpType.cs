/*
 * Kinds of stored data that periodic cleanup can target.
 */
namespace Garvovex.JaldaRex.Repo.Service
{
    public enum PeriodicCleanUpType
    {
        PublishedReports,
        OnDemandRequests,
        PublishedToHub,
        TaskExecutions,
        Files
    }
}
