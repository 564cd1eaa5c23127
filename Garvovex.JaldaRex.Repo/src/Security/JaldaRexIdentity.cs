/*
 * Wraps a User as an IIdentity. Name falls back to an empty string when no user is set, the
 * authentication flag is fixed at construction, and the authentication type is a constant string.
 */
using System;
using System.Security.Principal;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Security
{
    public class JaldaRexIdentity : IIdentity
    {
        private readonly bool _isAuthenticated;
        private readonly User _user;
        private Guid? _currentRequestGuid;

        /// <summary>
        /// The user may be null; Name handles that case, but User returns the reference as given.
        /// </summary>
        public JaldaRexIdentity(User user, bool isAuthenticated)
        {
            _user = user;
            _isAuthenticated = isAuthenticated;
        }

        public User User
        {
            get { return _user; }
        }

        public string Name
        {
            get
            {
                if (_user != null)
                    return _user.Name;
                return string.Empty;
            }
        }

        public string AuthenticationType
        {
            get { return "JaldaRex Authentication"; }
        }

        public bool IsAuthenticated
        {
            get { return _isAuthenticated; }
        }

        /// <summary>
        /// The only mutable state, and it can be set at any time after construction.
        /// </summary>
        public Guid? CurrentRequestGuid
        {
            get { return _currentRequestGuid; }
            set { _currentRequestGuid = value; }
        }
    }
}
