/*
 * Limits concurrency with two counting semaphores: one bounds how many callers may be connecting
 * at once, the other how many may be working. Callers block in the Get methods until a token is
 * free or their cancellation token fires. Each Get should be paired with the matching Release,
 * because releasing past the initial count throws SemaphoreFullException. Disposing frees both
 * semaphores, and waits or releases after that throw ObjectDisposedException.
 */
using System;
using System.Threading;

namespace Garvovex.JaldaRex.Engine.Consumer
{
    public class ResolverWorkingTokenManager : IResolverWorkingTokenManager, IDisposable
    {
        private readonly SemaphoreSlim _workingSemaphore;
        private readonly SemaphoreSlim _connectingSemaphore;
        private bool _disposed;

        public ResolverWorkingTokenManager(int connectingTokens, int workingTokens)
        {
            if (connectingTokens <= 0)
            {
                throw new ArgumentException("The number of available connectingTokens must be greater than zero",
                                            nameof(connectingTokens));
            }

            if (workingTokens <= 0)
            {
                throw new ArgumentException("The number of available workingTokens must be greater than zero",
                                            nameof(workingTokens));
            }
            // Working capacity must be at least connecting capacity. For example, 4 connecting
            // with 2 working is rejected, while 2 connecting with 4 working passes.
            if (workingTokens < connectingTokens)
            {
                throw new ArgumentException("The number of available workingTokens must be greater or equals to the number of available connectingTokens",
                                            nameof(workingTokens));
            }

            // The initial and maximum counts are equal, so every token starts free and no
            // semaphore can hold more than its configured count.
            _connectingSemaphore = new SemaphoreSlim(connectingTokens, connectingTokens);
            _workingSemaphore = new SemaphoreSlim(workingTokens, workingTokens);
        }

        #region IResolverWorkingTokenManager

        public void GetWorkingToken(CancellationToken cancToken)
        {
            // If the token is cancelled while waiting, this throws OperationCanceledException and
            // no working token is taken.
            _workingSemaphore.Wait(cancToken);
        }

        public void GetConnectingToken(CancellationToken cancToken)
        {
            _connectingSemaphore.Wait(cancToken);
        }

        public void ReleaseConnectingToken()
        {
            _connectingSemaphore.Release();
        }

        public void ReleaseWorkingToken()
        {
            _workingSemaphore.Release();
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag turns repeated calls into no-ops, and the finalizer path (disposing
        /// false) leaves the managed semaphores untouched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _connectingSemaphore.Dispose();
                _workingSemaphore.Dispose();
            }
            _disposed = true;
        }

        ~ResolverWorkingTokenManager()
        {
            Dispose(false);
        }
        #endregion
    }
}
