/*
 * Imports an app from AppImportSettings and returns an AppImportResult.
 */
namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IAppImportService
    {
        AppImportResult ImportApp(AppImportSettings settings);
    }
}
