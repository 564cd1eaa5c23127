using System;

namespace Garvovex.IxroRa11.ServerAPI
{
    /// <summary>
    /// Interface defines extended COM object for default GlobalClass object.
    /// </summary>
    public interface GlobalEx : Global
    {
        /// <summary>
        /// For ADMIN to get filtered list of IxroRa applications.
        /// </summary>
        /// <param name="UserId">The user name</param>
        /// <param name="Type">Doc list type</param>
        /// <param name="GroupList">Groups</param>
        /// <param name="GroupListIsNames">Are names used in the GroupList or SIDS</param>
        /// <returns>Doc list</returns>
        DocList GetAdminDocListForUser(string UserId, DocumentListType Type, string[] GroupList, bool GroupListIsNames);

        /// <summary>
        /// For Admin to retrieve documents categorized.
        /// </summary>
        /// <param name="Type"> Doc list type</param>
        /// <returns>Doc list</returns>
        DocList GetDocListEx(DocumentListType Type);

        /// <summary>
        /// For admin service to get authenticated user.
        /// </summary>
        /// <returns>Authenticated user</returns>
        string GetAuthenticatedUser();

        /// <summary>
        /// Gets a IxroRa Server Ticket for a user.
        /// </summary>
        /// <param name="UserId">User Id</param>
        /// <param name="GroupList">Group list</param>
        /// <param name="GroupListIsNames">Are names used in the GrouList or SIDs</param>
        /// <returns>Ticket</returns>
        string GetTicket(string UserId, string[] GroupList, bool GroupListIsNames);
    }
}
