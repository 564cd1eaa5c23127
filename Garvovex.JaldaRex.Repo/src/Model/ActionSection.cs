/*
 * Lists the areas a permission applies to; IAuthorizationService pairs each with an ActionName,
 * and GetAllPermissionsForApp keys its outer map by these values.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public enum ActionSection
    {
        App,
        Connection,
        Filter,
        Condition,
        Report,
        PublishReportTask,
        PublishedReport,
        UserImportTask,
        User,
        Group,
        Settings,
        Security,
        TaskManager,
        Environment,
        Engine,
        Destination,
        OnDemand,
        TaskExecution,
        Apps,
        Reports
    }
}
