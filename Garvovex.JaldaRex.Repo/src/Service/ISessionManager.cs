/*
 * Runs delegates inside NHibernate sessions at a chosen isolation level, which defaults to
 * ReadCommitted. Overloads cover bodies that do or do not receive the session, that do or do not
 * return a value, and that use a stateless session. OpenConversation and EndConversation bracket a
 * session kept open across calls.
 */
using System;
using System.Data;
using NHibernate;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ISessionManager
    {
        T WithSession<T>(Func<T> body, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
        T WithSession<T>(Func<ISession, T> body, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
        /// <summary>
        /// Runs body in a session, then passes its result through mapper to produce the returned
        /// value.
        /// </summary>
        TV WithSessionAndRemapping<TD, TV>(Func<ISession, TD> body, Func<TD, TV> mapper, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
        /// <summary>
        /// This is the only overload with a readOnly flag, and its isolation level has no default.
        /// </summary>
        T WithSession<T>(Func<ISession, T> body, IsolationLevel isolationLevel, bool readOnly);
        void WithSession(Action body, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
        void WithSession(Action<ISession> body, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);

        T WithStatelessSession<T>(Func<IStatelessSession, T> body,
            IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);

        ISessionFactory GetSessionFactory();
        ISession GetCurrentSession();
        bool HasSession();
        ISession OpenConversation(IsolationLevel isolationLevel, bool readOnly);
        void EndConversation();

        ISessionFactory RefreshSessionFactory(Func<ISessionFactory> creator);
    }
}
