/*
 * Gives any request aimed at one object node its object id.
 */
namespace Garvovex.Reporting.Engine.Messages.Requests
{
    public interface IObjectNodeRequest
    {
        string ObjectId { get; }
    }
}
