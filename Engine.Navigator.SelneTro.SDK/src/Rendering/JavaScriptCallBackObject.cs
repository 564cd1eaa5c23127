/*
 * Passes callbacks from page script to a waiting .NET caller through four manual-reset events, and
 * is kept alive across remoting for as long as the host runs. Script calls OnReady, OnResize,
 * OnValid and OnRendered to set their events. OnError and OnArgError store an exception under a
 * lock and also set the valid and rendered events, so a waiting render wakes up. A render cycle
 * must call BeginRender before EndRender. EndRender blocks on valid, then on rendered, and
 * rethrows any stored error once.
 */
namespace Engine.Navigator.SelneTro.SDK.Rendering
{
    using Garvovex.JaldaRex.Common.Utils;
    using System;
    using System.Threading;

    public class JavaScriptCallBackObject : MarshalByRefObject
    {
        private readonly ManualResetEventSlim _ready = new ManualResetEventSlim(false);
        private readonly ManualResetEventSlim _rendered = new ManualResetEventSlim(false);
        private readonly ManualResetEventSlim _resize = new ManualResetEventSlim(false);
        private readonly ManualResetEventSlim _valid = new ManualResetEventSlim(false);

        // ReSharper disable once InconsistentNaming
        private Exception _onErrorException;

        /// <summary>
        /// Guards only _onErrorException; the events are set and reset outside this lock.
        /// </summary>
        private object _errLock = new object();

        public NPLog Log { get; set; }

        public override object InitializeLifetimeService()
        {
            // this way the object remoting will not be disposed by the default 5 minute timeout
            return null;
        }

        public void OnReady()
        {
            _ready.Set();
        }

        public void OnResize()
        {
            _resize.Set();
        }

        public void OnValid(string visualizationId)
        {
            _valid.Set();
        }

        public void OnRendered(string visualizationId)
        {
            _rendered.Set();
        }

        public void OnError(int errorCode, string errorMessage)
        {
            lock (_errLock)
            {
                _onErrorException = new JavaScriptException(errorMessage, new Exception(errorMessage), true);

                Log?.Error($"JavaScriptCallBackObject error, code: {errorCode}, message: {errorMessage}");
            }

            // Without these two sets, EndRender would block forever after an error because script
            // never signals completion.
            _valid.Set();
            _rendered.Set();
        }

        public void OnArgError(string errorMessage, bool reloadBrowserTab, string argName)
        {
            lock (_errLock)
            {
                _onErrorException = new JavaScriptException(errorMessage, new ArgumentException(errorMessage, argName), reloadBrowserTab);
            }
            _valid.Set();
            _rendered.Set();
        }

        public bool WaitForReady(TimeSpan timeout)
        {
            return _ready.Wait(timeout);
        }

        public void BeginRender()
        {
            // reset in case previous sheet had an exception
            lock (_errLock)
            {
                _onErrorException = null;
            }

            // Both events must be reset, or EndRender would return at once because of signals left
            // from the previous render.
            _valid.Reset();
            _rendered.Reset();
        }

        public void EndRender(CancellationToken cancellationToken)
        {
            // These waits have no timeout, so only cancelling the token
            // (OperationCanceledException) ends a wait that script never answers.
            _valid.Wait(cancellationToken);
            _rendered.Wait(cancellationToken);
            lock (_errLock)
            {
                if (_onErrorException != null)
                {
                    var ex = _onErrorException;
                    // Clearing before throwing means each stored error is thrown by one EndRender
                    // call only.
                    _onErrorException = null;
                    throw ex;
                }
            }
        }

        public void BeginResize()
        {
            _resize.Reset();
        }

        public bool WaitForEndResize()
        {
            // Gives 500 milliseconds and returns false if OnResize has not been called since
            // BeginResize.
            return _resize.Wait(500);
        }
    }
}
