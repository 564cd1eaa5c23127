/*
 * Degrees of filter match, running from matching field values down to no match.
 */
namespace Garvovex.JaldaRex.Repo.Service.ImportExport
{
    public enum FilterMatchingLevel
    {
        FieldValuesMatch,
        FieldsMatch,
        HasExtraFields,
        NoMatch
    }
}
