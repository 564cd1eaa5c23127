/*
 * Holds the session manager and gives services access to the current NHibernate session.
 * GetSession and HasSession pass straight through to it.
 */
using NHibernate;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class BaseService
    {
        private readonly ISessionManager _sessionManager;

        public BaseService(ISessionManager sessionManager)
        {
            _sessionManager = sessionManager;
        }

        public ISessionManager GetSessionManager()
        {
            return _sessionManager;
        }

        /// <summary>
        /// Returns whatever session the manager holds as current at call time, so repeated calls
        /// within one unit of work see the same session.
        /// </summary>
        protected ISession GetSession()
        {
            return _sessionManager.GetCurrentSession();
        }

        protected bool HasSession()
        {
            return _sessionManager.HasSession();
        }
    }
}
