/*
 * Lists the actions a permission can name, numbered from Create at 0; IAuthorizationService pairs
 * each one with an ActionSection.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public enum ActionName
    {
        Create,
        View,
        Edit,
        Delete,
        ReloadMetadata,
        EditTemplate,
        Preview,
        Subscribe,
        RunNow,
        Download,
        Backup,
        Restore,
        Share,
        Receive,
        Import,
        Export,
        GetInfo,
        ReadReports
    }
}
