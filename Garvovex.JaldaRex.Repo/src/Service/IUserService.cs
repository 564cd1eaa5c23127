/*
 * Paged CRUD and id-subset queries over users. Lookups by email, id, domain account or SID can be
 * restricted to enabled users. It also offers an admin check with an optional user and settings
 * updates.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IUserService : ICrudPagedService<User>,
        ISubsetService<User>
    {
        User FindByEmail(string email, bool onlyEnabled);
        User FindById(Guid id, bool onlyEnabled);
        User FindByDomainAccount(string accountName, bool onlyEnabled);
        User FindBySid(string sid, bool onlyEnabled);

        void CheckAdminUsers(User u = null);

        bool UpdateSettings(User u);

        /// <summary>
        /// Pages by offset and limit. The email, name and enabled filters all default to null, and
        /// enabled is passed as a string, not a bool.
        /// </summary>
        DataPage<User> GetUserDataPage(int offset = 0, int limit = 50, IList<KeyValuePair<string, bool>> sort = null,
            string email = null, string name = null, string enabled = null, params QueryFilter[] filters);
    }
}
