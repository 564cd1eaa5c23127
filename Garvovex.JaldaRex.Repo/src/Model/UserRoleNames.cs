using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Model
{
    public static class UserRoleNames
    {
        /// <summary>The names of the roles given to the user.</summary>
        public static IList<string> GetRoles(this User user)
        {
            return user.Roles.Select(r => r.Name).ToList();
        }
    }
}
