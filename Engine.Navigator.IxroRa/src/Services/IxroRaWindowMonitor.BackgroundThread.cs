using System;
using Garvovex.Offloading;

namespace Engine.Navigator.IxroRa.Services
{
    internal partial class IxroRaWindowMonitor
    {
        private partial class BackgroundThread
        {
            /// <summary>
            /// Makes sure the form process runs and holds the form: a live one is kept, an ended one
            /// is dropped and started again. Returns false when it cannot be started (or after
            /// disposal); the failure is logged, not thrown.
            /// </summary>
            private bool TryInitForm()
            {
                lock (_sync)
                {
                    if (_disposed)
                    {
                        return false;
                    }

                    if (_externalFormProcess != null && _externalFormProcess.IsAlive && _formController != null)
                    {
                        return true;
                    }

                    ReleaseForm();

                    try
                    {
                        _externalFormProcess = WorkOffloader.Start<CustomProcess>("IxroRa window monitor");
                        _externalFormProcess.Process.KeepAliveService = _keepAliveService;
                        _formController = _externalFormProcess.CreateInstance<FormController>();
                        return true;
                    }
                    catch (Exception e)
                    {
                        _log.Debug("Process controller form could not be started", e);
                        ReleaseForm();
                        return false;
                    }
                }
            }

            private void ReleaseForm()
            {
                var formController = _formController;
                _formController = null;
                if (formController != null)
                {
                    ((Action)formController.Dispose).SwallowExceptions();
                }

                var externalFormProcess = _externalFormProcess;
                _externalFormProcess = null;
                if (externalFormProcess != null)
                {
                    ((Action)externalFormProcess.Dispose).SwallowExceptions();
                }
            }

            /// <summary>
            /// Ends the monitoring of every window, then closes the form and its process. Later
            /// Show and Hide calls do nothing.
            /// </summary>
            public void Dispose()
            {
                lock (_sync)
                {
                    if (_disposed)
                    {
                        return;
                    }

                    _disposed = true;
                }

                foreach (var handle in _windowHandles.Values)
                {
                    ((Action)handle.Dispose).SwallowExceptions();
                }

                lock (_sync)
                {
                    ReleaseForm();
                }

                GC.SuppressFinalize(this);
            }
        }
    }
}
