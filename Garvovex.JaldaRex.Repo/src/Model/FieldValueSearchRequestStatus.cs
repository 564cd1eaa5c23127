/*
 * Status of a field-value search, as returned by IDataConnectionFieldValuesService.SearchStatus.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public enum FieldValueSearchRequestStatus
    {
        Running,
        Completed,
        Failed,
    }
}
