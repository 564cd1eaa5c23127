/*
 * Names the create, read, update and delete operations, with None for no operation.
 */
namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
public enum ApiCrudOperation
{
    None,
    Create,
    Read,
    Update,
    Delete
}
}
