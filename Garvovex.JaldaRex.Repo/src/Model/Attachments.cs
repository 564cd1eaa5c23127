/*
 * Three-way choice of none, some or all attachments, None at 0.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public enum Attachments
    {
        None,
        Some,
        All
    }
}
