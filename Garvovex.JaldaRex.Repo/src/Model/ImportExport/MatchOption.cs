/*
 * Choices for an imported item: match, create new or ignore.
 */
namespace Garvovex.JaldaRex.Repo.Model.ImportExport
{
    public enum MatchOption
    {
        Match,
        CreateNew,
        Ignore
    }
}
