/*
 * Minimal role reference with an identifier and a name, held in User.Roles.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class UserRole
    {
        #region properties

        public Guid Id { get; set; }

        public string Name { get; set; }

        #endregion
    }
}
