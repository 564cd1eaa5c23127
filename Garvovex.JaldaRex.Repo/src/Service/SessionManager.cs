/*
 * Wraps an NHibernate session factory and runs caller code inside transaction-scoped sessions. The
 * factory is either passed in or built lazily on first use from a creator delegate, under a lock.
 * Each WithSession overload funnels into the three-argument WithSession. That method opens a
 * session through OpenConversation, which binds it as the current contextual session and begins a
 * transaction. It then runs the body and commits, or rolls back and rethrows, and finally unbinds
 * and closes the contextual session. GetCurrentSession and HasSession read that binding, so code
 * inside a body can reach the session without it being passed in. Dispose ends any bound
 * conversation, then closes the factory.
 */
using System;
using System.Data;
using NHibernate;
using NHibernate.Context;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ISessionManager : IDisposable
    {
        ISessionFactory GetSessionFactory();
        ISession GetCurrentSession();
        ISessionFactory RefreshSessionFactory(Func<ISessionFactory> creator);
        bool HasSession();
        T WithSession<T>(Func<T> body, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
        void WithSession(Action body, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
        void WithSession(Action<ISession> body, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
        T WithSession<T>(Func<ISession, T> body, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
        T WithStatelessSession<T>(Func<IStatelessSession, T> body, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted); 
        TV WithSessionAndRemapping<TD, TV>(Func<ISession, TD> body, Func<TD, TV> mapper, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
        T WithSession<T>(Func<ISession, T> body, IsolationLevel isolationLevel, bool readOnly);
        ISession OpenConversation(IsolationLevel isolationLevel, bool readOnly);
        void EndConversation();
    }

    public class SessionManager : ISessionManager
    {
        public const IsolationLevel DefaultIsolationLevel = IsolationLevel.ReadCommitted;
        /// <summary>
        /// Shared by all instances; failures inside sessions are logged at Debug level only before
        /// being rethrown.
        /// </summary>
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(SessionManager));
        private readonly Func<ISessionFactory> _sessionFactoryCreator;
        /// <summary>
        /// Null until set by a constructor or RefreshSessionFactory, or built by GetSessionFactory.
        /// </summary>
        private ISessionFactory _sessionFactory;

        public SessionManager(Func<ISessionFactory> sessionFactoryCreator)
        {
            _sessionFactoryCreator = sessionFactoryCreator;
        }
        
        /// <summary>
        /// With this constructor there is no creator, so GetSessionFactory only ever returns this
        /// factory.
        /// </summary>
        public SessionManager(ISessionFactory sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        public void Dispose()
        {
            EndConversation();

            if (_sessionFactory != null) _sessionFactory.Close();
        }

        /// <summary>
        /// Replaces the factory without taking the creation lock; the previous factory is not
        /// closed here.
        /// </summary>
        public ISessionFactory RefreshSessionFactory(Func<ISessionFactory> creator)
        {
            _sessionFactory = creator();

            return _sessionFactory;
        }

        public T WithSession<T>(Func<T> body, IsolationLevel isolationLevel)
        {
            return WithSession(s => body(), isolationLevel);
        }

        public void WithSession(Action body, IsolationLevel isolationLevel)
        {
            WithSession(s => body(), isolationLevel);
        }

        public void WithSession(Action<ISession> body, IsolationLevel isolationLevel)
        {
            // The dummy true result lets the action reuse the Func-based path.
            WithSession(s => { body(s); return true; }, isolationLevel);
        }

        public T WithSession<T>(Func<ISession, T> body, IsolationLevel isolationLevel)
        {
            return WithSession(body, isolationLevel, false);
        }

        public TV WithSessionAndRemapping<TD, TV>(Func<ISession, TD> body, Func<TD, TV> mapper, IsolationLevel isolationLevel)
        {
            TV result = WithSession(s =>
            {
                TD t = body(s);
                return mapper(t);
            }, isolationLevel, false);
            return result;
        }

        /// <summary>
        /// Returns default(T) without running the body when no factory can be obtained.
        /// </summary>
        public T WithSession<T>(Func<ISession, T> body, IsolationLevel isolationLevel, bool readOnly)
        {
            T result;
            using (var session = OpenConversation(isolationLevel, readOnly))
            {
                if (session == null)
                {
                    return default(T);
                }
                try
                {
                    result = body(session);
                    // Commit happens only after the body returns, so any exception from the body
                    // leads to rollback instead.
                    session.Transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    _log.Debug("Error within WithSession method of SessionManager.");
                    _log.Debug(e.Message);
                    session.Transaction.Rollback();
                    // throw without an argument keeps the original stack trace for the caller.
                    throw;
                }
                finally
                {
                    // Unbinding removes the session from the context so a later GetCurrentSession
                    // or HasSession sees nothing bound; the using block then disposes it.
                    ISessionFactory sf = GetSessionFactory();
                    if (sf != null)
                    {
                        var currentSession = CurrentSessionContext.Unbind(sf);
                        if (currentSession != null)
                        {
                            currentSession.Close();
                        }
                    }
                }
            }
        }

        public T WithStatelessSession<T>(Func<IStatelessSession, T> body, IsolationLevel isolationLevel)
        {
            T ret;
            // Reads _sessionFactory directly rather than through GetSessionFactory, so it does not
            // trigger lazy creation.
            using (var session = _sessionFactory.OpenStatelessSession())
            {
                using (var tx = session.BeginTransaction(isolationLevel))
                {
                    try
                    {
                        ret = body(session);
                        tx.Commit();

                        return ret;
                    }
                    catch (Exception e)
                    {
                        _log.Debug("Error within WithStatelessSession method of SessionManager.");
                        _log.Debug(e.Message);
                        tx.Rollback();

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The caller owns the returned session and its open transaction and is expected to finish
        /// it with EndConversation or the WithSession cleanup.
        /// </summary>
        public ISession OpenConversation(IsolationLevel isolationLevel, bool readOnly)
        {
            ISessionFactory sf = GetSessionFactory();

            if (sf == null)
            {
                return null;
            }

            var session = sf.OpenSession();
            // With readOnly true, entities loaded through this session are not change-tracked for
            // flushing by default.
            session.DefaultReadOnly = readOnly;
            CurrentSessionContext.Bind(session);
            session.BeginTransaction(isolationLevel);

            return session;
        }

        /// <summary>
        /// Does nothing when no session is bound; otherwise flushes, commits an active transaction,
        /// and rolls back and rethrows on failure, always closing the session.
        /// </summary>
        public void EndConversation()
        {
            var session = CurrentSessionContext.Unbind(_sessionFactory);

            if (session == null)
            {
                return;
            }

            try
            {
                session.Flush();
                if (session.Transaction.IsActive)
                {
                    session.Transaction.Commit();
                }
            }
            catch (Exception)
            {
                session.Transaction.Rollback();
                throw;
            }
            finally
            {
                session.Close();
                session.Dispose();
            }

        }

        public ISessionFactory GetSessionFactory()
        {
            // Double-checked: the outer test avoids locking once built, and the inner test stops a
            // waiting thread from building a second factory.
            if (_sessionFactory == null && _sessionFactoryCreator != null)
            {
                // Services started on their own threads may ask for the factory while it is being
                // built; they wait for that one instead of building a second.
                lock (_sessionFactoryCreator)
                {
                    if (_sessionFactory == null)
                    {
                        try
                        {
                            _sessionFactory = _sessionFactoryCreator();
                        }
                        catch (Exception e)
                        {
                            // A creation failure is logged and swallowed, leaving the field null,
                            // so this call returns null and the next call tries again.
                            _log.Error("Error creating the session factory in SessionManager.", e);
                        }
                    }
                }
            }

            return _sessionFactory;
        }

        public ISession GetCurrentSession()
        {
            var sf = GetSessionFactory();

            // Returns null instead of letting GetCurrentSession throw when nothing is bound.
            if (sf == null || !CurrentSessionContext.HasBind(sf))
            {
                return null;
            }

            return sf.GetCurrentSession();
        }

        public bool HasSession()
        {
            var sf = GetSessionFactory();

            if (sf == null)
            {
                return false;
            }

            return CurrentSessionContext.HasBind(sf);
        }
    }
}
